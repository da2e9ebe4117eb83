/*
 * Adds extra overlay materials to character models whenever a registered condition holds. Register
 * stores each material with its condition and hooks CharacterModel.UpdateOverlays once. After the
 * game fills its own overlays, each overlay whose condition is true is appended in registration
 * order until the slots are full.
 */
using RoR2;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Spikestrip2_0.Core
{
    public static class OverlayMaterials
    {
        private static readonly List<OverlayMaterial> overlays = new List<OverlayMaterial>();

        public static void Register(Material material, Func<CharacterModel, bool> activeCondition)
        {
            if (overlays.Count == 0)
            {
                On.RoR2.CharacterModel.UpdateOverlays += CharacterModel_UpdateOverlays;
            }

            overlays.Add(new OverlayMaterial
            {
                material = material,
                activeCondition = activeCondition
            });
        }

        private static void CharacterModel_UpdateOverlays(On.RoR2.CharacterModel.orig_UpdateOverlays orig, CharacterModel self)
        {
            orig(self);

            // Models without a body get no extra overlays, so conditions never see a null body.
            if (!self.body)
            {
                return;
            }

            foreach (var overlay in overlays)
            {
                // When the slots run out, later overlays are dropped, so registration order
                // decides priority.
                if (self.activeOverlayCount >= CharacterModel.maxOverlays)
                {
                    return;
                }

                if (overlay.activeCondition.Invoke(self))
                {
                    self.currentOverlays[self.activeOverlayCount++] = overlay.material;
                }
            }
        }

        private struct OverlayMaterial
        {
            public Material material;
            public Func<CharacterModel, bool> activeCondition;
        }
    }
}
