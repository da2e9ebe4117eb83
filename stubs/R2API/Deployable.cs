// Stand-in for R2API's DeployableAPI: new deployable slots after the game's, each with the limit
// function its registrant gives.
using System.Collections.Generic;
using RoR2;

namespace R2API
{
    public static class DeployableAPI
    {
        public delegate int GetDeployableSameSlotLimit(CharacterMaster self, int deployableCountMultiplier);

        static readonly List<GetDeployableSameSlotLimit> limits = new List<GetDeployableSameSlotLimit>();

        public static DeployableSlot RegisterDeployableSlot(GetDeployableSameSlotLimit getDeployableSameSlotLimit)
        {
            limits.Add(getDeployableSameSlotLimit);
            return (DeployableSlot)(limits.Count - 1);
        }

        internal static int GetLimit(CharacterMaster master, DeployableSlot slot, int multiplier) => limits[(int)slot](master, multiplier);
    }
}
