namespace Homesteads { internal static class NamespaceMarker { } } namespace Homesteads.Models { internal static class NamespaceMarker { } }
