// Stand-in for the Unity namespaces UnityEngine.SceneManagement, UnityEngine.Events and UnityEngine.Assertions, which the
// game's scripts name in `using` only; each holds one internal placeholder so that the namespace exists.
namespace UnityEngine.SceneManagement
{
    internal static class NamespacePlaceholder { }
}

namespace UnityEngine.Events
{
    internal static class NamespacePlaceholder { }
}

namespace UnityEngine.Assertions
{
    internal static class NamespacePlaceholder { }
}
