// Stand-in for R2API's ContentAddition: collects the plug-in's content, which the game's content
// load (RoR2.ContentManagement.ContentManager.LoadContent) then puts in its catalogs.
using RoR2;
using RoR2.ContentManagement;
using RoR2.ExpansionManagement;
using UnityEngine;

namespace R2API
{
    public static partial class ContentAddition
    {
        public static bool AddExpansionDef(ExpansionDef expansionDef) => ContentManager.Add(ContentManager.added.expansionDefs, expansionDef);
        public static bool AddBuffDef(BuffDef buffDef) => ContentManager.Add(ContentManager.added.buffDefs, buffDef);
        public static bool AddEffect(GameObject effect) => ContentManager.Add(ContentManager.added.effectPrefabs, effect);
        public static bool AddItemRelationshipProvider(ItemRelationshipProvider provider) => ContentManager.Add(ContentManager.added.itemRelationshipProviders, provider);
        public static bool AddSkillDef(RoR2.Skills.SkillDef skillDef) => ContentManager.Add(ContentManager.added.skillDefs, skillDef);
        public static bool AddSkillFamily(RoR2.Skills.SkillFamily skillFamily) => ContentManager.Add(ContentManager.added.skillFamilies, skillFamily);
        public static EntityStates.SerializableEntityStateType AddEntityState(System.Type entityStateType, out bool wasAdded)
        {
            wasAdded = ContentManager.Add(ContentManager.added.entityStateTypes, entityStateType);
            return new EntityStates.SerializableEntityStateType(entityStateType);
        }
        public static bool AddBody(GameObject bodyPrefab) => ContentManager.Add(ContentManager.added.bodyPrefabs, bodyPrefab);
        public static bool AddMaster(GameObject masterPrefab) => ContentManager.Add(ContentManager.added.masterPrefabs, masterPrefab);
        public static bool AddUnlockableDef(UnlockableDef unlockableDef) => ContentManager.Add(ContentManager.added.unlockableDefs, unlockableDef);
        public static bool AddNetworkSoundEventDef(NetworkSoundEventDef networkSoundEventDef) => ContentManager.Add(ContentManager.added.networkSoundEventDefs, networkSoundEventDef);
    }
}
