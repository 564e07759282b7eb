/*
 * Builds the friends list in a UI container: one row per friend plus the local player, ranked by
 * rating and closed by an invite row, or a single Facebook connect row when ServerManager holds no
 * friend data. Setup is the only builder and also resizes the container. ConnectToFB logs out or
 * starts a Facebook login, and a successful login event rebuilds the list through Setup.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Linq;

/// <summary>
/// This class populates the friends list that you may see in the profiles
/// </summary>
public class FriendsList : MonoBehaviour
{
    [SerializeField] private GameObject m_friendTemplate;
    [SerializeField] private GameObject m_youTemplate;
    [SerializeField] private GameObject m_fbConnect;
    [SerializeField] private GameObject m_inviteMore;
    [SerializeField] private RectTransform m_friendsContainer;

    /// <summary>
    /// Build the list
    /// </summary>
    public void Setup()
    {
        // Destroy is deferred to the end of the frame, so destroying children while iterating the
        // container is allowed; the old rows still exist for the rest of this call.
        foreach (Transform child in m_friendsContainer)
        {
            Destroy(child.gameObject);
        }

        if (BehaviourSingleton<ServerManager>.Instance.friendData != null)
        {
            // ToList makes a new list, so inserting the player and sorting leave ServerManager's
            // friendData as it was.
            List<FriendData> copy = BehaviourSingleton<ServerManager>.Instance.friendData.Clone().ToList();
            copy.Insert(0, new FriendData(PlayerData.nickname, PlayerData.rating));
            copy.Sort(RatingSort);
            foreach (FriendData friend in copy)
            {
                // Any entry whose nickname equals the player's gets the you template, not only the
                // inserted one.
                GameObject fr = Instantiate(friend.nickname.Equals(PlayerData.nickname) ? m_youTemplate : m_friendTemplate);
                fr.transform.FindChild("Rating").GetComponent<Text>().text = friend.rating.ToString();
                fr.transform.FindChild("Name").GetComponent<Text>().text = friend.nickname;
                fr.transform.SetParent(m_friendsContainer, false);
                fr.gameObject.SetActive(true);
            }

            GameObject inviteMore = Instantiate(m_inviteMore);
            inviteMore.transform.SetParent(m_friendsContainer, false);
            inviteMore.gameObject.SetActive(true);

            // Height is the friend count plus one, in friend-template rows; e.g. 3 friends and an
            // 80-unit template give 4 × 80 = 320.
            int rowCount = BehaviourSingleton<ServerManager>.Instance.friendData.Count + 1;
            float height = rowCount * m_friendTemplate.transform.GetComponent<RectTransform>().sizeDelta.y;
            m_friendsContainer.sizeDelta = new Vector2(m_friendsContainer.sizeDelta.x, height);
        }
        else
        {
            GameObject fbConnect = Instantiate(m_fbConnect);
            fbConnect.transform.SetParent(m_friendsContainer, false);
            fbConnect.gameObject.SetActive(true);

            float height = m_friendTemplate.transform.GetComponent<RectTransform>().sizeDelta.y;
            m_friendsContainer.sizeDelta = new Vector2(m_friendsContainer.sizeDelta.x, height);
        }
        
        m_friendTemplate.gameObject.SetActive(false);
        m_youTemplate.gameObject.SetActive(false);
    }

    /// <summary>
    /// Sorts the friends by rating, highest first
    /// </summary>
    private int RatingSort(FriendData x, FriendData y)
    {
        // Never returns 0: equal ratings give 1, so ties have no defined order under List.Sort.
        if (x.rating > y.rating)
        {
            return -1;
        }
        return 1;
    }

    public void ConnectToFB()
    {
        if (Facebook.Unity.FB.IsLoggedIn)
        {
            BehaviourSingleton<ServerManager>.Instance.Logout();
        }
        else
        {
            // Attached before the login call so a result raised during FacebookLogin is not
            // missed.
            EventManager.Attach<ServerManager.FBLoginEvent>(OnFBLogin);
            BehaviourSingleton<ServerManager>.Instance.FacebookLogin();
        }
    }

    private void OnFBLogin(ServerManager.FBLoginEvent e)
    {
        // Detached first so each login attempt runs this handler once.
        EventManager.Detach<ServerManager.FBLoginEvent>(OnFBLogin);
        if (e.success)
        {
            Setup();
            BehaviourSingleton<AnalyticsManager>.Instance.TrackFacebookLogin("Social");
        }
    }
}
