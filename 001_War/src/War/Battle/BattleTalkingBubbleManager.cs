using UnityEngine;
using UnityEngine.UI;

namespace War.Battle
{
	/// <summary>
	/// Shows talking bubbles over the battle.
	/// </summary>
	public class BattleTalkingBubbleManager : MonoBehaviour
	{
		/// <summary>
		/// An instance of the bubble under this manager, at pos, with its text set.
		/// </summary>
		public GameObject Show(GameObject bubble, string text, Vector3 pos)
		{
			GameObject instance = Instantiate(bubble, transform);
			instance.transform.position = pos;
			instance.SetActive(true);
			Text label = instance.GetComponentInChildren<Text>();
			if (label)
			{
				label.text = text;
			}
			return instance;
		}
	}
}
