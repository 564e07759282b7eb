/// <summary>
/// Loot chances and reward multipliers, read as floats from the config's lootData entry.
/// </summary>
public class LootRewardData
{
	public float lootHardChance;
	public float lootSoftChance;
	public float lootExpChance;
	public float perkBaseChance;
	public float perkCumulationChance;
	public float hardMultiplier;
	public float softMultiplier;
	public float xpMultiplier;
}
