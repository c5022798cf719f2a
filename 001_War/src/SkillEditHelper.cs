/*
 * Sets up an edit-mode preview of a skill timeline with one attacker and one defender. Load clears
 * any earlier preview and places instances of both prefabs on the BattleActorManager nodes at the
 * chosen positions. Each instance gets a Card, and the two become roles 1 and 2 on the child
 * BattlePlayer. Load also builds an action with caster 1 and target 2, using the director's
 * timeline as its skill. Bind then routes every timeline output through BattleTracksBinding, and
 * Unload, which also runs on destroy, tears the roles down and turns off the move-attack flag that
 * Load turns on.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using War;
using War.Base;
using War.Battle;

[ExecuteInEditMode]
public class SkillEditHelper : MonoBehaviour
{
	public int attackerPos;

	/// <summary>
	/// Indexes into BattleActorManager.nodeList, like attackerPos; both must be valid indices when
	/// Load runs.
	/// </summary>
	public int defenderPos = 6;


	public GameObject attacker;

	public GameObject defender;


	private BattleActorNode attackNode;

	private BattleActorNode defenderNode;


	private PlayableDirector director;

	private BattlePlayer battlePlayer;



	private Role source;

	private Role dest;

	private EpisodeAction action;

	/// <summary>
	/// Separate from the static binder in BattleAssistant; Bind uses only this instance.
	/// </summary>
	private BattleTracksBinding trackBinding = new BattleTracksBinding();

	// Use this for initialization
	void Start()
	{
		// Loads only when both prefabs are assigned; otherwise nothing is set up until Load is
		// called.
		if (attacker != null && defender != null)
		{
			Load();
		}
	}

	void OnDestroy()
	{
		Unload();
	}

	public void Load()
	{
		// Unloading first means a second Load does not leave the earlier actors or roles behind.
		Unload();
		BattleActorManager bam = FindObjectOfType<BattleActorManager>();

		attackNode = bam.nodeList[attackerPos];
		defenderNode = bam.nodeList[defenderPos];
		bam.InitializeAfterLoad();
		GameObject attackGO = GameObject.Instantiate(attacker);
		GameObject defenderGO = GameObject.Instantiate(defender);
		IniatializeCard(attackGO);
		IniatializeCard(defenderGO);
		attackNode.AttachActor(attackGO);
		attackNode.AutoAssignRenderOrder();
		defenderNode.AttachActor(defenderGO);
		defenderNode.AutoAssignRenderOrder();

		director = GetComponent<PlayableDirector>();
		battlePlayer = GetComponentInChildren<BattlePlayer>();
		// Ids 1 and 2 must match the caster and target ids written in CreateTempAction.
		source = CreateTempRole(1, attackerPos, attackGO, attackNode, director);
		dest = CreateTempRole(2, defenderPos, defenderGO, defenderNode, director);
		action = CreateTempAction(director, source);
		Config.EnableMoveAttackBehaviour = true;
	}

	public void Unload()
	{
		DestroyTempRole(source);
		DestroyTempRole(dest);
		source = null;
		dest = null;
		Config.EnableMoveAttackBehaviour = false;
	}

	public void Bind()
	{
		// Requires Load to have run, since director and action come from it; the director's asset
		// must be a TimelineAsset.
		TimelineAsset ta = director.playableAsset as TimelineAsset;
		foreach (PlayableBinding outPutTrackP in ta.outputs)
		{
			trackBinding.Bind(director, outPutTrackP, action);
		}
	}

	public GameObject bubble;

	public string bubbleText = "a quick brown fox jump over the lazy dog";

	public void Bubble()
	{
		if (bubble)
		{
			var mgr = FindObjectOfType<BattleTalkingBubbleManager>();
			mgr.Show(bubble, bubbleText, Vector3.zero);
		}
	}

	private Role CreateTempRole(uint id, int pos, GameObject go, BattleActorNode node, PlayableDirector director)
	{
		Role role = new Role(battlePlayer);
		role.id = id;
		role.position = pos;
		role.audio = node.GetComponent<AudioSource>();
		role.SetDirector(director, go);
		role.node = node;
		role.roleGO = go;
		// Stored under its id, replacing any role already registered with that id.
		battlePlayer.roles[id] = role;
		return role;
	}

	private void DestroyTempRole(Role role)
	{
		if (role != null)
		{
			role.StopAllDirector();
			if (role.node)
			{
				role.node.DettachActor();

				role.node = null;
			}

			if (role.roleGO)
			{
				ClearCard(role.roleGO);
				DestroyImmediate(role.roleGO);
			}

			role = null;

		}
	}



	private EpisodeAction CreateTempAction(PlayableDirector director, Role role)
	{
		EpisodeAction action = new EpisodeAction();
		action.res = null;
		action.skill = director.playableAsset as TimelineAsset;
		action.caster = 1;
		List<uint> targets = new List<uint>();
		targets.Add(2);
		// targets holds one id list per segment; this builds segment 0 containing only role 2.
		action.targets.Add(targets);
		action.role = role;
		return action;
	}

	private void IniatializeCard(GameObject actor)
	{
		Card c = actor.GetComponent<Card>();
		// A Card is added and initialized only when missing; an existing Card is left as it is.
		if (c == null)
		{
			c = actor.AddComponent<Card>();
			c.Initialize();
		}
	}

	private void ClearCard(GameObject actor)
	{
		if (actor)
		{
			Card c = actor.GetComponent<Card>();
			if (c != null)
			{
				c.Clear();
			}
		}
	}
}
