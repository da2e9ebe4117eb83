// Stand-in for R2API's plug-ins: one BepInEx plug-in per module the plug-in depends on, so the
// chainloader can check its hard dependencies.
using BepInEx;

namespace R2API
{
    /// <summary>
    /// Each plug-in here is an empty class, so loading it does nothing beyond meeting a dependency
    /// on its GUID; R2API's own module plug-ins come with their module's code.
    /// </summary>
    [BepInPlugin("com.bepis.r2api", "R2API", "5.0.0")] public sealed class R2APIPlugin : BaseUnityPlugin { }
    [BepInPlugin("com.bepis.r2api.artifactcode", "R2API.ArtifactCode", "5.0.0")] public sealed class ArtifactCodePlugin : BaseUnityPlugin { }
    [BepInPlugin("com.bepis.r2api.colors", "R2API.Colors", "5.0.0")] public sealed class ColorsPlugin : BaseUnityPlugin { }
    [BepInPlugin("com.bepis.r2api.commandhelper", "R2API.CommandHelper", "5.0.0")] public sealed class CommandHelperPlugin : BaseUnityPlugin { }
    [BepInPlugin("com.bepis.r2api.content_management", "R2API.ContentManagement", "5.0.0")] public sealed class ContentManagementPlugin : BaseUnityPlugin { }
    [BepInPlugin("com.bepis.r2api.deployable", "R2API.Deployable", "5.0.0")] public sealed class DeployablePlugin : BaseUnityPlugin { }
    [BepInPlugin("com.bepis.r2api.director", "R2API.Director", "5.0.0")] public sealed class DirectorPlugin : BaseUnityPlugin { }
    [BepInPlugin("com.bepis.r2api.dot", "R2API.Dot", "5.0.0")] public sealed class DotPlugin : BaseUnityPlugin { }
    [BepInPlugin("com.bepis.r2api.elites", "R2API.Elites", "5.0.0")] public sealed class ElitesPlugin : BaseUnityPlugin { }
    [BepInPlugin("com.bepis.r2api.items", "R2API.Items", "5.0.0")] public sealed class ItemsPlugin : BaseUnityPlugin { }
    [BepInPlugin("com.bepis.r2api.language", "R2API.Language", "5.0.0")] public sealed class LanguagePlugin : BaseUnityPlugin { }
    [BepInPlugin("com.bepis.r2api.networking", "R2API.Networking", "5.0.0")] public sealed class NetworkingPlugin : BaseUnityPlugin { }
    [BepInPlugin("com.bepis.r2api.orb", "R2API.Orb", "5.0.0")] public sealed class OrbPlugin : BaseUnityPlugin { }
    [BepInPlugin("com.bepis.r2api.prefab", "R2API.Prefab", "5.0.0")] public sealed class PrefabPlugin : BaseUnityPlugin { }
    [BepInPlugin("com.bepis.r2api.recalculatestats", "R2API.RecalculateStats", "5.0.0")] public sealed class RecalculateStatsPlugin : BaseUnityPlugin { }
    [BepInPlugin("com.bepis.r2api.sound", "R2API.Sound", "5.0.0")] public sealed class SoundPlugin : BaseUnityPlugin { }
    [BepInPlugin("com.bepis.r2api.tempvisualeffect", "R2API.TempVisualEffect", "5.0.0")] public sealed class TempVisualEffectPlugin : BaseUnityPlugin { }
    [BepInPlugin("com.bepis.r2api.unlockable", "R2API.Unlockable", "5.0.0")] public sealed class UnlockablePlugin : BaseUnityPlugin { }
}
