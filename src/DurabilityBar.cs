/*
 * Rebuilds a row of durability segments: a total of zero hides the bar; otherwise old segments are
 * destroyed and the template is cloned total times, white for the first current ones and
 * transparent after, e.g. total 4 and current 1 give one white and three clear.
 */
using Holoville.HOTween;
using UnityEngine;
using UnityEngine.UI;
using Color = UnityEngine.Color;

public class DurabilityBar : NonPersistentSingleton<DurabilityBar>
{
    [SerializeField]
    private Image m_defaultSegment;

    [SerializeField]
    private GameObject m_segmentContainer;

    [SerializeField]
    private GameObject m_container;



    public void SetSegments(int total, int current)
    {
        if (total == 0)
        {
            m_container.SetActive(false);
        }
        else
        {
            m_container.SetActive(true);

            foreach (Transform child in m_segmentContainer.transform)
            {
                Destroy(child.gameObject);
            }

            for (int i = 1; i <= total; i++)
            {
                var segment = Instantiate(m_defaultSegment);
                segment.color = (i <= current) ? Color.white : Color.clear;
                segment.transform.SetParent(m_segmentContainer.transform, false);
            }

            m_defaultSegment.color = Color.clear;
        }
    }
}
