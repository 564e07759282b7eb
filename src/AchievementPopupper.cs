/*
 * Spawns copies of a popup prefab under this object and sets their title before the popup
 * localizes it on start.
 */
using UnityEngine;

public class AchievementPopupper : BehaviourSingleton<AchievementPopupper> 
{
    [SerializeField]
    private AchievementPopup m_popupPrefab;

    public void ShowPopup(string title)
    {
        AchievementPopup popup = Instantiate(m_popupPrefab);
        popup.transform.SetParent(transform, false);
        popup.title = title;
    }
}
