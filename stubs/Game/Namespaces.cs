// Stand-in for game namespaces that the plug-in imports: their first types, which later parts of
// the stand-in fill in.
namespace RoR2.Networking
{
    public static partial class NetworkManagerSystem { }
}

namespace RoR2.Items
{
    internal static class NamespaceAnchor { }
}

namespace RoR2.EntityLogic
{
    internal static class NamespaceAnchor { }
}

namespace RoR2.ConVar
{
    internal static class NamespaceAnchor { }
}

namespace EntityStates.Chef
{
    internal static class NamespaceAnchor { }
}

namespace RoR2.HudOverlay
{
    internal static class NamespaceAnchor { }
}

namespace EntityStates.GlobalSkills.VoidSurvivor
{
    internal static class NamespaceAnchor { }
}

namespace EntityStates.Railgunner.Plasma
{
    internal static class NamespaceAnchor { }
}

namespace HG.GeneralSerializer
{
    internal static class NamespaceAnchor { }
}

namespace On.EntityStates.Huntress
{
    internal static class NamespaceAnchor { }
}
