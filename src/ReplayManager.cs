/*
 * Records scene state into a fixed-size ring buffer and plays it back with interpolation. Prepare
 * collects every IRecordableObject component in the scene and gives each a contiguous block of
 * float rows, one per scalar and three or four per vector or quaternion. While recording,
 * FixedUpdate samples every object into the current column once every FixedUpdateSkip + 1 physics
 * steps, overwriting the oldest column once MaxKeyframes exist. During playback LateUpdate
 * advances a fractional playhead counted in keyframes from the oldest kept one, and _interpObjects
 * maps it to two buffer columns and blends them back into the objects. Starting and stopping
 * notify every recordable through will and did hooks.
 */
using System.Collections.Generic;
using UnityEngine;

public class ReplayManager : MonoBehaviour
{
	private enum RecState
	{
		None,
		Recording,
		Playing
	}

	[Header("Recording Properties")]
	public int FixedUpdateSkip = 1;
	/// <summary>
	/// Number of buffer columns; with 0.02 s fixed steps and FixedUpdateSkip 1 this holds 8192 ×
	/// 0.04 s, about 328 s.
	/// </summary>
	public int MaxKeyframes = 8192;
	
	private List<RecordableObjectReference> m_Recordables = new List<RecordableObjectReference>();

	// recording properties: sizes, tracklist, objects in scene
	private int m_KeyframeCount = 0;
	/// <summary>
	/// m_KeyframeCount saturates at MaxKeyframes, while m_LastKeyPos is the next column to write
	/// and wraps back to 0.
	/// </summary>
	private int m_LastKeyPos = 0;
	
	// tracks data
	private float[,] m_Tracks;

	private RecState m_State;

	private float m_PlaybackSpeed = 1f;
	private bool m_Paused = false;

	private void Start()
	{
		Prepare();
		m_State = RecState.None;
	}

	/// <summary>
	/// Must run again whenever the recordables or their track lists change, since row offsets and
	/// the buffer size are fixed here; it also discards all recorded data.
	/// </summary>
	public void Prepare()
	{
		m_Recordables.Clear();
		
		// build list of game objects
		var objs = FindObjectsOfType<Transform>();
		var trackID = 0;
		foreach (var o in objs)
		{
			var tds = o.GetComponents<IRecordableObject>();
			foreach (var td in tds)
			{
				var rec = new RecordableObjectReference();
				rec.recordable = td;
				rec.startTrack = trackID;
				rec.trackTypeList = td.GetRecordingTrackTypes();
				// Example: a recordable with a Vector3 and a Quaternion track gets 7 rows starting
				// at the current trackID.
				trackID += _getSize(rec.trackTypeList);
				
				m_Recordables.Add(rec);
			}
		}

		// unrolled memory consumption
		var bytes = trackID * MaxKeyframes * 4;
		var megab = bytes / (1024f*1024f);
		
		Debug.Log("found " + m_Recordables.Count + " recordables for a total of " + trackID + " tracks, rough memory size = " + bytes + " bytes (" + megab + "MB).");
		
		m_Tracks = new float[trackID, MaxKeyframes];
	}
	
	public void StartRecording()
	{
		m_State = RecState.Recording;
		m_LastKeyPos = 0;
		m_KeyframeCount = 0;
		// Cleared so the first FixedUpdate of this recording sends DidStartRecording.
		m_DidSendEvent = false;

		foreach (var rd in m_Recordables)
		{
			rd.recordable.WillStartRecording();
		}
	}

	public void StopRecording()
	{
		m_State = RecState.None;

		foreach (var rd in m_Recordables)
		{
			rd.recordable.WillStopRecording();
		}
		
		foreach (var rd in m_Recordables)
		{
			rd.recordable.DidStopRecording();
		}
	}
	
	public void StartPlaying()
	{
		m_State = RecState.Playing;
		m_Paused = false;
		m_PlaybackSpeed = 1f;
		// Playback restarts at the oldest kept keyframe, and the cleared flag lets the first
		// LateUpdate send PlaybackDidStart.
		m_PlayheadFrame = 0f;
		m_DidSendEvent = false;
		
		foreach (var rd in m_Recordables)
		{
			rd.recordable.PlaybackWillStart();
		}
	}

	public void StopPlaying()
	{
		m_State = RecState.None;
		
		foreach (var rd in m_Recordables)
		{
			rd.recordable.PlaybackWillStop();
		}
		
		foreach (var rd in m_Recordables)
		{
			rd.recordable.PlaybackDidStop();
		}
	}

	public void SetPlaybackTime(float seconds, bool forceUpdate)
	{		
		// Seconds per keyframe; with 0.02 s steps and skip 1, 3 s maps to keyframe 75, clamped to
		// the last one.
		var frameTime = Time.fixedDeltaTime * (FixedUpdateSkip + 1);
		m_PlayheadFrame = Mathf.Clamp(seconds / frameTime, 0, m_KeyframeCount-1);
		if (forceUpdate)
		{
			_interpObjects();
		}
	}

	public float DurationInSeconds
	{
		get
		{
			var frameTime = Time.fixedDeltaTime * (FixedUpdateSkip + 1);
			// Spans first to last keyframe, hence one less than the count.
			return (m_KeyframeCount - 1) * frameTime;
		}
	}

	public float PlaybackFrame
	{
		get => m_PlayheadFrame;
		set
		{
			m_PlayheadFrame = Mathf.Clamp(value, 0, m_KeyframeCount - 1);
			_interpObjects();
		}
	}

	public float PlaybackPercentage
	{
		// 0 is the oldest kept keyframe and 1 the newest.
		get => m_PlayheadFrame / (m_KeyframeCount - 1);
		set
		{
			m_PlayheadFrame = (m_KeyframeCount  -1) * Mathf.Clamp01(value);
			_interpObjects();
		}
	}

	public float PlaybackSpeed
	{
		get => m_PlaybackSpeed;
		set => m_PlaybackSpeed = value;
	}

	public bool Paused
	{
		get => m_Paused;
		set => m_Paused = value;
	}

	private int m_RecSkip;
	public void FixedUpdate()
	{
		if (m_State == RecState.Recording)
		{
			// atually record
			if (m_RecSkip == 0)
			{
				for (int i = 0; i < m_Recordables.Count; i++)
				{
					_recordObject(m_Recordables[i]);
				}

				m_LastKeyPos++;
				m_KeyframeCount = Mathf.Min(m_KeyframeCount + 1, MaxKeyframes);
				if (m_LastKeyPos >= MaxKeyframes)
				{
					m_LastKeyPos = 0;
				}
			}

			m_RecSkip++;
			if (m_RecSkip > FixedUpdateSkip)
			{
				m_RecSkip = 0;
			}

			// Sent only after the first sample has been stored.
			if (!m_DidSendEvent)
			{
				m_DidSendEvent = true;
				foreach (var rd in m_Recordables)
				{
					rd.recordable.DidStartRecording();
				}
			}
		}
	}

	private float m_PlayheadFrame = 0f;
	private bool m_DidSendEvent = false;

	public void LateUpdate()
	{
		if (m_State == RecState.Playing && !m_Paused)
		{
			var frameTime = Time.fixedDeltaTime * (FixedUpdateSkip + 1);
			// Uses unscaled time so playback ignores Time.timeScale; at speed 3, a 0.016 s frame
			// and 0.04 s keyframes the playhead moves 1.2 keyframes.
			var incr = Time.unscaledDeltaTime * m_PlaybackSpeed / frameTime;
			
			m_PlayheadFrame += incr;
			m_PlayheadFrame = Mathf.Clamp(m_PlayheadFrame, 0, m_KeyframeCount - 1f);

			_interpObjects();
			
			if (!m_DidSendEvent)
			{
				m_DidSendEvent = true;
				foreach (var rd in m_Recordables)
				{
					rd.recordable.PlaybackDidStart();
				}
			}
		}
	}

	private void _interpObjects()
	{
		if (m_KeyframeCount == 0)
		{
			return;
		}
		// Offsets from the oldest kept column into the ring; with a full 8192 buffer and
		// m_LastKeyPos 100, playhead 8100.5 gives columns 8200 and 8201, wrapped below to 8 and 9
		// with interp 0.5.
		var frameA = _findFirstFrame() + (int) m_PlayheadFrame;
		var frameB = frameA + 1;
		
		// At the last possible keyframe there is no later column, so both ends use the same one.
		if (m_PlayheadFrame >= MaxKeyframes-1)
		{
			frameB = frameA;
		}

		// One wrap is enough because the first column is below MaxKeyframes and the playhead is
		// clamped below it too.
		if (frameA >= MaxKeyframes)
		{
			frameA -= MaxKeyframes;
			frameB -= MaxKeyframes;
		}
		else if (frameB >= MaxKeyframes)
		{
			frameB -= MaxKeyframes;
		}

		var interp = m_PlayheadFrame - Mathf.Floor(m_PlayheadFrame);
		
		for (int i = 0; i < m_Recordables.Count; i++)
		{
			_playbackObject(m_Recordables[i], frameA, frameB, interp);
		}
	}
	
	/// <summary>
	/// Links a recordable to its first row in m_Tracks and to the track types fixed at Prepare.
	/// </summary>
	private class RecordableObjectReference
	{
		public IRecordableObject recordable;
		public int startTrack;
		public List<RecordingTrackType> trackTypeList;
	}
	
	private void _recordObject(RecordableObjectReference recObj)
	{
		var i = recObj.startTrack;
		// i is the row offset and grows by the size of each track type, while t is the track's
		// index in the object's own list, which is what the getters receive.
		for (int t = 0; t < recObj.trackTypeList.Count; i += _getSize(recObj.trackTypeList[t]), t++)
		{
			RecordingTrackType rtt = recObj.trackTypeList[t];
			switch (rtt)
			{
				case RecordingTrackType.Booltrack:
					var b = recObj.recordable.GetBoolValueForTrack(t);
					_insertVal(i, b ? 1f : 0f);
					break;
				case RecordingTrackType.FloatTrack:
					var ft = recObj.recordable.GetFloatValueForTrack(t);
					_insertVal(i, ft);
					break;
				case RecordingTrackType.IntegerTrack:
					var it = recObj.recordable.GetIntValueForTrack(t);
					_insertVal(i, it);
					break;
				case RecordingTrackType.QuaternionTrack:
					var q = recObj.recordable.GetQuaternionValueForTrack(t);
					_insertVal(i+0, q.x);
					_insertVal(i+1, q.y);
					_insertVal(i+2, q.z);
					_insertVal(i+3, q.w);
					break;
				case RecordingTrackType.Vector3Track:
					var v3 = recObj.recordable.GetVector3ValueForTrack(t);
					_insertVal(i+0, v3.x);
					_insertVal(i+1, v3.y);
					_insertVal(i+2, v3.z);
					break;
			}
		}
	}

	private void _playbackObject(RecordableObjectReference recObj, int frameA, int frameB, float interp)
	{
		var i = recObj.startTrack;
		for (int t = 0; t < recObj.trackTypeList.Count; i += _getSize(recObj.trackTypeList[t]), t++)
		{
			var ttype = recObj.trackTypeList[t];
			var sz = _getSize(ttype);
			
			Vector4 val = Vector4.zero;
			for (int j = 0; j < sz; j++)
			{
				// Blends each row separately; a bool going from 0 to 1 at interp 0.6 gives 0.6,
				// which the threshold below reads as true.
				val[j] = Mathf.Lerp(m_Tracks[i + j, frameA], m_Tracks[i + j, frameB], interp);
			}

			switch (ttype)
			{
				case RecordingTrackType.Booltrack:
					recObj.recordable.SetPlaybackBoolForTrack(val[0] > 0.5f, t);
					break;
				case RecordingTrackType.IntegerTrack:
					recObj.recordable.SetPlaybackIntForTrack(Mathf.RoundToInt(val[0]), t);
					break;
				case RecordingTrackType.FloatTrack:
					recObj.recordable.SetPlaybackFloatForTrack(val[0], t);
					break;
				case RecordingTrackType.Vector3Track:
					recObj.recordable.SetPlaybackVector3ForTrack(new Vector3(val[0], val[1], val[2]), t);
					break;
				case RecordingTrackType.QuaternionTrack:
					// Quaternions are rebuilt from the raw rows and blended with Quaternion.Lerp,
					// which normalizes the result, instead of using the per-row values.
					var qa = new Quaternion(m_Tracks[i + 0, frameA], m_Tracks[i + 1, frameA], m_Tracks[i + 2, frameA], m_Tracks[i + 3, frameA]);
					var qb = new Quaternion(m_Tracks[i + 0, frameB], m_Tracks[i + 1, frameB], m_Tracks[i + 2, frameB], m_Tracks[i + 3, frameB]);
					recObj.recordable.SetPlaybackQuaternionForTrack(Quaternion.Lerp(qa, qb, interp), t);
					break;
			}
		}
	}
	
	private void _insertVal(int trackID, float v)
	{
		m_Tracks[trackID, m_LastKeyPos] = v;
	}

	private int _getSize(List<RecordingTrackType> list)
	{
		int size = 0;
		foreach (var rtt in list)
		{
			size += _getSize(rtt);
		}

		return size;
	}
	
	private int _getSize(RecordingTrackType rtt)
	{
		switch (rtt)
		{
			case RecordingTrackType.FloatTrack:
			case RecordingTrackType.IntegerTrack:
			case RecordingTrackType.Booltrack:
				return 1;
			case RecordingTrackType.Vector3Track:
				return 3;
			case RecordingTrackType.QuaternionTrack:
				return 4;
		}

		// Track types not listed take one row.
		return 1;
	}

	/// <summary>
	/// Column of the oldest kept keyframe: 0 until the buffer has filled once.
	/// </summary>
	private int _findFirstFrame()
	{
		if (m_KeyframeCount < MaxKeyframes)
		{
			return 0;
		}

		// the next frame to write is the oldest kept
		return m_LastKeyPos;
	}
}
