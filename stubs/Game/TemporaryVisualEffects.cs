// Stand-in for the game's temporary visual effects: an effect object kept on a body while its
// condition holds (the body updates its effects each step) and removed when it stops holding.
using UnityEngine;

namespace RoR2
{
    public class TemporaryVisualEffect : MonoBehaviour { }

    public partial class CharacterBody
    {
        // The game's own effects are not in the stand-in; hooks update theirs.
        public void UpdateAllTemporaryVisualEffects() => global::On.RoR2.CharacterBody.updateAllTemporaryVisualEffects.Chain<global::On.RoR2.CharacterBody.orig_UpdateAllTemporaryVisualEffects>(
            self => { }, (h, o) => s => h(o, s))(this);

        /// <summary>While active, one copy of the prefab on the body (at the named model child, if it has one); removed when inactive.</summary>
        public void UpdateSingleTemporaryVisualEffect(ref TemporaryVisualEffect tempEffect, GameObject tempEffectPrefab, float effectRadius, bool active, string childLocatorOverride = "")
        {
            if (active == (bool)tempEffect) return;
            if (!active)
            {
                Destroy(tempEffect.gameObject);
                tempEffect = null;
                return;
            }
            var model = modelLocator ? modelLocator.modelTransform : null;
            var child = model && !string.IsNullOrEmpty(childLocatorOverride) ? model.GetComponent<ChildLocator>().FindChild(childLocatorOverride) : null;
            var parent = child ? child : transform;
            tempEffect = Instantiate(tempEffectPrefab, parent.position, Quaternion.identity).GetComponent<TemporaryVisualEffect>();
            tempEffect.transform.SetParent(parent, true);
        }
    }
}
