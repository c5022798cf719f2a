using UnityEngine;
using War.Battle;

namespace War.Base
{
	/// <summary>
	/// Places an attack effect for its source and target; Reset puts back what Tweak changed.
	/// </summary>
	public class ParticleConfig : MonoBehaviour
	{
		/// <summary>
		/// Whether the effect is the first (main) of its clip.
		/// </summary>
		public bool isMain;

		[System.NonSerialized] private bool tweaked;
		[System.NonSerialized] private Vector3 orgPosition;
		[System.NonSerialized] private Quaternion orgRotation;

		public void Initialize(bool isMain)
		{
			this.isMain = isMain;
		}

		/// <summary>
		/// The effect stands on the source node, turned (its up axis) toward the dest node, or
		/// along the source's facing when both are the same place.
		/// </summary>
		public void Tweak(BattleActorNode source, BattleActorNode dest)
		{
			if (!tweaked)
			{
				orgPosition = transform.localPosition;
				orgRotation = transform.localRotation;
				tweaked = true;
			}
			Vector3 dir = dest.transform.position - source.transform.position;
			if (dir.sqrMagnitude < 1e-6f)
			{
				dir = source.torward;
			}
			transform.position = source.transform.position;
			transform.rotation = Quaternion.FromToRotation(Vector3.up, dir);
		}

		public void Reset()
		{
			if (tweaked)
			{
				transform.localPosition = orgPosition;
				transform.localRotation = orgRotation;
				tweaked = false;
			}
		}
	}
}
