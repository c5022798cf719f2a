using System;
using System.Collections.Generic;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace War.Battle
{
	/// <summary>
	/// One action of a battle round: the caster plays the skill on its targets, one target list a
	/// segment.
	/// </summary>
	public class EpisodeAction
	{
		public string res;
		public TimelineAsset skill;
		public uint caster;
		public List<List<uint>> targets = new List<List<uint>>();
		public Role role;

		public BattlePlayer player
		{
			get { return role != null ? role.player : null; }
		}

		/// <summary>
		/// Whether the action has a target list for the segment.
		/// </summary>
		public bool IsTrackValid(int segment)
		{
			return segment >= 0 && segment < targets.Count;
		}
	}

	/// <summary>
	/// Which object a track is bound to.
	/// </summary>
	public enum TrackBindingStamp
	{
		none,
		source,
		target,
		specify,
		caster,
		Card,
		Mask,
		Node,
		Hud,
	}

	public static class BattleEvent
	{
		/// <summary>
		/// Raised by BattlePlayer.Play before the director plays, so the timeline's tracks can be
		/// bound for the action.
		/// </summary>
		public static Action<PlayableDirector, TimelineAsset, EpisodeAction> OnRoundActionBind;
	}
}
