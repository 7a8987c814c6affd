// Stand-in for Unity's Post Processing package: a volume that keeps its blend weight (nothing is rendered).
namespace UnityEngine.Rendering.PostProcessing
{
    public class PostProcessVolume : MonoBehaviour
    {
        public float weight = 1f;
    }
}
