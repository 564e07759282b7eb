/*
 * Holds one battle's figures for the player and the enemy side by side: ships, result, damage per
 * second, speed, hit points, mass and module counts.
 */
using UnityEngine;


public class RecordData
{
    public int tp = 1;

	public int modulesKilled;
	public int modulesLost;

	public string playerShip;
	public string enemyShip;
	public bool result;

	public float playerDPS;
	public float enemyDPS;
	public float playerSpeed;
	public float enemySpeed;
	public long playerHP;
	public long enemyHP;
	public long playerMass;
	public long enemyMass;

	public float slotsDestroyed;
	public float dr;

}
