// Stand-in for R2API's ContentAddition: collects the plug-in's content, which the game's content
// load (RoR2.ContentManagement.ContentManager.LoadContent) then puts in its catalogs.
using System.Collections.Generic;
using RoR2.ContentManagement;
using RoR2.ExpansionManagement;

namespace R2API
{
    public static class ContentAddition
    {
        public static bool AddExpansionDef(ExpansionDef expansionDef) => ContentManager.Add(ContentManager.expansionDefs, expansionDef);
    }
}
