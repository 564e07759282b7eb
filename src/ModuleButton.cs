using ShipBuilding.Modules;
using UI;
using UI.Popup;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;

/// <summary>
/// One module of the module picker. Pressing it and moving the pointer up (toward the ship), or
/// holding it still, starts dragging a new module onto the grid; a short tap shows the module's info.
/// </summary>
public class ModuleButton : MonoBehaviour, IPointerDownHandler
{
    [SerializeField] private Image m_icon;
    [SerializeField] private Text m_name;
    [SerializeField] private float m_dragDistance = 20f;
    [SerializeField] private float m_holdTime = 0.5f;

    private Module m_prefab;
    private bool m_pressed;
    private Vector3 m_pressPosition;
    private float m_pressTime;

    public void SetModule(Module prefab)
    {
        m_prefab = prefab;
        name = prefab.name;
        if (m_icon != null)
        {
            m_icon.sprite = prefab.icon;
        }
        if (m_name != null)
        {
            m_name.text = Localizer.Instance.Convert(prefab.moduleName);
        }
    }

    public Module GetModulePrefab()
    {
        return m_prefab;
    }

    /// <summary>
    /// A fresh module to drag; it keeps the prefab's name, which the tutorial placement rules test.
    /// </summary>
    public Module GetModuleInstance()
    {
        Module module = Instantiate(m_prefab);
        module.name = m_prefab.name;
        return module;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        m_pressed = true;
        m_pressTime = 0f;
        m_pressPosition = Input.mousePosition;
    }

    private void Update()
    {
        if (!m_pressed)
        {
            return;
        }

        if (!Input.GetMouseButton(0))
        {
            m_pressed = false;
            ShowInfo();
            return;
        }

        m_pressTime += Time.deltaTime;
        Vector3 moved = Input.mousePosition - m_pressPosition;
        // A sideways move belongs to the picker's scroll, not to a drag.
        if (Mathf.Abs(moved.x) > m_dragDistance && Mathf.Abs(moved.x) > moved.y)
        {
            m_pressed = false;
            return;
        }

        // A forced info tap (tutorial) allows no drag until the info has been seen.
        if (FirstTimeFlow.Instance.data.forceModuleInfoTap)
        {
            return;
        }

        ModuleUIHandler.Instance.buttonDownAmount = m_pressTime / m_holdTime;
        if (moved.y > m_dragDistance || m_pressTime >= m_holdTime)
        {
            m_pressed = false;
            ModuleUIHandler.Instance.buttonDownAmount = 0f;
            ModuleUIHandler.Instance.ButtonDrag(this);
        }
    }

    public void ShowInfo()
    {
        PopupManager.Instance.ShowModuleInfo(m_prefab);
    }
}
