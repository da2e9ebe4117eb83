// Stand-in for the game's looping sounds (RoR2.Audio: a loop plays its start sound and its stop
// sound when stopped, recorded as Util.PlaySound records sounds) and effect helpers: VfxKillBehavior
// (ends an effect object) and the camera ShakeEmitter.
using UnityEngine;

namespace RoR2.Audio
{
    public class LoopSoundDef : ScriptableObject
    {
        public string startSoundName = "", stopSoundName = "";
    }

    public static class LoopSoundManager
    {
        public struct SoundLoopPtr
        {
            internal LoopSoundDef def;
            internal GameObject gameObject;
            public bool isValid => def;
        }

        public static SoundLoopPtr PlaySoundLoopLocal(GameObject gameObject, LoopSoundDef loopSoundDef)
        {
            Util.PlaySound(loopSoundDef.startSoundName, gameObject);
            return new SoundLoopPtr { def = loopSoundDef, gameObject = gameObject };
        }

        public static void StopSoundLoopLocal(SoundLoopPtr ptr)
        {
            if (ptr.isValid) Util.PlaySound(ptr.def.stopSoundName, ptr.gameObject);
        }
    }
}

namespace RoR2
{
    public class VfxKillBehavior : MonoBehaviour
    {
        public static void KillVfxObject(GameObject gameObject) => Destroy(gameObject);
    }

    public class ShakeEmitter : MonoBehaviour { }
}
