using System.Collections.Generic;
using System.Linq;

namespace Data
{
    /// <summary>
    /// Look-ups about what battles and levels give the player.
    /// </summary>
    public static class BattleData
    {
        /// <summary>
        /// The visible blueprints that become available at this player level.
        /// </summary>
        public static IEnumerable<Blueprint> GetBlueprintsUnlockedAtLevel(int level)
        {
            BlueprintDatabase database = BehaviourSingleton<BlueprintDatabase>.Instance;
            if (database == null)
            {
                return Enumerable.Empty<Blueprint>();
            }
            return database.values
                .Where(bp => bp.requiredLevel == level && bp.category != Blueprint.ShipCategory.Hidden)
                .ToList();
        }
    }
}
