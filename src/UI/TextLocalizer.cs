/*
 * Keeps a Text label translated. Start stores the label's original text as the key, shows its
 * converted form and subscribes to the localize event. That event converts again from the stored
 * key, and OnDestroy unsubscribes.
 */
using Utils;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	/// <summary>
	/// Utility script for translating texts.
	/// </summary>
	public class TextLocalizer : MonoBehaviour {
		string m_originalText;

	    private void Start()
	    {
	        Text label = GetComponent<Text>();
	        m_originalText = label.text;
	        label.text = Localizer.Instance.Convert(m_originalText);
	        EventManager.Attach<Localizer.LocalizeTextsEvent>(OnLocalizeTexts);
	    }

	    private void OnDestroy()
	    {
	        EventManager.Detach<Localizer.LocalizeTextsEvent>(OnLocalizeTexts);
	    }

	    private void OnLocalizeTexts(Localizer.LocalizeTextsEvent e)
	    {
	        GetComponent<Text>().text = Localizer.Instance.Convert(m_originalText);
	    }
	}
}
