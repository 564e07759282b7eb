/*
 * Shows the health grid setting as a highlight at 0.6 alpha when on and fully transparent when
 * off, and flips the setting on tap while the first-time flow allows it.
 */
using UnityEngine;
using UnityEngine.UI;
using Holoville.HOTween;

public class HealthToggle : MonoBehaviour 
{
    [SerializeField] private Image m_toggleHighlight;

    private void Start()
    {
        // On start the alpha is set at once, with no tween, to match the stored setting.
        if (BehaviourSingleton<Settings>.Instance.isHealthGridVisible)
        {
            m_toggleHighlight.color = new Color(m_toggleHighlight.color.r, m_toggleHighlight.color.g, m_toggleHighlight.color.b, 0.6f);
        }
        else
        {
            m_toggleHighlight.color = new Color(m_toggleHighlight.color.r, m_toggleHighlight.color.g, m_toggleHighlight.color.b, 0.0f);
        }
    }

    public void Toggle()
    {
        if (BehaviourSingleton<FirstTimeFlow>.Instance.CanClickHealth)
        {
            // The colour is read before tweening so only alpha changes and RGB is kept.
            Color color = m_toggleHighlight.color;
            NonPersistentSingleton<HelpModuleDrag>.Instance.EndScalingSequence();
            BehaviourSingleton<Settings>.Instance.isHealthGridVisible = !BehaviourSingleton<Settings>.Instance.isHealthGridVisible;
            if (BehaviourSingleton<Settings>.Instance.isHealthGridVisible)
            {
                HOTween.To(m_toggleHighlight, 0.5f, "color", new Color(color.r, color.g, color.b, 0.6f));
            }
            else
            {
                HOTween.To(m_toggleHighlight, 0.5f, "color", new Color(color.r, color.g, color.b, 0.0f));
            }
            BehaviourSingleton<FirstTimeFlow>.Instance.TryExitHGTutorial();
        }
    }
}
