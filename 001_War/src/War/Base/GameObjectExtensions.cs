using UnityEngine;

namespace War.Base
{
	public static class GameObjectExtensions
	{
		/// <summary>
		/// Sets the layer of the object and all its children.
		/// </summary>
		public static void SetLayer(this GameObject go, int layer)
		{
			go.layer = layer;
			foreach (Transform child in go.transform)
			{
				child.gameObject.SetLayer(layer);
			}
		}
	}
}
