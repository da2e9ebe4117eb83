/*
 * Adds registered overlay materials to character models. The first Register installs a single
 * UpdateOverlays hook, and every later call only appends to a shared static list. After the game's
 * own overlays are set, each condition is tested in registration order, and matching materials
 * fill any remaining slots up to maxOverlays.
 */
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace Spikestrip2_0.Core {
    public static class OverlayMaterials {
        static readonly List<OverlayMaterial> overlays = new List<OverlayMaterial>();

        public static void Register(Material material, Func<CharacterModel, bool> activeCondition) {
            if (overlays.Count == 0)
                On.RoR2.CharacterModel.UpdateOverlays += CharacterModel_UpdateOverlays;

            overlays.Add(new OverlayMaterial { material = material, activeCondition = activeCondition });
        }

        static void CharacterModel_UpdateOverlays(On.RoR2.CharacterModel.orig_UpdateOverlays orig, CharacterModel self) {
            orig(self);

            // Models without a body get no extra overlays.
            if (!self.body)
                return;

            foreach (var overlay in overlays) {
                // Once all slots are full, later entries are skipped without their condition being
                // evaluated.
                if (self.activeOverlayCount < CharacterModel.maxOverlays && overlay.activeCondition(self))
                    self.currentOverlays[self.activeOverlayCount++] = overlay.material;
            }
        }

        struct OverlayMaterial {
            public Material material;
            public Func<CharacterModel, bool> activeCondition;
        }
    }
}
