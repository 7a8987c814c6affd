/*
 * Holds a per-object damage multiplier, shown as a 0–1 slider in the Inspector.
 */
using UnityEngine;

public class ImpactDamageFactor : MonoBehaviour
{
	[Range (0f, 1f)]
	public float DamageFactor = 1f;
}
