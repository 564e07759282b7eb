using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This script is attached to a UI object in list on th leaderboard screen, it can be filled with the name, rank and rating of a player for the leaderboard.
/// It also has the ability to be highlighted if the user looking at the leaderboard is this player (the player you).
/// </summary>
public class LeaderboardItem : MonoBehaviour 
{
    /// <summary>
    /// Ref to the name label
    /// </summary>
    [SerializeField] private Text m_nameText;
    
    /// <summary>
    /// Ref to the rank label
    /// </summary>
    [SerializeField] private Text m_rankText;
    
    /// <summary>
    /// Ref to the rating label
    /// </summary>
    [SerializeField] private Text m_ratingText;
    
    /// <summary>
    /// Refe to the background image
    /// </summary>
    [SerializeField] private Image m_background;
    
    /// <summary>
    /// Ref to the background sprite when highlighted
    /// </summary>
    [SerializeField] private Sprite m_highlightBackground;

    /// <summary>
    /// Ref to the background sprite when normal
    /// </summary>
    [SerializeField] private Sprite m_normalBackground;

    /// <summary>
    /// This properties sets the players name on the leaderboard item
    /// </summary>
    public string playerName
    {
        set
        {
            m_nameText.text = value;
        }
    }
    
    /// <summary>
    /// This properties sets the rank of the leaderboard item.
    /// </summary>
    public int rank
    {
        set 
        {
            // Negative ranks show "?" for players with no known rank.
            m_rankText.text = value < 0 ? "?" : value.ToString();
        }
    }
    
    /// <summary>
    /// Holds the rating.
    /// </summary>
    private int m_rating;

    /// <summary>
    /// This gets and sets the players rating
    /// </summary>
    public int rating 
    {
        get 
        {
            return m_rating;
        }

        // The label and the stored value change together, so the getter matches what is shown.
        set 
        {
            m_ratingText.text = value.ToString();
            m_rating = value;
        }
    }

    /// <summary>
    /// This sets whether or not the leaderboard item should be highlighted or not.
    /// </summary>
    public bool highlight 
    {
        set 
        {
            // Set true only on the viewing player's own row.
            m_background.sprite = value ? m_highlightBackground : m_normalBackground;
        }
    }

    public Vector2 anchoredPosition
    {
        get
        {
            // Reads the anchored position of this row, which callers can use to scroll to it.
            return base.transform.GetComponent<RectTransform>().anchoredPosition;
        }
    }
}
