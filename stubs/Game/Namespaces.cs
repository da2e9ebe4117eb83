// Stand-in for game namespaces that the plug-in imports but none of whose types it uses.
namespace RoR2.Networking
{
    /// <summary>
    /// Each namespace holds just an empty anchor class here, not the game's real types.
    /// </summary>
    internal static class NamespaceAnchor { }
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

namespace EntityStates.MajorConstruct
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
