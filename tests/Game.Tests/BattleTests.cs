/*
 * Tests that drive the game through its host. A shared fixture starts a veteran player, and a
 * second guest account uploads a scout through the in-process server so the league can offer it as
 * the opponent. The tests press buttons by name with Host.Program.Act and advance engine time
 * through EngineHost. They then check on-screen text, player data and battle objects. Several
 * tests pause a fight and apply damage directly to modules, so the armour, explosion, shield,
 * end-of-battle and movement rules can be checked against worked numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ShipBuilding.Modules;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The fixture is shared by every test in the class. Every test begins by calling
    /// StartAsVeteran, either directly or through StartWithScout.
    /// </summary>
    public class BattleTests : IClassFixture<GameFixture>
    {
        // A scout's modules by cell "x,y"; the 1x2 gun at 0,3 also fills 0,4, so the hull is full.
        private const string Armed = "1,0 Engine1x1; 0,1 Armor1x1; 1,1 Reactor1x1; 2,1 Armor1x1; 1,2 Ballistic1x1; 0,3 Ballistic1x2; 1,3 Armor1x1; 2,3 Ballistic1x1; 1,4 Armor1x1; 2,4 Armor1x1";
        /// <summary>
        /// Only an engine and a reactor, with no gun module, so this ship never shoots back.
        /// </summary>
        private const string Unarmed = "1,0 Engine1x1; 1,1 Reactor1x1";

        private readonly GameFixture m_game;

        public BattleTests(GameFixture game)
        {
            m_game = game;
        }

        /// <summary>
        /// Builds a scout blueprint as JSON from a list like "1,0 Engine1x1; 0,1 Armor1x1". For
        /// example, "1,0 Engine1x1" becomes the cell {"x":1,"y":0,"module":"Engine1x1"}. Every cell
        /// of the 3 x 5 grid is written, and cells not named in the list get no module key.
        /// </summary>
        private static string Scout(string modules)
        {
            // Each entry needs a cell and a module name separated by one space. An entry missing
            // its name makes p[1] throw, and naming the same cell twice makes ToDictionary throw.
            Dictionary<string, string> placed = modules.Split(';').Select(p => p.Trim().Split(' ')).ToDictionary(p => p[0], p => p[1]);
            JArray cells = new JArray();
            for (int x = 0; x < 3; x++)
            {
                for (int y = 0; y < 5; y++)
                {
                    JObject cell = new JObject { ["x"] = x, ["y"] = y };
                    string module;
                    if (placed.TryGetValue(x + "," + y, out module))
                    {
                        cell["module"] = module;
                    }
                    // The cells array holds each cell as a compact JSON string, not as a nested
                    // object.
                    cells.Add(cell.ToString(Formatting.None));
                }
            }
            return new JObject { ["blueprint"] = "Scout", ["modMask"] = 0, ["version"] = "1.1.0", ["cells"] = cells }.ToString(Formatting.None);
        }

        /// <summary>
        /// A veteran with an armed scout in the first slot; the league offers the other player's ship
        /// (none: the pool is empty and the game takes one of its own enemy ships). Returns that
        /// player's name.
        /// </summary>
        private string StartWithScout(string opponent)
        {
            m_game.StartAsVeteran();
            // Logs in a second player as a guest with device ID "opponent". Its nickname and
            // sessionID are read from the server's JSON reply.
            JObject login = JObject.Parse(m_game.Server.Handle("AuthenticationServer", new Dictionary<string, string> { { "deviceID", "opponent" }, { "loginType", "guest" } }));
            // A null opponent still uploads a slot, but with an empty main ship.
            JObject slot = new JObject { ["main"] = opponent == null ? "" : Scout(opponent), ["support"] = "", ["playerName"] = login["nickname"] };
            // Puts that player's slot 0 in the pool as battle-ready, which is what lets the league
            // offer it to the hero.
            m_game.Server.Handle("UploadShip", new Dictionary<string, string> { { "sessionID", (string)login["sessionID"] }, { "slot", "0" }, { "battleReady", "true" }, { "data", slot.ToString() } });

            Shipyard.Instance.SetSlotMain(Scout(Armed), 0);
            // Not offered to the league: each test chooses its own opponent.
            Shipyard.Instance.SaveSlotOnServer(0, false);
            // The game is started only after the hero's slot is set and saved, so it starts with
            // the armed scout. The five seconds that follow let it reach its menu before the test
            // presses anything.
            Host.Program.Start(m_game.Data);
            EngineHost.RunSeconds(5f);
            // Reseeds UnityEngine.Random after startup, so the random rolls of the fight begin
            // from the same state in every run.
            UnityEngine.Random.InitState(1);
            return (string)login["nickname"];
        }

        private static void Fight()
        {
            // The battle button opens the opponent screen, where the enemy's name and class are
            // shown; the fight button there starts the battle.
            Host.Program.Act("press m_battleButton");
            Host.Program.Act("press m_fightButton");
        }

        private static Ship Side(int side)
        {
            // Single throws when there is no ship, or more than one ship, on that side.
            return EngineHost.All<Ship>().Single(s => s.side == side);
        }

        /// <summary>The fight under way, held still so that the test's hits are the only ones.</summary>
        private void PausedBattle(string opponent)
        {
            StartWithScout(opponent);
            Fight();
            // Four seconds of fighting, then the pause. From here on, only the test's own calls
            // change module health until ContinueBattle.
            EngineHost.RunSeconds(4f);
            BattleManager.Instance.PauseBattle();
        }

        private static void WaitForResult()
        {
            // Waits up to 300 seconds of engine time for the result screen's OK button, and fails
            // if it never appears. The extra ten seconds let the result screen fill in before it
            // is read.
            Assert.True(EngineHost.RunUntil(() => Host.View.Button("m_okButton") != null, 300f));
            EngineHost.RunSeconds(10f);
        }

        private static string Header()
        {
            // The sprite of the active header image names the outcome. Tests match its prefix,
            // m_victory or m_defeat.
            return EngineHost.All<Image>().Single(i => i.name == "m_topImage" && i.gameObject.activeInHierarchy).sprite.name;
        }

        [Fact]
        public void TheOpponentIsShownAndARerollChargesItsPrice()
        {
            string opponent = StartWithScout(Armed);

            Host.Program.Act("press m_battleButton");
            Assert.Equal(opponent, Host.View.Text("m_enemyNameText"));
            Assert.Equal("Scout", Host.View.Text("m_enemyClassText"));
            Assert.Equal("1", Host.View.Text("m_rerollCostText"));
            // The armed scout has 4 ballistic cells (the 1x2 gun counts twice) and 5 armour cells,
            // 9 in all across the three kinds. That gives the bars 4/9, 0 and 5/9.
            Assert.Equal(new[] { 4f / 9f, 0f, 5f / 9f }, new[] { "m_ballistic", "m_laser", "m_armor" }.Select(n => EngineHost.All<Image>().Single(i => i.name == n).fillAmount));

            Host.Program.Act("press m_rerollButton");
            // The first reroll takes its shown price of 1 hard currency, leaving 49. The next
            // reroll shows 2.
            Assert.Equal(49, PlayerData.hardCurrency);
            Assert.Equal("2", Host.View.Text("m_rerollCostText"));

            Host.Program.Act("press m_fightButton");
            // The hero's own slot was saved with false, so the pool holds only the uploaded ship
            // and the reroll offers the same player again.
            Assert.Equal(opponent, Host.View.Text("m_enemyNameText"));
            Assert.Equal(opponent, BattleManager.Instance.enemyName);
            Assert.Equal(2, EngineHost.All<Ship>().Count());
        }

        [Fact]
        public void ABattleBetweenTwoShipsFromTheDataRunsToAWinner()
        {
            // With no ship in the pool, the enemy comes from the game's own data.
            StartWithScout(null);

            Fight();
            WaitForResult();

            // The loser is destroyed, or out of guns like the winner and with less of its health left.
            bool won = BattleManager.Instance.PlayerWonLastMatch;
            Ship loser = Side(won ? ShipSide.Enemy : ShipSide.Hero);
            Assert.StartsWith(won ? "m_victory" : "m_defeat", Header());
            Assert.True(loser.moduleCount == 0 || !loser.HasGuns());
            Assert.NotEqual(0, Side(won ? ShipSide.Hero : ShipSide.Enemy).moduleCount);
        }

        [Fact]
        public void AForfeitLosesTheBattleAndTheShipGoesForRepair()
        {
            StartWithScout(Armed);
            Fight();
            EngineHost.RunSeconds(5f);

            Host.Program.Act("press m_forfeitButton");
            WaitForResult();
            Assert.StartsWith("m_defeat", Header());
            // A defeat pays 30 soft currency. The menu then shows the veteran's 2,000 plus 30,
            // written with a thousands separator.
            Assert.Equal("30", Host.View.Text("m_softAmount"));

            Host.Program.Act("press m_okButton");
            EngineHost.RunSeconds(3f);
            Assert.Equal("PlayerMenu", Application.loadedLevelName);
            Assert.Equal("2,030", Host.View.Text("m_softText"));
            // Newlines become " / " so one pattern can span the info text's lines. It expects
            // durability to drop to 4/5 and a repair countdown shown as m:ss, with the minutes in
            // group 1 and the seconds in group 2.
            Match repair = Regex.Match(Host.View.Text("m_infoText").Replace("\n", " / "), "Durability: 4/5 / Repairing (\\d):(\\d\\d)");
            Assert.True(repair.Success);
            // The battle button stays disabled while the ship is under repair.
            Assert.False(Host.View.Button("m_battleButton").interactable);

            // After the time shown the ship is repaired, on the server too: the league offers an opponent.
            Host.Program.Act("wait " + (int.Parse(repair.Groups[1].Value) * 60 + int.Parse(repair.Groups[2].Value)));
            Assert.DoesNotContain("Repairing", Host.View.Text("m_infoText"));
            Host.Program.Act("press m_battleButton");
            Assert.Equal("Scout", Host.View.Text("m_enemyClassText"));
            // The opponent screen opens without any popup, which shows the server also sees the
            // ship as repaired.
            Assert.DoesNotContain("-- popup", Host.View.Describe());
        }

        [Fact]
        public void TheRewardsOfAWonBattleReachThePlayer()
        {
            // The unarmed opponent cannot damage the hero, so this battle ends in a win.
            StartWithScout(Unarmed);

            Fight();
            Assert.Equal(Audio.AudioManager.Music.Battle, Audio.AudioManager.Instance.currentMusic);
            WaitForResult();
            Assert.StartsWith("m_victory", Header());
            Assert.Equal("100", Host.View.Text("m_experienceAmount"));
            // A win pays 150 soft currency, 100 experience and 10 rating. The menu then shows
            // 2,000 plus 150 as 2,150.
            Assert.Equal("150", Host.View.Text("m_softAmount"));
            Assert.Equal("10", Host.View.Text("m_playerRatingText"));

            Host.Program.Act("press m_okButton");
            EngineHost.RunSeconds(3f);
            Assert.Equal("2,150", Host.View.Text("m_softText"));
            Assert.Equal("1/3", Host.View.Text("m_progressText"));
            Assert.Equal(100, PlayerData.playerExperience);
            Assert.Equal(10, PlayerData.rating);

            // The profile counts the victory, also after a restart.
            Host.Program.Start(m_game.Data);
            EngineHost.RunSeconds(5f);
            Host.Program.Act("press m_profileButton");
            Host.Program.Act("press statsTab");
            Assert.Contains("Victories: 1\nDefeats: 0", UnityEngine.Object.FindObjectOfType<UI.ProfileStats>().transform.Find("m_text").GetComponent<Text>().text);
        }

        [Fact]
        public void ArmourTakesItsShareOfEachHit()
        {
            PausedBattle(Armed);
            Ship enemy = Side(ShipSide.Enemy);
            Module armour = enemy.GetCell(new IntVector2(0, 1)).GetModule();

            // (damage, DPS-based armour, DPS, laser) -> health lost; armour 3, reflect 0.8.
            var hits = new (float dmg, bool fromDps, float dps, bool laser, float lost)[]
            {
                (10f, false, 0f, false, 7f), (2f, false, 0f, false, 0f), (12f, true, 6f, false, 6f), (12f, true, 2f, false, 0f), (10f, true, 6f, true, 8f)
            };
            foreach (var h in hits)
            {
                // Health is reset before each row, so the rows do not add up and each one is
                // checked from 100.
                armour.health = 100f;
                enemy.DealDamageToModule(armour, h.dmg, h.fromDps, h.dps, h.laser);
                Assert.Equal(100f - h.lost, armour.health, 3);
            }

            // The player's league adds 5% to each module's health once, a two-cell gun too.
            Assert.Equal(110f * 1.05f, Side(ShipSide.Hero).GetCell(new IntVector2(0, 4)).GetModule().maxHealth, 3);
        }

        [Fact]
        public void ShieldsTakeHitsAfterTheirArmourAndRegenerateFromTheirPool()
        {
            m_game.StartAsVeteran();
            ShieldModule module = UnityEngine.Object.Instantiate(Data.ModuleDatabase.Instance.GetModulePrefab("Shield")) as ShieldModule;
            // One frame lets the new shield module run its startup before module.shield is read.
            EngineHost.RunFrames(1);
            EnergyShield shield = module.shield;
            shield.SetShieldStats(20f, 10f, 5f, 1f, 2);
            shield.ExplosiveDmgMultiplier = 2f;
            shield.StartBattle();
            shield.ShieldActive(true);
            // In battle the shield shows its own look, opaque, and a hit flashes on it.
            SpriteRenderer look = shield.GetComponent<SpriteRenderer>();
            shield.FlashPosition(shield.transform.position);
            Assert.Equal((1f, 0.9f), (look.color.a, look.material.GetFloat("_Point1R")));

            // The numbers fit a shield of 20 with armour 2. The hit of 7 loses 5, from 20 to 15.
            // The explosive hit of 5 loses 3, doubled to 6 by ExplosiveDmgMultiplier, from 15 to
            // 9. The hit of 12 loses 10, more than the 9 left, so the shield breaks and its
            // collider turns off.
            shield.TakeDamage(7f);
            Assert.Equal(15f, shield.health);
            shield.TakeDamage(5f, false, 0f, false, true);
            Assert.Equal(9f, shield.health);
            shield.TakeDamage(12f);
            Assert.False(shield.GetComponent<Collider2D>().enabled);

            // After the delay the pool of 10 is spent at 5 a second, and the shield is up again.
            EngineHost.RunSeconds(4f);
            Assert.Equal(9f, shield.health, 3);
            Assert.True(shield.GetComponent<Collider2D>().enabled);

            // With the pool spent, a broken shield is gone.
            shield.TakeDamage(20f);
            Assert.False(shield.gameObject.activeSelf);
        }

        [Fact]
        public void ExplosionsHitTheirCellFullyAndTheNeighboursLessTheArmour()
        {
            PausedBattle(Armed);
            Ship enemy = Side(ShipSide.Enemy);
            Func<int, int, Module> at = (x, y) => enemy.GetCell(new IntVector2(x, y)).GetModule();
            Module reactor = at(1, 1), armour = at(0, 1), engine = at(1, 0), farArmour = at(1, 3), longGun = at(0, 3);

            // 20 at the reactor (armour 1): 19 to it, 19 less each neighbour's armour around it.
            enemy.DealExplosionDamage(20f, new IntVector2(1, 1), 1.5f, 0.5f);
            // The armour module at 0,1 is one cell away and loses 19 − 3 = 16, going to 84. The
            // far armour at 1,3 is two cells away, outside the 1.5 radius, and keeps 100.
            Assert.Equal(new[] { 61f, 84f, 32f, 100f }, new[] { reactor.health, armour.health, engine.health, farArmour.health });

            // A module in two cells of the blast takes the full share once and the multiplier once:
            // 17 - 2, then 17 * 0.5 - 2.
            enemy.DealExplosionDamage(20f, new IntVector2(1, 3), 1.5f, 0.5f);
            // 110 − 15 − 6.5 = 88.5.
            Assert.Equal(110f - 15f - 6.5f, longGun.health, 3);

            // A destroyed reactor blows up: 20 to every module around it, less their armour.
            armour.health = 100f;
            enemy.DealDamageToModule(reactor, 100f);
            // 100 − (20 − 3) = 83. The 100 damage is more than the 61 the reactor has left, so it
            // is destroyed and explodes.
            Assert.Equal(83f, armour.health);
        }

        [Theory]
        [InlineData(true, true)]
        [InlineData(false, false)]
        public void TheBattleEndsWhenASideIsDestroyed(bool enemyDestroyed, bool won)
        {
            PausedBattle(Armed);
            Ship loser = Side(enemyDestroyed ? ShipSide.Enemy : ShipSide.Hero);
            // Every module of the losing side takes 1000, far more than any module's health.
            foreach (Module m in loser.GetComponentsInChildren<Module>())
            {
                loser.DealDamageToModule(m, 1000f);
            }
            // The battle was paused by PausedBattle, so it has to resume before the manager can
            // see the end.
            BattleManager.Instance.ContinueBattle();

            WaitForResult();
            Assert.Equal(won, BattleManager.Instance.PlayerWonLastMatch);
            Assert.StartsWith(won ? "m_victory" : "m_defeat", Header());
        }

        [Theory]
        [InlineData(ShipSide.Enemy, true)]
        [InlineData(ShipSide.Hero, false)]
        public void WithNoGunsLeftTheSideWithMoreOfItsHealthWins(int hitSide, bool won)
        {
            PausedBattle(Armed);
            foreach (Ship ship in EngineHost.All<Ship>())
            {
                foreach (Gun gun in ship.GetComponentsInChildren<Gun>())
                {
                    ship.DealDamageToModule(gun, 1000f);
                }
            }
            Ship hit = Side(hitSide);
            // The extra 50 damage to the armour at 1,3 leaves this side with less of its health,
            // so it is the one that loses.
            hit.DealDamageToModule(hit.GetCell(new IntVector2(1, 3)).GetModule(), 50f);
            BattleManager.Instance.ContinueBattle();

            WaitForResult();
            Assert.Equal(won, BattleManager.Instance.PlayerWonLastMatch);
        }

        [Fact]
        public void TooCloseToItsEnemyAShipMovesAwayAgainThoughItDidSoTwoMovesAgo()
        {
            PausedBattle(Armed);
            Ship hero = Side(ShipSide.Hero), enemy = Side(ShipSide.Enemy);
            // Host.Wiring.Get reads the hero's private m_movementManager field.
            ShipMovementManager moves = (ShipMovementManager)Host.Wiring.Get(hero, "m_movementManager");
            // Close, moving away is the only move that fits; far off, another move follows it; close again, it comes back.
            foreach (float distance in new[] { 0.1f, 1000f, 0.1f })
            {
                // The loop stops after 500 updates at most, so a move that never comes shows up as
                // a failed assertion rather than a hang.
                for (int i = 0; i < 500 && (moves.ToString() == "ForwardAwayFromEnemy") != (distance < 1f); i++)
                {
                    moves.Update(hero, enemy, 0f, distance);
                }
                Assert.Equal(distance < 1f, moves.ToString() == "ForwardAwayFromEnemy");
            }
        }

        // An enemy scout with a laser, a piercing gun and point defence.
        private const string Specials = "1,0 Engine1x1; 0,1 Armor1x1; 1,1 Reactor1x1; 2,1 Armor1x1; 1,2 Laser; 0,3 PiercingBallistic; 1,3 Armor1x1; 2,3 PointDefense; 1,4 Armor1x1; 2,4 Armor1x1";

        /// <summary>The enemy's gun of that type, run alone in the paused fight, in reach of the hero and due to fire.</summary>
        private static T ReadyGun<T>() where T : Gun
        {
            T gun = Side(ShipSide.Enemy).GetComponentInChildren<T>();
            // Range 1000, a 180-degree cone and no spread put the hero in reach and on target. A
            // zero m_timeToNextAttack makes the gun fire on the next frame.
            gun.range = 1000f;
            gun.fireCone = 180f;
            gun.shootSpread = 0f;
            Host.Wiring.Set(gun, "m_timeToNextAttack", 0f);
            gun.enabled = gun.isEnabled = true;
            return gun;
        }

        [Fact]
        public void APiercingShotSpentOnArmourDoesNotHealTheScrapBehindIt()
        {
            PausedBattle(Specials);
            Ship hero = Side(ShipSide.Hero);
            // The scrap is given to the hero's side with 10 hp, and its lifetime of 60 seconds
            // keeps it alive for the whole test.
            ShipBuilding.Scrap scrap = ProjectileCache.Instance.Spawn(Resources.Load<ShipBuilding.Projectiles.Projectile>("Prefabs/ScrapProjectile"), null) as ShipBuilding.Scrap;
            scrap.SetSide(ShipSide.Hero);
            scrap.SetLayer(ShipSide.Hero);
            scrap.SetHp(10f);
            scrap.SetLifeTime(60f);
            PiercingBallistic gun = ReadyGun<PiercingBallistic>();
            // 0.5 is less than the armour of every module of the hero, on whose far side the scrap lies.
            gun.damage = 0.5f;
            // Places the scrap 20 units past the hero, on the line from the gun through the hero,
            // so any shot has to pass through the hero first.
            scrap.transform.position = hero.transform.position + (hero.transform.position - gun.transform.position).normalized * 20f;

            EngineHost.RunFrames(1);
            Assert.True(gun.inRange);
            // The gun was in range and fired, yet the scrap's hp is still 10.
            Assert.Equal(10f, (float)Host.Wiring.Get(scrap, "m_hp"));
        }

        [Fact]
        public void ALaserBeamThatReachesNothingEndsItsRangeAwayFromTheGun()
        {
            PausedBattle(Specials);
            Laser laser = ReadyGun<Laser>();
            // The first frame fires the beam at range 1000. The second frame, after the range
            // drops to 0.5, updates the beam's end.
            EngineHost.RunFrames(1);
            laser.range = 0.5f;
            EngineHost.RunFrames(1);

            Vector3 end = (Vector3)Host.Wiring.Get(Host.Wiring.Get(laser, "m_beam"), "m_endPosition");
            // The test expects the beam to end at the range times 10, 5 units from the gun. The
            // Vector2 cast compares only x and y.
            Assert.Equal(0.5f * 10f, ((Vector2)(end - laser.transform.position)).magnitude, 3);
        }

        [Fact]
        public void PointDefenceShootsDownAnEnemyMissileBesideOneOfItsOwnSide()
        {
            PausedBattle(Specials);
            PointDefense defence = Side(ShipSide.Enemy).GetComponentInChildren<PointDefense>();
            // A chance of 1 makes every shoot-down roll succeed.
            defence.ShootDownChanceMissile = 1f;
            ShipBuilding.Projectiles.Projectile prefab = Resources.Load<ShipBuilding.Projectiles.Projectile>("Prefabs/MissileProjectile");
            ShipBuilding.Projectiles.Projectile own = ProjectileCache.Instance.Spawn(prefab, null), incoming = ProjectileCache.Instance.Spawn(prefab, null);
            own.SetSide(ShipSide.Enemy);
            own.transform.position = defence.transform.position;
            incoming.SetSide(ShipSide.Hero);
            // The missile of the defence's own side sits on the defence itself, and the hero's
            // missile is 2 units to the right.
            incoming.transform.position = defence.transform.position + Vector3.right * 2f;
            defence.enabled = true;

            EngineHost.RunSeconds(1f);
            Assert.True(own.gameObject.activeSelf);
            Assert.False(incoming.gameObject.activeSelf);
        }
    }
}
