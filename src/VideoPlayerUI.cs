using System;
using System.Collections.Generic;
using UnityEngine;
using Rewired;
using TMPro;

public class VideoPlayerUI : BaseMenu
{
    // no video is decoded: the clip is a blank placeholder of this length
    public float ClipLength = 3f;
    public TextMeshProUGUI ClipNameLabel;
    public int InputPlayer = 0;

    private Player m_InputPlayer;
    private int m_InputSubmit;
    private int m_InputCancel;
    private Action m_OnComplete;
    private float m_TimeLeft;
    private bool m_Playing;

    public void PrepareClip(string videoName, Action onComplete)
    {
        m_OnComplete = onComplete;
        ClipNameLabel.text = videoName;
    }

    public override void Show(Dictionary<String, object> payload, Action onComplete)
    {
        m_TimeLeft = ClipLength;
        m_Playing = true;
        base.Show(payload, onComplete);
    }

    void Start()
    {
        m_InputPlayer = ReInput.players.GetPlayer(InputPlayer);
        m_InputSubmit = ReInput.mapping.GetActionId("UISubmit");
        m_InputCancel = ReInput.mapping.GetActionId("UICancel");
    }

    void Update()
    {
        if (!m_Playing)
        {
            return;
        }
        m_TimeLeft -= Time.unscaledDeltaTime;
        bool skipped = m_InputPlayer.GetButtonDown(m_InputSubmit) || m_InputPlayer.GetButtonDown(m_InputCancel);
        if (m_TimeLeft <= 0f || skipped)
        {
            _finish();
        }
    }

    void _finish()
    {
        m_Playing = false;
        Hide(null, true);
        Action onComplete = m_OnComplete;
        m_OnComplete = null;
        if (onComplete != null)
        {
            onComplete();
        }
    }
}
