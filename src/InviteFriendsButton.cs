using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This script controls the button that is used to invite facebook friends, this only works on the Facebook Platform
/// </summary>
public class InviteFriendsButton : MonoBehaviour
{
    /// <summary>
    /// Invite facebook friends
    /// </summary>
    public void InviteFBFriends()
    {
        // This only hands the request to ServerManager, which does the work.
        BehaviourSingleton<ServerManager>.Instance.InviteFacebookFriends();
    }
}
