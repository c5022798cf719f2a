/*
 * Binds each output of a battle timeline to the objects of the current EpisodeAction.
 * BattleAssistant listens for BattleEvent.OnRoundActionBind and forwards every output of the given
 * timeline to a shared static BattleTracksBinding. That binder maps the exact track type of each
 * output to a handler that sets the director's generic binding. The target is usually the acting
 * role's node, card animator, audio source or root transform. Some handlers also write targets
 * onto the track or its clips, or mute the track when its segment is not valid for the action.
 * Outputs whose track type has no handler stay unbound.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using War.Battle;
using War.Hotfix;

namespace War.Battle
{
	public class BattleAssistant : MonoBehaviour
	{
		private BattlePlayer player;

		private void Awake()
		{
			player = GetComponent<BattlePlayer>();
		}

		private void OnEnable()
		{
			// Removing before adding keeps a single subscription when the component is enabled
			// more than once.
			BattleEvent.OnRoundActionBind -= OnActionBind;
			BattleEvent.OnRoundActionBind += OnActionBind;
		}

		private void OnActionBind(PlayableDirector director, TimelineAsset timeline, EpisodeAction e)
		{
			foreach (PlayableBinding binding in timeline.outputs)
			{
				trackbinding.Bind(director, binding, e);
			}
		}

		/// <summary>
		/// Static, so every BattleAssistant shares one binder and one handler table.
		/// </summary>
		public static BattleTracksBinding trackbinding = new BattleTracksBinding();

	}

	public class BattleTracksBinding
	{
		/// <summary>
		/// Keyed by exact runtime type, so a subclass such as AudioExTrack needs its own entry and
		/// does not fall back to the AudioTrack handler.
		/// </summary>
		private Dictionary<System.Type, War.Hotfix.BattleTracksBinding.BindingHandler> bindings = new Dictionary<System.Type, War.Hotfix.BattleTracksBinding.BindingHandler>();

		public BattleTracksBinding()
		{
			bindings.Add(typeof(AnimationSpeedTrack), BindingAnimationSpeedTrack);
			bindings.Add(typeof(AnimationTrack), BindingAnimationTrack);
			bindings.Add(typeof(AnimationTriggerTrack), BindingAnimationTriggerTrack);
			bindings.Add(typeof(AudioTrack), BindingAudioTrack);
			bindings.Add(typeof(AudioExTrack), BindingAudioExTrack);
			bindings.Add(typeof(CardDissolveTrack), BindingCardDissolveTrack);
			bindings.Add(typeof(CameraShakeTrack), BindingCameraShakeTrack);
			bindings.Add(typeof(EventTrack), BindingEventTrack);
			bindings.Add(typeof(FlashTrack), BindingFlashTrack);
			bindings.Add(typeof(GraynessTrack), BindingGraynessTrack);
			bindings.Add(typeof(HudTrack), BindingHudTrack);
			bindings.Add(typeof(JumpoutTrack), BindingJumpoutTrack);
			bindings.Add(typeof(ParticleSpawnTrack), BindingParticleSpawnTrack);
			bindings.Add(typeof(ParticleAttackTrack), BindingParticleAttackTrack);
            bindings.Add(typeof(ShrinkTrack), BindingShrinkTrack);
			bindings.Add(typeof(SpriteColorTrack), BindingSpriteColorTrack);
			bindings.Add(typeof(TransformAnimationTrack), BindingTransformAnimationTrack);
			bindings.Add(typeof(MoveAttackTrack), BindingMoveAttackTrack);
			bindings.Add(typeof(CrazingTrack), BindCrazingTrack);
			
			// Hotfix handlers are added after the built-in ones; Dictionary.Add throws if a hotfix
			// key repeats a type registered above.
			foreach (var kv in War.Hotfix.BattleTracksBinding.GetAllBindings()) bindings.Add(kv.Key, kv.Value);
		}

		public void Bind(PlayableDirector director, PlayableBinding binding, EpisodeAction action)
		{
			// For a timeline output, sourceObject is the track asset, so its type selects the
			// handler.
			System.Type t = binding.sourceObject.GetType();

			War.Hotfix.BattleTracksBinding.BindingHandler handler = null;

			if (bindings.TryGetValue(t, out handler))
			{
				handler(director, binding, action);
			}
		}

		private void BindingAnimationTrack(PlayableDirector director, PlayableBinding binding, EpisodeAction action)
		{
			director.SetGenericBinding(binding.sourceObject, action.role.node.card.animator);
		}

		private void BindingAudioTrack(PlayableDirector director, PlayableBinding binding, EpisodeAction action)
		{
			AudioTrack at = binding.sourceObject as AudioTrack;
			var clips = at.GetClips();
			foreach (var clip in clips)
			{
				// Each clip's timeScale is set to the global Time.timeScale at bind time. For
				// example, at Time.timeScale 2 every clip plays at double rate, and later changes
				// reach the clips only on the next bind.
				clip.timeScale = Time.timeScale;
			}
			director.SetGenericBinding(binding.sourceObject, action.role.audio);
		}
		private void BindingAudioExTrack(PlayableDirector director, PlayableBinding binding, EpisodeAction action)
		{
			BindingAudioTrack(director, binding, action);
			AudioExTrack at = binding.sourceObject as AudioExTrack;
			// The audio binding above is set either way; the segment only decides whether the
			// track is muted.
			at.muted = !action.IsTrackValid(at.segment);
		}

		private void BindingAnimationSpeedTrack(PlayableDirector director, PlayableBinding binding, EpisodeAction action)
		{
			director.SetGenericBinding(binding.sourceObject, action.role.node);
		}

		private void BindingEventTrack(PlayableDirector director, PlayableBinding binding, EpisodeAction action)
		{
			EventTrack track = binding.sourceObject as EventTrack;

			// The track holds the action itself rather than a scene object binding.
			track.bindEpisode = action;
			track.muted = !action.IsTrackValid(track.segment);
		}

		private void BindingAnimationTriggerTrack(PlayableDirector director, PlayableBinding binding, EpisodeAction action)
		{
			// Without a card the track stays unbound and its mute state is unchanged.
			if (action.role.node.card == null)
			{
				return;
			}

			director.SetGenericBinding(binding.sourceObject, action.role.node.card.animator);

			AnimationTriggerTrack at = binding.sourceObject as AnimationTriggerTrack;


			at.muted = !action.IsTrackValid(at.segment);

		}

		private void BindingParticleSpawnTrack(PlayableDirector director, PlayableBinding binding, EpisodeAction action)
		{
			ParticleSpawnTrack at = (ParticleSpawnTrack)binding.sourceObject;
			Role src = action.role;
			BattlePlayer player = src.player;
			// An out-of-range segment has no targets.
			List<uint> targetList = at.segment < action.targets.Count ? action.targets[at.segment] : new List<uint>();

			Transform bound = null;
			// none and source bind the caster's root transform. specify uses the segment's
			// targets: one target becomes the binding, several go into parents with the binding
			// left null, and none leave it null. For example, targets [[3],[4,5]] with segment 1
			// fills parents with the transforms of roles 4 and 5. parents is replaced only in the
			// several-target case, and other stamps leave the binding null.
			switch(at.bindingStamp)
			{
				case TrackBindingStamp.none:
				case TrackBindingStamp.source:
					bound = src.roleGO.transform;
					break;
				case TrackBindingStamp.specify:
					if (targetList.Count > 1)
					{
						at.parents = new List<Transform>();
						foreach (var id in targetList)
						{
							Role r = player.GetRole(id, true);
							if (r != null) at.parents.Add(r.roleGO.transform);
						}
					}
					else if (targetList.Count == 1)
					{
						Role r = player.GetRole(targetList[0], true);
						if (r != null) bound = r.roleGO.transform;
					}
					break;
			}
			
			director.SetGenericBinding(binding.sourceObject, bound);
		}

		private void BindingSpriteColorTrack(PlayableDirector director, PlayableBinding binding, EpisodeAction action)
		{
			SpriteColorTrack at = binding.sourceObject as SpriteColorTrack;
			BattleActorNode bindNode = action.role.node;
			// Defaults to the caster's node; only the specify stamp with an in-range segment
			// switches to the first target's node, which must exist and resolve to a role.
			if (at.segment < action.targets.Count)
			{
				List<uint> targetList = action.targets[at.segment];
				BattlePlayer player = action.player;

				switch(at.bindingStamp)
				{
				case TrackBindingStamp.none:
				case TrackBindingStamp.source:
					// do nothing
					break;
				case TrackBindingStamp.specify:
					bindNode = player.GetRole(targetList[0], true).node;
					break;
				}
			}
			director.SetGenericBinding(binding.sourceObject, bindNode);
		}
		
		private void BindCrazingTrack(PlayableDirector director, PlayableBinding binding, EpisodeAction action)
		{
			CrazingTrack at = (CrazingTrack)binding.sourceObject;

			Role src = action.role;
			
			// The source node is written on the track asset itself, separately from the scene
			// binding.
			at.source = action.role.node;

			Transform go = src.GetRoleTransform();
			// When the role has no root transform, an error is logged and the director's own
			// transform is bound instead.
			if (go)
			{
				director.SetGenericBinding(binding.sourceObject, go);
			}
			else
			{
				Debug.LogError("BindCrazingTrack can not find role's root transform");
				director.SetGenericBinding(binding.sourceObject, director.transform);
			}
		}

		private void BindingParticleAttackTrack(PlayableDirector director, PlayableBinding binding, EpisodeAction action)
		{
			ParticleAttackTrack at = (ParticleAttackTrack)binding.sourceObject;
			
			Role src = action.role;
			BattlePlayer player = src.player;
			// Targets and mute state are set only when the role has a player; the transform
			// binding below is set either way.
			if (player)
			{
				if (at.segment < action.targets.Count)
				{
					List<uint> targetList = action.targets[at.segment];
					List<BattleActorNode> nodeList = new List<BattleActorNode>();
					// Each id is resolved to its role's node in list order, so every id in the
					// segment must resolve to a role.
					foreach (uint id in targetList)
					{
						nodeList.Add(player.GetRole(id, true).node);
					}

					at.source = action.role.node;
					at.dest = nodeList;
				}
				else
				{
					at.source = action.role.node;
					// An out-of-range segment gives an empty destination list rather than null.
					at.dest = new List<BattleActorNode>();
				}
				
				
				at.muted = !action.IsTrackValid(at.segment);
			}

			Transform go = src.GetRoleTransform();
			if (go)
			{
				director.SetGenericBinding(binding.sourceObject, go);
			}
			else
			{
				Debug.LogError("BindingParticleAttackTrack can not find role's root transform");
				director.SetGenericBinding(binding.sourceObject, director.transform);
			}
		}
		
		private void BindingMoveAttackTrack(PlayableDirector director, PlayableBinding binding, EpisodeAction action)
		{
			
			MoveAttackTrack at = (MoveAttackTrack)binding.sourceObject;
			
			Role src = action.role;
			BattlePlayer player = src.player;
			if (player)
			{
				if (at.segment < action.targets.Count)
				{
					List<uint> targetList = action.targets[at.segment];
					List<BattleActorNode> nodeList = new List<BattleActorNode>();
					// posList runs parallel to nodeList. For example, targets [4,7] give dest
					// [node of 4, node of 7] and targetPosSet [position of 4, position of 7].
					List<int> posList = new List<int>();
					foreach (uint id in targetList)
					{
						Role role = player.GetRole(id, true);
						nodeList.Add(role.node);
						posList.Add(role.position);
					}

					at.source = action.role.node;
					at.dest = nodeList;
					at.targetPosSet = posList;
				}
				else
				{
					at.source = action.role.node;
					// Here an out-of-range segment sets dest and targetPosSet to null, not to
					// empty lists.
					at.dest = null;
					at.targetPosSet = null;
				}
			}
			
			Transform go = src.GetRoleTransform();
			if (go)
			{
				director.SetGenericBinding(binding.sourceObject, go);
			}
			else
			{
				Debug.LogError("BindingMoveAttackTrack can not find role's root transform");
				director.SetGenericBinding(binding.sourceObject, director.transform);
			}
		}

        private void BindingShrinkTrack(PlayableDirector director, PlayableBinding binding, EpisodeAction action)
        {
            director.SetGenericBinding(binding.sourceObject, action.role.node);
        }
            
		private void BindingFlashTrack(PlayableDirector director, PlayableBinding binding, EpisodeAction action)
		{
			FlashTrack at = (FlashTrack)binding.sourceObject;

			Role src = action.role;
			BattlePlayer player = src.player;
			if (player && at.segment < action.targets.Count)
			{
				List<uint> targetList = action.targets[at.segment];
				List<BattleActorNode> bindList = new List<BattleActorNode>();
				// none, target and any unlisted stamp flash every target of the segment; caster
				// and source flash only the acting role's node.
				switch(at.bindingStamp)
				{
				case TrackBindingStamp.none:
				case TrackBindingStamp.target:
				default:
					foreach (uint id in targetList) bindList.Add(player.GetRole(id, true).node);
					break;
				case TrackBindingStamp.caster:
				case TrackBindingStamp.source:
					bindList.Add(src.node);
					break;
				}

				// pass target list to track's all clips
				foreach (var c in at.GetClips())
				{
					// Every clip asset must be a FlashClip, and all clips share the same list
					// instance.
					FlashClip clip = c.asset as FlashClip;
					clip.nodes = bindList;
				}
			}

			// The binding is always the caster's node, whatever nodes the clips hold; with no
			// player or an out-of-range segment, the clips keep their earlier lists.
			director.SetGenericBinding(binding.sourceObject, action.role.node);
		}

		private void BindingGraynessTrack(PlayableDirector director, PlayableBinding binding, EpisodeAction action)
		{
			director.SetGenericBinding(binding.sourceObject, action.role.node);
		}

		private void BindingJumpoutTrack(PlayableDirector director, PlayableBinding binding, EpisodeAction action)
		{
			director.SetGenericBinding(binding.sourceObject, action.role.node);
		}

		private void BindingCardDissolveTrack(PlayableDirector director, PlayableBinding binding, EpisodeAction action)
		{
			director.SetGenericBinding(binding.sourceObject, action.role.node);
		}

		private void BindingCameraShakeTrack(PlayableDirector director, PlayableBinding binding, EpisodeAction action)
		{
			// Binds the Animator on the player's hub rather than on any role.
			director.SetGenericBinding(binding.sourceObject, action.player.hub.GetComponent<Animator>());
		}

		private void BindingTransformAnimationTrack(PlayableDirector director, PlayableBinding binding, EpisodeAction action)
		{
			director.SetGenericBinding(binding.sourceObject, action.role.node);
		}

		private void BindingHudTrack(PlayableDirector director, PlayableBinding binding, EpisodeAction action)
		{
			director.SetGenericBinding(binding.sourceObject, action.role.node);
		}
	}
}
