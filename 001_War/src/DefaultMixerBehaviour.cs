/*
 * The mixer of every battle track: the clips do their own work, so the mixer adds nothing.
 */
using UnityEngine.Playables;

[System.Serializable]
public class DefaultMixerBehaviour : PlayableBehaviour
{
}
