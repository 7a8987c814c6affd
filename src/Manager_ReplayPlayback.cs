/*
 * Drives the replay screen. On entering the Replay game state it resets the export range, shows
 * the menu, starts playback on the replay manager and forces Time.timeScale to 1, then restores
 * the cached scale when the state is left. Button handlers become speed, pause and seek changes on
 * the replay manager, while Update mirrors the playhead into the menu slider. The export range is
 * kept as two fractions of the replay length that also place a highlighted UI rectangle. Export is
 * a coroutine that steps the replay frame by frame across that range, feeds each rendered frame
 * into an MP4 recording and then moves the file into a desktop folder.
 */
using System;
using System.Collections;
using System.IO;
using NatCorderU.Core;
using UnityEngine;
using UnityEngine.UI;

public class Manager_ReplayPlayback : IGameStateReactor
{
	public ReplayManager ReplayRef;
	public ReplayMenu ReplayMenuRef;
	public GameObject ReplayWatermarkRef;
	public RectTransform ExportAreaRect;
	
	private const float ExportEndDefault = 1f;
	/// <summary>
	/// m_ExportStart and m_ExportEnd are fractions from 0 to 1 of the replay, on the same scale as
	/// PlaybackPercentage.
	/// </summary>
	private float m_ExportStart;
	private float m_ExportEnd = ExportEndDefault;

	private float m_CachedTimeScale = 1.0f;
	private bool m_IsLive = false;

	private static string ReplayFolder = "Pro Gymnast Videos";
	/// <summary>
	/// Creates the folder on the desktop when it does not exist yet, so callers can write into the
	/// returned path directly.
	/// </summary>
	public static string ReplayFolderPath
	{
		get
		{
			var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop),ReplayFolder);
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}
			return path;
		}
	}

	public override void OnStateChange(GameState state)
	{
		base.OnStateChange(state);
		if (state == GameState.Replay)
		{
			m_IsLive = true;
			m_ExportStart = 0;
			m_ExportEnd = ExportEndDefault;
			_updateExportRange();
			
			ReplayMenuRef.Show();
			
			_startPlayback();
			
			// The previous time scale is cached so that leaving the replay can put it back.
			m_CachedTimeScale = Time.timeScale;
			Time.timeScale = 1f;
			
			ReplayWatermarkRef.SetActive(true);
		}
		else
		{
			if (m_IsLive)
			{
				// live status only changes when coming out of replay...
				m_IsLive = false;
				Time.timeScale = m_CachedTimeScale;
				
				_stopPlayback();
			}
			
			ReplayWatermarkRef.SetActive(false);
		}
	}

	public override void OnStateInitLate(GameState state)
	{
		base.OnStateInitLate(state);
	}

	public override void ResetState(GameState state)
	{
		base.ResetState(state);
		if (state == GameState.Replay)
		{
			_startPlayback();
		}
	}
	
	// Update is called once per frame
	void Update()
	{
		if (!ReplayRef.Paused)
		{
			// The flag stops the slider's change callback from pausing and seeking the replay when
			// the value is set from code.
			m_IgnoreSliderChange = true;
			ReplayMenuRef.PlaybackSlider.value = ReplayRef.PlaybackPercentage;
			m_IgnoreSliderChange = false;
		}
	}

	public void OnExitPressed()
	{
		ReplayMenuRef.Hide(null, true);
		GameModeManager.Instance.SetState(GameState.Game);
	}
	
	public void OnExportPressed()
	{
		StartCoroutine(_exportSequence());
	}

	public void OnJumpToStartPressed()
	{
		OnPlaybackActionPressed(PlaybackAction.JumpToStart);
	}

	public void OnRewindPressed()
	{
		OnPlaybackActionPressed(PlaybackAction.Rewind);
	}

	public void OnPlayPressed()
	{
		OnPlaybackActionPressed(PlaybackAction.Play);
	}

	public void OnPausePressed()
	{
		OnPlaybackActionPressed(PlaybackAction.Pause);
	}

	public void OnFastForwardPressed()
	{
		OnPlaybackActionPressed(PlaybackAction.FastForward);
	}

	public void OnJumpToEndPressed()
	{
		OnPlaybackActionPressed(PlaybackAction.JumpToEnd);
	}

	public enum PlaybackAction
	{
		JumpToStart,
		Rewind,
		Play,
		Pause,
		FastForward,
		JumpToEnd
	}


	public void OnPlaybackActionPressed(PlaybackAction action)
	{
		switch (action)
		{
			case PlaybackAction.JumpToStart:
				// A first press jumps to the export start, and a press when already at or before
				// it goes to the very beginning: with start 0.3, playhead 0.5 goes to 0.3, then
				// 0.3 goes to 0.
				if (ReplayRef.PlaybackPercentage > m_ExportStart)
				{
					ReplayRef.PlaybackPercentage = m_ExportStart;
				}
				else
				{
					ReplayRef.PlaybackPercentage = 0;
				}
				ReplayRef.Paused = true;
				break;
			case PlaybackAction.Rewind:
				// Rewind and fast forward run at three times normal speed, negative for backwards.
				ReplayRef.PlaybackSpeed = -3;
				ReplayRef.Paused = false;
				break;
			case PlaybackAction.Play:
				ReplayRef.PlaybackSpeed = 1;
				ReplayRef.Paused = false;
				break;
			case PlaybackAction.Pause:
				ReplayRef.Paused = true;
				break;
			case PlaybackAction.FastForward:
				ReplayRef.PlaybackSpeed = 3;
				ReplayRef.Paused = false;
				break;
			case PlaybackAction.JumpToEnd:
				// Mirrors JumpToStart: first to the export end, then to 1.
				if (ReplayRef.PlaybackPercentage < m_ExportEnd)
				{
					ReplayRef.PlaybackPercentage = m_ExportEnd;
				}
				else
				{
					ReplayRef.PlaybackPercentage = 1;
				}
				ReplayRef.Paused = true;
				break;
		}
	}

	public void MarkStartPressed()
	{
		m_ExportStart = ReplayRef.PlaybackPercentage;
		// If the new start passes the end, the end is pushed 0.1 later and clamped to 1: start
		// 0.95 with end 0.9 gives end 1.
		if (m_ExportStart > m_ExportEnd)
		{
			m_ExportEnd = Mathf.Clamp01(m_ExportStart + 0.1f);
		}

		_updateExportRange();
	}
	
	public void MarkEndPressed()
	{
		m_ExportEnd = ReplayRef.PlaybackPercentage;
		// Likewise an end before the start pulls the start 0.1 earlier, clamped to 0: end 0.05
		// with start 0.3 gives start 0.
		if (m_ExportEnd < m_ExportStart)
		{
			m_ExportStart = Mathf.Clamp01(m_ExportEnd - 0.1f);
		}
		_updateExportRange();
	}
	
	private bool m_IgnoreSliderChange = false;
	public void PlaybackSliderMoved(float v)
	{
		if (!m_IgnoreSliderChange)
		{
			// A user drag pauses playback so the playhead stays where the slider is left.
			ReplayRef.Paused = true;
			ReplayRef.PlaybackPercentage = v;
		}
	}
	
	private void _startPlayback()
	{
		ReplayRef.StartPlaying();
	}
	
	
	private void _stopPlayback()
	{
		ReplayRef.StopPlaying();
	}

	private void _updateExportRange()
	{
		// The anchors stretch the highlight across its parent's width between the two fractions
		// while spanning its full height.
		ExportAreaRect.anchorMin = new Vector2(m_ExportStart, 0);
		ExportAreaRect.anchorMax = new Vector2(m_ExportEnd, 1);
	}
	
	private IEnumerator _exportSequence()
	{
		ReplayMenuRef.ExportStarted();
		
		// Any recording already running is stopped before the export recording starts.
		var wasRecording = NatCorder.IsRecording;
		if (wasRecording)
		{
			NatCorder.StopRecording();
		}
		
		var framerate = 30;
		var frameTime = 1f / (float)framerate;

		// Seeks to the export start with an immediate pose update, then waits two frames so the
		// seeked pose is rendered before capture begins.
		ReplayRef.SetPlaybackTime(m_ExportStart * ReplayRef.DurationInSeconds, true);
		
		yield return null;
		yield return null;

		var videoFormat = new VideoFormat(1920, 1080, 30, 1024*1024*10, 3);
		NatCorder.StartRecording(Container.MP4, videoFormat, AudioFormat.None, _gotRecording);

		long timeStamp = 0L;
		// One frame step of 1/30 s at nanosecond scale (33,333,333 × 30 ≈ 10^9), matching the 30
		// fps format.
		long frameTimeStep = 33333333L;

		var timeSlice = m_ExportStart * ReplayRef.DurationInSeconds;
		var endDur = m_ExportEnd * ReplayRef.DurationInSeconds;
		
		// The loop includes the end time; while the recorder is not yet recording the time does
		// not advance, so no replay frames are skipped.
		while (timeSlice <= endDur)
		{
			yield return new WaitForEndOfFrame();
			if (NatCorder.IsRecording)
			{
				timeSlice += frameTime;
				var frame = NatCorder.AcquireFrame();
				// Each frame is copied from the menu's game render texture, then the replay moves
				// on by one 1/30 s step for the next capture.
				Graphics.Blit(ReplayMenuRef.GameRTT, frame);
				NatCorder.CommitFrame(frame, timeStamp);
				timeStamp += frameTimeStep;

				ReplayRef.SetPlaybackTime(timeSlice, true);
			}
			else
			{
				Debug.Log("Not recording...");
			}
		}
		NatCorder.StopRecording();
	}
	
	/// <summary>
	/// Called by the recorder with the finished file's path; the file is moved into the desktop
	/// replay folder under the same name before the menu is told the export ended.
	/// </summary>
	private void _gotRecording(string path)
	{
		var filename = System.IO.Path.GetFileName(path);
		var newPath = System.IO.Path.Combine(ReplayFolderPath, filename);
		System.IO.File.Move(path, newPath);

		Debug.Log("got recording at path:" + newPath);
		ReplayMenuRef.ExportEnded();
	}

}
