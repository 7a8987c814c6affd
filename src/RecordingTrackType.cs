/// <summary>
/// Value kinds of recording tracks, matching the five typed track accessors.
/// </summary>
public enum RecordingTrackType
{
    Booltrack,
    FloatTrack,
    IntegerTrack,
    Vector3Track,
    QuaternionTrack
}
