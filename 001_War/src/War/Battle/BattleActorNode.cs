using System.Collections.Generic;
using UnityEngine;

namespace War.Battle
{
	/// <summary>
	/// One place on the battle field. The actor standing here is a child of the node; its Card is
	/// what the tracks change. Mask and Hud are the overlays that move with the node.
	/// </summary>
	public class BattleActorNode : MonoBehaviour
	{
		public Card card;
		[System.NonSerialized] public Role role;
		public BattleActorManager manager;
		/// <summary>
		/// The facing; y &lt; 0 for the side facing down.
		/// </summary>
		public Vector3 torward = Vector3.up;
		public GameObject Mask;
		public GameObject Hud;
		public List<ActorMoveAttackConfig> actorMoveAttackCfg = new List<ActorMoveAttackConfig>();
		public int defaultActorMoveAttackId = -1;
		public NodeSnapshotManager snapshotManager;

		private GameObject actor;

		/// <summary>
		/// Scales what the node shows: the card standing on it.
		/// </summary>
		public void SetScale(float scale)
		{
			if (card)
			{
				card.transform.localScale = new Vector3(scale, scale, scale);
			}
		}

		public void AttachActor(GameObject actor)
		{
			this.actor = actor;
			actor.transform.SetParent(transform, false);
			actor.transform.localPosition = Vector3.zero;
			card = actor.GetComponent<Card>();
		}

		public void DettachActor()
		{
			if (actor)
			{
				actor.transform.SetParent(null, true);
			}
			actor = null;
			card = null;
		}

		/// <summary>
		/// The card's renderers draw in the order of the node's place in the manager's list, so a
		/// later node draws over an earlier one; inside the card they keep their own order.
		/// </summary>
		public void AutoAssignRenderOrder()
		{
			if (card == null)
			{
				return;
			}
			int order = manager.nodeList.IndexOf(this) * 100;
			Renderer[] renderers = card.GetComponentsInChildren<Renderer>(true);
			for (int i = 0; i < renderers.Length; i++)
			{
				renderers[i].sortingOrder = order + i;
			}
		}
	}
}
