/*
 * Builds a scrollable list with one row per achievement from a template, showing the localized
 * title and description and a locked or unlocked background sprite. After filling the rows, Setup
 * sizes the container to fit them, scrolls to the top and hides the template.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UI
{
	public class AchievementView : MonoBehaviour 
	{
        [SerializeField]
        private Sprite m_lockedAchievement;
        [SerializeField]
        private Sprite m_unlockedAchievement;
        [SerializeField]
        private Transform m_container;
        [SerializeField]
        private RectTransform m_achievementTemplate;
        [SerializeField]
        private ScrollRect m_scrollRect;

        // The rows are built once, when the view first shows.
        private void Start()
        {
            Setup();
        }

        public void Setup()
        {
            foreach (Achievements.Achievement ac in Achievements.achievements)
            {
                // Copies are made before the template is hidden, so on the first call each row
                // starts active.
                RectTransform achievement = Instantiate(m_achievementTemplate);
                achievement.transform.SetParent(m_container, false);

                // Each row needs children named Title and Desc that carry Text components.
                Text titleText = achievement.transform.FindChild("Title").GetComponent<Text>();
                Text descText = achievement.transform.FindChild("Desc").GetComponent<Text>();
                Image image = achievement.GetComponent<Image>();

                titleText.text = Localizer.Instance.Convert(ac.title);
                descText.text = Localizer.Instance.Convert(ac.description);

                if (Achievements.Instance.IsUnlocked(ac.id))
                {
                    image.sprite = m_unlockedAchievement;
                }
                else
                {
                    image.sprite = m_lockedAchievement;
                }
                
            }
            Vector2 size = m_container.GetComponent<RectTransform>().sizeDelta;
            // The height is the template's height times the count, so 10 achievements with an
            // 80-unit template give 800.
            m_container.GetComponent<RectTransform>().sizeDelta = new Vector2(size.x, m_achievementTemplate.sizeDelta.y * Achievements.achievements.Count);
            // A y of 1 is the top of the scroll range.
            m_scrollRect.normalizedPosition = new Vector2(0, 1);
            m_achievementTemplate.gameObject.SetActive(false);
        }
	}
}
