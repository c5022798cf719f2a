using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

namespace War.Battle
{
	/// <summary>
	/// Plays a battle's actions: it knows the roles by id and the hub.
	/// </summary>
	public class BattlePlayer : MonoBehaviour
	{
		public Dictionary<uint, Role> roles = new Dictionary<uint, Role>();
		public BattleHub hub;

		public Role GetRole(uint id, bool warnIfMissing)
		{
			Role role;
			if (!roles.TryGetValue(id, out role) && warnIfMissing)
			{
				Debug.LogWarning("BattlePlayer has no role " + id);
			}
			return role;
		}

		/// <summary>
		/// Plays one action: the caster's director takes the skill, the tracks are bound through
		/// BattleEvent.OnRoundActionBind, then the director plays.
		/// </summary>
		public void Play(EpisodeAction action)
		{
			if (action.role == null)
			{
				action.role = GetRole(action.caster, true);
			}
			PlayableDirector director = action.role.director;
			director.Stop();
			director.playableAsset = action.skill;
			if (BattleEvent.OnRoundActionBind != null)
			{
				BattleEvent.OnRoundActionBind(director, action.skill, action);
			}
			director.Play();
		}
	}
}
