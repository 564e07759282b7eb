/*
 * Runs a persisted tutorial as a state machine over FlowState, with a table of per-state FlowData
 * that holds UI permission flags, dialog keys and callbacks. When Achievements reports that it has
 * loaded, OnAchievementsLoaded restores the saved state and the fake currency and level values,
 * then wires the callbacks through SetCallbacks. Callers read data for the current state and
 * invoke its Action fields at matching moments. The handlers show the next dialog, move the
 * highlight and call SetState to advance, which resets the dialog index and saves the new state.
 * ShowDialog turns a localized dialog key into a popup, picking the popup prefab from a bracketed
 * prefix.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using UI;
using UI.Popup;
using UnityEngine;
using Utils;

public class FirstTimeFlow : BehaviourSingleton<FirstTimeFlow>
{
    /// <summary>
    /// Declaration order matters: OnAchievementsLoaded compares states with &gt; against Tech1 and
    /// Battle2, and the state is persisted as its int under "ftf". Reordering or inserting members
    /// would change what saved progress means. AlmostDone is declared after AllDone, so ordinal
    /// checks treat it as the last state, even though the handlers reach it from AfterFlow and then
    /// move on to AllDone.
    /// </summary>
    public enum FlowState
    {
        /// <summary>
        /// Value 0, so a stored "ftf" of 0 resumes the tutorial from the first purchase step.
        /// </summary>
        Buy1,
        Build1,
        Battle1,
        Tech1,
        Build2,
        Battle2,
        Buy2,
        Build3,
        Battle3,
        Nickname,
        AfterFlow,
        AllDone,
        AlmostDone
    }

    /// <summary>
    /// Per-state configuration. Any field that a table entry does not set keeps its default (false,
    /// 0 or null). Every Action stays null until SetCallbacks assigns it, so states without
    /// assigned handlers expose null delegates.
    /// </summary>
    public class FlowData
    {
        public bool canDragModulesOut;
        public bool isMainMenuInteractable;
        public bool isMainMenuVisible;
        public bool isBattleButtonInteractable;
        public bool isBuildButtonInteractable;
        public bool isBuyButtonInteractable;
		public bool isTechTreeButtonInteractable;
        public bool isBuySlotButtonsActive;
        public bool isYardSlotButtonsActive;
        public bool isFirstShipBuild;
        public bool isSecondShipBuild;
        public bool fakeBattleResults;
        public int battleHardGain;
        public int battleSoftGain;
        public int battleExpGain;
        public int shipBuildIndex;
        /// <summary>
        /// Slot indices allowed for purchase: Buy1 uses new int[1], which is the single slot 0, and
        /// Buy2 uses { 1 }.
        /// </summary>
        public int[] canBuySlots;
        public string[] canUseModules;
        public Action OnShipBought;
        public Action OnShipBuilt;
        public Action OnEnterYard;
        public Action OnEnterBuy;
        public Action OnEnterBuild;
        public Action OnShipModifyComplete;
        public Action OnBattleEnd;
        public Action OnBattleStart;
        public Action OnEnterTechTree;
        public Action OnTechUnlock;
        public Action OnSlotPurchase;
        public Action<int> OnChangeSlot;
        public Action OnDialogShown;
        public string[] dialogs;
        public int modulesPlaced = 0;
        public bool isModuleCategoryForced;
        public bool isThirdShipBuild;
        public bool specialBattleEnd;
        public bool hintSlotUnlock;
        public bool hideBuildAccept;
        public bool isPracticeButtonVisible;
        public string highlight;
        public bool highlightSlotPurchase;
        public int fakeShipIndex;
        public bool fakeEnemy;
        public float moduleCategoryPosition;
        public bool forceModuleInfoTap;

        /// <summary>
        /// These start as empty arrays rather than null, so states that never set them still expose
        /// a non-null array.
        /// </summary>
        public string[] helpModuleDrag     = new string[] {};
        public string[] helpHoldDrag       = new string[] {};
    }

    /// <summary>
    /// Current step, written only by OnAchievementsLoaded and SetState. Through data it selects
    /// which FlowData every query sees.
    /// </summary>
    private FlowState m_flowState;
    /// <summary>
    /// Position in the current state's dialogs array. ShowDialog advances it and SetState resets it
    /// to 0. It is not persisted, so after a reload the loaded state's dialogs start again from the
    /// first one.
    /// </summary>
    private int m_dialogIndex;

    /// <summary>
    /// Direct dictionary lookup: every defined FlowState has an entry, so it succeeds for those
    /// values; an int outside the enum loaded from "ftf" would have no entry.
    /// </summary>
    public FlowData data { get { return m_flowDatas[m_flowState]; } }

    /// <summary>
    /// Set by OnAchievementsLoaded to true for every state except AllDone, and cleared by
    /// ReallyAllDone.
    /// </summary>
    public bool fakeStatistics = false;

    private int m_fakeSoft;
    private int m_fakeHard;
    private long m_fakeExperience;

    /// <summary>
    /// The setter writes the value to Achievements and saves on every assignment.
    /// OnAchievementsLoaded and EnterAfterFlow assign the backing field instead, so their fixed
    /// values are not written back until a setter runs.
    /// </summary>
    public int fakeSoft
    {
        get { return m_fakeSoft; }
        set { m_fakeSoft = value; Achievements.Instance.Set("ftf_soft", m_fakeSoft); Achievements.Instance.SaveFile(); }
    }

    public int fakeHard
    {
        get { return m_fakeHard; }
        set { m_fakeHard = value; Achievements.Instance.Set("ftf_hard", m_fakeHard); Achievements.Instance.SaveFile(); }
    }

    private int m_fakeLevel = 1;

    public int fakeLevel
    {
        get { return m_fakeLevel; }
        set { m_fakeLevel = value; Achievements.Instance.Set("ftf_level", m_fakeLevel); Achievements.Instance.SaveFile(); }
    }

    /// <summary>
    /// Persisted through an int cast under "ftf_exp", so the stored value round-trips only while it
    /// fits in an int.
    /// </summary>
    public long fakeExperience
    {
        get { return m_fakeExperience; }
        set { m_fakeExperience = value; Achievements.Instance.Set("ftf_exp", (int)m_fakeExperience); Achievements.Instance.SaveFile(); }
    }

    /// <summary>
    /// Tech names seeded by OnAchievementsLoaded: four base entries, plus Ballistic1x2 once the
    /// state is past Tech1.
    /// </summary>
    public List<string> fakeTechs = new List<string>();

    /// <summary>
    /// Subscribes to the achievements-loaded event unless m_isDestroyed is set. OnDisable detaches
    /// the same handler, so a disabled instance receives no loads.
    /// </summary>
    private void OnEnable()
    {
        if (m_isDestroyed)
            return;
        EventManager.Attach<Achievements.AchievementsLoadedEvent>(OnAchievementsLoaded);
    }

    private void OnDisable()
    {
        EventManager.Detach<Achievements.AchievementsLoadedEvent>(OnAchievementsLoaded);
    }

    /// <summary>
    /// Restores progress once Achievements has data. The steps run in order: read the state (forced
    /// to AllDone at player level 3 or above), load the stored fake values, then override them with
    /// fixed snapshots for the state being resumed. Resuming a battle or tech step therefore always
    /// shows the same currency and level as on first entry, whatever was stored. Callbacks are
    /// wired only after the state is final.
    /// </summary>
    private void OnAchievementsLoaded(Achievements.AchievementsLoadedEvent e)
    {
        m_flowState = (FlowState)Achievements.Instance.Get("ftf");

        // small fix
        if (PlayerData.playerLevel >= 3)
            m_flowState = FlowState.AllDone;

        m_fakeSoft = Achievements.Instance.Get("ftf_soft");
        m_fakeHard = Achievements.Instance.Get("ftf_hard");
        m_fakeLevel = Achievements.Instance.Get("ftf_level");
        m_fakeExperience = Achievements.Instance.Get("ftf_exp");

        fakeTechs.Add("Ballistic1x1");
        fakeTechs.Add("Armor1x1");
        fakeTechs.Add("Reactor1x1");
        fakeTechs.Add("Engine1x1");

        // Enum order makes this true for Build2 onward, including AllDone and AlmostDone, matching
        // the unlock that Tech1 leads to.
        if (m_flowState > FlowState.Tech1)
            fakeTechs.Add("Ballistic1x2");

        // A stored level of 0 is raised to 1, the same value the field starts with.
        if (m_fakeLevel == 0)
            m_fakeLevel = 1;

        // 1000 equals Battle1's battleSoftGain (0 + 1000), the amount held on arriving at Tech1.
        if (m_flowState == FlowState.Tech1)
            m_fakeSoft = 1000;

        if (m_flowState == FlowState.Battle1)
        {
            m_fakeExperience = 0;
            m_fakeHard       = 0;
            m_fakeSoft       = 0;
            m_fakeLevel      = 1;
        }
        
        // 250 soft is what resuming Battle2 assumes. Battle3's 2150 below is this plus Battle2's
        // battleSoftGain: 250 + 1900 = 2150.
        if (m_flowState == FlowState.Battle2)
        {
            m_fakeExperience = 500;
            m_fakeHard       = 0;
            m_fakeSoft       = 250;
            m_fakeLevel      = 1;
        }

        // Battle3 snapshot. AfterFlow's 4050 is 2150 plus Battle3's battleSoftGain of 1900.
        if (m_flowState == FlowState.Battle3)
        {
            m_fakeExperience = 100;
            m_fakeHard       = 0;
            m_fakeSoft       = 2150;
            m_fakeLevel      = 2;
        }

        // Same values that EnterAfterFlow and the Nickname branch below assign.
        if (m_flowState == FlowState.AfterFlow)
        {
            m_fakeLevel = 2;
            m_fakeSoft = 4050;
            m_fakeHard = 50;
        }

        fakeStatistics = (m_flowState != FlowState.AllDone);

        // Must run before anything can invoke a callback after load. The Nickname branch below
        // triggers a scene change that relies on the flow being wired.
        SetCallbacks();

        // A save left at Nickname goes straight back to the name prompt with the post-battle
        // values, as EnterAfterFlow does on first arrival.
        if (m_flowState == FlowState.Nickname)
        {
            m_fakeLevel   = 2;
            m_fakeSoft    = 4050;
            m_fakeHard    = 50;
            Doors.Instance.CloseAndChangeScene("NamePrompt");
        }

        // Event subscriptions are not persisted, so resuming Battle2 re-attaches the half-health
        // listener that EnterBattle2 attaches on first entry.
        if (m_flowState == FlowState.Battle2)
            EventManager.Attach<ModuleLostHalfHealth>(EnterHGTutorial);

        // True from Buy2 onward in enum order. During Battle2 it becomes true only when
        // EnterHGTutorial runs.
        m_canClickHealthGrid = m_flowState > FlowState.Battle2;
    }

    /// <summary>
    /// One FlowData per FlowState, built per instance by a field initializer; the Actions are
    /// filled in later by SetCallbacks. The length of each dialogs array caps how many ShowDialog
    /// calls show a popup in that state. For example, Build1 has seven keys, so an eighth call
    /// shows nothing. The keys are resolved through Localizer only when shown.
    /// </summary>
    private Dictionary<FlowState, FlowData> m_flowDatas = new Dictionary<FlowState, FlowData>
    {
        {
            FlowState.Buy1,
            new FlowData
            {
                isMainMenuInteractable    = false,
                isBattleButtonInteractable= false,
                isBuildButtonInteractable = false,
                isBuyButtonInteractable   = true,
                isBuySlotButtonsActive    = false,
                isYardSlotButtonsActive   = false,
				isPracticeButtonVisible   = false,
                isMainMenuVisible         = false,
                canBuySlots               = new int[1],
                highlight                 = "buyship",
                dialogs                   = new[]
                                              {
                                                  "%TUTORIAL_1%",
                                                  "%TUTORIAL_2%",
                                              }
            }
        },
        {
            FlowState.Build1,
            new FlowData
                {
                    isMainMenuInteractable    = false,
                    isBattleButtonInteractable= false,
                    isBuildButtonInteractable = true,
                    isBuyButtonInteractable   = false,
                    isYardSlotButtonsActive   = false,
                    isMainMenuVisible         = false,
                    hideBuildAccept           = true,
                    isFirstShipBuild          = true,
                    canDragModulesOut         = false,
                    isModuleCategoryForced    = true,
                    isPracticeButtonVisible   = false,
                    highlight                 = "buildbutton",
                    canUseModules             = new[] { "Ballistic1x1" },
                    dialogs                   = new[]
                                                    {
                                                        "%TUTORIAL_3%",
                                                        "%TUTORIAL_4%",
                                                        "%TUTORIAL_5%",
                                                        "%TUTORIAL_6%",
                                                        "%TUTORIAL_7%",
                                                        "%TUTORIAL_7_1%",
                                                        "%TUTORIAL_8%",
                                                    },
                    helpModuleDrag            = new[] { "Ballistic1x1" },
                    moduleCategoryPosition    = 0f,
                }
        },
        {
            FlowState.Battle1,
            new FlowData
                {
                    isMainMenuInteractable    = false,
                    isBattleButtonInteractable= true,
                    isBuildButtonInteractable = false,
                    isBuyButtonInteractable   = false,
                    isYardSlotButtonsActive   = false,
                    isMainMenuVisible         = false,
                    fakeBattleResults         = true,
                    isPracticeButtonVisible   = false,
                    battleSoftGain            = 1000,
                    battleExpGain             = 500,
                    highlight                 = "battlebutton",
                    dialogs                   = new[]
                                                    {
                                                        "%TUTORIAL_9%",
                                                    },
                    fakeShipIndex             = 0,
                    fakeEnemy                 = true
                }
        },
        {
            FlowState.Tech1,
            new FlowData
                {
                    isMainMenuInteractable    = false,
                    isBattleButtonInteractable= false,
                    isBuildButtonInteractable = false,
                    isBuyButtonInteractable   = false,
                    isYardSlotButtonsActive   = false,
					isTechTreeButtonInteractable = true,
                    isPracticeButtonVisible   = false,
                    isMainMenuVisible         = true,
                    highlight                 = "techtree",
                    dialogs                  = new[]
                                                    {
                                                        "%TUTORIAL_10%",
                                                        "%TUTORIAL_11%",
                                                        "%TUTORIAL_12%",
                                                    }
                }
        },
        {
            FlowState.Build2,
            new FlowData
                {
                    isMainMenuInteractable    = false,
                    isBattleButtonInteractable= false,
                    isBuildButtonInteractable = true,
                    isBuyButtonInteractable   = false,
                    isYardSlotButtonsActive   = false,
                    isSecondShipBuild         = true,
                    hideBuildAccept           = true,
                    isMainMenuVisible         = true,
                    canDragModulesOut         = false,
                    isModuleCategoryForced    = true,
                    isPracticeButtonVisible   = false,
                    canUseModules             = new[] { "Ballistic1x2" },
                    helpModuleDrag            = new[] { "Ballistic1x2" },
                    highlight                 = "buildbutton",
                    dialogs                   = new[]
                                                    {
                                                        "%TUTORIAL_13%",
                                                        "%TUTORIAL_14%",
                                                        "%TUTORIAL_15%",
                                                    },
                    moduleCategoryPosition    = 1f,
                }
        },
        {
            FlowState.Battle2,
            new FlowData
                {
                    isPracticeButtonVisible   = false,
                    isMainMenuInteractable    = false,
                    isBattleButtonInteractable= true,
                    isBuildButtonInteractable = false,
                    isBuyButtonInteractable   = false,
                    isMainMenuVisible         = true,
                    isYardSlotButtonsActive   = false,
                    fakeBattleResults         = true,
                    battleSoftGain            = 1900,
                    battleExpGain             = 500,
                    highlight                 = "battlebutton",
                    dialogs                   = new[]
                                                    {
                                                        "%TUTORIAL_16%",
                                                        "%TUTORIAL_16_1%",
                                                    },
                    fakeShipIndex             = 1,
                    fakeEnemy                 = true
                }
        },
        {
            FlowState.Buy2,
            new FlowData
                {
                    isMainMenuInteractable    = false,
                    isBattleButtonInteractable= false,
                    isBuildButtonInteractable = false,
                    isBuyButtonInteractable   = true,
                    isBuySlotButtonsActive    = true,
                    isYardSlotButtonsActive   = false,
                    isPracticeButtonVisible   = false,
                    canBuySlots               = new[] { 1 },
                    highlight                 = "buyship",
                    dialogs                   = new[]
                                                    {
                                                        "%TUTORIAL_17%",
                                                        "%TUTORIAL_18%",
                                                    }
                }
        },
        {
            FlowState.Build3,
            new FlowData
                {
                    isMainMenuInteractable    = false,
                    isBattleButtonInteractable= false,
                    isBuildButtonInteractable = true,
                    isBuyButtonInteractable   = false,
                    isYardSlotButtonsActive   = false,
                    isMainMenuVisible         = true,
                    hideBuildAccept           = false,
                    isThirdShipBuild          = true,
                    canDragModulesOut         = true,
                    isModuleCategoryForced    = false,
                    isPracticeButtonVisible   = false,
                    highlight                 = "buildbutton",
                    helpHoldDrag              = new[] { "Ballistic1x1" },
                    dialogs                   = new[]
                                                    {
                                                        "%TUTORIAL_19%",
                                                        "%TUTORIAL_20%",
                                                    },
                    moduleCategoryPosition    = 0f,
                    forceModuleInfoTap        = true,
                }
        },
        {
            FlowState.Battle3,
            new FlowData
                {
                    isMainMenuInteractable     = false,
                    isBattleButtonInteractable = true,
                    isBuildButtonInteractable  = false,
                    isBuyButtonInteractable    = false,
                    isYardSlotButtonsActive    = false,
                    isMainMenuVisible          = true,
                    fakeBattleResults          = true,
                    battleSoftGain             = 1900,
                    battleExpGain              = 500,
                    isPracticeButtonVisible    = false,
                    specialBattleEnd           = true,
                    highlight                  = "battlebutton",
                    dialogs                    = new[]
                                                    {
                                                        "%TUTORIAL_21%",
                                                    },
                    fakeShipIndex              = 2,
                    fakeEnemy                  = true
                }
        },
        {
            FlowState.Nickname,
            new FlowData
                {
                    isMainMenuInteractable     = true,
                    isBattleButtonInteractable = true,
                    isBuildButtonInteractable  = true,
                    isBuyButtonInteractable    = true,
                    isYardSlotButtonsActive    = true,
                    isBuySlotButtonsActive     = true,
                    isMainMenuVisible          = true,
                    isPracticeButtonVisible    = true,
                    fakeBattleResults          = false,
                    canBuySlots                = null,
                    canUseModules              = null,
                    hintSlotUnlock             = true,
                    canDragModulesOut          = true,
                    highlightSlotPurchase      = true,
                    hideBuildAccept            = false,
                    dialogs                    = new[]
                                                         {
                                                             "%TUTORIAL_22%",
                                                         },
                }
        },
        {
            FlowState.AfterFlow,
            new FlowData
                {
                    isMainMenuInteractable     = false,
                    isBattleButtonInteractable = false,
                    isBuildButtonInteractable  = false,
                    isBuyButtonInteractable    = false,
                    isYardSlotButtonsActive    = true,
                    isBuySlotButtonsActive     = true,
                    isMainMenuVisible          = true,
                    isPracticeButtonVisible    = true,
                    fakeBattleResults          = false,
                    canBuySlots                = null,
                    canUseModules              = null,
                    hintSlotUnlock             = true,
                    canDragModulesOut          = true,
                    highlightSlotPurchase      = true,
                    hideBuildAccept            = false,
                    fakeEnemy                  = false,
                    moduleCategoryPosition     = 0f,
                    dialogs                    = new[]
                                                     {
                                                         "%TUTORIAL_23%",
                                                         "%TUTORIAL_24%",
                                                     },
                }
        },
        {
            FlowState.AlmostDone,
            new FlowData
                {
                    isMainMenuInteractable     = true,
                    isBattleButtonInteractable = true,
                    isBuildButtonInteractable  = true,
                    isBuyButtonInteractable    = true,
                    isYardSlotButtonsActive    = true,
                    isBuySlotButtonsActive     = true,
                    isPracticeButtonVisible    = true,
                    isMainMenuVisible          = true,
                    fakeBattleResults          = false,
                    canBuySlots                = null,
                    canUseModules              = null,
                    canDragModulesOut          = true,
                    hideBuildAccept            = false,
                    fakeEnemy                  = false,
                    moduleCategoryPosition     = 0f,
                    dialogs                    = new[]
                                                     {
                                                         "%TUTORIAL_25%",
                                                     },
                }
        },
        {
            FlowState.AllDone,
            new FlowData
                {
                    isMainMenuInteractable     = true,
                    isBattleButtonInteractable = true,
                    isBuildButtonInteractable  = true,
                    isBuyButtonInteractable    = true,
                    isYardSlotButtonsActive    = true,
                    isBuySlotButtonsActive     = true,
                    isPracticeButtonVisible    = true,
                    isMainMenuVisible          = true,
                    fakeBattleResults          = false,
                    canBuySlots                = null,
                    canUseModules              = null,
                    canDragModulesOut          = true,
                    hideBuildAccept            = false,
                    fakeEnemy                  = false,
                    moduleCategoryPosition     = 0f,
                }
        },

    };

    /// <summary>
    /// Wires each state's events to handlers, most of which show a dialog or highlight and some of
    /// which call SetState to advance. Assignments overwrite, so calling this again is harmless.
    /// Nickname and AllDone get no handlers, so their Actions stay null.
    /// </summary>
    private void SetCallbacks()
    {
        m_flowDatas[FlowState.Buy1].OnShipBought                = EnterBuild1;
        m_flowDatas[FlowState.Buy1].OnEnterBuy                  = EnterBuy1;
        m_flowDatas[FlowState.Buy1].OnEnterYard                 = ShowDialog;

        m_flowDatas[FlowState.Build1].OnEnterYard               = ShowDialog;
        m_flowDatas[FlowState.Build1].OnShipModifyComplete      = ShowDialogHighlightAccept;
        m_flowDatas[FlowState.Build1].OnShipBuilt               = EnterBattle1;
        m_flowDatas[FlowState.Build1].OnEnterBuild              = OnEnterBuild1;

        m_flowDatas[FlowState.Battle1].OnEnterYard              = ShowDialog;
        m_flowDatas[FlowState.Battle1].OnBattleEnd              = EnterTech1;
        m_flowDatas[FlowState.Battle1].OnBattleStart            = HideDialog;

        m_flowDatas[FlowState.Tech1].OnEnterYard                = ShowDialog;
        m_flowDatas[FlowState.Tech1].OnEnterTechTree            = OnEnterTechTree;
        m_flowDatas[FlowState.Tech1].OnTechUnlock               = OnTechUnlocked;

        m_flowDatas[FlowState.Build2].OnEnterYard               = OnBuild2EnterYard;
        m_flowDatas[FlowState.Build2].OnEnterBuild              = OnBuild2EnterBuild;
        m_flowDatas[FlowState.Build2].OnShipModifyComplete      = ShowDialogHighlightAccept;
        m_flowDatas[FlowState.Build2].OnShipBuilt               = EnterBattle2;

        m_flowDatas[FlowState.Battle2].OnEnterYard              = ShowDialog;
        m_flowDatas[FlowState.Battle2].OnBattleEnd              = EnterBuy2;
        m_flowDatas[FlowState.Battle2].OnBattleStart            = HideDialog;

        m_flowDatas[FlowState.Buy2].OnShipBought                = EnterBuild3;
        m_flowDatas[FlowState.Buy2].OnEnterBuy                  = OnEnterBuy2;
        m_flowDatas[FlowState.Buy2].OnEnterYard                 = ShowDialog;
        m_flowDatas[FlowState.Buy2].OnChangeSlot                = OnBuy2SlotChanged;

        m_flowDatas[FlowState.Build3].OnEnterYard               = ShowDialog;
        m_flowDatas[FlowState.Build3].OnEnterBuild              = OnEnterBuild3;
        m_flowDatas[FlowState.Build3].OnShipBuilt               = EnterBattle3;
        m_flowDatas[FlowState.Build3].OnShipModifyComplete      = ShowDialogHighlightAccept;

        m_flowDatas[FlowState.Battle3].OnEnterYard              = ShowDialog;
        m_flowDatas[FlowState.Battle3].OnBattleEnd              = EnterAfterFlow;
        m_flowDatas[FlowState.Battle3].OnBattleStart            = HideDialog;

        m_flowDatas[FlowState.AfterFlow].OnEnterYard            = ShowDialog;
        m_flowDatas[FlowState.AfterFlow].OnChangeSlot           = OnAfterFlowSlotChanged;
        m_flowDatas[FlowState.AfterFlow].OnSlotPurchase         = EnterAllDone;

        m_flowDatas[FlowState.AlmostDone].OnEnterYard           = ReallyAllDone;
    }

    /// <summary>
    /// ShowDialog must run before SetState: afterwards data would be AllDone, which has no dialogs,
    /// and the index would be back at 0. Showing first uses AlmostDone's single dialog.
    /// </summary>
    private void ReallyAllDone()
    {
        fakeStatistics = false;
        ShowDialog();
        SetState(FlowState.AllDone);
    }

    /// <summary>
    /// Only slot 1 reacts: it locks arrows and swiping on that slot and shows AfterFlow's next
    /// dialog. OnSlotPurchase then leads through EnterAllDone to AlmostDone.
    /// </summary>
    private void OnAfterFlowSlotChanged(int slot)
    {
        if (slot == 1)
        {
            NonPersistentSingleton<ShipyardUI>.Instance.DisableSlotArrows();
            NonPersistentSingleton<ShipyardUI>.Instance.swipeDisabled = true;
            ShowDialog();
        }
    }

    /// <summary>
    /// Shows the next dialog, then moves to AfterFlow once the index reaches the end of the current
    /// state's dialogs. With two dialogs, the second call raises the index to 2 and switches state.
    /// </summary>
    void ShowLastDialogs()
    {
        ShowDialog();

        if (m_dialogIndex >= m_flowDatas[m_flowState].dialogs.Count())
            SetState(FlowState.AfterFlow);
    }

    /// <summary>
    /// Used as OnShipModifyComplete in all three build states, pointing at the build-accept control
    /// after the dialog appears.
    /// </summary>
    void ShowDialogHighlightAccept()
    {
        ShowDialog();
        NonPersistentSingleton<FTFHighlighter>.Instance.HighlightBuildAccept();
    }

    /// <summary>
    /// Closes only the tracked non-blocking popup. Popups from CreateDialog's other branches are
    /// not affected here.
    /// </summary>
    public void HideDialog()
    {
        if (m_nonBlockingPopup != null)
            m_nonBlockingPopup.Close();
    }

    private void OnEnterBuild3()
    {
        ShowDialog();
        NonPersistentSingleton<FTFHighlighter>.Instance.HighlightNothing();
    }

    /// <summary>
    /// As in AfterFlow, only slot 1 matters: the buy button is highlighted and slot navigation is
    /// locked there.
    /// </summary>
    private void OnBuy2SlotChanged(int slot)
    {
        if (slot == 1)
        {
            NonPersistentSingleton<FTFHighlighter>.Instance.HighlightBuyButton();
            NonPersistentSingleton<ShipyardUI>.Instance.DisableSlotArrows();
            NonPersistentSingleton<ShipyardUI>.Instance.swipeDisabled = true;
        }
    }

    private void OnEnterBuy2()
    {
        NonPersistentSingleton<FTFHighlighter>.Instance.HighlightBuyButton();
        ShowDialog();
    }

    /// <summary>
    /// Records the start time with Achievements when the first build screen opens, before showing
    /// Build1's first dialog.
    /// </summary>
    private void OnEnterBuild1()
    {
        Achievements.Instance.RegisterStartTime();
        ShowDialog();
        NonPersistentSingleton<FTFHighlighter>.Instance.HighlightNothing();
    }

    private void EnterBuy1()
    {
        ShowDialog();
        NonPersistentSingleton<FTFHighlighter>.Instance.HighlightBuyButton();
    }

    private void OnBuild2EnterBuild()
    {
        ShowDialog();
        NonPersistentSingleton<FTFHighlighter>.Instance.HighlightNothing();
    }

    /// <summary>
    /// Highlights the build button, shows the dialog, then disables the shipyard entry in
    /// PlayerMenu for this step.
    /// </summary>
    private void OnBuild2EnterYard()
    {
        NonPersistentSingleton<FTFHighlighter>.Instance.HighlightBuildButton();
        ShowDialog();
        NonPersistentSingleton<PlayerMenu>.Instance.DisableShipyardInteractable();
    }

    private void OnEnterTechTree()
    {
        ShowDialog();
        NonPersistentSingleton<FTFHighlighter>.Instance.HighlightTechUnlock();
    }

    /// <summary>
    /// The highlight is set before SetState, so Battle3 starts with the battle button already
    /// marked.
    /// </summary>
    private void EnterBattle3()
    {
        NonPersistentSingleton<FTFHighlighter>.Instance.HighlightBattleButton();
        SetState(FlowState.Battle3);
    }

    private void EnterAllDone()
    {
        SetState(FlowState.AlmostDone);
    }

    /// <summary>
    /// Battle3's end goes straight to Nickname rather than AfterFlow. The state is saved before the
    /// scene change, so a reload at this point re-enters the name prompt through
    /// OnAchievementsLoaded. Values go to the backing fields, so they are not saved here.
    /// </summary>
    private void EnterAfterFlow()
    {
        m_fakeLevel = 2;
        m_fakeSoft = 4050;
        m_fakeHard = 50;
        SetState(FlowState.Nickname);
        Doors.Instance.CloseAndChangeScene("NamePrompt");
    }

    private void EnterBuild3()
    {
        SetState(FlowState.Build3);
    }

    private void EnterBuy2()
    {
        SetState(FlowState.Buy2);
    }

    /// <summary>
    /// Attaches the half-health listener that EnterHGTutorial detaches on its first call, so that
    /// tutorial runs once per battle.
    /// </summary>
    private void EnterBattle2()
    {
        NonPersistentSingleton<FTFHighlighter>.Instance.HighlightBattleButton();
        SetState(FlowState.Battle2);
        EventManager.Attach<ModuleLostHalfHealth>(EnterHGTutorial);
    }

    /// <summary>
    /// Runs on the first ModuleLostHalfHealth in Battle2. It pauses the battle, unsubscribes,
    /// places the help marker at the health meter, enables health-grid clicks and shows Battle2's
    /// next dialog. TryExitHGTutorial undoes the pause.
    /// </summary>
    public void EnterHGTutorial(ModuleLostHalfHealth e)
    {
        BattleManager.Instance.PauseBattle();
        EventManager.Detach<ModuleLostHalfHealth>(EnterHGTutorial);
        NonPersistentSingleton<HelpModuleDrag>.Instance.ScaleAtPosition(NonPersistentSingleton<BattleHealthMeter>.Instance.gameObject.transform.position, false);
        m_canClickHealthGrid = true;
        m_inHGTutorial = true;
        ShowDialog();
    }

    /// <summary>
    /// The m_inHGTutorial guard makes calls outside the health-grid tutorial do nothing, so the
    /// battle is never resumed twice.
    /// </summary>
    public void TryExitHGTutorial()
    {
        if (m_inHGTutorial)
        {
            m_inHGTutorial = false;
            BattleManager.Instance.ContinueBattle();
            HideDialog();
        }
    }

    /// <summary>
    /// ShowDialog runs while still in Tech1 and uses its remaining dialog. SetState then resets the
    /// index so Build2 starts at its first dialog.
    /// </summary>
    private void OnTechUnlocked()
    {
        ShowDialog();
        NonPersistentSingleton<FTFHighlighter>.Instance.HighlightShipyardButton();
        NonPersistentSingleton<PlayerMenu>.Instance.OnlyShipyardInteractable();
        SetState(FlowState.Build2);
    }

    private void EnterTech1()
    {
        SetState(FlowState.Tech1);
    }

    private void EnterBattle1()
    {
        NonPersistentSingleton<FTFHighlighter>.Instance.HighlightBattleButton();
        SetState(FlowState.Battle1);
    }

    /// <summary>
    /// Same as passing null: shows the current state's next dialog.
    /// </summary>
    public void ShowDialog()
    {
        ShowDialog(null);
    }

    /// <summary>
    /// A non-empty str is shown as is and leaves m_dialogIndex unchanged. Otherwise the next key is
    /// shown and the index advances; once past the end, nothing is created. HideNonBlocking runs in
    /// every case, so a call that creates no new tracked popup closes the previous one.
    /// </summary>
    public void ShowDialog(string str)
    {
        if (!string.IsNullOrEmpty(str))
            CreateDialog(str);
        else if (data.dialogs != null && data.dialogs.Length > m_dialogIndex)
        {
            CreateDialog(data.dialogs[m_dialogIndex]);
            m_dialogIndex++;
        }
        HideNonBlocking();
    }

    /// <summary>
    /// The localized text may begin with a tag that picks the prefab; each Substring length equals
    /// its tag length ("[TOP]" 5, "[BOTTOM]" 8, "[CIGAR]" 7). "[CIGAR]" cannot match "[CIGAR2]"
    /// text, because index 6 differs. Only TOP, BOTTOM and MIDDLE go through ShowNonBlocking and
    /// are tracked; other tags and untagged text get popups that are shown without tracking.
    /// </summary>
    void CreateDialog(string str)
    {
        // Tags are checked with ordinal comparison on the localized string, so they must survive
        // localization exactly.
        string localStr = Localizer.Instance.Convert(str);

        if (localStr.StartsWith("[TOP]", StringComparison.Ordinal))
        {
            ShowNonBlocking(m_topPopupPrefab, localStr.Substring(5));
        }
        else if (localStr.StartsWith("[BOTTOM]", StringComparison.Ordinal))
        {
            ShowNonBlocking(m_bottomPopupPrefab, localStr.Substring(8));
        }
        else if (localStr.StartsWith("[MIDDLE]", StringComparison.Ordinal))
        {
            ShowNonBlocking(m_middlePopupPrefab, localStr.Substring(8));
        }
        else if (localStr.StartsWith("[CIGAR]", StringComparison.Ordinal))
        {
            TutorialPopup cigarPopup = Instantiate(m_cigarPopupPrefab);
            cigarPopup.text = localStr.Substring(7);

            PopupManager.Instance.ShowCustomPopup(cigarPopup, false);
        }
        else if (localStr.StartsWith("[CIGAR2]", StringComparison.Ordinal))
        {
            TutorialPopup cigarPopup = Instantiate(m_cigar2PopupPrefab);
            cigarPopup.text = localStr.Substring(8);

            PopupManager.Instance.ShowCustomPopup(cigarPopup, false);
        }
        else
        {
            TutorialPopup popup = Instantiate(m_popupPrefab);
            popup.text = localStr;

            PopupManager.Instance.ShowCustomPopup(popup, false);
        }
    }

    /// <summary>
    /// Compares the popup tracked on the last call with the current one. Trace: a TOP popup A is
    /// created and remembered. A later TOP popup B has the same name, so A is destroyed and B's
    /// text is shown without the entry animation. A later untagged dialog leaves B current and
    /// equal to the remembered one, so B is closed and cleared. A BOTTOM popup after a TOP one has
    /// a different name, so the old one is closed.
    /// </summary>
    private void HideNonBlocking()
    {
        if (m_oldNonBlockingPopup != null)
        {
            if (m_oldNonBlockingPopup == m_nonBlockingPopup)
            {
                m_nonBlockingPopup.Close();
                m_nonBlockingPopup = null;
            }
            else if (m_oldNonBlockingPopup != null && m_oldNonBlockingPopup.name == m_nonBlockingPopup.name)
            {
                m_nonBlockingPopup.dontAnimate = true;
                m_nonBlockingPopup.AnimateText();
                Destroy(m_oldNonBlockingPopup.gameObject);
			}
            else if (m_oldNonBlockingPopup != null)
            {
                m_oldNonBlockingPopup.Close();
			}
        }

        // Remembers the current popup for the next call; becomes null after the close branch.
        m_oldNonBlockingPopup = m_nonBlockingPopup;
    }

    /// <summary>
    /// The name is reset to the prefab name because Unity's Instantiate appends "(Clone)";
    /// HideNonBlocking compares these names to spot consecutive popups of the same kind.
    /// </summary>
    void ShowNonBlocking(TutorialPopup prefab, string text)
    {
        m_nonBlockingPopup = Instantiate(prefab);
        m_nonBlockingPopup.name = prefab.name;
        m_nonBlockingPopup.text = text;
        PopupManager.Instance.ShowCustomPopup(m_nonBlockingPopup, false);
    }

    private TutorialPopup m_popup;

    /// <summary>
    /// Indexed by FlowData.fakeShipIndex (0, 1 and 2 in the three battle states), so at least three
    /// entries are needed.
    /// </summary>
    [SerializeField]
    private TextAsset[] m_enemyShips;

    private TutorialPopup m_nonBlockingPopup;

    /// <summary>
    /// Exposed through CanClickHealth; set in OnAchievementsLoaded and EnterHGTutorial.
    /// </summary>
    private bool m_canClickHealthGrid;

    private bool m_inHGTutorial;

    public bool ForcedTap;

    private void EnterBuild1()
    {
        SetState(FlowState.Build1);
    }

    #region public functions

    /// <summary>
    /// Resets the dialog index, persists the state under "ftf", then saves, uploads and reports it
    /// to analytics. It invokes no callbacks and changes no UI, so callers set highlights
    /// themselves. Setting the same state again also restarts its dialogs.
    /// </summary>
    public void SetState(FlowState newState)
    {
        m_dialogIndex = 0;
        m_flowState = newState;
        Achievements.Instance.Set("ftf", (int)m_flowState);
        Achievements.Instance.SaveFile();
        Achievements.Instance.UploadFile();

        AnalyticsManager.Instance.TrackTutorial(newState);
    }

    public FlowState GetCurrentState()
    {
        return m_flowState;
    }

    /// <summary>
    /// Returns the text of the enemy ship asset for the current state. States that set no
    /// fakeShipIndex default to 0, the first ship.
    /// </summary>
    internal string GetBattleShip()
    {
        return m_enemyShips[data.fakeShipIndex].text;
    }
#endregion

    /// <summary>
    /// One prefab per dialog tag handled in CreateDialog; untagged dialogs use m_popupPrefab.
    /// </summary>
    [SerializeField] private TutorialPopup m_popupPrefab;
    [SerializeField] private TutorialPopup m_topPopupPrefab;
    [SerializeField] private TutorialPopup m_bottomPopupPrefab;
    [SerializeField] private TutorialPopup m_middlePopupPrefab;
    [SerializeField] private TutorialPopup m_cigarPopupPrefab;
    [SerializeField] private TutorialPopup m_cigar2PopupPrefab;
    private TutorialPopup m_oldNonBlockingPopup;

    public bool CanClickHealth
    {
        get
        {
            return m_canClickHealthGrid;
        }
    }

    /// <summary>
    /// Shows the next dialog and places the help marker at the first empty cell, passing true where
    /// EnterHGTutorial passes false.
    /// </summary>
    public void ShowTapHint()
    {
        ShowDialog();
        List<ShipCell> emptyCells = FindObjectOfType<Ship>().GetEmptyCells();
        // Assumes a Ship exists in the scene and has at least one empty cell; otherwise the lookup
        // or emptyCells[0] throws.
        NonPersistentSingleton<HelpModuleDrag>.Instance.ScaleAtPosition(emptyCells[0].gameObject.transform.position, true);
    }
}
