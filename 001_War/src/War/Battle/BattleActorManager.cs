using System.Collections.Generic;
using UnityEngine;

namespace War.Battle
{
	/// <summary>
	/// The battle field: its nodes, the hub and the bounds that jumpout copies are kept inside.
	/// </summary>
	public class BattleActorManager : MonoBehaviour
	{
		public List<BattleActorNode> nodeList = new List<BattleActorNode>();
		public BattleHub hub;
		public Bounds sceneBounds;

		/// <summary>
		/// Links the loaded nodes to this manager and to the snapshot manager beside it.
		/// </summary>
		public void InitializeAfterLoad()
		{
			NodeSnapshotManager snapshotManager = GetComponent<NodeSnapshotManager>();
			foreach (BattleActorNode node in nodeList)
			{
				node.manager = this;
				node.snapshotManager = snapshotManager;
			}
		}
	}

	/// <summary>
	/// The battle's shared parts: its GameObject holds the camera Animator that shakes play on.
	/// </summary>
	public class BattleHub : MonoBehaviour
	{
		public BattleJumpoutManager jumpoutManager;
	}
}
