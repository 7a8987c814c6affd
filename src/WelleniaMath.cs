/*
 * Numeric helpers: a closed-form damped spring step and a cubic Bezier point. The spring builds a
 * 2x2 matrix, chosen by damping ratio, that maps offset and velocity to their values after dt, and
 * applies it around the target.
 */
using UnityEngine;

public static class WelleniaMath
{
    // Exact step of a damped spring (after Ryan Juckett): moves pos and vel towards target over dt.
    // frequency is the angular frequency (rad/s), damping the damping ratio (1 = critical).
    public static void calcDampedSimpleHarmonicMotion(ref float pos, ref float vel, float target, float dt, float frequency, float damping)
    {
        const float epsilon = 0.0001f;
        // Negative damping counts as zero and falls into the under-damped branch as an undamped
        // oscillation.
        if (damping < 0f)
        {
            damping = 0f;
        }
        // A near-zero frequency leaves pos and vel unchanged.
        if (frequency < epsilon)
        {
            return;
        }
        float pp, pv, vp, vv;
        // Ratios within epsilon of 1 take the critical branch, avoiding the division by a
        // near-zero zb or alpha.
        if (damping > 1f + epsilon)
        {
            // over-damped
            float za = -frequency * damping;
            float zb = frequency * Mathf.Sqrt(damping * damping - 1f);
            float z1 = za - zb;
            float z2 = za + zb;
            float e1 = Mathf.Exp(z1 * dt) / (2f * zb);
            float e2 = Mathf.Exp(z2 * dt) / (2f * zb);
            pp = e1 * z2 - e2 * z1;
            pv = e2 - e1;
            vp = (e1 - e2) * z1 * z2;
            vv = e2 * z2 - e1 * z1;
        }
        else if (damping < 1f - epsilon)
        {
            // under-damped
            float omegaZeta = frequency * damping;
            float alpha = frequency * Mathf.Sqrt(1f - damping * damping);
            float expTerm = Mathf.Exp(-omegaZeta * dt);
            float expSin = expTerm * Mathf.Sin(alpha * dt);
            float expCos = expTerm * Mathf.Cos(alpha * dt);
            float expOmegaZetaSinOverAlpha = expSin * omegaZeta / alpha;
            pp = expCos + expOmegaZetaSinOverAlpha;
            pv = expSin / alpha;
            vp = -expSin * alpha - omegaZeta * expOmegaZetaSinOverAlpha;
            vv = expCos - expOmegaZetaSinOverAlpha;
        }
        else
        {
            // critically damped
            float expTerm = Mathf.Exp(-frequency * dt);
            float timeExp = dt * expTerm;
            float timeExpFreq = timeExp * frequency;
            pp = timeExpFreq + expTerm;
            pv = timeExp;
            vp = -frequency * timeExpFreq;
            vv = expTerm - timeExpFreq;
        }
        // Example, critically damped with frequency 1, dt 1, offset 1 and velocity 0: pp ≈ 0.736
        // and vp ≈ -0.368, so the offset becomes 0.736, moving at -0.368.
        float x0 = pos - target;
        float v0 = vel;
        pos = x0 * pp + v0 * pv + target;
        vel = x0 * vp + v0 * vv;
    }

    // Cubic Bezier from p0 (control c0) to p1 (control c1) at t in [0, 1].
    public static void bezierInterp(ref Vector3 p0, ref Vector3 c0, ref Vector3 p1, ref Vector3 c1, float t, ref Vector3 result)
    {
        float u = 1f - t;
        // The Bernstein weights sum to 1: t 0 gives p0, t 1 gives p1, and t 0.5 weighs each end
        // 1/8 and each control 3/8.
        result = p0 * (u * u * u) + c0 * (3f * u * u * t) + c1 * (3f * u * t * t) + p1 * (t * t * t);
    }
}
