// Stand-in for the Wwise parts of the game's effect prefabs that the plug-in removes (AkEvent,
// AkGameObj), the teleporter spawn state whose sound it plays, and HG's array helpers.
using UnityEngine;

public class AkEvent : MonoBehaviour { }
public class AkGameObj : MonoBehaviour { }

namespace EntityStates
{
    public class SpawnTeleporterState : BaseState
    {
        public static string soundString;
    }
}

namespace HG
{
    public static partial class ArrayUtils
    {
        public static void ArrayRemoveAtAndResize<T>(ref T[] array, int position, int count = 1)
        {
            var list = new System.Collections.Generic.List<T>(array);
            list.RemoveRange(position, count);
            array = list.ToArray();
        }
    }
}
