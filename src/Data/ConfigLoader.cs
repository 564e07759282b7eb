/*
 * Parses a JSON config with Newtonsoft into private data classes and checks the client version
 * against the config's minimum version. If the client is recent enough, it pushes the values into
 * shared game state. Global tuning goes onto Settings.Instance, blueprint stats onto objects found
 * through BlueprintDatabase, and module stats onto the prefabs held by ModuleDatabase, which are
 * changed in place. UpdateNeeded performs the dotted version comparison that gates all of this.
 * When it reports an update, only the required version is saved and a quit popup is shown.
 */
using SampleClassLibrary;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using System;
using Newtonsoft.Json.Converters;
using Data;
using ShipBuilding.Modules;
using UI.Popup;

namespace Data
{
	/// <summary>
	/// One entry of a blueprint's mData list, which is handed as a whole list to
	/// Blueprint.ApplyModData; the null and zero defaults are what a property missing from the JSON
	/// leaves.
	/// </summary>
	public class ModData
	{
		public string name = null;
		public int hardPrice = 0;
	}

	public class ConfigLoader
	{
		/// <summary>
		/// Shape of one value in the config's blueprints map. Newtonsoft fills fields by matching
		/// JSON property names to these short field names, so renaming a field drops that value
		/// from the config without error. The w and h defaults of 1 stay when the JSON omits them.
		/// </summary>
		private class ShipGridData
		{
			public string name;
			public int w = 1;
			public int h = 1;
			public ModuleTypes[] g;
			public int s;
			public string sname;
			public int ssc;
			public float ms;
			public float ts;
			public int cst;
			public int lr;
			public int rt;
			public int t;
			public int mir;
			public int mxr;
			public int xp;
			public int rm;
			public int rc;
			public int hc;
			public int hrm;
			public int rrc;
			public float hrc;
			public int d;
			public int sa;
			public int sd;
			public int ffae;
			public List<ModData> mData = new List<ModData>();
		}

		/// <summary>
		/// Shape of one value in the config's modules map. ApplyConfig copies the shared fields
		/// onto every matching prefab and the rest only onto prefabs of the subclass that reads
		/// them. As with ShipGridData, the field names are the JSON keys.
		/// </summary>
		private class ModuleData
		{
			public string name;
			public int rl;
			public int i;
			public int t;
			public int c;
			public int w;
			public int h;
			public int a;
			public float r;
			public float pu;
			public float pg;
			public float m;
			public float ep;
			public float ts;
			public float hlt;
			public float er;
			public float ed;
			public int cst;
			public int hcst;
			public float dmg;
			public float ats;
			public float fc;
			public float ss;
			public float rng;
			public float ip;
			public float imf;
			public float rp;
			public float rf;
			public float msd;
			public float mer;
			public int mc;
			public float mef;
			public float mlf;
			public float mspd;
			public float macc;
			public float mfj;
			public float sr;
			public float sa;
			public float smr;
			public float srs;
			public float ddo;
			public float dur;
			public float cd;
			public float mvmb;
			public float tb;
			public float dc;
			public float pdr;
			public float pdmsc;
			public float pdmnc;
			public float pdtc;
			public float pdd;
		}

		/// <summary>
		/// Root of the config JSON; value fields left out of the JSON stay zero and reference
		/// fields stay null, and ApplyConfig writes them onto Settings as they are.
		/// </summary>
		private class ConfigData
		{
			public Dictionary<string, ModuleData> modules;

			public Dictionary<string, ShipGridData> blueprints;

			public string minimumVersion;

			public int checkLine;

			public int lossLine;

			public int masterLine;

			public int activeSeason;

			public List<long> levelLimits;

			public List<LimitationData> rankedLevelLimits;

			public List<float> levelDiscounts;

			public int freeSlots;

			public List<int> slotPrices;

			/// <summary>
			/// Defaults kept when the JSON has no iaps property; by Newtonsoft's default reuse of
			/// existing collections, JSON entries are added to this map and replace any with the
			/// same key.
			/// </summary>
			public Dictionary<string, int> iaps = new Dictionary<string, int>
			{
				{ "com.melrenix.stardom.package1", 25 },
				{ "com.melrenix.stardom.package2", 105 },
				{ "com.melrenix.stardom.package3", 250 },
				{ "com.melrenix.stardom.package4", 580 },
				{ "com.melrenix.stardom.package5", 1900 },
				{ "com.melrenix.stardom.package6", 3250 }
			};

			public int durabilityLossOnWin;

			public int durabilityLossOnLoss;

			public LootRewardData lootData;

			public float ffaPriceMultiplier;

			public long ffaTimer;

			public float ffaRandomAttackBoost;

			public float ffaEnemyExpMulti;

			public float ffaFriendExpMulti;

			public float ffaEnemyHardMulti;

			public float ffaFriendHardMulti;

			public float ffaFlagDmgBonus;

			public float ffaFlagHPBonus;

			public int ffaLevelRequirement;

			public int countToRecycle;

			public float recycleRefundChance;

			public float suddenStartTimer;

			public float suddenDpsIncrease;
		}

		/// <summary>
		/// Compares dotted numeric versions part by part, walking only as many parts as newVersion
		/// has; a missing part of oldVersion counts as 0, and extra parts of oldVersion are
		/// ignored. Example: old "1.4.9", new "1.5" gives 1=1, then 5&gt;4, so true; old "1.2", new
		/// "1.2.1" reaches the third part with 0&lt;1, so true; equal versions fall through to
		/// false.
		/// </summary>
		public static bool UpdateNeeded(string oldVersion, string newVersion)
		{
			string[] oldVer = oldVersion.Split('.');
			string[] newVer = newVersion.Split('.');
			DebugWrapper.Log("new " + newVersion + " old " + oldVersion);
			for (int i = 0; i < newVer.Length; i++)
			{
				int oldVal = 0;
				if (oldVer.Length > i)
				{
					// Convert.ToInt32 throws FormatException on a part that does not parse as an
					// integer, so every part of both strings must be numeric.
					oldVal = Convert.ToInt32(oldVer[i]);
				}
				int newVal = Convert.ToInt32(newVer[i]);
				// The first differing part decides, and later parts are never looked at.
				if (newVal > oldVal)
				{
					return true;
				}
				if (oldVal > newVal)
				{
					return false;
				}
			}
			return false;
		}

		/// <summary>
		/// ModuleDatabase's Awake must have run first, because module lookups read the map it
		/// builds; this method only updates existing blueprints and prefabs and never creates new
		/// ones.
		/// </summary>
		public static void ApplyConfig(string configJSON)
		{
			// A missing minimumVersion reaches Split in UpdateNeeded as null and throws, and a
			// missing blueprints or modules map throws in its foreach, so the JSON must carry all
			// three.
			ConfigData config = JsonConvert.DeserializeObject<ConfigData>(configJSON);
			string clientVersion = Settings.Instance.applicationVersionHACK;
			string requiredVersion = config.minimumVersion;
			// Saved before the check, so the required version is stored whether or not the client
			// passes.
			PlayerPrefs.SetString("RequiredVersion", requiredVersion);
			if (UpdateNeeded(clientVersion, requiredVersion))
			{
				// On an outdated client nothing else is applied, and Application.Quit is passed as
				// the popup's callback.
				PopupManager.Instance.ShowOkPopup("%UPDATE_CLIENT%", "%UPDATE_CLIENT_MESSAGE%", "%QUIT_GAME%", Application.Quit);
			}
			else
			{
				Settings.Instance.xpLimits = config.levelLimits;
				Settings.Instance.discountsPerLevel = config.levelDiscounts;
				Settings.Instance.freeSlots = config.freeSlots;
				Settings.Instance.slotPrices = config.slotPrices;
				Settings.Instance.iaps = config.iaps;
				Settings.Instance.ffaPriceMultiplier = config.ffaPriceMultiplier;
				Settings.Instance.ffaFlagDmgBonus = config.ffaFlagDmgBonus;
				Settings.Instance.ffaFlagHPBonus = config.ffaFlagHPBonus;
				Settings.Instance.ffaLevelRequirement = config.ffaLevelRequirement;
				Settings.Instance.countToRecycle = config.countToRecycle;
				Settings.Instance.recycleRefundChance = config.recycleRefundChance;
				Settings.Instance.suddenStartTimer = config.suddenStartTimer;
				Settings.Instance.suddenDpsIncrease = config.suddenDpsIncrease;
				// Blueprints are looked up by the name stored inside each value, so the map key
				// itself plays no part.
				foreach (KeyValuePair<string, ShipGridData> blueprintEntry in config.blueprints)
				{
					ShipGridData shipGridData = blueprintEntry.Value;
					Blueprint blueprint = BlueprintDatabase.Instance.GetBlueprint(shipGridData.name);
					// Entries without a matching blueprint are skipped unchanged.
					if ((bool)blueprint)
					{
						blueprint.repairCost = shipGridData.rc;
						blueprint.name = shipGridData.name;
						blueprint.cost = shipGridData.cst;
						blueprint.requiredLevel = shipGridData.lr;
						blueprint.repairTime = shipGridData.rt;
						blueprint.tier = shipGridData.t;
						blueprint.baseMovementSpeed = shipGridData.ms;
						blueprint.baseTurnSpeed = shipGridData.ts;
						blueprint.supportShipCount = shipGridData.ssc;
						blueprint.xpReward = shipGridData.xp;
						blueprint.softReward = shipGridData.rm;
						blueprint.hardCost = shipGridData.hc;
						blueprint.hardReward = shipGridData.hrm;
						blueprint.rerollCost = shipGridData.rrc;
						blueprint.sellChance = shipGridData.hrc;
						blueprint.durability = shipGridData.d;
						blueprint.ffaPriceExtra = shipGridData.ffae;
						blueprint.ApplyModData(shipGridData.mData);
					}
				}
				// Modules, unlike blueprints, are looked up by the map key; an unknown key makes
				// GetModulePrefab log a warning and return null, and that entry is skipped.
				foreach (KeyValuePair<string, ModuleData> moduleEntry in config.modules)
				{
					ModuleData moduleData = moduleEntry.Value;
					Module modulePrefab = ModuleDatabase.Instance.GetModulePrefab(moduleEntry.Key);
					if ((bool)modulePrefab)
					{
						modulePrefab.moduleName = moduleData.name;
						modulePrefab.techTreeIndex = moduleData.i;
						modulePrefab.requiredPlayerLevel = moduleData.rl;
						modulePrefab.size = new IntVector2(moduleData.w, moduleData.h);
						modulePrefab.armor = moduleData.a;
						modulePrefab.reflect = moduleData.r;
						modulePrefab.powerUsage = moduleData.pu;
						modulePrefab.powerGeneration = moduleData.pg;
						modulePrefab.mass = moduleData.m;
						modulePrefab.maxHealth = moduleData.hlt;
						modulePrefab.explosionDamage = moduleData.ed;
						modulePrefab.explosionRadius = moduleData.er;
						modulePrefab.cost = moduleData.cst;
						modulePrefab.hardCost = moduleData.hcst;
						// Each subclass check below is independent, so a prefab matching several
						// of these types receives every matching group of fields, while a plain
						// Module gets only the shared ones above.
						Engine engine = modulePrefab as Engine;
						if (engine != null)
						{
							engine.enginePower = moduleData.ep;
							engine.turnSpeed = moduleData.ts;
						}
						Gun gun = modulePrefab as Gun;
						if (gun != null)
						{
							gun.damage = moduleData.dmg;
							gun.attackSpeed = moduleData.ats;
							gun.fireCone = moduleData.fc;
							gun.shootSpread = moduleData.ss;
							gun.range = moduleData.rng;
							gun.impactForce = moduleData.imf;
							gun.impactPush = moduleData.ip;
							gun.recoilForce = moduleData.rf;
							gun.recoilPush = moduleData.rp;
						}
						Laser laser = modulePrefab as Laser;
						if (laser != null)
						{
							laser.duration = moduleData.msd;
						}
						Missile missile = modulePrefab as Missile;
						if (missile != null)
						{
							missile.missileExplosionRadius = moduleData.mer;
							missile.missileCount = moduleData.mc;
							missile.missileExplosionForce = moduleData.mef;
							missile.missileLifetime = moduleData.mlf;
							missile.missileSpeed = moduleData.mspd;
							missile.missileAcceleration = moduleData.macc;
							missile.missileFlightJitter = moduleData.mfj;
						}
						ShieldModule shieldModule = modulePrefab as ShieldModule;
						if (shieldModule != null)
						{
							shieldModule.radius = moduleData.sr;
							shieldModule.absorbAmount = moduleData.sa;
							shieldModule.regen = moduleData.smr;
							shieldModule.regenSpeed = moduleData.srs;
						}
						PiercingBallistic piercingBallistic = modulePrefab as PiercingBallistic;
						if (piercingBallistic != null)
						{
							piercingBallistic.damageDropOff = moduleData.ddo;
						}
						AfterBurner afterBurner = modulePrefab as AfterBurner;
						if (afterBurner != null)
						{
							afterBurner.Duration = moduleData.dur;
							afterBurner.Cd = moduleData.cd;
							afterBurner.Deadcone = moduleData.dc;
							afterBurner.MovementBoost = moduleData.mvmb;
							afterBurner.TurnBoost = moduleData.tb;
						}
						PointDefense pointDefense = modulePrefab as PointDefense;
						if (pointDefense)
						{
							pointDefense.Radius = moduleData.pdr;
							pointDefense.ShootDownChanceMine = moduleData.pdmnc;
							pointDefense.ShootDownChanceMissile = moduleData.pdmsc;
							pointDefense.ShootDownChanceTorpedo = moduleData.pdtc;
							pointDefense.ShootDelay = moduleData.pdd;
						}
					}
				}
			}
		}
	}
}
