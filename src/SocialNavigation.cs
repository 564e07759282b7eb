using UnityEngine;
using UnityEngine.UI;

// This is a class for graphical navigation of a social page i.e. a portion of the game divided into sections viewed by
// pressing different tab buttons (e.g. Friend list portion of First page)
public class SocialNavigation : MonoBehaviour
{
    // The friends list container
    [SerializeField]
    private FriendsList m_friends;
    // Friends tab button
    [SerializeField]
    private Image m_friendsButton;
    // Active button sprite
    [SerializeField]
    private Sprite m_activeButtonSprite;
    // Inactive button sprite
    [SerializeField]
    private Sprite m_inactiveButtonSprite;

    // Show friends on start
    private void Start()
    {
        GoToFriends();
    }
    // Show friends
    public void GoToFriends()
    {
        // Every tab is reset to the inactive sprite and hidden first, so only the chosen tab ends
        // up active.
        DisableAll();
        m_friendsButton.sprite = m_activeButtonSprite;
        m_friends.gameObject.SetActive(true);
        // Setup runs after SetActive(true), and again on every visit to the tab.
        m_friends.Setup();
    }
    // Disable all tabs
    private void DisableAll()
    {
        m_friendsButton.sprite = m_inactiveButtonSprite;
        m_friends.gameObject.SetActive(false);
    }
}
