/*
 * Requires the tripwires at a track's visual endpoints to be tripped in order. m_CurrentNode
 * counts the wires passed in sequence, and the signal turns on when all of them are passed. Each
 * physics step, the meter on each section eases toward full for nodes already passed and toward
 * empty for the rest.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TripwireTrack : IGameStateReactor
{
    [Serializable]
    private class NodeReferences
    {
        public Tripwire tripwire;
        public TripwireTrackSection trackSection;
    }

    public float MeterResponsiveness = 0.2f;

    private Track m_Track;
    private List<NodeReferences> m_Nodes = new List<NodeReferences>();
    private int m_CurrentNode;

    private ProgrammaticSignalSource m_SigSrc;

    void Awake()
    {
        m_Track = GetComponent<Track>();
        m_Track.OnPathChanged = _pathChanged;

        m_SigSrc = GetComponent<ProgrammaticSignalSource>();
    }

    /// <summary>
    /// Rebuilds one node per visual endpoint, and each endpoint is expected to carry a Tripwire.
    /// The section is null past the last section, and the callback assignment replaces any other
    /// listener on each wire.
    /// </summary>
    private void _pathChanged(Track track)
    {
        m_Nodes.Clear();
        // Build up the old-fashioned way, matching visual lines with tripwires
        int epCount = m_Track.VisualEndpointCount;
        int secCount = m_Track.VisualSectionCount;
        for (int i = 0; i < epCount; ++i)
        {
            var nodeRefs = new NodeReferences();
            var epTransform = m_Track.GetVisualEndpointAt(i);
            Transform secTransform = i < secCount ? m_Track.GetVisualSectionAt(i) : null;
            nodeRefs.tripwire = epTransform.GetComponent<Tripwire>();
            nodeRefs.trackSection = secTransform != null ? secTransform.GetComponent<TripwireTrackSection>() : null;
            nodeRefs.tripwire.OnTripStatusChanged = _wireTripped;
            m_Nodes.Add(nodeRefs);
        }
    }

    /// <summary>
    /// Only trip events count. The expected wire advances progress. Tripping the previous wire
    /// again is ignored. Any other wire resets to 0 without counting itself: with progress 3,
    /// tripping wire 0 gives 0, so wire 0 has to be tripped again.
    /// </summary>
    private void _wireTripped(Tripwire wire, bool isTripped, Collider col)
    {
        if (isTripped)
        {
            int trippedIndex = -1;
            for (int i = 0; i < m_Nodes.Count; i++)
            {
                if (m_Nodes[i].tripwire == wire)
                {
                    trippedIndex = i;
                    break;
                }
            }
            if (trippedIndex >= 0)
            {
                if (trippedIndex == m_CurrentNode)
                {
                    m_CurrentNode++;
                    if (m_CurrentNode == m_Nodes.Count)
                    {
                        // The signal stays on until a reset or a wrong trip.
                        Debug.Log("TripwireTrack Fully Triggered!");
                        if (m_SigSrc != null)
                        {
                            m_SigSrc.SignalOn = true;
                        }
                    }

                }
                else if (trippedIndex > m_CurrentNode || trippedIndex < m_CurrentNode - 1)
                {
                    m_CurrentNode = 0;
                    if (m_SigSrc != null)
                    {
                        m_SigSrc.SignalOn = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Meters are not cleared here; _updateMeters eases them back toward 0.
    /// </summary>
    public void ResetNow()
    {
        m_CurrentNode = 0;
        if (m_SigSrc != null)
        {
            m_SigSrc.SignalOn = false;
        }
    }

    void FixedUpdate()
    {
        _updateMeters();
    }

    public int CurrentNode
    {
        get
        {
            return m_CurrentNode;
        }
    }
    public int NodeCount
    {
        get
        {
            return m_Nodes.Count;
        }
    }

    public float Progress
    {
        get
        {
            // With no nodes this is 0/0, which gives NaN.
            return (float)m_CurrentNode / m_Nodes.Count;
        }
    }

    private void _updateMeters()
    {
        for (int i = 0; i < m_Nodes.Count; ++i)
        {
            // evaluate meter
            float isActive = i < m_CurrentNode ? 1 : 0;
            var node = m_Nodes[i];
            if (node.trackSection != null)
            {
                // Each step moves the meter a fixed fraction toward its target. With 0.2 and a
                // target of 1, the meter goes 0, 0.2, 0.36, 0.488 and so on.
                node.trackSection.SetMeter(Mathf.Lerp(node.trackSection.CurrentMeter, isActive, MeterResponsiveness));
            }
        }
    }

    private void _resetMeters()
    {
        for (int i = 0; i < m_Nodes.Count; ++i)
        {
            // reset meter
            var node = m_Nodes[i];
            if (node.trackSection != null)
            {
                node.trackSection.SetMeter(0);
            }
        }
    }

    /// <summary>
    /// This method itself resets only the meters, not m_CurrentNode.
    /// </summary>
    public override void OnStateChange(GameState state)
    {
        base.OnStateChange(state);
        _resetMeters();
    }

    public override void ResetState(GameState state)
    {
        base.ResetState(state);
        _resetMeters();
    }
}
