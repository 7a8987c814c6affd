/*
 * Samples the wrapped AnimationCurve after folding the input into 0 to 1 by repeating or bouncing,
 * and finds an asset by case-insensitive name.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "curve_asset", menuName = "Gymnast2/CurveAsset", order = 99)]
public class CurveAsset : ScriptableObject
{
    public enum EvaluateMethod
    {
        Loop,
        PingPong
    }

    public AnimationCurve curve;
    public string displayNameKey;

    public float Evaluate(float i, EvaluateMethod method)
    {
        var iMod = i;

        if (method == EvaluateMethod.Loop)
            iMod = Mathf.Repeat(i, 1);
        else if (method == EvaluateMethod.PingPong)
        {
            // A period of 2 gives the bounce: i = 1.5 maps to 2 - 1.5 = 0.5, and i = 2.5 maps to
            // 0.5.
            iMod = Mathf.Repeat(i, 2);
            if (iMod > 1)
                iMod = 2 - iMod;
        }
        return curve.Evaluate(iMod);
    }

    /// <summary>
    /// Returns the first match, or null when no name matches.
    /// </summary>
    public static CurveAsset FindCurve(string name, CurveAsset[] list)
    {
        for (int i = 0; i < list.Length; i++)
        {
            var curve = list[i];

            if (curve.name.ToLowerInvariant() == name.ToLowerInvariant())
            {
                return curve;
            }
        }
        return null;
    }
}
