// Stand-in for the game's health bar (RoR2.UI.HealthBar): each update reads its source's bar values
// into one bar info per bar, writes the health text, and lays the shown bars out as images from a
// UIElementAllocator; and HealthComponent's bar values and shield recharge.
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RoR2
{
    public partial class HealthComponent
    {
        /// <summary>
        /// The game's HealthBarValues carries more than this stub keeps (a barrier fraction among
        /// them); only the void-shield flag and the health, shield and curse fractions are here.
        /// </summary>
        public struct HealthBarValues
        {
            public bool hasVoidShields;
            public float healthFraction, shieldFraction, curseFraction;
        }

        /// <summary>The curse takes 1 - 1/cursePenalty of the bar; health and shield share the rest by their part of full combined health.</summary>
        public HealthBarValues GetHealthBarValues() => global::On.RoR2.HealthComponent.getHealthBarValues.Chain<global::On.RoR2.HealthComponent.orig_GetHealthBarValues>(
            self => self.GetHealthBarValuesBody(), (h, o) => s => h(o, s))(this);

        HealthBarValues GetHealthBarValuesBody()
        {
            float curse = body ? 1f - 1f / body.cursePenalty : 0f, scale = fullCombinedHealth > 0 ? (1f - curse) / fullCombinedHealth : 0f;
            return new HealthBarValues { curseFraction = curse, healthFraction = health * scale, shieldFraction = shield * scale };
        }

        public void RechargeShield(float value) => shield = Mathf.Min(shield + value, fullShield);
    }
}

namespace RoR2.UI
{
    /// <summary>Keeps a number of copies of an element prefab under a container.</summary>
    public class UIElementAllocator<T> where T : Component
    {
        public readonly RectTransform containerTransform;
        public readonly GameObject elementPrefab;
        public readonly List<T> elements = new List<T>();

        public UIElementAllocator(RectTransform containerTransform, GameObject elementPrefab)
        {
            this.containerTransform = containerTransform;
            this.elementPrefab = elementPrefab;
        }

        public void AllocateElements(int desiredCount)
        {
            for (int i = elements.Count - 1; i >= desiredCount; i--)
            {
                Object.Destroy(elements[i].gameObject);
                elements.RemoveAt(i);
            }
            while (elements.Count < desiredCount)
            {
                var element = Object.Instantiate(elementPrefab, containerTransform);
                element.SetActive(true);
                elements.Add(element.GetComponent<T>());
            }
        }
    }

    public class HealthBarStyle : ScriptableObject
    {
        [System.Serializable]
        public struct BarStyle
        {
            public bool enabled;
            public Color baseColor;
            public Sprite sprite;
            public Image.Type imageType;
        }

        public BarStyle healthBarStyle = new BarStyle { enabled = true, baseColor = Color.green }, shieldBarStyle = new BarStyle { enabled = true, baseColor = Color.blue };
    }

    public class HealthBar : MonoBehaviour
    {
        public struct BarInfo
        {
            public bool enabled;
            public Color color;
            public Sprite sprite;
            public Image.Type imageType;
            public float normalizedXMin, normalizedXMax;
        }

        public struct BarInfoCollection
        {
            public BarInfo healthBarInfo, shieldBarInfo, trailingOverHealthbarInfo, lowHealthOverBarInfo;
        }

        public HealthComponent source;
        public HealthBarStyle style;
        public UIElementAllocator<Image> barAllocator;
        public BarInfoCollection barInfoCollection;
        public TextMeshProUGUI currentHealthText;

        protected void Awake()
        {
            style = ScriptableObject.CreateInstance<HealthBarStyle>();
            var container = new GameObject("BarContainer");
            container.transform.SetParent(transform, false);
            var element = new GameObject("Bar", false);
            element.AddComponent<Image>();
            element.SetActive(false);
            barAllocator = new UIElementAllocator<Image>((RectTransform)container.transform, element);
            currentHealthText = new GameObject("CurrentHealthText").AddComponent<TextMeshProUGUI>();
            currentHealthText.transform.SetParent(transform, false);
        }

        protected void Update() => UpdateHealthbar(Time.deltaTime);

        public void UpdateHealthbar(float deltaTime) => global::On.RoR2.UI.HealthBar.updateHealthbar.Chain<global::On.RoR2.UI.HealthBar.orig_UpdateHealthbar>(
            (self, dt) => self.UpdateHealthbarBody(), (h, o) => (s, dt) => h(o, s, dt))(this, deltaTime);

        /// <summary>Health fills the bar from the left, shield follows it; the over-health bars lie on the health (the low-health one below a quarter); the text shows the health.</summary>
        void UpdateHealthbarBody()
        {
            var values = source ? source.GetHealthBarValues() : default;
            barInfoCollection.healthBarInfo = Bar(style.healthBarStyle, 0, values.healthFraction);
            barInfoCollection.shieldBarInfo = Bar(style.shieldBarStyle, values.healthFraction, values.healthFraction + values.shieldFraction);
            // The trailing bar gets a default style, which is disabled, so this stub never shows
            // it, unlike the game, where a trailing bar follows the health bar down after damage.
            barInfoCollection.trailingOverHealthbarInfo = Bar(default, 0, values.healthFraction);
            barInfoCollection.lowHealthOverBarInfo = Bar(new HealthBarStyle.BarStyle { enabled = values.healthFraction < 0.25f, baseColor = Color.red }, 0, values.healthFraction);
            if (currentHealthText) currentHealthText.text = source ? Mathf.CeilToInt(source.health).ToString() : "";
            ApplyBars();
        }

        static BarInfo Bar(HealthBarStyle.BarStyle barStyle, float xMin, float xMax) => new BarInfo
        {
            enabled = barStyle.enabled && xMax > xMin, color = barStyle.baseColor, sprite = barStyle.sprite, imageType = barStyle.imageType, normalizedXMin = xMin, normalizedXMax = xMax,
        };

        /// <summary>One allocated image per enabled bar, spanning its part of the container.</summary>
        public void ApplyBars() => global::On.RoR2.UI.HealthBar.applyBars.Chain<global::On.RoR2.UI.HealthBar.orig_ApplyBars>(self => self.ApplyBarsBody(), (h, o) => s => h(o, s))(this);

        void ApplyBarsBody()
        {
            var c = barInfoCollection;
            var bars = new[] { c.healthBarInfo, c.shieldBarInfo, c.trailingOverHealthbarInfo, c.lowHealthOverBarInfo }.Where(b => b.enabled).ToArray();
            barAllocator.AllocateElements(bars.Length);
            for (int i = 0; i < bars.Length; i++)
            {
                var image = barAllocator.elements[i];
                image.color = bars[i].color;
                image.sprite = bars[i].sprite;
                image.type = bars[i].imageType;
                var rect = (RectTransform)image.transform;
                rect.anchorMin = new Vector2(bars[i].normalizedXMin, 0);
                rect.anchorMax = new Vector2(bars[i].normalizedXMax, 1);
            }
        }
    }
}
