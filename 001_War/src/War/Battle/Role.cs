using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

namespace War.Battle
{
	/// <summary>
	/// One fighter of a battle: its id, the node it stands on, its actor object and the director
	/// that plays its skills.
	/// </summary>
	public class Role
	{
		public uint id;
		public AudioSource audio;
		public GameObject roleGO;
		public BattlePlayer player;
		/// <summary>
		/// The layout position of the node the role stands on.
		/// </summary>
		public int position;
		/// <summary>
		/// The resource the actor is loaded from.
		/// </summary>
		public string res;
		public PlayableDirector director;

		private readonly List<PlayableDirector> directors = new List<PlayableDirector>();
		private BattleActorNode standNode;

		public Role(BattlePlayer player)
		{
			this.player = player;
		}

		/// <summary>
		/// The node the role stands on; the node knows its role back.
		/// </summary>
		public BattleActorNode node
		{
			get { return standNode; }
			set
			{
				if (standNode && standNode.role == this)
				{
					standNode.role = null;
				}
				standNode = value;
				if (standNode)
				{
					standNode.role = this;
				}
			}
		}

		/// <summary>
		/// The director that plays the role's skills for its actor object.
		/// </summary>
		public void SetDirector(PlayableDirector director, GameObject go)
		{
			this.director = director;
			roleGO = go;
			if (!directors.Contains(director))
			{
				directors.Add(director);
			}
		}

		public void StopAllDirector()
		{
			foreach (PlayableDirector d in directors)
			{
				if (d)
				{
					d.Stop();
				}
			}
		}

		public Transform GetRoleTransform()
		{
			return roleGO ? roleGO.transform : null;
		}
	}
}
