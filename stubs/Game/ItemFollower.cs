// Stand-in for the game's ItemFollower: the settings of an item display that trails a model
// behind its holder.
using UnityEngine;

namespace RoR2
{
    public class ItemFollower : MonoBehaviour
    {
        public GameObject followerPrefab, targetObject, followerInstance;
        public float distanceDampTime, distanceMaxSpeed;
    }
}
