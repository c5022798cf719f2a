using UnityEngine;

namespace War.Base
{
	/// <summary>
	/// Drives the Animators of an effect together.
	/// </summary>
	public class AnimatorHub : MonoBehaviour
	{
		public void SetSpeed(float speed)
		{
			foreach (Animator animator in GetComponentsInChildren<Animator>(true))
			{
				animator.speed = speed;
			}
		}
	}
}
