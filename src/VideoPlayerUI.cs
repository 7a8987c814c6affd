/*
 * A menu that plays a named clip. When the clip reaches its end, it stops the player, hides itself
 * and calls the action given to PrepareClip.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;

public class VideoPlayerUI : BaseMenu
{
    public VideoPlayer VideoPlayerRef;
    public VideoClip[] Clips;

    private Action m_OnComplete;

    void Start()
    {
        VideoPlayerRef.loopPointReached += _clipEnded;
    }

    public void PrepareClip(string videoName, Action onComplete)
    {
        m_OnComplete = onComplete;
        foreach (VideoClip clip in Clips)
        {
            // With no matching name the previous clip stays; if names repeat, the last match wins.
            if (clip.name == videoName)
            {
                VideoPlayerRef.clip = clip;
            }
        }
    }

    public override void Show(Dictionary<String, object> payload, Action onComplete)
    {
        base.Show(payload, onComplete);
        VideoPlayerRef.Play();
    }

    void _clipEnded(VideoPlayer source)
    {
        source.Stop();
        Hide(null, true);
        // Cleared before the call, so a callback that prepares the next clip keeps its new action.
        Action onComplete = m_OnComplete;
        m_OnComplete = null;
        if (onComplete != null)
        {
            onComplete();
        }
    }
}
