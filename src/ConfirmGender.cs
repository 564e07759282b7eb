/*
 * Stores a previewed gender, shows it through the profile, and on confirm passes it to the profile
 * and hides the panel; the button is usable only while the choice isn't None.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConfirmGender : MonoBehaviour
{
    PlayerData.Genders m_currentGenderChoice;
    [SerializeField]Profile m_profile;
    [SerializeField]Button m_button;
    [SerializeField]GameObject m_panel;
    [SerializeField]Image m_image;
    [SerializeField]Sprite m_availableSprite;

    public void SetPreviewGender(PlayerData.Genders gender)
    {
        m_currentGenderChoice = gender;
        m_image.sprite = m_availableSprite;
        m_profile.SetSprite(gender);
    }

    public void Confirm()
    {
        m_profile.ChooseGender(m_currentGenderChoice);
        m_panel.SetActive(false);
    }

    void Update()
    {
        // Checked every frame, so the button turns on once SetPreviewGender sets a gender other
        // than None.
        m_button.interactable = m_currentGenderChoice != PlayerData.Genders.None;
    }
}
