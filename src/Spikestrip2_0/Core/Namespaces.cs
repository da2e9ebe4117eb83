// Namespaces that the plug-in's files import but whose types are not in this tree.
namespace Spikestrip2_0.Content.Projectiles { internal static class NamespaceAnchor { } }
namespace DralaTo.Content.Skills.States { internal static class NamespaceAnchor { } }
namespace DralaTo.BaseStates { internal static class NamespaceAnchor { } }
namespace Spikestrip2_0.Modules { internal static class NamespaceAnchor { } }
