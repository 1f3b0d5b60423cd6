// Stands in for the Unity engine: the UI, EventSystems, U2D and Assertions namespaces, which the files import.
namespace UnityEngine.UI { internal static class Namespace { } }
namespace UnityEngine.EventSystems { internal static class Namespace { } }
namespace UnityEngine.U2D { internal static class Namespace { } }
namespace UnityEngine.Assertions { internal static class Namespace { } }
