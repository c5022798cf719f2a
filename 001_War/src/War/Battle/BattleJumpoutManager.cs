using System.Collections.Generic;
using UnityEngine;

namespace War.Battle
{
	/// <summary>
	/// Keeps the jumpout nodes that card copies show in; a released node is reused.
	/// </summary>
	public class BattleJumpoutManager : MonoBehaviour
	{
		private readonly Stack<GameObject> free = new Stack<GameObject>();

		public GameObject AllocJumpoutNode()
		{
			GameObject node = free.Count > 0 ? free.Pop() : null;
			if (node == null)
			{
				node = new GameObject("jumpout");
				node.transform.SetParent(transform, false);
			}
			node.SetActive(true);
			return node;
		}

		/// <summary>
		/// Removes what is left under the node and keeps it, hidden, for the next copy.
		/// </summary>
		public void ReleaseJumpoutNode(Transform node)
		{
			for (int i = node.childCount - 1; i >= 0; i--)
			{
				Object.DestroyImmediate(node.GetChild(i).gameObject);
			}
			node.gameObject.SetActive(false);
			free.Push(node.gameObject);
		}

		/// <summary>
		/// The place of the node's card sprite in the node's space: a copy fitted to it covers
		/// the card.
		/// </summary>
		public Bounds GetJumpBounds(BattleActorNode node)
		{
			Transform card = node.card.transform;
			Vector3 center = card.localPosition + Vector3.Scale(node.card.config.center, card.localScale);
			return new Bounds(center, Vector3.Scale(node.card.config.size, card.localScale));
		}
	}
}
