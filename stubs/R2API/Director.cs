// Stand-in for R2API's DirectorAPI: stages as flags parsed from internal scene names, monster and
// interactable categories, card holders, the events that edit a stage's spawn pools when the game
// builds them (through the ClassicStageInfo.RebuildCards hook), and the helpers adding a card.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2;
using UnityEngine.SceneManagement;

namespace R2API
{
    public static partial class DirectorAPI
    {
        [Flags]
        public enum Stage : ulong
        {
            Custom = 1, TitanicPlains = 1 << 1, DistantRoost = 1 << 2, WetlandAspect = 1 << 3, AbandonedAqueduct = 1 << 4, RallypointDelta = 1 << 5,
            ScorchedAcres = 1 << 6, AbyssalDepths = 1 << 7, SirensCall = 1 << 8, GildedCoast = 1 << 9, VoidCell = 1 << 10, SkyMeadow = 1 << 11,
            BulwarksAmbry = 1 << 12, Commencement = 1 << 13, SunderedGrove = 1 << 14, AphelianSanctuary = 1 << 15, SiphonedForest = 1 << 16,
            SulfurPools = 1 << 17, VoidLocus = 1 << 18, AphelianSanctuarySimulacrum = 1 << 19, AbandonedAqueductSimulacrum = 1 << 20, SkyMeadowSimulacrum = 1 << 21,
        }

        // The internal scene names of each stage flag after Custom, in the flags' order.
        static readonly string[] sceneNames =
        {
            "golemplains golemplains2", "blackbeach blackbeach2", "foggyswamp", "goolake", "frozenwall", "wispgraveyard", "dampcavesimple", "shipgraveyard",
            "goldshores", "arena", "skymeadow", "artifactworld", "moon2", "rootjungle", "ancientloft", "snowyforest", "sulfurpools", "voidstage",
            "itancientloft", "itgoolake", "itskymeadow",
        };

        public enum MonsterCategory { Invalid, Custom, BasicMonsters, Minibosses, Champions, Special }
        public enum InteractableCategory { Invalid, Custom, Chests, Barrels, Shrines, Drones, Misc, Rare, Duplicator }

        public class DirectorCardHolder
        {
            public DirectorCard Card;
            public MonsterCategory MonsterCategory;
            public string CustomMonsterCategory;
            public InteractableCategory InteractableCategory;
            public string CustomInteractableCategory;

            public string GetCategoryName() =>
                MonsterCategory == MonsterCategory.Custom ? CustomMonsterCategory
                : MonsterCategory == MonsterCategory.BasicMonsters ? "Basic Monsters"
                : MonsterCategory != MonsterCategory.Invalid ? MonsterCategory.ToString()
                : InteractableCategory == InteractableCategory.Custom ? CustomInteractableCategory : InteractableCategory.ToString();
        }

        public struct StageInfo
        {
            public Stage stage;
            public string CustomStageName;
            public bool CheckStage(Stage stage, string customStageName = "") =>
                stage.HasFlag(this.stage) && (this.stage != Stage.Custom || customStageName == CustomStageName);
        }

        public static event Action<DccsPool, List<DirectorCardHolder>, StageInfo> MonsterActions;
        public static event Action<DccsPool, StageInfo> InteractableActions;

        static DirectorAPI() => On.RoR2.ClassicStageInfo.RebuildCards += (orig, self) =>
        {
            orig(self);
            var name = SceneManager.GetActiveScene().name;
            var stage = new StageInfo { stage = ParseInternalStageName(name), CustomStageName = name };
            MonsterActions?.Invoke(self.monsterDccsPool, new List<DirectorCardHolder>(), stage);
            InteractableActions?.Invoke(self.interactableDccsPool, stage);
        };

        public static Stage ParseInternalStageName(string internalStageName)
        {
            int i = Array.FindIndex(sceneNames, names => names.Split(' ').Contains(internalStageName));
            return i < 0 ? Stage.Custom : (Stage)(2UL << i);
        }

        /// <summary>Adds the card to the holder's category of the selection, creating the category when it has none of that name.</summary>
        public static int AddCard(DirectorCardCategorySelection dccs, DirectorCardHolder cardHolder)
        {
            var name = cardHolder.GetCategoryName();
            int index = dccs.FindCategoryIndexByName(name);
            if (index < 0) index = dccs.AddCategory(name, 1);
            return dccs.AddCard(index, cardHolder.Card);
        }

        public static class Helpers
        {
            /// <summary>
            /// addToFamilies is ignored here and in AddNewMonsterToStage. In R2API, passing true
            /// also adds the card to the monster family pools.
            /// </summary>
            public static void AddNewMonster(DirectorCardHolder monsterCard, bool addToFamilies) =>
                MonsterActions += (pool, mixEnemyArtifactMonsters, stage) => ForEachPoolEntryInDccsPool(pool, entry => AddCard(entry.dccs, monsterCard));

            public static void AddNewMonsterToStage(DirectorCardHolder monsterCard, bool addToFamilies, Stage stage, string customStageName = "") =>
                MonsterActions += (pool, mixEnemyArtifactMonsters, current) =>
                {
                    if (current.CheckStage(stage, customStageName)) ForEachPoolEntryInDccsPool(pool, entry => AddCard(entry.dccs, monsterCard));
                };

            public static void AddNewInteractableToStage(DirectorCardHolder interactableCard, Stage stage, string customStageName = "") =>
                InteractableActions += (pool, current) =>
                {
                    if (current.CheckStage(stage, customStageName)) ForEachPoolEntryInDccsPool(pool, entry => AddCard(entry.dccs, interactableCard));
                };

            /// <summary>
            /// Only alwaysIncluded entries are visited here. R2API's helper also visits the entries
            /// that are included depending on whether conditions are met.
            /// </summary>
            public static void ForEachPoolEntryInDccsPool(DccsPool dccsPool, Action<DccsPool.PoolEntry> action)
            {
                foreach (var category in dccsPool.poolCategories)
                    foreach (var entry in category.alwaysIncluded) action(entry);
            }
        }
    }
}
