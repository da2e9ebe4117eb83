// Stand-in for the game's menus that show skills: the event system bound to the local user, buttons
// and tooltips, the loadout panel (one row per skill slot of a body, one button per variant; a
// variant behind an unlockable the user lacks shows locked), character select's skill strips (the
// chosen variants of the user's chosen body), and the HUD's skill icon tooltip.
using System.Collections.Generic;
using System.Linq;
using RoR2.Skills;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RoR2.UI
{
    /// <summary>The game's event system; the first signed-in local user is its user.</summary>
    public class MPEventSystem : EventSystem
    {
        public LocalUser localUser;

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Create()
        {
            // One event system is made at load and bound to the first signed-in user; the game
            // keeps one per local player.
            var eventSystem = new GameObject("MPEventSystem").AddComponent<MPEventSystem>();
            LocalUserManager.onUserSignIn += user => eventSystem.localUser = eventSystem.localUser ?? user;
            LocalUserManager.onUserSignOut += user => eventSystem.localUser = eventSystem.localUser == user ? null : eventSystem.localUser;
        }

        internal static UserProfile currentProfile => (current as MPEventSystem)?.localUser?.userProfile;
    }

    public class MPButton : Button
    {
        public bool disableGamepadClick, disablePointerClick;
    }

    public class HGButton : MPButton
    {
        public string hoverToken = "";
    }

    public class HGTextMeshProUGUI : TextMeshProUGUI { }

    public class TooltipProvider : MonoBehaviour
    {
        public string overrideTitleText = "", overrideBodyText = "";
        public Color titleColor = Color.white;
    }

    public class LoadoutPanelController : MonoBehaviour
    {
        public static readonly Sprite lockedIcon = LegacyResourcesAPI.Load<Sprite>("Textures/MiscIcons/texUnlockIcon");
        readonly List<Row> rows = new List<Row>();

        /// <summary>Rebuilds the panel with one row per skill slot of the body.</summary>
        public void SetDisplayedBodyIndex(BodyIndex bodyIndex)
        {
            foreach (var row in rows) Destroy(row.rowPanelTransform.gameObject);
            rows.Clear();
            var slots = BodyCatalog.GetBodyPrefabSkillSlots(bodyIndex);
            for (int i = 0; i < slots.Length; i++) rows.Add(Row.FromSkillSlot(this, bodyIndex, i, slots[i]));
        }

        public class Row
        {
            public readonly RectTransform rowPanelTransform, buttonContainerTransform;
            public Color primaryColor = Color.white;

            Row(LoadoutPanelController owner)
            {
                rowPanelTransform = (RectTransform)new GameObject("Row").transform;
                rowPanelTransform.SetParent(owner.transform, false);
                buttonContainerTransform = (RectTransform)new GameObject("ButtonContainer").transform;
                buttonContainerTransform.SetParent(rowPanelTransform, false);
            }

            public static Row FromSkillSlot(LoadoutPanelController owner, BodyIndex bodyIndex, int skillSlotIndex, GenericSkill skillSlot) => global::On.RoR2.UI.LoadoutPanelController.Row.fromSkillSlot
                .Chain<global::On.RoR2.UI.LoadoutPanelController.Row.orig_FromSkillSlot>((panel, body, slot, skill) =>
                {
                    var row = new Row(panel);
                    var variants = skill.skillFamily.variants;
                    for (int i = 0; i < variants.Length; i++)
                    {
                        var def = variants[i].skillDef;
                        // Each button's click does nothing here; in the game a click picks that
                        // variant for the user's loadout.
                        row.AddButton(panel, def.icon, def.skillNameToken, def.skillDescriptionToken, row.primaryColor, () => { },
                            variants[i].unlockableDef ? variants[i].unlockableDef.cachedName : "", variants[i].viewableNode, false, i);
                    }
                    return row;
                }, (h, o) => (p, b, i, s) => h(o, p, b, i, s))(owner, bodyIndex, skillSlotIndex, skillSlot);

            /// <summary>A button with the icon and a tooltip in the colour; locked (locked icon, no clicks) when the user lacks the unlockable.</summary>
            public void AddButton(LoadoutPanelController owner, Sprite icon, string titleToken, string bodyToken, Color tooltipColor, UnityAction callback, string unlockableName, ViewablesCatalog.Node viewableNode, bool isWIP = false, int defIndex = -1) =>
                global::On.RoR2.UI.LoadoutPanelController.Row.addButton.Chain<global::On.RoR2.UI.LoadoutPanelController.Row.orig_AddButton>((self, panel, sprite, title, body, color, onClick, unlockable, node, wip, index) =>
                {
                    var buttonObject = new GameObject("Button");
                    buttonObject.transform.SetParent(self.buttonContainerTransform, false);
                    var image = buttonObject.AddComponent<Image>();
                    var button = buttonObject.AddComponent<HGButton>();
                    button.targetGraphic = image;
                    var tooltip = buttonObject.AddComponent<TooltipProvider>();
                    // The title and body tokens, click callback, viewable node, WIP flag and index
                    // are ignored here; the game uses the tokens for the tooltip text and the
                    // callback for clicks.
                    bool locked = !string.IsNullOrEmpty(unlockable) && !(MPEventSystem.currentProfile?.HasUnlockable(unlockable) ?? false);
                    image.sprite = locked ? lockedIcon : sprite;
                    button.disableGamepadClick = button.disablePointerClick = locked;
                    tooltip.overrideTitleText = locked ? Language.GetString("UNIDENTIFIED") : "";
                    tooltip.titleColor = locked ? Color.gray : color;
                }, (h, o) => (s, p, i, t, b, c, a, u, n, w, d) => h(o, s, p, i, t, b, c, a, u, n, w, d))(this, owner, icon, titleToken, bodyToken, tooltipColor, callback, unlockableName, viewableNode, isWIP, defIndex);
        }
    }

    /// <summary>Shows one skill strip per slot of the local user's chosen body: the name and description of the chosen variant.</summary>
    public class CharacterSelectController : MonoBehaviour
    {
        public UIElementAllocator<RectTransform> skillStripAllocator;

        protected void Awake()
        {
            var strip = new GameObject("SkillStrip", false);
            var panel = Child(Child(strip.transform, "Inner"), "SkillDescriptionPanel");
            Child(panel, "SkillName").gameObject.AddComponent<HGTextMeshProUGUI>();
            Child(panel, "SkillDescription").gameObject.AddComponent<HGTextMeshProUGUI>();
            skillStripAllocator = new UIElementAllocator<RectTransform>((RectTransform)transform, strip);
        }

        static Transform Child(Transform parent, string name)
        {
            var child = new GameObject(name, false).transform;
            child.SetParent(parent, false);
            return child;
        }

        protected void Update() => RebuildLocal(false);

        public void RebuildLocal(bool deselectButtons) => global::On.RoR2.UI.CharacterSelectController.rebuildLocal.Chain<global::On.RoR2.UI.CharacterSelectController.orig_RebuildLocal>((self, deselect) =>
        {
            var networkUser = (EventSystem.current as MPEventSystem)?.localUser?.currentNetworkUser;
            var bodyIndex = networkUser ? networkUser.bodyIndexPreference : BodyIndex.None;
            var slots = BodyCatalog.GetBodyPrefabSkillSlots(bodyIndex);
            self.skillStripAllocator.AllocateElements(slots.Length);
            for (int i = 0; i < slots.Length; i++)
            {
                var def = slots[i].skillFamily.variants[networkUser.networkLoadout.bodyLoadoutManager.GetSkillVariant(bodyIndex, i)].skillDef;
                var panel = self.skillStripAllocator.elements[i].Find("Inner/SkillDescriptionPanel");
                var name = panel.Find("SkillName").GetComponent<HGTextMeshProUGUI>();
                name.text = Language.GetString(def.skillNameToken);
                name.color = Color.white;
                panel.Find("SkillDescription").GetComponent<HGTextMeshProUGUI>().text = Language.GetString(def.skillDescriptionToken);
            }
        }, (h, o) => (s, d) => h(o, s, d))(this, deselectButtons);
    }

    /// <summary>The HUD icon of a skill: it shows the skill's icon.</summary>
    public class SkillIcon : MonoBehaviour
    {
        public GenericSkill targetSkill;
        public TooltipProvider tooltipProvider;
        public Image iconImage;

        public void LateUpdate() => global::On.RoR2.UI.SkillIcon.lateUpdate.Chain<global::On.RoR2.UI.SkillIcon.orig_LateUpdate>(self =>
        {
            // Only the sprite and the tooltip title colour are set here; the game's icon also
            // shows the cooldown and the stock count.
            if (!self.targetSkill) return;
            if (self.iconImage) self.iconImage.sprite = self.targetSkill.icon;
            if (!self.tooltipProvider) return;
            self.tooltipProvider.titleColor = Color.white;
        }, (h, o) => s => h(o, s))(this);
    }
}
