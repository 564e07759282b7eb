using UnityEngine;
using UnityEngine.UI;

public class League : MonoBehaviour 
{
    [SerializeField] private Text m_leagueName;
    [SerializeField] private Text m_playerName;
    [SerializeField] private Text m_rating;
    [SerializeField] private Text m_wins;
    [SerializeField] private Text m_losses;
    [SerializeField] private Image m_leagueProgress;
    [SerializeField] private Image m_leagueIcon;
    
    public void Setup()
    {
        PlayerData.LeagueData nextLeague = null;
        PlayerData.LeagueData currentLeague = null;
        int leagueNum = -1;
        // Leagues are scanned from the highest down, so leagueData must be sorted by ascending
        // minRating. A rating below every minimum counts in the lowest league, as in
        // PlayerData.GetLeagueIndexForRating.
        for (int i = PlayerData.leagueData.Count - 1; i >= 0; --i)
        {
            if (PlayerData.leagueData[i].minRating <= PlayerData.rating || i == 0)
            {
                leagueNum = i;
                currentLeague = PlayerData.leagueData[i];
                break;
            }
            // After the loop this holds the league just above the current one, or null in the top
            // league.
            nextLeague = PlayerData.leagueData[i];
        }

        // In the top league there is nothing further to reach, so the bar stays empty.
        if (nextLeague == null)
        {
            m_leagueProgress.fillAmount = 0.0f;
        }
        else
        {
            // Fraction of the way from the current league's minimum to the next one's; minimums
            // 1000 and 1500 with rating 1200 give 0.4.
            m_leagueProgress.fillAmount = (PlayerData.rating - currentLeague.minRating) / (float)(nextLeague.minRating - currentLeague.minRating);
        }

        if (leagueNum != -1)
        {
            m_leagueIcon.sprite = BehaviourSingleton<BundleLoadTest>.Instance.GetSprite(BehaviourSingleton<Settings>.Instance.leagueLogos[leagueNum]);
        }

        leagueName = BehaviourSingleton<Utils.Localizer>.Instance.Convert(currentLeague.name);
        rating = PlayerData.rating;
        playerName = PlayerData.nickname;
        wins = PlayerData.wins;
        losses = PlayerData.losses;
    }

    /// <summary>
    /// This properties sets the name of the league
    /// </summary>
    public string leagueName
    {
        set
        {
            m_leagueName.text = value;
        }
    }

    /// <summary>
    /// This properties sets the players name
    /// </summary>
    public string playerName
    {
        set
        {
            m_playerName.text = value;
        }
    }

    /// <summary>
    /// This properties sets the rating of the player
    /// </summary>
    public int rating
    {
        set
        {
            m_rating.text = value.ToString();
        }
    }

    /// <summary>
    /// This properties sets the wins of the player
    /// </summary>
    public int wins
    {
        set
        {
            m_wins.text = value.ToString();
        }
    }

    /// <summary>
    /// This properties sets the losses of the player
    /// </summary>
    public int losses
    {
        set
        {
            m_losses.text = value.ToString();
        }
    }
}
