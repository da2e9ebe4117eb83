// Stand-in for the game's visual and sound parts of prefabs that the plug-in sets up: the team area
// ring, model dithering, a rigidbody's landing sound, and particle-end destruction;
// and the game's lunar secondary projectile (a flying damage zone) that the plug-in clones.
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public class TeamAreaIndicator : MonoBehaviour
    {
        public TeamFilter teamFilter;
    }

    public class DitherModel : MonoBehaviour
    {
        public Collider bounds;
        public Renderer[] renderers;
    }

    public class RigidbodySoundOnImpact : MonoBehaviour
    {
        public NetworkSoundEventDef networkedSoundEvent;
    }

    public class DestroyOnParticleEnd : MonoBehaviour { }

    internal static class GameProjectiles
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Register() => PlaceholderAssets.Build("Prefabs/Projectiles/LunarSecondaryProjectile", () =>
        {
            var go = new GameObject("LunarSecondaryProjectile", false);
            go.AddComponent<NetworkIdentity>();
            go.AddComponent<TeamFilter>();
            go.AddComponent<Rigidbody>().useGravity = false;
            go.AddComponent<RigidbodySoundOnImpact>();
            go.AddComponent<ProjectileController>();
            go.AddComponent<ProjectileDamage>();
            go.AddComponent<ProjectileSimple>();
            go.AddComponent<ProjectileExplosion>();
            go.AddComponent<ProjectileFuse>();
            // Its damage zone: a box of 6 m by 3 m by 6 m around the projectile.
            var box = new GameObject("HitBox", false);
            box.transform.SetParent(go.transform, false);
            box.transform.localScale = new Vector3(6, 3, 6);
            go.AddComponent<HitBoxGroup>().hitBoxes = new[] { box.AddComponent<HitBox>() };
            go.AddComponent<ProjectileDotZone>();
            return go;
        });
    }
}
