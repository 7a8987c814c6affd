/*
 * Contract for objects taken into a recording: they list their track types, get callbacks before
 * and after recording and playback start and stop, give one value per track while recording, and
 * take one value per track during playback through the typed getters and setters.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IRecordableObject
{
    List<RecordingTrackType> GetRecordingTrackTypes();

    void WillStartRecording();
    void DidStartRecording();
    void WillStopRecording();
    void DidStopRecording();

    void PlaybackWillStart();
    void PlaybackDidStart();
    void PlaybackWillStop();
    void PlaybackDidStop();

    bool GetBoolValueForTrack(int t);
    float GetFloatValueForTrack(int t);
    int GetIntValueForTrack(int t);
    Vector3 GetVector3ValueForTrack(int t);
    Quaternion GetQuaternionValueForTrack(int t);

    void SetPlaybackBoolForTrack(bool v, int track);
    void SetPlaybackFloatForTrack(float v, int track);
    void SetPlaybackIntForTrack(int v, int track);
    void SetPlaybackVector3ForTrack(Vector3 v, int track);
    void SetPlaybackQuaternionForTrack(Quaternion q, int track);
}
