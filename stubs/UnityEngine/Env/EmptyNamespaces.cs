// Stand-in for the namespaces DrainPlan imports without using a type from them: UnityEngine.SceneManagement, UnityEngine.TextCore, Ookii.Dialogs.
namespace UnityEngine.SceneManagement
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace UnityEngine.TextCore
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Ookii.Dialogs
{
    internal static class NamespacePlaceholder
    {
    }
}
