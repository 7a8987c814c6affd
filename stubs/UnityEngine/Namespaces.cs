// Stand-in for the Unity engine: namespaces the scripts name in `using` but take nothing from.
namespace UnityEngine.Assertions
{
    internal static class AssertionsNamespace { }
}

namespace UnityEngine.U2D
{
    internal static class U2DNamespace { }
}
