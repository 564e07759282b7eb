using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Draws a module's footprint in the module info popup: one cell image per grid cell, centred on
/// this object.
/// </summary>
public class ModuleInfoGrid : MonoBehaviour
{
    [SerializeField] private Image m_cellPrefab;
    [SerializeField] private float m_cellSize = 24f;
    [SerializeField] private float m_spacing = 2f;

    private List<Image> m_cells = new List<Image>();

    public void SetSize(int w, int h)
    {
        foreach (Image cell in m_cells)
        {
            Destroy(cell.gameObject);
        }
        m_cells.Clear();

        float step = m_cellSize + m_spacing;
        for (int y = 0; y < h; y++)
        {
            for (int x = 0; x < w; x++)
            {
                Image cell = Instantiate(m_cellPrefab);
                cell.transform.SetParent(transform, false);
                cell.gameObject.SetActive(true);
                RectTransform rt = cell.rectTransform;
                rt.sizeDelta = new Vector2(m_cellSize, m_cellSize);
                rt.anchoredPosition = new Vector2((x - (w - 1) / 2f) * step, (y - (h - 1) / 2f) * step);
                m_cells.Add(cell);
            }
        }
        // The template may sit in the grid itself; it only serves as the model.
        if (m_cellPrefab.transform.parent == transform)
        {
            m_cellPrefab.gameObject.SetActive(false);
        }
    }
}
