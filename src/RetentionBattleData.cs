/*
 * Plain record of one battle's slot, enemy blueprint, result and rewards; ToString joins them into
 * one labelled line.
 */
using UnityEngine;


public class RetentionBattleData
{
    public int slot;
	public string blueprint;
	public bool result;
	public long rewardXP;
	public long rewardMoney;

    public override string ToString()
    {
        return "slot: " + slot + ", eShip: " + blueprint + ", result: " + result + ", xp: " + rewardXP + ", money: " + rewardMoney;
    }
}
