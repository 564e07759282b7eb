using UnityEngine;

/// <summary>
/// The leaderboard screen: the league panel is set up when the screen opens, and the leaderboard the
/// server sends (PlayerMenu.GoToLeaderboards loads it) is laid out one row per player, top to
/// bottom, the player's own row highlighted.
/// </summary>
public class Leaderboard : MonoBehaviour
{
    [SerializeField] private League m_league;
    [SerializeField] private LeaderboardItem m_itemPrefab;
    [SerializeField] private RectTransform m_container;

    private void OnEnable()
    {
        m_league.Setup();
        EventManager.Attach<ServerManager.LeaderboardLoadedEvent>(OnLeaderboardLoaded);
    }

    private void OnDisable()
    {
        EventManager.Detach<ServerManager.LeaderboardLoadedEvent>(OnLeaderboardLoaded);
    }

    private void OnLeaderboardLoaded(ServerManager.LeaderboardLoadedEvent e)
    {
        foreach (Transform child in m_container)
        {
            Destroy(child.gameObject);
        }
        float height = m_itemPrefab.GetComponent<RectTransform>().sizeDelta.y;
        for (int i = 0; i < e.leaderboard.Count; i++)
        {
            LeaderboardItem item = Instantiate(m_itemPrefab);
            item.transform.SetParent(m_container, false);
            item.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -i * height);
            item.playerName = e.leaderboard[i].name;
            item.rank = e.leaderboard[i].rank;
            item.rating = e.leaderboard[i].rating;
            item.highlight = e.leaderboard[i].name == PlayerData.nickname;
        }
        m_container.sizeDelta = new Vector2(m_container.sizeDelta.x, height * e.leaderboard.Count);
    }
}
