/*
 * Shows its title, localized, in a UI text when started; DestroyThis removes the whole popup
 * object.
 */
using UnityEngine.UI;
using UnityEngine;
using Utils;

public class AchievementPopup : MonoBehaviour 
{
    [SerializeField]
    private Text m_text;

    public string title;

	private void Start()
    {
        m_text.text = Localizer.Instance.Convert(title);
    }

    private void DestroyThis()
    {
        Destroy(gameObject);
    }
}
