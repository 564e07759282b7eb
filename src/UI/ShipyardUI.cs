/*
 * Runs the shipyard menu: BuildShips creates one Ship per open slot, up to m_maxSlots, from
 * Shipyard's saved data, and gives the BuildCameraController carousel a position, step and size
 * per slot. The flags m_isBuilding and m_isBuying pick one of three modes; Build or BuildSupport
 * and Buy enter them, and LeaveBuild and LeaveBuy restore the slot's ship, the camera target and
 * the menu bar. Every frame Update builds the ships if needed, polls the layout while building and
 * calls RefreshUI, which sets each button from the mode, the slot and FirstTimeFlow's FlowData
 * flags. Server requests for repair, trade and purchase attach a one-shot listener before sending
 * and detach it in the reply handler. s_lastSlot and s_lastSession carry the selected slot across
 * scene reloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using Holoville.HOTween;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ShipBuilding.Modules;
using UI.Popup;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Utils;

namespace UI
{
    /// <summary>
    /// The shipyard screen: one ship per open slot side by side in the world, a carousel between
    /// them, and the three modes of the current slot: yard (battle, repair, trade, mods, buy a slot),
    /// build (modules onto the grid of the ship or of the support ship its hull carries, accept /
    /// cancel / undo) and buy (browse hulls, buy one).
    /// It calls the first-time flow's yard, buy and build hooks and obeys its gating flags.
    /// </summary>
    public class ShipyardUI : NonPersistentSingleton<ShipyardUI>
    {
        /// <summary>
        /// Handled by OnShowShipGrid, which makes the grid of the previewed or built ship visible
        /// if it is hidden.
        /// </summary>
        public class ShowShipGridEvent : EventManager.IEvent
        {
        }

        [SerializeField] private Ship m_shipPrefab;
        /// <summary>
        /// World distance along x between neighbouring slots: slot i sits at x = i * m_slotSpacing,
        /// so slot 3 is at 120 with the default 40.
        /// </summary>
        [SerializeField] private float m_slotSpacing = 40f;
        /// <summary>
        /// Factor on the fit-to-grid orthographic size in the yard, which leaves a margin around
        /// the ship; empty slots use BuildCamera's own size instead.
        /// </summary>
        [SerializeField] private float m_yardZoom = 1.5f;
        /// <summary>
        /// Caps the slots shown even if Shipyard reports more open; the buy-slot button is hidden
        /// once this many slots exist.
        /// </summary>
        [SerializeField] private int m_maxSlots = 8;

        [SerializeField] private GameObject m_yardPanel;
        [SerializeField] private GameObject m_buildPanel;
        [SerializeField] private GameObject m_buyPanel;
        [SerializeField] private GameObject m_modPanel;
        [SerializeField] private GameObject m_techNotification;
        [SerializeField] private Text m_infoText;
        [SerializeField] private Text m_buyInfoText;

        [SerializeField] private Button m_previousButton;
        [SerializeField] private Button m_nextButton;
        [SerializeField] private Button m_buildButton;
        [SerializeField] private Button m_supportButton;
        [SerializeField] private Button m_battleButton;
        [SerializeField] private Button m_practiceButton;
        [SerializeField] private Button m_repairButton;
        [SerializeField] private Button m_buyButton;
        [SerializeField] private Button m_tradeButton;
        [SerializeField] private Button m_modsButton;
        [SerializeField] private Button m_buySlotButton;
        [SerializeField] private Button m_acceptButton;
        [SerializeField] private Button m_cancelButton;
        [SerializeField] private Button m_undoButton;
        [SerializeField] private Button m_buyConfirmButton;
        [SerializeField] private Button m_buyCancelButton;

        [SerializeField] private ReplacePopup m_replacePopupPrefab;
        [SerializeField] private TradeShipPopup m_tradePopupPrefab;

        // Kept across scene loads within a session: buying a ship or a slot reloads the menu, which
        // then opens here; a new login starts at the first slot.
        private static int s_lastSlot;
        private static string s_lastSession;

        /// <summary>
        /// Indexed by slot; an entry is null where the slot had no readable ship when built, so
        /// Count is the number of slots shown, not of ships.
        /// </summary>
        private List<Ship> m_ships = new List<Ship>();
        /// <summary>
        /// False until BuildShips runs and again after DestroyShips; EnsureShips checks it, so any
        /// accessor that goes through GetShip builds the ships on demand.
        /// </summary>
        private bool m_shipsBuilt;
        private int m_currentSlot;
        private bool m_isBuilding;
        private bool m_isBuying;
        private bool m_arrowsDisabled;
        /// <summary>
        /// Whether the accept button may show during a build; Build sets it from the flow's
        /// hideBuildAccept and ShowBuildAccept turns it on.
        /// </summary>
        private bool m_acceptVisible;
        /// <summary>
        /// Countdown lowered in LateUpdate; EnterYard runs when it reaches 0, so a value of 2 means
        /// the second LateUpdate after it was set.
        /// </summary>
        private int m_enterYardFrames;
        /// <summary>
        /// Hulls offered in buy mode, refilled by each Buy; m_buyIndex wraps within it.
        /// </summary>
        private List<Blueprint> m_buyList = new List<Blueprint>();
        private int m_buyIndex;
        /// <summary>
        /// The hull shown while buying; destroyed and created anew on every browse step.
        /// </summary>
        private Ship m_preview;
        /// <summary>
        /// Non-null only while a support ship is being built; it then stands in for the hidden main
        /// ship as BuiltShip.
        /// </summary>
        private Ship m_support;
        /// <summary>
        /// Slot taken when a repair or trade request is sent, so the reply updates that slot even
        /// if the player moved to another one meanwhile.
        /// </summary>
        private int m_requestSlot;
        /// <summary>
        /// Last save string seen by TrackLayout; Build resets it to null so the first poll always
        /// updates the cost panel.
        /// </summary>
        private string m_lastLayout;
        /// <summary>
        /// Seconds until TrackLayout next serializes the layout, so it runs at most every 0.2 s.
        /// </summary>
        private float m_layoutTimer;
        /// <summary>
        /// Last untranslated strings given to SetText, so Localizer.Convert runs only when the text
        /// changes and not every frame.
        /// </summary>
        private string m_infoRaw;
        private string m_buyInfoRaw;

        /// <summary>
        /// While true, ShowSlot snaps back to the current slot and RefreshUI disables the carousel.
        /// </summary>
        public bool swipeDisabled { get; set; }

        public int CurrentSlot
        {
            get { return m_currentSlot; }
        }

        private int SlotCount
        {
            get { return m_ships.Count; }
        }

        /// <summary>
        /// Read anew at each use instead of cached; AcceptBuild depends on seeing a different value
        /// after a flow hook has run.
        /// </summary>
        private static FirstTimeFlow.FlowData Flow
        {
            get { return FirstTimeFlow.Instance.data; }
        }

        private void Start()
        {
            // Every button is wired once here; Listen skips buttons left unassigned in the
            // inspector.
            Listen(m_previousButton, () => Step(-1));
            Listen(m_nextButton, () => Step(1));
            Listen(m_buildButton, Build);
            Listen(m_supportButton, BuildSupport);
            Listen(m_battleButton, Battle);
            Listen(m_practiceButton, Practice);
            Listen(m_repairButton, InstantRepair);
            Listen(m_buyButton, Buy);
            Listen(m_tradeButton, Trade);
            Listen(m_modsButton, ToggleMods);
            Listen(m_buySlotButton, BuySlot);
            Listen(m_acceptButton, AcceptBuild);
            Listen(m_cancelButton, CancelBuild);
            Listen(m_undoButton, Undo);
            Listen(m_buyConfirmButton, ConfirmBuy);
            Listen(m_buyCancelButton, LeaveBuy);
        }

        private static void Listen(Button button, UnityAction action)
        {
            if (button != null)
            {
                button.onClick.AddListener(action);
            }
        }

        private void OnEnable()
        {
            // Only this event is attached for the whole enabled time; server reply events are
            // attached per request.
            EventManager.Attach<ShowShipGridEvent>(OnShowShipGrid);
            // The ships are built on first use (at the latest in Update), once the scene is complete.
            m_enterYardFrames = 2;
        }

        private void OnDisable()
        {
            EventManager.Detach<ShowShipGridEvent>(OnShowShipGrid);
            // A reply handler attached by InstantRepair, TradeShip or ActuallyBuyShip is removed
            // here when the screen is disabled before its reply arrives.
            EventManager.Detach<ServerManager.ShipPurchaseEvent>(OnShipPurchased);
            EventManager.Detach<ServerManager.ShipRepairedEvent>(OnShipRepaired);
            EventManager.Detach<ServerManager.ShipSellEvent>(OnShipTraded);
        }

        /// <summary>
        /// The ships are there at once; the yard itself (camera, texts, tutorial hooks) is entered two
        /// frames later, after the menu's and the tutorial highlighter's Start have run.
        /// </summary>
        public void ResetFrameLateHack()
        {
            EnsureShips();
            // Restarting the countdown makes EnterYard run again, reselecting s_lastSlot and
            // calling flow.OnEnterYard.
            m_enterYardFrames = 2;
        }

        private void LateUpdate()
        {
            // The pre-decrement runs only while the count is positive, so EnterYard fires once per
            // countdown and the counter then rests at 0.
            if (m_enterYardFrames > 0 && --m_enterYardFrames == 0)
            {
                EnterYard();
            }
        }

        private void Update()
        {
            // Builds the ships on the first frame when nothing has called GetShip or
            // ResetFrameLateHack before.
            EnsureShips();
            if (m_isBuilding)
            {
                TrackLayout();
            }
            // Runs every frame so buttons follow repair timers and flow flags without any
            // notification.
            RefreshUI();
        }

        #region Ships and slots

        private void EnsureShips()
        {
            if (!m_shipsBuilt)
            {
                BuildShips();
            }
        }

        private void BuildShips()
        {
            m_ships.Clear();
            Shipyard yard = Shipyard.Instance;
            List<Vector3> positions = new List<Vector3>();
            List<float> steps = new List<float>();
            List<float> sizes = new List<float>();
            // Slots past m_maxSlots are ignored; with no open slot all lists stay empty and the
            // carousel receives empty lists.
            int count = Mathf.Min(yard.slotsOpen, m_maxSlots);
            for (int i = 0; i < count; i++)
            {
                Ship ship = null;
                // An empty save string leaves a null entry, but the slot still gets a camera
                // position, step and size, keeping indices in line with the carousel.
                string data = yard.GetMainShipData(i);
                if (!string.IsNullOrEmpty(data))
                {
                    ship = CreateShip(data, yard.GetMods(i), SlotPosition(i));
                }
                m_ships.Add(ship);
                positions.Add(CameraPosition(i));
                // A slot's step is its fraction of the way from first to last: with 5 slots, slot
                // 2 gets 2/4 = 0.5; a single slot gets 0 instead of dividing by 0.
                steps.Add(count > 1 ? i / (float)(count - 1) : 0f);
                sizes.Add(CameraSize(ship));
            }
            m_shipsBuilt = true;

            BuildCameraController carousel = NonPersistentSingleton<BuildCameraController>.Instance;
            if (carousel != null)
            {
                carousel.SetPositions(positions);
                carousel.SetInterpolationSteps(steps);
                carousel.SetCameraSizes(sizes);
            }
        }

        private Ship CreateShip(string data, int mods, Vector3 position)
        {
            Ship ship = Instantiate(m_shipPrefab);
            ship.transform.position = position;
            try
            {
                // The mod count is set on the ship before its save data is loaded.
                ship.mods = mods;
                ship.LoadData(data);
            }
            catch (Exception e)
            {
                // A slot whose save cannot be read shows as empty rather than breaking the yard.
                DebugWrapper.LogWarning("Cannot load ship: " + e.Message);
                Destroy(ship.gameObject);
                return null;
            }
            // After loading, the ship becomes a display model in the yard: out of build mode, grid
            // hidden, graphics created.
            ship.isBeingBuilt = false;
            ship.HideGrid(true);
            ship.LoadGraphics();
            return ship;
        }

        public void DestroyShips()
        {
            // These reach GetShip or GetCurrentShip, which build the ships through EnsureShips, so
            // they are called only while ships exist.
            if (m_shipsBuilt)
            {
                LeaveBuild();
                LeaveBuy();
                HideMods();
            }
            foreach (Ship ship in m_ships)
            {
                if (ship != null)
                {
                    Destroy(ship.gameObject);
                }
            }
            m_ships.Clear();
            m_shipsBuilt = false;
            // Cleared so the camera keeps no reference to a ship destroyed just above.
            if (BuildCamera.Instance != null)
            {
                BuildCamera.Instance.ship = null;
            }
        }

        /// <summary>
        /// The slot's ship object, also after ClearShip emptied the slot (null for a slot that had no
        /// ship when the yard was built).
        /// </summary>
        public Ship GetShip(int slot)
        {
            EnsureShips();
            // Any slot out of range, negative ones included, gives null instead of throwing.
            return slot >= 0 && slot < m_ships.Count ? m_ships[slot] : null;
        }

        /// <summary>
        /// The ship shown in the current slot, or null for an empty slot and while buying.
        /// </summary>
        public Ship GetCurrentShip()
        {
            // While buying, the slot's ship is hidden and the preview stands in, so callers see no
            // ship; a cleared slot also gives null though GetShip still returns its object.
            return m_isBuying || !HasShip(m_currentSlot) ? null : GetShip(m_currentSlot);
        }

        /// <summary>
        /// The ship on the grid while building: the support ship when that is built, else the current ship.
        /// </summary>
        private Ship BuiltShip
        {
            get { return m_support != null ? m_support : GetCurrentShip(); }
        }

        private bool HasShip(int slot)
        {
            // A slot holds a ship only if the object exists and Shipyard still has save data for
            // it; ClearShip removes the data but keeps the object.
            return slot < m_ships.Count && m_ships[slot] != null && !string.IsNullOrEmpty(Shipyard.Instance.GetMainShipData(slot));
        }

        /// <summary>
        /// Empties the slot (its modules were sold or the ship was worn out): the slot data is cleared
        /// and the ship hidden; the object stays so GetShip still names its blueprint.
        /// </summary>
        public void ClearShip(int slot)
        {
            Ship ship = GetShip(slot);
            if (!string.IsNullOrEmpty(Shipyard.Instance.GetMainShipData(slot)))
            {
                Shipyard.Instance.ClearSlot(slot);
            }
            if (ship != null)
            {
                ship.ClearAllModules();
                ship.gameObject.SetActive(false);
            }
            if (slot == m_currentSlot)
            {
                // Reselects the same slot at once without flow notifications, which moves the
                // camera to an empty slot and refreshes the buttons.
                SelectSlot(slot, true, false);
            }
        }

        private Vector3 SlotPosition(int slot)
        {
            return new Vector3(slot * m_slotSpacing, 0f, 0f);
        }

        private Vector3 CameraPosition(int slot)
        {
            Vector3 position = SlotPosition(slot);
            // Only x comes from the slot; z keeps the camera's current depth, so moving between
            // slots does not change it.
            position.z = BuildCamera.Instance.transform.position.z;
            return position;
        }

        private float CameraSize(Ship ship)
        {
            if (ship == null)
            {
                return BuildCamera.Instance.emptySlotZoomOutOrthosize;
            }
            // Example: a 10 x 6 grid on a 16:9 screen gives max(3, 10 / 3.56 = 2.81) = 3, times
            // the default 1.5 gives 4.5.
            return ConvertSizeToOrthoSize(ship.gridSize.x, ship.gridSize.y) * m_yardZoom;
        }

        public Vector3 GetCameraPosition()
        {
            return CameraPosition(m_currentSlot);
        }

        /// <summary>
        /// The orthographic size that shows the current ship in the yard.
        /// </summary>
        public float GetCameraSize()
        {
            return CameraSize(m_isBuying ? m_preview : GetCurrentShip());
        }

        /// <summary>
        /// The orthographic size at which a w x h area just fits the screen.
        /// </summary>
        public float ConvertSizeToOrthoSize(float w, float h)
        {
            // A zero screen height falls back to aspect 1 instead of dividing by zero.
            float aspect = Screen.height > 0 ? Screen.width / (float)Screen.height : 1f;
            // Orthographic size is half the visible height; the width is turned into a height
            // through the aspect. A 20 x 8 area at aspect 2 gives max(4, 5) = 5.
            return Mathf.Max(h / 2f, w / (2f * aspect));
        }

        private void EnterYard()
        {
            FirstTimeFlow.FlowData flow = Flow;
            if (s_lastSession != PlayerData.sessionId)
            {
                s_lastSession = PlayerData.sessionId;
                // Without slot arrows (the tutorial's steps) the newest ship is the one the step is about.
                s_lastSlot = NavigationAllowed(flow) ? 0 : Enumerable.Range(0, SlotCount).LastOrDefault(HasShip);
            }
            // A non-negative slot from Doors.TryToOpenSlot replaces the remembered slot; a
            // negative result leaves it unchanged.
            int slot = Doors.Instance.TryToOpenSlot();
            if (slot >= 0)
            {
                s_lastSlot = slot;
            }
            if (flow.hintSlotUnlock && !m_arrowsDisabled)
            {
                // The tutorial leads from the first slot to the right.
                s_lastSlot = 0;
            }
            // Instant so the camera jumps, and with notify false so entering the yard is not
            // reported to the flow as a slot change.
            SelectSlot(s_lastSlot, true, false);

            if (m_techNotification != null)
            {
                m_techNotification.SetActive(ModuleDatabase.Instance.HasNewTechAvailable());
            }
            if (!m_isBuilding && ModuleUIHandler.Instance != null)
            {
                // Module dragging belongs to the build mode only.
                ModuleUIHandler.Instance.enabled = false;
            }
            // The right-arrow hint is shown only when a slot exists to the right of slot 0.
            if (flow.hintSlotUnlock && m_currentSlot == 0 && SlotCount > 1)
            {
                NonPersistentSingleton<FTFHighlighter>.Instance.HighlightRightArrow();
            }
            if (flow.OnEnterYard != null)
            {
                // Called last, once slot, camera and panels are settled, so the flow's hook sees
                // the final state.
                flow.OnEnterYard();
            }
        }

        private void SelectSlot(int slot, bool instant, bool notify)
        {
            // Clamps into 0 to SlotCount - 1; with no slots Min gives -1 and Max lifts it to 0.
            // Slot 7 with 5 slots becomes 4.
            slot = Mathf.Max(0, Mathf.Min(slot, SlotCount - 1));
            // Compared before the assignment, so reselecting the same slot neither hides the mods
            // panel nor notifies the flow.
            bool changed = slot != m_currentSlot;
            if (changed)
            {
                HideMods();
            }
            m_currentSlot = slot;
            // Keeps the static copy in step so a reloaded scene reopens on this slot.
            s_lastSlot = slot;
            FocusCamera(instant);
            BuildCameraController carousel = NonPersistentSingleton<BuildCameraController>.Instance;
            if (carousel != null && SlotCount > 0)
            {
                carousel.SetPosition(slot);
            }
            RefreshUI();

            FirstTimeFlow.FlowData flow = Flow;
            if (changed && notify)
            {
                // The buy-slot hint fires on moving to any slot past the first while the flow
                // highlights slot purchase and its yard slot buttons are active.
                if (flow.highlightSlotPurchase && slot > 0 && flow.isYardSlotButtonsActive)
                {
                    NonPersistentSingleton<FTFHighlighter>.Instance.HighlightBuySlot();
                }
                if (flow.OnChangeSlot != null)
                {
                    flow.OnChangeSlot(slot);
                }
            }
        }

        /// <summary>
        /// BuildCamera frames a ship itself; an empty slot only gets its size from it, so the camera is
        /// moved here.
        /// </summary>
        private void FocusCamera(bool instant)
        {
            BuildCamera camera = BuildCamera.Instance;
            // The preview is the target while buying; otherwise BuiltShip, which is the support
            // ship while one is built.
            Ship ship = m_isBuying ? m_preview : BuiltShip;
            camera.ship = ship;
            if (ship == null)
            {
                // Any running position tween is stopped first so it cannot pull the camera away
                // from the new target.
                HOTween.Kill(camera.transform);
                if (instant)
                {
                    camera.transform.position = GetCameraPosition();
                }
                else
                {
                    HOTween.To(camera.transform, camera.zoomOutDuration, "position", GetCameraPosition());
                }
            }
            // Instant refreshes the camera for the new ship directly; otherwise it zooms out
            // towards it.
            if (instant)
            {
                camera.OnShipChanged();
            }
            else
            {
                camera.ZoomOutToShip(0f);
            }
        }

        private bool NavigationAllowed(FirstTimeFlow.FlowData flow)
        {
            // Slot navigation needs more than one slot, arrows not disabled by DisableSlotArrows,
            // and either of the flow's slot-button flags.
            return SlotCount > 1 && !m_arrowsDisabled && (flow.isBuySlotButtonsActive || flow.isYardSlotButtonsActive);
        }

        /// <summary>
        /// Arrow buttons: the next or previous slot, or the next or previous hull while buying.
        /// </summary>
        private void Step(int direction)
        {
            if (m_isBuilding)
            {
                return;
            }
            if (m_isBuying)
            {
                // Adding Count before the modulo keeps the index non-negative when stepping back
                // from 0: with 4 hulls, (0 - 1 + 4) % 4 = 3.
                m_buyIndex = (m_buyIndex + direction + m_buyList.Count) % m_buyList.Count;
                ShowPreview();
                return;
            }
            // SelectSlot clamps the target, so next on the last slot stays there.
            SelectSlot(m_currentSlot + direction, false, true);
        }

        /// <summary>
        /// Swipe to the next slot; a swipe that is not allowed snaps back.
        /// </summary>
        public void NextShip()
        {
            ShowSlot(m_currentSlot + 1);
        }

        public void PreviousShip()
        {
            ShowSlot(m_currentSlot - 1);
        }

        /// <summary>
        /// The carousel settled on a slot.
        /// </summary>
        public void ShowSlot(int slot)
        {
            if (m_isBuilding || m_isBuying)
            {
                return;
            }
            if (swipeDisabled || !NavigationAllowed(Flow))
            {
                // The current slot is still passed on so SelectSlot sets the carousel back to it.
                slot = m_currentSlot;
            }
            SelectSlot(slot, false, true);
        }

        /// <summary>
        /// A tap on the ship opens it for building, a tap on an empty slot opens the hulls for sale.
        /// </summary>
        public void ShipClicked()
        {
            if (m_isBuilding || m_isBuying)
            {
                return;
            }
            FirstTimeFlow.FlowData flow = Flow;
            // A tap on an empty slot opens the buy screen only when the flow allows buying in this
            // slot.
            if (GetCurrentShip() != null)
            {
                if (flow.isBuildButtonInteractable)
                {
                    Build();
                }
            }
            else if (flow.isBuyButtonInteractable && CanBuyHere(flow))
            {
                Buy();
            }
        }

        public void DisableSlotArrows()
        {
            m_arrowsDisabled = true;
            RefreshUI();
        }

        public void HideTechNotification()
        {
            if (m_techNotification != null)
            {
                m_techNotification.SetActive(false);
            }
        }

        public bool isBuildDeactive()
        {
            return !m_isBuilding;
        }

        #endregion

        #region Build

        public void Build()
        {
            // BuiltShip is read while m_support may already be set, so a call from BuildSupport
            // opens the new support ship.
            Ship ship = BuiltShip;
            if (ship == null || m_isBuilding || m_isBuying)
            {
                return;
            }
            FirstTimeFlow.FlowData flow = Flow;
            HideMods();
            m_isBuilding = true;
            // Hidden at first when the flow asks for it; ShowBuildAccept shows it later.
            m_acceptVisible = !flow.hideBuildAccept;
            m_lastLayout = null;
            RefreshUI();

            // The layout at entry is marked as original before editing; AcceptBuild marks it again
            // after saving.
            ship.SetCurrentAsOriginal();
            ship.isMainPlayer = true;
            ship.isBeingBuilt = true;
            ship.ShowGrid();
            ModuleUIHandler handler = ModuleUIHandler.Instance;
            handler.ship = ship;
            // Module dragging is enabled only during a build; LeaveBuild and EnterYard turn it off
            // again.
            handler.enabled = true;
            ModulePicker.Instance.Setup();
            if (BuildCostPanel.Instance != null)
            {
                BuildCostPanel.Instance.ResetCost();
            }
            NonPersistentSingleton<PlayerMenu>.Instance.HideMenuBar();
            BuildCamera.Instance.ZoomOutToShip(0f);
            ship.SetUIPowerPercentage();

            if (flow.OnEnterBuild != null)
            {
                flow.OnEnterBuild();
            }
        }

        /// <summary>
        /// Builds the support ship that the current hull carries (its blueprint's supportShip) in the
        /// hull's place: the slot's saved support, or an empty one.
        /// </summary>
        public void BuildSupport()
        {
            Ship main = GetCurrentShip();
            if (main == null || !main.hasSupport || m_isBuilding || m_isBuying)
            {
                return;
            }
            // Placed at the slot in the main ship's position; the main ship is hidden below so
            // only the support ship shows.
            m_support = Instantiate(m_shipPrefab);
            m_support.transform.position = SlotPosition(m_currentSlot);
            m_support.isSupport = true;
            m_support.mods = 0;
            string data = Shipyard.Instance.GetSupportShipData(m_currentSlot);
            // A slot with no saved support starts from the hull blueprint's supportShip.
            if (string.IsNullOrEmpty(data))
            {
                m_support.LoadBlueprint(BlueprintDatabase.Instance.GetBlueprint(main.blueprintId).supportShip, false);
            }
            else
            {
                m_support.LoadData(data);
            }
            m_support.isBeingBuilt = false;
            m_support.LoadGraphics();
            main.gameObject.SetActive(false);
            // FocusCamera now targets m_support through BuiltShip; Build then opens the same ship
            // for editing.
            FocusCamera(true);
            Build();
        }

        /// <summary>
        /// Called when the tutorial lets the player accept the guided build.
        /// </summary>
        public void ShowBuildAccept()
        {
            m_acceptVisible = true;
            Show(m_acceptButton, m_isBuilding, true);
        }

        /// <summary>
        /// Saves the layout to the slot (as its main or its support ship) and the server and goes back
        /// to the yard. An unfinished ship is saved too, and the fault is shown; the slot is battle
        /// ready when its main ship is.
        /// </summary>
        public void AcceptBuild()
        {
            Ship ship = BuiltShip;
            // Ignored while a module is dragged, so no half-placed module is saved.
            if (!m_isBuilding || ship == null || ModuleUIHandler.Instance.IsDraggingModule)
            {
                return;
            }
            Ship.BuildFaults fault = ship.IsBattleReady();
            bool ready = fault == Ship.BuildFaults.Valid;
            if (!ready)
            {
                ShowFault(ship, fault);
            }
            // The save goes to the slot's support or main data, depending on which ship is on the
            // grid; the server call is skipped when Shipyard reports no change.
            bool changed = m_support != null ? Shipyard.Instance.SetSlotSupport(ship.GetShipSaveData(), m_currentSlot) : Shipyard.Instance.SetSlotMain(ship.GetShipSaveData(), m_currentSlot);
            if (changed)
            {
                // The readiness sent to the server is that of the main ship, also when only the
                // support ship was edited.
                Shipyard.Instance.SaveSlotOnServer(m_currentSlot, GetCurrentShip().IsBattleReady() == Ship.BuildFaults.Valid);
            }
            ship.SetCurrentAsOriginal();
            LeaveBuild();

            FirstTimeFlow.FlowData flow = Flow;
            // OnShipBuilt fires only for a layout without a fault, while the yard hook below fires
            // in either case.
            if (ready && flow.OnShipBuilt != null)
            {
                flow.OnShipBuilt();
            }
            // OnShipBuilt may have moved the tutorial on; the yard hook of the new state follows.
            flow = Flow;
            if (flow.OnEnterYard != null)
            {
                flow.OnEnterYard();
            }
        }

        public void CancelBuild()
        {
            Ship ship = BuiltShip;
            if (!m_isBuilding || ship == null || ModuleUIHandler.Instance.IsDraggingModule)
            {
                return;
            }
            ship.CancelChanges();
            LeaveBuild();
        }

        public void Undo()
        {
            Ship ship = BuiltShip;
            if (m_isBuilding && ship != null && ship.HasUndos() && !ModuleUIHandler.Instance.IsDraggingModule)
            {
                ship.Undo();
            }
        }

        private void LeaveBuild()
        {
            // Returns at once outside build mode, so DestroyShips and other callers can call it
            // unconditionally.
            if (!m_isBuilding)
            {
                return;
            }
            m_isBuilding = false;
            if (m_support != null)
            {
                // The support ship shows only while it is built.
                Destroy(m_support.gameObject);
                m_support = null;
                GetShip(m_currentSlot).gameObject.SetActive(true);
            }
            // GetShip instead of BuiltShip, since the support ship has just been destroyed; the
            // main ship's build state is reset here.
            Ship ship = GetShip(m_currentSlot);
            if (ship != null)
            {
                ship.CancelHighlight();
                ship.isBeingBuilt = false;
                ship.isMainPlayer = false;
                ship.HideGrid(true);
            }
            ModuleUIHandler handler = ModuleUIHandler.Instance;
            if (handler != null)
            {
                handler.ship = null;
                handler.enabled = false;
            }
            NonPersistentSingleton<PlayerMenu>.Instance.ShowMenuBar();
            // Not instant: the camera animates from the build view back to the yard framing.
            FocusCamera(false);
            RefreshUI();
        }

        /// <summary>
        /// The cost panel shows what the modules on the grid are worth, updated when the layout
        /// changes.
        /// </summary>
        private void TrackLayout()
        {
            // The timer keeps falling while a module is dragged, so the check runs on the first
            // frame after the drop.
            m_layoutTimer -= Time.deltaTime;
            Ship ship = BuiltShip;
            if (ship == null || m_layoutTimer > 0f || ModuleUIHandler.Instance.IsDraggingModule)
            {
                return;
            }
            m_layoutTimer = 0.2f;
            // Comparing the whole save string catches any change to the layout without tracking
            // single edits.
            string layout = ship.GetShipSaveData();
            if (layout == m_lastLayout)
            {
                return;
            }
            m_lastLayout = layout;
            if (BuildCostPanel.Instance != null)
            {
                // The panel's target is the sum of module costs, negated.
                BuildCostPanel.Instance.targetCost = -LayoutValue(layout);
            }
        }

        private static int LayoutValue(string layout)
        {
            int total = 0;
            // The save is JSON whose "cells" entry is an array of strings, each a JSON object in
            // turn; a "module" value is the key given to GetModulePrefab.
            Dictionary<string, object> save = JsonConvert.DeserializeObject<Dictionary<string, object>>(layout);
            foreach (string json in ((JArray)save["cells"]).ToObject<List<string>>())
            {
                Dictionary<string, object> cell = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
                object key;
                if (cell.TryGetValue("module", out key))
                {
                    Module prefab = ModuleDatabase.Instance.GetModulePrefab((string)key);
                    // Unknown module keys add 0. Cells holding modules costing 50 and 30 and one
                    // empty cell give 80.
                    total += prefab != null ? prefab.cost : 0;
                }
            }
            return total;
        }

        private void ShowFault(Ship ship, Ship.BuildFaults fault)
        {
            // The enum name forms the localization key: NotFull becomes %FAULT_NOTFULL%.
            string key = "%FAULT_" + fault.ToString().ToUpperInvariant() + "%";
            if (BuildHelper.Instance != null)
            {
                BuildHelper.Instance.Show(Localizer.Instance.Convert(key));
            }
            // Empty cells are highlighted only on a ship in build mode, so from AcceptBuild but
            // not from StartBattle in the yard.
            if (fault == Ship.BuildFaults.NotFull && ship.isBeingBuilt)
            {
                ship.HighlightEmptyCells();
            }
        }

        private void OnShowShipGrid(ShowShipGridEvent e)
        {
            // In the yard no grid is shown; only the preview or the built ship qualifies.
            Ship ship = m_isBuying ? m_preview : (m_isBuilding ? BuiltShip : null);
            if (ship != null && !ship.isGridVisible)
            {
                ship.ShowGrid();
            }
        }

        #endregion

        #region Yard actions

        public void Battle()
        {
            StartBattle(false);
        }

        public void Practice()
        {
            StartBattle(true);
        }

        private void StartBattle(bool practice)
        {
            Ship ship = GetCurrentShip();
            if (ship == null || m_isBuilding || m_isBuying)
            {
                return;
            }
            HideMods();
            // Layout faults are checked before the repair timer, so a faulty ship shows its fault
            // even while repairing.
            Ship.BuildFaults fault = ship.IsBattleReady();
            if (fault != Ship.BuildFaults.Valid)
            {
                ShowFault(ship, fault);
                return;
            }
            // Practice is allowed during a repair; a real battle returns silently, and RefreshUI
            // has already greyed its button.
            if (!practice && RepairTimeLeft(m_currentSlot) > 0f)
            {
                return;
            }
            BattleManager.Instance.GoToBattle(m_currentSlot, practice);
        }

        private float RepairTimeLeft(int slot)
        {
            // The slot stores a deadline on the realtimeSinceStartup clock, negative meaning no
            // repair. Deadline 500 at time 380 leaves 120 s; a passed deadline gives 0.
            float deadline = Shipyard.Instance.GetTimeleftInSlot(slot);
            return deadline < 0f ? 0f : Mathf.Max(0f, deadline - Time.realtimeSinceStartup);
        }

        /// <summary>
        /// Hard currency for finishing the repair now: the hull's repair cost for the share of the
        /// repair time still left, at least 1.
        /// </summary>
        private int RepairCost(int slot)
        {
            Ship ship = GetShip(slot);
            float left = RepairTimeLeft(slot);
            Blueprint blueprint = ship != null ? BlueprintDatabase.Instance.GetBlueprint(ship.blueprintId) : null;
            if (blueprint == null || left <= 0f)
            {
                return 0;
            }
            // Cost follows the remaining share, rounded up: repairCost 30, repairTime 600 and 120
            // s left give 6; 1 s left gives ceil(0.05) = 1. Max(1, repairTime) avoids dividing by
            // 0.
            return Mathf.Max(1, Mathf.CeilToInt(blueprint.repairCost * left / Mathf.Max(1, blueprint.repairTime)));
        }

        public void InstantRepair()
        {
            Ship ship = GetCurrentShip();
            int cost = RepairCost(m_currentSlot);
            if (ship == null || cost <= 0)
            {
                return;
            }
            if (PlayerData.hardCurrency < cost)
            {
                PopupManager.Instance.ShowNotEnoughHard();
                return;
            }
            // Captured before the request so OnShipRepaired updates this slot.
            m_requestSlot = m_currentSlot;
            // Detach then Attach keeps exactly one subscription even if the button is pressed
            // again before the reply.
            EventManager.Detach<ServerManager.ShipRepairedEvent>(OnShipRepaired);
            EventManager.Attach<ServerManager.ShipRepairedEvent>(OnShipRepaired);
            ServerManager.Instance.InstantRepair(m_currentSlot, cost);
            PopupManager.Instance.ShowLoadPopup();
            AnalyticsManager.Instance.TrackCurrencyUse("InstantRepair", cost, 0, ship.blueprintId);
        }

        private void OnShipRepaired(ServerManager.ShipRepairedEvent e)
        {
            EventManager.Detach<ServerManager.ShipRepairedEvent>(OnShipRepaired);
            PopupManager.Instance.HideLoadPopup();
            // Currencies come from the server reply whether the repair succeeded or not.
            PlayerData.softCurrency = e.newSoftValue;
            PlayerData.hardCurrency = e.newHardValue;
            if (e.success)
            {
                // A timer of 0 ends the repair, and the slot's scheduled local notification is
                // cleared.
                Shipyard.Instance.SetTimer(m_requestSlot, 0f);
                LocalNotificationWrapper.Instance.ClearNotification(m_requestSlot);
            }
            else
            {
                PopupManager.Instance.ShowOkPopup("%ERROR%", e.reason ?? "%ERROR_UNEXPECTED_MESSAGE%", "OK", null);
            }
        }

        /// <summary>
        /// Offers to trade the current ship for hard currency; the popup's yes calls TradeShip.
        /// </summary>
        public void Trade()
        {
            Ship ship = GetCurrentShip();
            if (ship == null)
            {
                return;
            }
            TradeShipPopup popup = Instantiate(m_tradePopupPrefab);
            // The popup only shows hardRewardForTrade; the currency actually given comes from the
            // server reply in OnShipTraded.
            popup.rewardAmount = ship.hardRewardForTrade;
            PopupManager.Instance.ShowCustomPopup(popup, true);
        }

        public void TradeShip()
        {
            if (GetCurrentShip() == null)
            {
                return;
            }
            m_requestSlot = m_currentSlot;
            EventManager.Detach<ServerManager.ShipSellEvent>(OnShipTraded);
            EventManager.Attach<ServerManager.ShipSellEvent>(OnShipTraded);
            // Failure comes through the OnTradeFailed callback, success through ShipSellEvent;
            // both paths detach the listener.
            ServerManager.Instance.SellShip(m_currentSlot, OnTradeFailed);
            PopupManager.Instance.ShowLoadPopup();
        }

        private void OnShipTraded(ServerManager.ShipSellEvent e)
        {
            EventManager.Detach<ServerManager.ShipSellEvent>(OnShipTraded);
            PopupManager.Instance.HideLoadPopup();
            Ship ship = GetShip(m_requestSlot);
            // The gain is measured before PlayerData is overwritten: 100 before and 150 in the
            // reply tracks 50.
            AnalyticsManager.Instance.TrackHardGain("TradeShip", ship != null ? ship.blueprintId : string.Empty, e.newHardValue - PlayerData.hardCurrency);
            PlayerData.softCurrency = e.newSoftValue;
            PlayerData.hardCurrency = e.newHardValue;
            // The sold slot is emptied but its ship object kept, so GetShip still names its
            // blueprint.
            ClearShip(m_requestSlot);
        }

        private void OnTradeFailed(string result)
        {
            EventManager.Detach<ServerManager.ShipSellEvent>(OnShipTraded);
            PopupManager.Instance.HideLoadPopup();
            PopupManager.Instance.ShowOkPopup("%ERROR%", "%ERROR_UNEXPECTED_MESSAGE%", "OK", null);
        }

        /// <summary>
        /// Opens one more slot; Shipyard handles the reply and reloads the ships, and the menu then
        /// opens at the new slot.
        /// </summary>
        public void BuySlot()
        {
            // SlotCount is the number of slots open now, so the cost is that of the next one.
            int cost = Settings.Instance.GetNextSlotCost(SlotCount);
            if (PlayerData.hardCurrency < cost)
            {
                PopupManager.Instance.ShowNotEnoughHard();
                return;
            }
            // Points at the slot about to open, whose index equals the current count, so the
            // reloaded menu starts there.
            s_lastSlot = SlotCount;
            PopupManager.Instance.ShowLoadPopup();
            ServerManager.Instance.BuySlot();
            // Numbered from 1 for analytics: with 3 slots open the purchase is reported as
            // "slot4".
            AnalyticsManager.Instance.TrackCurrencyUse("SlotPurchase", cost, 0, "slot" + (SlotCount + 1));
        }

        public void ToggleMods()
        {
            if (m_modPanel == null)
            {
                return;
            }
            if (m_modPanel.activeSelf)
            {
                HideMods();
                return;
            }
            Ship ship = GetCurrentShip();
            if (ship != null && ship.ModCount() > 0 && !m_isBuilding)
            {
                // The panel's ModUI previews the mods of GetCurrentShip when it is enabled.
                m_modPanel.SetActive(true);
            }
        }

        private void HideMods()
        {
            if (m_modPanel == null || !m_modPanel.activeSelf)
            {
                return;
            }
            m_modPanel.SetActive(false);
            Ship ship = GetCurrentShip();
            if (ship != null)
            {
                // Resets the ship's mod highlight and preview mods and hides its grid, which the
                // panel's preview had set.
                ship.HighLightMod(0);
                ship.HidePreviewMods();
                ship.HideGrid(true);
            }
        }

        #endregion

        #region Buy

        private static bool CanBuyHere(FirstTimeFlow.FlowData flow, int slot)
        {
            // A null canBuySlots means no restriction; otherwise only the listed slots allow
            // buying.
            return flow.canBuySlots == null || Array.IndexOf(flow.canBuySlots, slot) >= 0;
        }

        private bool CanBuyHere(FirstTimeFlow.FlowData flow)
        {
            return CanBuyHere(flow, m_currentSlot);
        }

        private static int ShipCost(Blueprint blueprint)
        {
            // Rounded up after the level discount: cost 999 with a 0.1 discount gives ceil(899.1)
            // = 900.
            return Mathf.CeilToInt(blueprint.cost * (1f - Settings.Instance.GetBPDiscount(blueprint.requiredLevel)));
        }

        private Blueprint SelectedBlueprint()
        {
            // Null outside buy mode or when the index is past the list.
            return m_isBuying && m_buyIndex < m_buyList.Count ? m_buyList[m_buyIndex] : null;
        }

        /// <summary>
        /// Shows the hulls for sale in the current slot, cheapest level first, starting at a newly
        /// unlocked one.
        /// </summary>
        public void Buy()
        {
            if (m_isBuilding || m_isBuying || SlotCount == 0)
            {
                return;
            }
            // Hidden-category hulls are left out; OrderBy is stable, so hulls of equal
            // requiredLevel keep the database order.
            m_buyList = BlueprintDatabase.Instance.values.Where(b => b.category != Blueprint.ShipCategory.Hidden).OrderBy(b => b.requiredLevel).ToList();
            if (m_buyList.Count == 0)
            {
                return;
            }
            HideMods();
            m_buyIndex = 0;
            string newShip = PlayerPrefs.GetString("NewShip", string.Empty);
            if (!string.IsNullOrEmpty(newShip))
            {
                // A guided tutorial purchase is a plain one at the server, where the player is still
                // level 1 (the tutorial's level-up is its own): it keeps to the first hull.
                m_buyIndex = Flow.canBuySlots != null ? 0 : Mathf.Max(0, m_buyList.FindIndex(b => b.bpName == newShip));
                // The stored hint is consumed by its first use.
                PlayerPrefs.SetString("NewShip", string.Empty);
            }
            m_isBuying = true;
            Ship current = GetShip(m_currentSlot);
            if (current != null)
            {
                // The slot's own ship is hidden while the preview stands at its position; LeaveBuy
                // shows it again.
                current.gameObject.SetActive(false);
            }
            BuildCamera.Instance.isBuyingShip = true;
            ShowPreview();

            FirstTimeFlow.FlowData flow = Flow;
            if (flow.OnEnterBuy != null)
            {
                flow.OnEnterBuy();
            }
        }

        private void ShowPreview()
        {
            if (m_preview != null)
            {
                // The old preview is destroyed first so at most one preview exists.
                Destroy(m_preview.gameObject);
            }
            m_preview = Instantiate(m_shipPrefab);
            m_preview.transform.position = SlotPosition(m_currentSlot);
            m_preview.mods = 0;
            // A fresh hull from the selected blueprint with no mods and its grid shown.
            m_preview.LoadBlueprint(SelectedBlueprint(), false);
            m_preview.isBeingBuilt = false;
            m_preview.LoadGraphics();
            m_preview.ShowGrid(true);
            FocusCamera(false);
            RefreshUI();
        }

        /// <summary>
        /// The buy button of the buy screen. Guided tutorial purchases skip the price checks; a hull
        /// above the player's level is bought with hard currency; a slot with a ship asks first.
        /// </summary>
        public void ConfirmBuy()
        {
            Blueprint blueprint = SelectedBlueprint();
            if (blueprint == null)
            {
                return;
            }
            // Guided purchase: sent without price checks and without the replace prompt.
            if (Flow.canBuySlots != null)
            {
                ActuallyBuyShip(false, false);
                return;
            }
            string name = Localizer.Instance.Convert(blueprint.bpName);
            // A hull above the player's level goes to the replace popup as a locked buy for hard
            // currency.
            if (blueprint.requiredLevel > PlayerData.playerLevel)
            {
                ShowReplacePopup(true, name, true);
                return;
            }
            int cost = ShipCost(blueprint);
            if (PlayerData.softCurrency < cost)
            {
                // The hard amount that covers the missing soft currency, from MathUtil with the
                // soft held, the cost and the hull's hard cost; accepting buys with useHard.
                int hard = MathUtil.ShipPriceSoftToHardWithDiscount(blueprint, PlayerData.softCurrency, cost, blueprint.hardCost);
                PopupManager.Instance.ShowNotEnoughSoft(PlayerData.softCurrency, hard, () => ActuallyBuyShip(true, false));
            }
            else if (HasShip(m_currentSlot))
            {
                ShowReplacePopup(false, name, false);
            }
            else
            {
                ActuallyBuyShip(false, false);
            }
        }

        private void ShowReplacePopup(bool useHard, string name, bool lockedBuy)
        {
            ReplacePopup popup = Instantiate(m_replacePopupPrefab);
            popup.SetHardUsageAndName(useHard, name, lockedBuy);
            PopupManager.Instance.ShowCustomPopup(popup, true);
        }

        public void ActuallyBuyLocked()
        {
            ActuallyBuyShip(true, true);
        }

        /// <summary>
        /// Sends the purchase of the selected hull for the current slot. useHard lets hard currency
        /// cover missing soft currency; lockedBuy buys a hull above the player's level for its hard
        /// price.
        /// </summary>
        public void ActuallyBuyShip(bool useHard, bool lockedBuy)
        {
            Blueprint blueprint = SelectedBlueprint();
            if (blueprint == null)
            {
                return;
            }
            int soft = 0;
            int hard = 0;
            if (Flow.canBuySlots == null)
            {
                int cost = ShipCost(blueprint);
                // Soft spent is the cost, or all soft held if that is less; a locked buy spends
                // none.
                soft = lockedBuy ? 0 : Mathf.Min(cost, PlayerData.softCurrency);
                if (lockedBuy)
                {
                    hard = blueprint.hardCost;
                }
                else if (useHard && PlayerData.softCurrency < cost)
                {
                    hard = MathUtil.ShipPriceSoftToHardWithDiscount(blueprint, PlayerData.softCurrency, cost, blueprint.hardCost);
                }
                // Only the hard amount is checked locally before the request is sent.
                if (hard > PlayerData.hardCurrency)
                {
                    PopupManager.Instance.ShowNotEnoughHard();
                    return;
                }
            }
            // Remembered so the menu reloaded after the purchase opens on this slot.
            s_lastSlot = m_currentSlot;
            EventManager.Detach<ServerManager.ShipPurchaseEvent>(OnShipPurchased);
            EventManager.Attach<ServerManager.ShipPurchaseEvent>(OnShipPurchased);
            // The server receives the hull name, slot and lockedBuy flag; the amounts computed
            // above go to analytics only.
            ServerManager.Instance.PurchaseShip(blueprint.name, m_currentSlot, lockedBuy);
            PopupManager.Instance.ShowLoadPopup();
            AnalyticsManager.Instance.TrackCurrencyUse("ShipPurchase", hard, soft, blueprint.name);
        }

        /// <summary>
        /// The server has already been asked for the ships again; their arrival reloads the menu with
        /// the new ship in this slot.
        /// </summary>
        private void OnShipPurchased(ServerManager.ShipPurchaseEvent e)
        {
            EventManager.Detach<ServerManager.ShipPurchaseEvent>(OnShipPurchased);
            PopupManager.Instance.HideLoadPopup();
            PlayerData.softCurrency = e.newSoftValue;
            PlayerData.hardCurrency = e.newHardValue;
            // Buy mode is left before the result is checked, so a failed purchase returns to the
            // yard with the error popup.
            LeaveBuy();
            if (!e.success)
            {
                PopupManager.Instance.ShowOkPopup("%ERROR%", e.reason ?? "%ERROR_UNEXPECTED_MESSAGE%", "OK", null);
                return;
            }
            FirstTimeFlow.FlowData flow = Flow;
            if (flow.OnShipBought != null)
            {
                flow.OnShipBought();
            }
        }

        public void LeaveBuy()
        {
            if (!m_isBuying)
            {
                return;
            }
            m_isBuying = false;
            if (m_preview != null)
            {
                Destroy(m_preview.gameObject);
                m_preview = null;
            }
            // The ship hidden by Buy is shown again only if the slot still holds one.
            if (HasShip(m_currentSlot))
            {
                GetShip(m_currentSlot).gameObject.SetActive(true);
            }
            BuildCamera.Instance.isBuyingShip = false;
            FocusCamera(false);
            RefreshUI();
        }

        #endregion

        #region Screen

        private static void Show(Button button, bool visible, bool interactable)
        {
            if (button != null)
            {
                // Visibility and interactability are set separately, so a button can show greyed
                // out.
                button.gameObject.SetActive(visible);
                button.interactable = interactable;
            }
        }

        private static void SetActive(GameObject panel, bool active)
        {
            // Skips the call when the panel is already in that state, since RefreshUI calls this
            // every frame.
            if (panel != null && panel.activeSelf != active)
            {
                panel.SetActive(active);
            }
        }

        private static void SetText(Text text, string raw, ref string lastRaw)
        {
            // Compared with the last untranslated value, so translating and assigning happen only
            // on change.
            if (text != null && raw != lastRaw)
            {
                lastRaw = raw;
                text.text = Localizer.Instance.Convert(raw);
            }
        }

        /// <summary>
        /// Sets every control for the current mode and slot; the panels only group them, so each
        /// control is shown or hidden by itself too.
        /// </summary>
        private void RefreshUI()
        {
            FirstTimeFlow.FlowData flow = Flow;
            bool yard = !m_isBuilding && !m_isBuying;
            SetActive(m_yardPanel, yard);
            SetActive(m_buildPanel, m_isBuilding);
            SetActive(m_buyPanel, m_isBuying);

            bool guidedBuy = flow.canBuySlots != null;
            bool navigation = NavigationAllowed(flow);
            // Hull browsing needs more than one hull and is off for guided purchases and when
            // arrows are disabled.
            bool browse = m_isBuying && !guidedBuy && !m_arrowsDisabled && m_buyList.Count > 1;
            // Arrows show in yard and buy mode; in the yard they are interactable only towards an
            // existing slot, so previous is greyed on slot 0.
            Show(m_previousButton, !m_isBuilding, m_isBuying ? browse : navigation && m_currentSlot > 0);
            Show(m_nextButton, !m_isBuilding, m_isBuying ? browse : navigation && m_currentSlot < SlotCount - 1);

            BuildCameraController carousel = NonPersistentSingleton<BuildCameraController>.Instance;
            if (carousel != null)
            {
                if (yard && navigation && !swipeDisabled)
                {
                    carousel.Enable();
                }
                else
                {
                    carousel.Disable();
                }
            }

            Ship ship = GetCurrentShip();
            bool hasShip = yard && ship != null;
            float repair = hasShip ? RepairTimeLeft(m_currentSlot) : 0f;
            // The buy-slot button shows while fewer than m_maxSlots slots are open.
            bool slotForSale = yard && flow.isYardSlotButtonsActive && SlotCount < m_maxSlots;
            Show(m_buildButton, hasShip, flow.isBuildButtonInteractable);
            Show(m_supportButton, hasShip && ship.hasSupport, flow.isBuildButtonInteractable);
            // Battle is greyed during a repair, while practice stays available.
            Show(m_battleButton, hasShip, flow.isBattleButtonInteractable && repair <= 0f);
            Show(m_practiceButton, hasShip && flow.isPracticeButtonVisible, flow.isBattleButtonInteractable);
            Show(m_repairButton, repair > 0f, true);
            // During a guided purchase the buy button shows only on empty slots.
            Show(m_buyButton, yard && SlotCount > 0 && (!hasShip || !guidedBuy), flow.isBuyButtonInteractable && CanBuyHere(flow));
            // The server takes a ship in trade only when a lost battle offered it (the slot's canSell).
            Show(m_tradeButton, hasShip && !guidedBuy && flow.isMainMenuInteractable && Shipyard.Instance.GetSlotData(m_currentSlot).canSell, true);
            Show(m_modsButton, hasShip && ship.ModCount() > 0, flow.isMainMenuInteractable);
            Show(m_buySlotButton, slotForSale, true);

            Show(m_acceptButton, m_isBuilding && m_acceptVisible, true);
            Show(m_cancelButton, m_isBuilding && !flow.hideBuildAccept, true);
            // Undo is greyed until the built ship has something to undo.
            Show(m_undoButton, m_isBuilding && !flow.hideBuildAccept, m_isBuilding && BuiltShip != null && BuiltShip.HasUndos());

            Show(m_buyConfirmButton, m_isBuying, flow.isBuyButtonInteractable);
            Show(m_buyCancelButton, m_isBuying && !guidedBuy, true);

            if (m_infoText != null)
            {
                SetActive(m_infoText.gameObject, yard);
                // Outside the yard the text becomes empty, which SetText caches like any other
                // value.
                SetText(m_infoText, yard ? YardInfo(ship, repair, slotForSale) : string.Empty, ref m_infoRaw);
            }
            if (m_buyInfoText != null)
            {
                SetActive(m_buyInfoText.gameObject, m_isBuying);
                SetText(m_buyInfoText, BuyInfo(SelectedBlueprint()), ref m_buyInfoRaw);
            }
        }

        private string YardInfo(Ship ship, float repair, bool slotForSale)
        {
            if (SlotCount == 0)
            {
                return string.Empty;
            }
            // The slot is shown counted from 1: the third of five slots reads 3/5.
            string text = "%SLOT% " + (m_currentSlot + 1) + "/" + SlotCount + "\n";
            if (ship == null)
            {
                text += "%EMPTY_SLOT%";
            }
            else
            {
                text += ship.GetName() + " (" + ship.GetClassName() + ")\n%DURABILITY%: " + Shipyard.Instance.GetDurability(m_currentSlot) + "/" + ship.durability;
                if (repair > 0f)
                {
                    // 125.2 s rounds up to 126, split into 2 minutes and 6 seconds, the seconds
                    // passed through StringUtil.WrapZeroFront with width 2.
                    int seconds = Mathf.CeilToInt(repair);
                    text += "\n%REPAIRING% " + seconds / 60 + ":" + StringUtil.WrapZeroFront((seconds % 60).ToString(), 2) + ", %INSTANT_REPAIR% " + RepairCost(m_currentSlot);
                }
            }
            if (slotForSale)
            {
                // The price of the next slot, matching what BuySlot checks.
                text += "\n%NEXT_SLOT% " + Settings.Instance.GetNextSlotCost(SlotCount);
            }
            return text;
        }

        private string BuyInfo(Blueprint blueprint)
        {
            if (blueprint == null)
            {
                return string.Empty;
            }
            string text = blueprint.bpName + " (" + BlueprintDatabase.Instance.LocalizedCategoryName(blueprint.category) + ")\n" + blueprint.bpDescription + "\n";
            // A hull above the player's level shows its level and hard price; otherwise the
            // discounted soft price from ShipCost.
            if (blueprint.requiredLevel > PlayerData.playerLevel)
            {
                return text + "%LEVEL% " + blueprint.requiredLevel + ", %PRICE_HARD% " + blueprint.hardCost;
            }
            return text + "%PRICE_SOFT% " + ShipCost(blueprint);
        }

        #endregion
    }
}
