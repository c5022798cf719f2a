/*
 * Audio track with a segment index that decides whether it is muted for an action.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

public class AudioExTrack : AudioTrack
{
	public int segment;
}
