// Stand-in for R2API's TempVisualEffectAPI: the added temporary visual effects, kept on every body by
// the game's temporary visual effect rule while their conditions hold.
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace R2API
{
    public static class TempVisualEffectAPI
    {
        public delegate bool EffectCondition(CharacterBody body);
        public delegate float EffectRadius(CharacterBody body);

        static readonly List<(GameObject prefab, EffectRadius radius, EffectCondition condition, string child)> effects = new List<(GameObject, EffectRadius, EffectCondition, string)>();
        static readonly Dictionary<CharacterBody, TemporaryVisualEffect[]> instances = new Dictionary<CharacterBody, TemporaryVisualEffect[]>();

        public static bool AddTemporaryVisualEffect(GameObject effectPrefab, EffectRadius radius, EffectCondition condition, string childLocatorOverride = "")
        {
            if (effects.Count == 0) On.RoR2.CharacterBody.UpdateAllTemporaryVisualEffects += UpdateEffects;
            effects.Add((effectPrefab, radius, condition, childLocatorOverride));
            // This stub always returns true; R2API's version refuses a prefab that has no
            // TemporaryVisualEffect component.
            return true;
        }

        static void UpdateEffects(On.RoR2.CharacterBody.orig_UpdateAllTemporaryVisualEffects orig, CharacterBody self)
        {
            orig(self);
            if (!instances.TryGetValue(self, out var own) || own.Length < effects.Count)
            {
                Array.Resize(ref own, effects.Count);
                instances[self] = own;
            }
            for (int i = 0; i < effects.Count; i++) self.UpdateSingleTemporaryVisualEffect(ref own[i], effects[i].prefab, effects[i].radius(self), effects[i].condition(self), effects[i].child);
        }
    }
}
