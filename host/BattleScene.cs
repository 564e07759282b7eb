using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using ShipBuilding.Projectiles;
using UI.Popup;
using static Host.Wiring;

namespace Host
{
    public static partial class Scenes
    {
        private static readonly string[] s_effects = { "BulletEffect", "HitEffect", "LaserBeam", "ModuleExplosion", "Smoke" };
        private static readonly string[] s_projectiles = { "MissileProjectile", "TorpedoProjectile", "EMPTorpedoProjectile", "MineProjectile", "ScrapProjectile" };

        /// <summary>
        /// A league battle: the pre-battle screen (opponent, reroll, fight), the battle's camera, HUD,
        /// effect and projectile pools.
        /// </summary>
        private static void Battle()
        {
            GameObject camera = Make("Main Camera", null, typeof(Camera), typeof(BattleCameraController));
            camera.tag = "MainCamera";
            camera.GetComponent<Camera>().orthographic = true;
            camera.transform.position = new Vector3(0, 0, -15);

            GameObject pools = Make("Pools", null, typeof(EffectManager), typeof(ProjectileCache));
            Set(pools.GetComponent<EffectManager>(), "m_poolList", s_effects.Select(n => Resources.Load<Effect>("Prefabs/" + n)).ToList());
            Set(pools.GetComponent<EffectManager>(), "m_poolCounts", s_effects.Select(n => 40).ToList());
            Set(pools.GetComponent<ProjectileCache>(), "m_poolList", s_projectiles.Select(n => Resources.Load<Projectile>("Prefabs/" + n)).ToList());

            GameObject canvas = Canvas("BattleHUD");
            RerollManager reroll = Make<RerollManager>("Reroll", canvas.transform);
            Set(reroll, "m_shipPrefab", Resources.Load<Ship>("Prefabs/Ship"));
            Set(reroll, "m_camera", camera.GetComponent<Camera>());
            RerollButton rerollButton = Make<RerollButton>("RerollButton", reroll.transform);
            Make("Meters", canvas.transform, typeof(PowerMeter), typeof(UI.BattleHealthMeter), typeof(DurabilityBar), typeof(DamageCounter));
            Make("Intro", canvas.transform, typeof(BattleIntro));
            TipManager tips = Make<TipManager>("Tips", canvas.transform);
            Set(tips, "m_ballisticTips", new List<string> { "%TIP_BALLISTIC%" });
            Set(tips, "m_missileTips", new List<string> { "%TIP_MISSILE%" });
            Set(tips, "m_laserTips", new List<string> { "%TIP_ENERGY%" });
            Set(tips, "m_miscTips", new List<string> { "%TIP_MISC%" });
            Button forfeit = Make("m_forfeitButton", canvas.transform, typeof(Button), typeof(ForfeitButton)).GetComponent<Button>();
            forfeit.onClick.AddListener(forfeit.GetComponent<ForfeitButton>().Forfeit);
            // The health grid toggle, and the tutorial's hand that points at it.
            Button health = Make("m_healthToggle", canvas.transform, typeof(Button), typeof(HealthToggle)).GetComponent<Button>();
            health.onClick.AddListener(health.GetComponent<HealthToggle>().Toggle);
            Hand(Make("Hand", canvas.transform, typeof(Image), typeof(HelpModuleDrag)));
            GameObject stats = Make("BattleData", null, typeof(SpriteRenderer), typeof(BattleDataUI));
            GameObject music = Make("Music", null, typeof(Unibill.Demo.MusicStarter));
            Set(music.GetComponent<Unibill.Demo.MusicStarter>(), "m_musicType", Audio.AudioManager.Music.Battle);

            // The opponent's panel opens with its buttons locked until an opponent is shown.
            AfterWire(() =>
            {
                OnClick(reroll, "m_rerollButton", rerollButton.Reroll).interactable = false;
                OnClick(reroll, "m_fightButton", rerollButton.Fight).interactable = false;
            });
            Activate(camera, pools, canvas, stats, music);
        }

        /// <summary>
        /// The ships that the battle draws: whose, hull, support or not, and the modules each has left.
        /// </summary>
        public static string DescribeBattle()
        {
            IEnumerable<string> ships = EngineHost.All<Ship>().Where(s => s.gameObject.activeInHierarchy)
                .Select(s => (s.side == ShipSide.Hero ? "yours " : "enemy ") + s.blueprintId + (s.isSupport ? " (support)" : "") + ": " + s.moduleCount + " modules");
            return Application.loadedLevelName == "Battle" ? "ships: " + string.Join(", ", ships) + "\n" : "";
        }

        /// <summary>
        /// The battle's persistent popups: the result (its opening clip starts the count-ups, OK
        /// leaves the battle), the league-up, the offer to sell a lost ship and the emptied ship.
        /// </summary>
        private static void BattlePopups(BattleManager battle, PopupManager popups)
        {
            BattleResultPopup result = Resources.Load<BattleResultPopup>("Prefabs/BattleResultPopup");
            Animations(result.GetComponent<Animator>(), ("VictoryOpen", 1f, "StartAnimation"));
            OnPress(result, "m_okButton", result.OkButtonPressed);
            LeagueUp league = Resources.Load<LeagueUp>("Prefabs/LeagueUpPopup");
            OnPress(league, "share", league.ShareInFB);
            OnPress(league, "ok", league.Close);
            SellShipAfterBattlePopup sell = Resources.Load<SellShipAfterBattlePopup>("Prefabs/SellShipAfterBattlePopup");
            OnPress(sell, "sell", sell.SellShip);
            OnPress(sell, "keep", sell.DontSell);
            ShipEmptiedPopup emptied = Resources.Load<ShipEmptiedPopup>("Prefabs/ShipEmptiedPopup");
            OnPress(emptied, "ok", emptied.Close);
            Set(battle, "m_shipPrefab", Resources.Load<Ship>("Prefabs/Ship"));
            Set(battle, "m_resultPopupPrefab", result);
            Set(battle, "m_sellShipPopupPrefab", sell);
            Set(popups, "m_shipEmptiedPopup", emptied);
        }

        /// <summary>
        /// The tutorial's hand: the helper's own object, an image its tweens move and scale; it lets the pointer through.
        /// </summary>
        private static void Hand(GameObject hand)
        {
            hand.GetComponent<Image>().raycastTarget = false;
            Set(hand.GetComponent<HelpModuleDrag>(), "m_gameObject", hand);
            Set(hand.GetComponent<HelpModuleDrag>(), "m_image", hand.GetComponent<Image>());
        }
    }
}
