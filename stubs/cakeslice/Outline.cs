// Stand-in for the cakeslice outline effect: a marker component on highlighted renderers (nothing is drawn).
using UnityEngine;

namespace cakeslice
{
    public class Outline : MonoBehaviour
    {
    }
}
