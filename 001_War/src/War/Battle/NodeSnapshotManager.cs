using System.Collections.Generic;
using UnityEngine;

namespace War.Battle
{
	/// <summary>
	/// Makes a display object for a node: a quad mesh over the card's sprite rectangle, at the
	/// node's place. Drawing the card into the quad's texture is the renderer's part.
	/// </summary>
	public class NodeSnapshotManager : MonoBehaviour
	{
		public class SnapshotInfo
		{
			public GameObject displayGameObject;
			public Mesh mesh;
			/// <summary>
			/// The quad's vertices as made (bottom left, bottom right, top left, top right).
			/// </summary>
			public Vector3[] vertices;
			/// <summary>
			/// Each vertex's place in the rectangle: x 0 left to 1 right, y 0 bottom to 1 top.
			/// </summary>
			public Vector2[] normalizedPos;
			public Vector3 tlPos, trPos, blPos, brPos;
			public Vector3 localScale;
			public Quaternion rotation;
			public Vector3 position;
		}

		private readonly Dictionary<BattleActorNode, SnapshotInfo> snapshots = new Dictionary<BattleActorNode, SnapshotInfo>();

		/// <summary>
		/// The node's snapshot; an earlier one is given back as it is unless refresh asks for a
		/// new one. Null for a node without a card.
		/// </summary>
		public SnapshotInfo Snapshot(BattleActorNode node, bool refresh)
		{
			if (node == null || node.card == null)
			{
				return null;
			}
			SnapshotInfo info;
			if (snapshots.TryGetValue(node, out info) && info.displayGameObject && !refresh)
			{
				return info;
			}
			if (info == null || !info.displayGameObject)
			{
				info = new SnapshotInfo();
				info.displayGameObject = new GameObject("snapshot_" + node.name, typeof(MeshFilter), typeof(MeshRenderer));
				info.displayGameObject.transform.SetParent(transform, false);
				info.mesh = new Mesh();
				info.displayGameObject.GetComponent<MeshFilter>().mesh = info.mesh;
				snapshots[node] = info;
			}

			Transform display = info.displayGameObject.transform;
			display.position = node.transform.position;
			display.rotation = node.transform.rotation;
			display.localScale = Vector3.one;

			Card card = node.card;
			Vector3 min = card.config.center - card.config.size * 0.5f;
			Vector3 max = card.config.center + card.config.size * 0.5f;
			info.blPos = display.InverseTransformPoint(card.transform.TransformPoint(new Vector3(min.x, min.y, 0)));
			info.brPos = display.InverseTransformPoint(card.transform.TransformPoint(new Vector3(max.x, min.y, 0)));
			info.tlPos = display.InverseTransformPoint(card.transform.TransformPoint(new Vector3(min.x, max.y, 0)));
			info.trPos = display.InverseTransformPoint(card.transform.TransformPoint(new Vector3(max.x, max.y, 0)));
			info.vertices = new Vector3[] { info.blPos, info.brPos, info.tlPos, info.trPos };
			info.normalizedPos = new Vector2[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
			info.mesh.vertices = (Vector3[])info.vertices.Clone();
			info.mesh.uv = info.normalizedPos;
			info.mesh.triangles = new int[] { 0, 2, 1, 2, 3, 1 };
			info.mesh.RecalculateBounds();

			info.localScale = display.localScale;
			info.rotation = display.rotation;
			info.position = display.position;
			return info;
		}
	}
}
