/*
 * Toggles the KO and stun effect objects; Awake hides both through ResetNow, which also hides them
 * on later calls.
 */
using UnityEngine;

public class GymnastKOEffect : MonoBehaviour
{
    public GameObject KOEffectRef;
    public GameObject StunEffectRef;

    private void Awake()
    {
        ResetNow();
    }

    public void EnableKOEffect()
    {
        KOEffectRef.SetActive(true);
    }

    public void SetStunEnabled(bool isOn)
    {
        StunEffectRef.SetActive(isOn);
    }

    public void ResetNow()
    {
        KOEffectRef.SetActive(false);
        SetStunEnabled(false);
    }
}
