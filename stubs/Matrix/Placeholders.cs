// Namespaces of the MatriX XMPP library (not served) that XMPPHelper_Droid*.cs import without using anything from
// them. A namespace exists only when it holds a type, so each holds one empty internal marker.
namespace Matrix.Attribute { internal static class NamespaceMarker { } }
namespace Matrix.Jep { internal static class NamespaceMarker { } }
namespace Matrix.Extensions.Client { internal static class NamespaceMarker { } }
namespace Matrix.Xmpp.Version { internal static class NamespaceMarker { } }
namespace Matrix.Xmpp.VCard { internal static class NamespaceMarker { } }
namespace Matrix.Xmpp.Avatar { internal static class NamespaceMarker { } }
namespace Matrix.Xmpp.Bookmark { internal static class NamespaceMarker { } }
