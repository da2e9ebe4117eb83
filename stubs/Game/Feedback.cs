// Stand-in for the game's health feedback to the player: the screen damage post-process of the camera
// rig's target (RoR2.PostProcessing.ScreenDamage), the music's player health parameter
// (MusicController), and UI text set from a language token (LanguageTextMeshController).
using TMPro;
using UnityEngine;

namespace RoR2
{
    public class CameraRigController : MonoBehaviour
    {
        public CharacterBody targetBody;
    }

    public struct RtpcSetter
    {
        public float value;
    }

    public class MusicController : MonoBehaviour
    {
        public GameObject target;
        public RtpcSetter rtpcPlayerHealthValue;

        protected void Update() => RecalculateHealth(target);

        public void RecalculateHealth(GameObject playerObject) => global::On.RoR2.MusicController.recalculateHealth.Chain<global::On.RoR2.MusicController.orig_RecalculateHealth>(
            (self, player) => self.RecalculateHealthBody(player), (h, o) => (s, p) => h(o, s, p))(this, playerObject);

        /// <summary>The player's combined health in percent (100 without a player).</summary>
        void RecalculateHealthBody(GameObject playerObject)
        {
            var health = playerObject ? playerObject.FindComponent<HealthComponent>() : null;
            rtpcPlayerHealthValue.value = health ? health.combinedHealthFraction * 100 : 100;
        }
    }
}

namespace RoR2.PostProcessing
{
    public class ScreenDamage : MonoBehaviour
    {
        public CameraRigController cameraRigController;
        public float strength;

        protected void Update() => global::On.RoR2.PostProcessing.ScreenDamage.update.Chain<global::On.RoR2.PostProcessing.ScreenDamage.orig_Update>(
            self => self.UpdateBody(), (h, o) => s => h(o, s))(this);

        /// <summary>The effect grows with the health the target is missing.</summary>
        void UpdateBody()
        {
            var health = cameraRigController && cameraRigController.targetBody ? cameraRigController.targetBody.healthComponent : null;
            strength = health && health.fullHealth > 0 ? 1 - Mathf.Clamp01(health.health / health.fullHealth) : 0;
        }
    }
}

namespace RoR2.UI
{
    public class LanguageTextMeshController : MonoBehaviour
    {
        string tokenValue;
        public string token
        {
            get => tokenValue;
            set
            {
                tokenValue = value;
                var text = gameObject.FindComponent<TMP_Text>();
                if (text) text.text = Language.GetString(value);
            }
        }
    }
}
