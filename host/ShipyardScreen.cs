using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UI;
using UI.Popup;
using static Host.Wiring;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// The shipyard screen: the slots, building, buying and mods. The canvas' origin is the
        /// screen's centre (1280 x 720); the controls sit at the edges so that the ship in the middle
        /// takes the pointer: the carousel's swipe area in the yard, the grid while building.
        /// </summary>
        private static void ShipyardScreen(GameObject menuObject)
        {
            GameObject shipyard = Screen(menuObject, "m_shipyard", typeof(UI.ShipyardUI), typeof(ModulePicker), typeof(UI.ModuleUIHandler),
                typeof(BuildCostPanel), typeof(BuildHelper), typeof(PowerMeter), typeof(FTFHighlighter), typeof(MouseOverFix));
            UI.ShipyardUI ui = shipyard.GetComponent<UI.ShipyardUI>();
            Transform root = shipyard.transform;
            Set(ui, "m_shipPrefab", Resources.Load<Ship>("Prefabs/Ship"));

            // The carousel: a scroll rect over the whole view, behind the controls.
            BuildCameraController carousel = (BuildCameraController)Find(typeof(BuildCameraController));
            GameObject swipe = YardPart(null, "carousel", root, 0, 0, typeof(Image), typeof(ScrollRect), typeof(SwipeArea));
            ((RectTransform)swipe.transform).sizeDelta = new Vector2(1280, 720);
            Set(carousel, "m_scrollRect", swipe.GetComponent<ScrollRect>());
            Set(carousel, "m_rect", YardPart(null, "content", swipe.transform, 0, 0).transform);
            Set(carousel, "m_camera", carousel.GetComponent<Camera>());

            Transform yard = YardPart(ui, "m_yardPanel", root, 0, -300).transform;
            YardButtons(ui, yard, -560, "m_buildButton", "m_battleButton", "m_practiceButton", "m_repairButton", "m_buyButton", "m_tradeButton", "m_modsButton", "m_buySlotButton");
            YardPart(ui, "m_supportButton", yard, 320, 0, typeof(Image), typeof(Button));
            YardPart(ui, "m_infoText", yard, 450, 0, typeof(Text));
            YardPart(ui, "m_techNotification", yard, -560, 60);
            YardPart(ui, "m_previousButton", root, -590, 0, typeof(Image), typeof(Button));
            YardPart(ui, "m_nextButton", root, 590, 0, typeof(Image), typeof(Button));

            Transform build = YardPart(ui, "m_buildPanel", root, 0, -300).transform;
            YardButtons(ui, build, 300, "m_undoButton", "m_cancelButton", "m_acceptButton");
            ModulePicker picker = shipyard.GetComponent<ModulePicker>();
            // The picker is a strip along the bottom edge, under the grid's lowest row, which the build camera
            // frames a little above it (BuildCamera.ZoomOutToShip).
            Transform list = YardPart(picker, "m_container", build, -220, -40).transform;
            GameObject template = YardPart(picker, "m_buttonPrefab", list, 0, 0, typeof(Image), typeof(ModuleButton));
            template.SetActive(false);
            YardPart(template.GetComponent<ModuleButton>(), "m_name", template.transform, 0, 0, typeof(Text));
            YardPart(template.GetComponent<ModuleButton>(), "m_icon", template.transform, 0, 0, typeof(Image));
            template.GetComponentsInChildren<RectTransform>(true).ToList().ForEach(r => r.sizeDelta = new Vector2(100, 40));
            YardPart(shipyard.GetComponent<BuildCostPanel>(), "m_costText", build, -560, 600, typeof(Text));
            PowerMeter power = shipyard.GetComponent<PowerMeter>();
            YardPart(power, "m_greenBar", build, -440, 600, typeof(Image));
            YardPart(power, "m_redBar", build, -440, 600, typeof(Image));
            YardPart(power, "m_indicator", build, -440, 600, typeof(Image));
            GameObject powerText = YardPart(power, "m_text", build, -320, 600, typeof(Text));
            powerText.name = "m_powerText";

            Transform buy = YardPart(ui, "m_buyPanel", root, 0, -300).transform;
            YardButtons(ui, buy, 300, "m_buyCancelButton", "m_buyConfirmButton");
            YardPart(ui, "m_buyInfoText", buy, -300, 0, typeof(Text));

            // Hints that follow the pointer or lie over the grid let it through.
            UI.ModuleUIHandler handler = shipyard.GetComponent<UI.ModuleUIHandler>();
            GameObject circle = YardPart(handler, "m_holdCircleImage", root, 0, 0, typeof(Image));
            circle.GetComponent<Image>().raycastTarget = false;
            Set(handler, "m_holdCircleTransform", circle.transform);
            Hand(YardPart(null, "help", root, 0, 0, typeof(Image), typeof(HelpModuleDrag)));
            GameObject helpText = YardPart(shipyard.GetComponent<BuildHelper>(), "m_text", root, 0, 250, typeof(Text));
            helpText.name = "m_buildHelpText";
            helpText.GetComponent<Text>().raycastTarget = false;

            YardModPanel(ui, root);
            Set(ui, "m_replacePopupPrefab", YardPopup<ReplacePopup>("ReplacePopup", "Replace your ship with ", "yes", "no"));
            Set(ui, "m_tradePopupPrefab", YardPopup<TradeShipPopup>("TradeShipPopup", "Trade your ship for crystals?", "yes", "no"));

            AfterWire(() =>
            {
                // The menu bar that the build mode slides away (PlayerMenu.HideMenuBar): it hangs from
                // the top edge and holds the menu's buttons and currencies, so that hiding it
                // (PlayerMenu.SetupButtons) hides them all.
                UI.PlayerMenu menu = menuObject.GetComponent<UI.PlayerMenu>();
                RectTransform bar = YardPart(null, "m_mainBarTransform", YardPart(null, "top", menuObject.transform, 0, 360).transform, 0, -108.5f).GetComponent<RectTransform>();
                Set(menu, "m_mainBarTransform", bar);
                Transform menuBar = ((GameObject)Get(menu, "m_menuBar")).transform;
                menuBar.SetParent(bar, false);
                foreach (string field in new[] { "m_profileButton", "m_shipyardButton", "m_socialButton", "m_leaderboardButton", "m_teachTreeButton", "m_optionsButton", "m_techTreeButton", "m_ffaButton" })
                {
                    ((Component)Get(menu, field)).transform.SetParent(menuBar, false);
                }
            });
        }

        /// <summary>
        /// What the build screen shows of the ship being built and where to aim: its grid (top row
        /// first), the modules on it, where its cells are on the screen and where the picker's
        /// buttons are. Empty when no ship is being built.
        /// </summary>
        public static string DescribeBuild()
        {
            Ship ship = UI.ModuleUIHandler.Instance != null ? UI.ModuleUIHandler.Instance.ship : null;
            if (ship == null || !ship.isBeingBuilt || ModulePicker.Instance == null)
            {
                return "";
            }
            CultureInfo c = CultureInfo.InvariantCulture;
            int width = (int)ship.gridSize.x, height = (int)ship.gridSize.y;
            StringBuilder sb = new StringBuilder("grid (top row first; . none I X E B=IX N=IE Y=XE A=all; # a module)\n");
            List<string> modules = new List<string>();
            for (int y = height - 1; y >= 0; y--)
            {
                sb.Append("  ");
                for (int x = 0; x < width; x++)
                {
                    ShipCell cell = ship.GetCell(new IntVector2(x, y));
                    sb.Append(cell.IsEmpty() ? ".IXBENYA"[(int)cell.GetModuleFlags()] : '#');
                }
                sb.AppendLine();
            }
            HashSet<ShipBuilding.Modules.Module> seen = new HashSet<ShipBuilding.Modules.Module>();
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    ShipBuilding.Modules.Module module = ship.GetCell(new IntVector2(x, y)).GetModule();
                    if (module != null && seen.Add(module))
                    {
                        modules.Add(x + "," + y + " " + module.moduleKey);
                    }
                }
            }
            sb.AppendLine("modules (x,y of the bottom left cell): " + string.Join(", ", modules));
            UnityEngine.Camera view = UnityEngine.Camera.main;
            Transform first = ship.GetCell(new IntVector2(0, 0)).transform;
            Vector3 origin = view.WorldToScreenPoint(first.position);
            Vector3 stepX = view.WorldToScreenPoint(first.parent.TransformPoint(first.localPosition + Vector3.right)) - origin;
            Vector3 stepY = view.WorldToScreenPoint(first.parent.TransformPoint(first.localPosition + Vector3.up)) - origin;
            sb.AppendLine(string.Format(c, "cell x,y (from the bottom left) is at screen {0:0.#} + {2:0.#}*x, {1:0.#} + {3:0.#}*y", origin.x, origin.y, stepX.x, stepY.y));
            sb.AppendLine("picker (drag up from a module onto a cell; a tap shows its info): " + string.Join(", ",
                ModulePicker.Instance.buttons.Select(b => string.Format(c, "{0} at {1:0.#} {2:0.#}", b.name, b.transform.position.x, b.transform.position.y))));
            return sb.ToString();
        }

        /// <summary>
        /// The mod panel (UI.ModUI): a row of mod buttons and the price box with its buy button.
        /// </summary>
        private static void YardModPanel(UI.ShipyardUI ui, Transform root)
        {
            GameObject panel = YardPart(ui, "m_modPanel", root, 0, -180, typeof(UI.ModUI));
            UI.ModUI mods = panel.GetComponent<UI.ModUI>();
            YardPart(mods, "m_modButtonContainer", panel.transform, -300, 0);
            YardPart(mods, "m_modName", panel.transform, 0, 60, typeof(Text));
            Transform box = YardPart(mods, "m_purchaseContainer", panel.transform, 300, 0).transform;
            YardPart(mods, "m_cost", box, 0, 60, typeof(Text));
            YardPart(mods, "m_purchase", box, 0, 0, typeof(Image), typeof(Button)).GetComponent<Button>().onClick.AddListener(mods.BuyMod);
            GameObject template = YardPart(mods, "m_modButtonTemplate", panel.transform, 0, 0, typeof(Image), typeof(Button));
            template.name = "mod";
            template.SetActive(false);
            // Each mod's button is told apart by its numeral: modI, modII ...
            NameShown(template, "mod", YardPart(null, "Text", template.transform, 0, 0, typeof(Text)).GetComponent<Text>());
            Set(mods, "m_modUnlockedPopup", YardPopup<Popup>("ModUnlockedPopup", "Modification installed!", "ok"));
            Set(mods, "m_ownedColor", Color.green);
            Set(mods, "m_defaultColor", Color.white);
            panel.SetActive(false);
        }

        /// <summary>
        /// An object named after the field it fills (or after name when owner is null), at a position
        /// from its parent's centre.
        /// </summary>
        private static GameObject YardPart(Component owner, string name, Transform parent, float x, float y, params Type[] components)
        {
            GameObject go = Make(name, parent, components);
            go.transform.localPosition = new Vector3(x, y, 0f);
            if (owner != null)
            {
                Fill(owner, name, go);
            }
            return go;
        }

        /// <summary>
        /// Buttons side by side from x, 110 apart.
        /// </summary>
        private static void YardButtons(Component owner, Transform parent, float x, params string[] buttons)
        {
            foreach (string b in buttons)
            {
                YardPart(owner, b, parent, x, 0, typeof(Image), typeof(Button));
                x += 110;
            }
        }

        /// <summary>
        /// A popup prefab: the popup component, its message and its buttons, each calling the
        /// popup's method for it (yes: Accept or Yes, no: Cancel or Close, ok: Close).
        /// </summary>
        private static T YardPopup<T>(string name, string text, params string[] buttons) where T : Popup
        {
            JArray children = new JArray(new JObject { ["name"] = "text", ["components"] = new JArray(new JObject { ["type"] = "Text", ["fields"] = new JObject { ["text"] = text } }) });
            foreach (string b in buttons)
            {
                children.Add(new JObject { ["name"] = b, ["components"] = new JArray(new JObject { ["type"] = "Image" }, new JObject { ["type"] = "Button" }) });
            }
            JObject fields = new JObject();
            if (typeof(T) == typeof(ReplacePopup))
            {
                fields["m_text"] = "text";
            }
            if (typeof(T) == typeof(TradeShipPopup))
            {
                children.Add(new JObject { ["name"] = "m_hardReward", ["components"] = new JArray(new JObject { ["type"] = "Text" }) });
                fields["m_hardReward"] = "m_hardReward";
            }
            JObject json = new JObject
            {
                ["name"] = name,
                ["components"] = new JArray(new JObject { ["type"] = "RectTransform" }, new JObject { ["type"] = typeof(T).FullName, ["fields"] = fields }),
                ["children"] = children
            };
            T popup = EngineHost.BuildAsset(json).GetComponent<T>();
            foreach (string b in buttons)
            {
                string method = b == "ok" ? "Close" : b == "no" ? (popup is ReplacePopup ? "Cancel" : "Close") : popup is ReplacePopup ? "Accept" : "Yes";
                var action = (UnityEngine.Events.UnityAction)Delegate.CreateDelegate(typeof(UnityEngine.Events.UnityAction), popup, method);
                popup.transform.Find(b).GetComponent<Button>().onClick.AddListener(action);
            }
            if (popup is TradeShipPopup trade)
            {
                Set(trade, "m_shipClearedPopup", YardPopup<Popup>("ShipTradedPopup", "Your ship was traded.", "ok"));
            }
            return popup;
        }

        /// <summary>
        /// The carousel's touch area, doing what the scroll rect and its event trigger do in the
        /// scene: a press that moves drags the scroll position (OnDrag, then EndDrag with the speed
        /// of the release), one that does not is a tap on the ship (OnClick).
        /// </summary>
        private class SwipeArea : MonoBehaviour, IPointerDownHandler
        {
            private bool m_down;
            private bool m_dragging;
            private Vector3 m_press;
            private Vector3 m_last;

            public void OnPointerDown(PointerEventData eventData)
            {
                m_down = true;
                m_dragging = false;
                m_press = m_last = Input.mousePosition;
            }

            private void Update()
            {
                if (!m_down)
                {
                    return;
                }
                BuildCameraController carousel = BuildCameraController.Instance;
                ScrollRect scroll = GetComponent<ScrollRect>();
                Vector3 delta = Input.mousePosition - m_last;
                m_last = Input.mousePosition;
                if (Input.GetMouseButton(0))
                {
                    if (!m_dragging && Mathf.Abs(m_last.x - m_press.x) > 10f)
                    {
                        m_dragging = true;
                        carousel.OnDrag();
                    }
                    if (m_dragging)
                    {
                        scroll.velocity = new Vector2(delta.x / Time.deltaTime, 0f);
                        scroll.horizontalNormalizedPosition -= delta.x / UnityEngine.Screen.width;
                    }
                    return;
                }
                m_down = false;
                if (m_dragging)
                {
                    carousel.EndDrag();
                }
                else
                {
                    carousel.OnClick();
                }
            }
        }
    }
}
