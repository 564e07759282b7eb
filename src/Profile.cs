/*
 * Fills a profile view from the static PlayerData values and picks a character sprite by gender
 * and level tier. When no gender is set, it shows m_panel and leaves the sprite unchanged.
 * ChooseGender writes the choice to PlayerData and to Achievements, then saves and uploads it.
 */
using UnityEngine;
using UnityEngine.UI;

public class Profile : MonoBehaviour {
    [SerializeField] private Text m_playerName = null;
    [SerializeField] private Text m_playerTitle = null;
    [SerializeField] private Text m_level = null;
    [SerializeField] private Image m_experienceCircle = null;
    [SerializeField] private Image m_character = null;
    [SerializeField] private Sprite[] m_maleSprites = null;
    [SerializeField] private Sprite[] m_femaleSprites = null;
    [SerializeField] private GameObject m_panel = null;
    /// <summary>
    /// Levels per sprite tier: with 10, level 25 gives index 25 / 10 = 2, so each sprite array
    /// needs more than playerLevel / m_step entries.
    /// </summary>
    [SerializeField] private int m_step = 10;

    public void UpdateStats() {
        if(PlayerData.gender != PlayerData.Genders.None) {
            m_character.sprite = GetProgressionSprite(PlayerData.gender, PlayerData.playerLevel);
        } else {
            m_panel.SetActive(true);
        }

        m_playerTitle.text = PlayerData.title;
        m_playerName.text = PlayerData.nickname;
        m_level.text = PlayerData.playerLevel.ToString();

        // Unity clamps fillAmount to 0–1, so this value acts as a fraction.
        m_experienceCircle.fillAmount = PlayerData.experiencePercentageToNextLevel;
    }

    private Sprite GetProgressionSprite(PlayerData.Genders gender, int level) {
        // Any gender other than Female, including None, takes the male sprites.
        return gender == PlayerData.Genders.Female ? m_femaleSprites[level / m_step] : m_maleSprites[level / m_step];
    }

    public void SetSprite(PlayerData.Genders gender) {
        // PlayerData.gender is not changed here.
        m_character.sprite = GetProgressionSprite(gender, PlayerData.playerLevel);
    }

    public void ChooseGender(PlayerData.Genders gender) {
        PlayerData.gender = gender;

        // The enum's integer value is stored under "gender", saved locally and then uploaded, in
        // that order.
        BehaviourSingleton<Achievements>.Instance.Set("gender", (int)gender);
        BehaviourSingleton<Achievements>.Instance.SaveFile();
        BehaviourSingleton<Achievements>.Instance.UploadFile();
    }
}
