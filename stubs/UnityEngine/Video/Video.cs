// Stand-in for the engine's video player: a clip is a name and a length, playing runs its time with the frame loop (nothing is decoded or drawn).
namespace UnityEngine.Video
{
    public class VideoClip : Object
    {
        public double length { get; }
        public VideoClip(string name, double length) { this.name = name; this.length = length; }
    }

    public class VideoPlayer : MonoBehaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public VideoClip clip;
        public double time;
        bool m_Playing;
        public event EventHandler loopPointReached;

        public void Play() => m_Playing = clip != null;

        public void Stop()
        {
            m_Playing = false;
            time = 0;
        }

        void Update()
        {
            if (!m_Playing)
                return;
            time += Time.unscaledDeltaTime;
            if (time >= clip.length)
                loopPointReached?.Invoke(this);
        }
    }
}
