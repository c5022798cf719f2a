using System;
using UnityEngine;

namespace War.Battle
{
	/// <summary>
	/// The curves of a move attack, each read at the clip's normalized time.
	/// </summary>
	[Serializable]
	public class MoveAttackConfig
	{
		public AnimationCurve moveCurve;
		public AnimationCurve lightFrameIntensityCurve;
		public AnimationCurve blurCurve;
		public AnimationCurve rotateTargetCurve;
		public AnimationCurve innerAlphaCurve;
		public LayerMask cardAlphaLayer;
		public AnimationCurve topWidthCurve;
		public AnimationCurve bottomWidthCurve;
		public AnimationCurve heightCurve;
		public AnimationCurve scaleCurve;
	}

	/// <summary>
	/// An actor's own move attack config for a target standing at targetLayoutPos.
	/// </summary>
	[Serializable]
	public class ActorMoveAttackConfig
	{
		public int targetLayoutPos;
		public MoveAttackConfig moveAttackConfig;
	}

	public static class Config
	{
		/// <summary>
		/// Off until a game setting (or the skill editor) turns move attacks on.
		/// </summary>
		public static bool EnableMoveAttackBehaviour;
	}
}
