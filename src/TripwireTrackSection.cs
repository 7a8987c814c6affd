/*
 * Stores a meter value as MeterRef's z scale and reads it back from there.
 */
using UnityEngine;

public class TripwireTrackSection : MonoBehaviour
{

    public Transform MeterRef;

    public void SetMeter(float v)
    {
        MeterRef.localScale = new Vector3(1f, 1f, v);
    }

    public float CurrentMeter
    {
        get
        {
            return MeterRef.localScale.z;
        }
    }

}
