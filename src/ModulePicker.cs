using System.Collections.Generic;
using System.Linq;
using Data;
using ShipBuilding.Modules;
using UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The build screen's list of modules the player may place: one ModuleButton per unlocked tech, in
/// unlock order. During the tutorial it scrolls to the forced module and shows the hand hints.
/// </summary>
public class ModulePicker : NonPersistentSingleton<ModulePicker>
{
    [SerializeField] private ModuleButton m_buttonPrefab;
    [SerializeField] private Transform m_container;
    [SerializeField] private ScrollRect m_scrollRect;
    [SerializeField] private float m_hintRepeatDelay = 4f;
    [SerializeField] private float m_buttonSpacing = 110f;

    private List<ModuleButton> m_buttons = new List<ModuleButton>();
    private string[] m_shownDragHint;
    private bool m_holdHintShown;
    private float m_hintTimer;

    public void Setup()
    {
        foreach (ModuleButton button in m_buttons)
        {
            Destroy(button.gameObject);
        }
        m_buttons.Clear();

        FirstTimeFlow flow = FirstTimeFlow.Instance;
        IEnumerable<string> unlocked = flow.fakeStatistics ? flow.fakeTechs : PlayerData.techUnlocks;
        foreach (string key in unlocked.Distinct())
        {
            Module prefab = ModuleDatabase.Instance.GetModulePrefab(key);
            if (prefab == null)
            {
                continue;
            }
            ModuleButton button = m_buttonPrefab != null ? Instantiate(m_buttonPrefab)
                : new GameObject(key, typeof(RectTransform), typeof(Image), typeof(ModuleButton)).GetComponent<ModuleButton>();
            button.transform.SetParent(m_container, false);
            button.gameObject.SetActive(true);
            button.SetModule(prefab);
            button.transform.localPosition = new Vector3(m_buttons.Count * m_buttonSpacing, 0f, 0f);
            m_buttons.Add(button);
        }
        // The template may sit in the list itself; it only serves as the model.
        if (m_buttonPrefab != null && m_buttonPrefab.transform.parent == m_container)
        {
            m_buttonPrefab.gameObject.SetActive(false);
        }

        if (flow.data.isModuleCategoryForced && m_scrollRect != null)
        {
            m_scrollRect.horizontalNormalizedPosition = flow.data.moduleCategoryPosition;
        }
        m_shownDragHint = null;
        m_holdHintShown = false;
    }

    public ModuleButton GetButton(string moduleKey)
    {
        return m_buttons.FirstOrDefault(b => b.GetModulePrefab().name == moduleKey);
    }

    public List<ModuleButton> buttons
    {
        get { return m_buttons; }
    }

    private void Update()
    {
        Ship ship = ModuleUIHandler.Instance != null ? ModuleUIHandler.Instance.ship : null;
        if (ship == null || !ship.isBeingBuilt)
        {
            return;
        }
        FirstTimeFlow.FlowData data = FirstTimeFlow.Instance.data;
        m_hintTimer += Time.deltaTime;

        // Build3: pulse the module whose info the player has to read first.
        if (data.forceModuleInfoTap && !m_holdHintShown && data.helpHoldDrag.Length > 0)
        {
            ModuleButton button = GetButton(data.helpHoldDrag[0]);
            if (button != null)
            {
                m_holdHintShown = true;
                NonPersistentSingleton<HelpModuleDrag>.Instance.ScaleAtPosition(button.transform.position, false);
            }
        }

        // Guided builds: show the hand dragging the allowed module to its cell whenever the hint
        // changes, and again after a pause while nothing happens.
        if (data.helpModuleDrag.Length == 0 || FirstTimeFlow.Instance.ForcedTap || ModuleUIHandler.Instance.IsDraggingModule)
        {
            return;
        }
        HelpModuleDrag help = NonPersistentSingleton<HelpModuleDrag>.Instance;
        bool changed = data.helpModuleDrag != m_shownDragHint;
        if (!changed && (help.IsPlaying() || m_hintTimer < m_hintRepeatDelay || Input.GetMouseButton(0)))
        {
            return;
        }
        m_shownDragHint = data.helpModuleDrag;
        m_hintTimer = 0f;

        string key = data.helpModuleDrag[0];
        ModuleButton start = GetButton(key);
        Transform target = HintTarget(ship, data);
        if (start != null && target != null && (data.canUseModules == null || data.canUseModules.Contains(key)))
        {
            help.DragPoints(start.transform, target);
        }
    }

    private static Transform HintTarget(Ship ship, FirstTimeFlow.FlowData data)
    {
        if (data.isFirstShipBuild)
        {
            List<ShipCell> cells = ship.GetPossiblePlacementsInFirstBuild();
            return cells.Count > 0 ? cells[0].transform : null;
        }
        if (data.isSecondShipBuild)
        {
            // The second guided build only accepts the module over the guns at (1, 2).
            return ship.GetCellTransformAt(1, 2);
        }
        List<ShipCell> empty = ship.GetEmptyCells();
        return empty.Count > 0 ? empty[0].transform : null;
    }
}
