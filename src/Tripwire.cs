/*
 * Sphere-casts forward from RayRoot each physics step and reports changes in whether anything on
 * RayMask was hit, through OnTripStatusChanged and an optional ProgrammaticSignalSource on the
 * same object. VisualRayRoot's z scale shows the ray's length.
 */
using UnityEngine;

public class Tripwire : IGameStateReactor
{
    public delegate void RayChangeEvent(Tripwire wire, bool isTripped, Collider hitCol);

    public Transform RayRoot;
    public LayerMask RayMask;
    public float RayRadius = 0.2f;
    public float RayMaxLength = 2f;
    public Transform VisualRayRoot;
    public RayChangeEvent OnTripStatusChanged;

    private ProgrammaticSignalSource m_SigSrc;
    private bool m_HadHit;

    public bool IsTripped
    {
        get
        {
            return m_HadHit;
        }
    }

    // Use this for initialization
    void Start ()
    {
        m_SigSrc = GetComponent<ProgrammaticSignalSource>();	
	}
	
	void FixedUpdate ()
    {
        RaycastHit hit;
        // Shoot ray, forward from the RayRoot
        bool hasHit = Physics.SphereCast(new Ray(RayRoot.position, RayRoot.forward), RayRadius, out hit, 
                                     RayMaxLength, RayMask);
        // Listeners are told only about changes, not every step. When the wire clears, hit holds
        // no collider, so they receive null.
        if (m_HadHit != hasHit)
        {
            if (OnTripStatusChanged != null)
            {
                OnTripStatusChanged(this, hasHit, hit.collider);
            }
            if (m_SigSrc != null)
            {
                m_SigSrc.SignalOn = hasHit;
            }

            m_HadHit = hasHit;
        }

        // Apply visual rays too
        float l = hasHit ? hit.distance : RayMaxLength;
        // A hit at 0.8 sets the z scale to 0.8; with no hit the scale is RayMaxLength.
        VisualRayRoot.localScale = new Vector3(1f, 1f, l);
    }

    /// <summary>
    /// Clears the state without notifying listeners, so anything still in the ray reports a fresh
    /// trip on the next step.
    /// </summary>
    public override void OnStateInitLate(GameState state)
    {
        base.OnStateInitLate(state);

        // Reset state
        m_HadHit = false;
        if (m_SigSrc != null)
        {
            m_SigSrc.SignalOn = false;
        }
    }

}
