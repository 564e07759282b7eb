/*
 * Two gender buttons that reference each other: choosing one passes its gender to the name prompt
 * and the portrait selector, shows its own active sprite and resets its partner's.
 */
using UnityEngine;

public class NamePromptGenderButton : MonoBehaviour {
	[SerializeField]
	private PlayerData.Genders m_gender;

	[SerializeField]
	private NicknamePrompt m_namePromprt;

	[SerializeField]
	private NamePromptGenderButton m_pair;

	[SerializeField]
	private PortraitSelector m_portraitSelector;

	[SerializeField]
	private UnityEngine.UI.Image m_image;

	[SerializeField]
	private Sprite m_activeSprite;
	[SerializeField]
	private Sprite m_inactiveSprite;

	public void Choose() {
		m_namePromprt.SetGender(m_gender);

		m_image.sprite = m_activeSprite;

		m_pair.RemoveHighlight();

		m_portraitSelector.Choose(m_gender);
	}

	public void RemoveHighlight() {
		m_image.sprite = m_inactiveSprite;
	}
}
