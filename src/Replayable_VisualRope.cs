/*
 * Records and replays a rope's point positions with one Vector3 track per point, so a track index
 * is also a point index. The track count comes from the rope's point count at the moment the
 * replay manager builds its track list. Before playback it saves and turns off the rope's
 * automatic simulation so replayed positions are not overwritten, and it restores the saved
 * setting once playback has stopped.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(VisualRope))]
public class Replayable_VisualRope : MonoBehaviour, IRecordableObject
{
	private VisualRope m_Rope;

	private void Awake()
	{
		m_Rope = GetComponent<VisualRope>();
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
		return true;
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
		return Quaternion.identity;
	}

	public List<RecordingTrackType> GetRecordingTrackTypes()
	{
		var list = new List<RecordingTrackType>();
		for (var i = 0; i < m_Rope.PointCount; i++)
		{
			list.Add(RecordingTrackType.Vector3Track);
		}

		return list;
	}

	public Vector3 GetVector3ValueForTrack(int t)
	{
		return m_Rope.GetPointAt(t).pos;
	}

	/// <summary>
	/// Holds the AutoSimulate value from PlaybackWillStart until PlaybackDidStop.
	/// </summary>
	private bool m_WasAutoUpdate = true;
	
	public void PlaybackDidStart()
	{
		// nop
	}

	public void PlaybackDidStop()
	{
		m_Rope.AutoSimulate = m_WasAutoUpdate;
	}

	public void PlaybackWillStart()
	{
		m_WasAutoUpdate = m_Rope.AutoSimulate;
		m_Rope.AutoSimulate = false;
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
		// nop
	}

	public void SetPlaybackVector3ForTrack(Vector3 v, int track)
	{
		// Reads the point, changes only its position and writes it back through UpdatePointAt.
		var pm = m_Rope.GetPointAt(track);
		pm.pos = v;
		m_Rope.UpdatePointAt(track, pm);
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
