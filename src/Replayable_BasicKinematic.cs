/*
 * Makes a game object's local transform replayable: it declares one Vector3 track filled from
 * localPosition and one Quaternion track filled from localRotation, and writes the blended values
 * straight back during playback. Both values are relative to the parent transform. The scalar
 * getters and setters and the notification hooks do nothing, and the track index is ignored
 * because each type occurs once.
 */
using System.Collections.Generic;
using UnityEngine;

public class Replayable_BasicKinematic : MonoBehaviour, IRecordableObject
{
	// Use this for initialization
	void Start ()
	{
	}

	// Update is called once per frame
	void Update ()
	{
		
	}

	#region IRecordableObject

	public void DidStartRecording()
	{
		// nop
	}

	public void DidStopRecording()
	{
		// nop
	}

	public bool GetBoolValueForTrack(int t)
	{
		return false;
	}

	public float GetFloatValueForTrack(int t)
	{
		return 0;
	}

	public int GetIntValueForTrack(int t)
	{
		return 0;
	}

	public Quaternion GetQuaternionValueForTrack(int t)
	{
		return transform.localRotation;
	}

	public List<RecordingTrackType> GetRecordingTrackTypes()
	{
		// The order here sets the row layout in the replay buffer: three position rows, then four
		// rotation rows.
		var list = new List<RecordingTrackType>();
		list.Add(RecordingTrackType.Vector3Track);
		list.Add(RecordingTrackType.QuaternionTrack);
		return list;
	}

	public Vector3 GetVector3ValueForTrack(int t)
	{
		return transform.localPosition;
	}

	public void PlaybackDidStart()
	{
		// nop
	}

	public void PlaybackDidStop()
	{
		// nop
	}

	public void PlaybackWillStart()
	{
		// nop
	}

	public void PlaybackWillStop()
	{
		// nop
	}

	public void SetPlaybackBoolForTrack(bool v, int track)
	{
		// nop
	}

	public void SetPlaybackFloatForTrack(float v, int track)
	{
		// nop
	}

	public void SetPlaybackIntForTrack(int v, int track)
	{
		// nop
	}

	public void SetPlaybackQuaternionForTrack(Quaternion q, int track)
	{
		transform.localRotation = q;
	}

	public void SetPlaybackVector3ForTrack(Vector3 v, int track)
	{
		transform.localPosition = v;
	}

	public void WillStartRecording()
	{
		// nop
	}

	public void WillStopRecording()
	{
		// nop
	}

	#endregion
}
