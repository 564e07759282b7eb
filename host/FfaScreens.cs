using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using UI;
using UI.Popup;
using static Host.Wiring;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// The fleet arena's setup and battle screens.
        /// </summary>
        private static void FfaScreens(GameObject menuObject)
        {
            GameObject ffa = Screen(menuObject, "m_ffa", typeof(FFASetup));
            FFASetup setup = ffa.GetComponent<FFASetup>();
            GameObject destroyed = Marker("Destroyed");
            GameObject destroyedFlagship = Marker("DestroyedFlagship");
            Set(setup, "m_fleetView", FleetView("m_fleetView", ffa.transform, destroyed, destroyedFlagship));
            GameObject locked = Make("m_ffaLocked", ffa.transform, typeof(Text), typeof(TextLocalizer));
            locked.GetComponent<Text>().text = "%LEVEL% 3";
            Set(setup, "m_ffaLocked", locked);
            // A row of the buy list: the ship, its price and the plus button that buys it.
            GameObject template = Make("m_shipTemplate", ffa.transform);
            ((RectTransform)template.transform).sizeDelta = new Vector2(600, 120);
            Make("ShipIcon", template.transform, typeof(Image));
            Text shipName = Make<Text>("ShipName", template.transform);
            Make("Soft", Make("CreditsArea", template.transform).transform, typeof(Text));
            // The rows stand one under the other: each plus button is told apart by its row's ship
            // (buyScout ...), once the game has found it by its name.
            NameShown(Make("PlusIcon", template.transform, typeof(Image), typeof(Button)), "buy", shipName);
            template.SetActive(false);
            Set(setup, "m_shipTemplate", template);
            Set(setup, "m_ffaButton", Button("fight", ffa.transform, setup.GoToBattle));
            Set(setup, "m_helpPopup", HelpPopup());
            AfterWire(() => ((ScrollRect)Get(setup, "m_scrollRect")).onValueChanged.AddListener(v => setup.OnScrolled()));

            GameObject battle = Screen(menuObject, "m_ffaBattle", typeof(FFABattleView));
            List<FFAFleetView> fleets = new List<FFAFleetView>();
            List<Text> nicknames = new List<Text>();
            for (int i = 0; i < 4; i++)
            {
                fleets.Add(FleetView("Fleet" + i, battle.transform, destroyed, destroyedFlagship));
                nicknames.Add(Make<Text>("m_nickname", fleets[i].transform));
            }
            Set(battle.GetComponent<FFABattleView>(), "m_fleetViews", fleets);
            Set(battle.GetComponent<FFABattleView>(), "m_nicknameTexts", nicknames);
        }

        /// <summary>
        /// Nine fleet slots, each an "Icon" image under its own slot object (where the destroyed
        /// markers go).
        /// </summary>
        private static FFAFleetView FleetView(string name, Transform parent, GameObject destroyed, GameObject destroyedFlagship)
        {
            FFAFleetView view = Make<FFAFleetView>(name, parent);
            List<Image> icons = new List<Image>();
            for (int i = 0; i < 9; i++)
            {
                icons.Add(Make<Image>("Icon", Make("Slot" + i, view.transform).transform));
            }
            Set(view, "m_slotIcons", icons);
            Set(view, "m_destroyedIcon", destroyed);
            Set(view, "m_destroyedIconSlot0", destroyedFlagship);
            return view;
        }

        /// <summary>
        /// A hidden prefab: a destroyed-ship marker that says so.
        /// </summary>
        private static GameObject Marker(string name)
        {
            GameObject marker = EngineHost.BuildAsset(new JObject { ["name"] = name, ["components"] = new JArray(new JObject { ["type"] = "UnityEngine.UI.Text" }) });
            marker.GetComponent<Text>().text = "destroyed";
            return marker;
        }

        /// <summary>
        /// The arena's help popup, closed by its "ok" button.
        /// </summary>
        private static Popup HelpPopup()
        {
            Popup popup = EngineHost.BuildAsset(Node("FFAHelp", typeof(Popup), Node("ok", typeof(Image), typeof(Button)))).GetComponent<Popup>();
            OnPress(popup, "ok", popup.Close);
            return popup;
        }
    }
}
