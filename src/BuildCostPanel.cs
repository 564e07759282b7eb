/*
 * Shows an animated cost: setting targetCost kills any tween on this panel and tweens the cost
 * property to the target over one second, while Update prints the floor of the negated cost each
 * frame, e.g. cost 12.5 shows -13.
 */
using Holoville.HOTween;
using UnityEngine;
using UnityEngine.UI;

public class BuildCostPanel : NonPersistentSingleton<BuildCostPanel> 
{
    [SerializeField] private Text m_costText;

    private float m_targetCost;
    private float m_cost;

    public void ResetCost()
    {
        m_cost = 0;
        m_targetCost = 0;
    }

    private void Update()
    {
        m_costText.text = (Mathf.FloorToInt(-m_cost)).ToString();
    }

    public float targetCost
    {
        get { return m_targetCost; }
        set
        {
            m_targetCost = value;
            HOTween.Kill(this);
            HOTween.To(this, 1f, "cost", m_targetCost);
        }
    }

    public float cost
    {
        get { return m_cost; }
        set { m_cost = value; }
    }
}
