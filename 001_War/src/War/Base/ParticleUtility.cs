/*
 * Replaces every mesh under an effect with a flat quad sized to the sprite rectangle of the node's
 * card, so the effect covers the card.
 */
using UnityEngine;
using War.Battle;

namespace War.Base
{
	public static class ParticleUtility
	{
		/// <summary>
		/// The effect's meshes take the shape of the node's card: a quad over its sprite rectangle.
		/// </summary>
		public static void ReplaceMeshForNode(GameObject go, BattleActorNode node)
		{
			// A node with no card leaves the effect's meshes as they are.
			if (node.card == null)
			{
				return;
			}
			// Corners are center minus and plus half the size: center (0,1) and size (2,4) give x
			// from -1 to 1 and y from -1 to 3, with z flattened to 0.
			Vector3 min = node.card.config.center - node.card.config.size * 0.5f;
			Vector3 max = node.card.config.center + node.card.config.size * 0.5f;
			Mesh mesh = new Mesh();
			mesh.vertices = new Vector3[] { new Vector3(min.x, min.y, 0), new Vector3(max.x, min.y, 0), new Vector3(min.x, max.y, 0), new Vector3(max.x, max.y, 0) };
			mesh.uv = new Vector2[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
			// Two triangles, 0-2-1 and 2-3-1, cover the quad.
			mesh.triangles = new int[] { 0, 2, 1, 2, 3, 1 };
			mesh.RecalculateBounds();
			foreach (MeshFilter filter in go.GetComponentsInChildren<MeshFilter>(true))
			{
				// A new mesh is built on each call, and all filters share it.
				filter.sharedMesh = mesh;
			}
		}
	}
}
