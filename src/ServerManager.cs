/*
 * Acts as the game's client for its HTTP backend. It logs the player in as a guest or through
 * Facebook and keeps the session ID and config hash that later requests carry. Public methods
 * build a parameter dictionary and start CreatePostRequest, which posts it to m_url plus the
 * action name, retries timeouts and screens integer error codes through ParseErrors. It then hands
 * the body to a private callback. Most callbacks parse the JSON, update PlayerData or another
 * singleton and broadcast one of the nested event classes through EventManager. The other requests
 * need the session ID that SessionLoaded stores, and SessionLoaded goes on to request the config
 * and, unless the intro is still due, ships and techs.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Utils;
using BestHTTP;
using Data;
using Facebook.Unity;
using SampleClassLibrary;
using UI;
using UI.Popup;
using com.adjust.sdk;

/// <summary>
/// Singleton MonoBehaviour that holds the login state, the last request for ReAttemptRequest, and
/// the friend and FFA results other code reads through its properties.
/// </summary>
public class ServerManager : BehaviourSingleton<ServerManager>
{
    /// <summary>
    /// Base paths that m_serverPath can hold; CreatePostRequest appends "/" and the action name,
    /// for example "/GetShipData", to whichever one is chosen.
    /// </summary>
    private const string LOCAL_SERVER_PATH = "http://localhost:8888";
    private const string STAGING_SERVER_PATH = "https://game-dev.example";
    private const string PRODUCTION_SERVER_PATH = "https://game-production.example";
    /// <summary>
    /// Compared against the whole raw body: "-1" is checked by the callbacks as an expired session,
    /// and "2" from FindLeagueOpponent means no opponent was found, which CreatePostRequest passes
    /// to OpponentFound.
    /// </summary>
    private const string INVALID_SESSION_CODE = "-1";
    private const string EMPTY_POOL_CODE = "2";

    /// <summary>
    /// Copied from m_serverPath in Awake and used as the base of every request; the url property
    /// exposes it.
    /// </summary>
    private string m_url;
    /// <summary>
    /// Inspector switches: local enemies skip the opponent search, local config skips GetConfig,
    /// and m_dontLogin keeps Awake from calling Login.
    /// </summary>
    [SerializeField] private bool m_useLocalEnemies;
    [SerializeField] private bool m_useLocalConfig;
    [SerializeField] private bool m_dontLogin;
    /// <summary>
    /// Serialized, so a value set in the Inspector replaces this production default when the
    /// component loads.
    /// </summary>
    [SerializeField] private string m_serverPath = PRODUCTION_SERVER_PATH;
    /// <summary>
    /// Hash of the last config applied. Awake fills it from PlayerPrefs or "empty", ConfigLoaded
    /// replaces it, and purchases, battles and unlocks send it as configHash.
    /// </summary>
    string m_configHash = string.Empty;

    /// <summary>
    /// True from FacebookLogin until LoginCallback or OnLoggedIn clears it, so callers can tell a
    /// Facebook login is still running.
    /// </summary>
    public bool fbLoginGoingOn
    {
        get { return m_isFBLoginGoingOn; }
    }

    /// <summary>
    /// Nickname sent by SetNickname, held until NicknameCallback gets "true" and copies it into
    /// PlayerData.
    /// </summary>
    private string m_attemptingNick = string.Empty;
    /// <summary>
    /// Read permissions asked for at Facebook login; VerifyPermissions treats the login as
    /// incomplete unless every entry here is granted.
    /// </summary>
    private List<string> m_fbPermissions = new List<string>()
    {
        "public_profile",
        "user_friends",
    };

    /// <summary>
    /// Replaced only when a login reply contains retentionBattles; otherwise the list from an
    /// earlier login, or this empty one, stays.
    /// </summary>
    private List<RetentionBattleData> m_retentionBattleList = new List<RetentionBattleData>();

    /// <summary>
    /// The first SystemInfo identifier is saved under the "device" PlayerPrefs key and read back on
    /// every later launch, so the ID sent at login stays the same; the field caches it for the
    /// session.
    /// </summary>
    public string GetDeviceID()
    {
        if (m_deviceID == null)
        {
            if (PlayerPrefs.HasKey("device"))
            {
                m_deviceID = PlayerPrefs.GetString("device");
            }
            else
            {
                m_deviceID = SystemInfo.deviceUniqueIdentifier;
                PlayerPrefs.SetString("device", m_deviceID);
            }
        }

        return m_deviceID;
    }

    #region FB
    /// <summary>
    /// Does nothing without a logged-in Facebook user. spriteUrl must be an absolute URI, because
    /// the Uri constructor throws on a relative or null string.
    /// </summary>
    public void ShareInFacebook(string caption, string spriteUrl, string linkName)
    {
        if (!FB.IsLoggedIn)
        {
            return;
        }
        FB.FeedShare(
            string.Empty,
            new Uri("http://apps.facebook.com/" + FB.AppId),
            linkName,
            caption,
            string.Empty,
            new Uri(spriteUrl),
            string.Empty,
            null
        );
    }

    public void FBImagePostCallback(IResult result)
    {
        
    }

    /// <summary>
    /// Picks the server and restores the stored config hash on every instance; notifications,
    /// analytics and the login only run when m_isDestroyed is not set.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        // The URL comes from the m_serverPath setting; Adjust starts in Production mode only
        // against the production server.
        m_url = m_serverPath;
        DebugWrapper.Log("m_url " + m_url);
        if (string.IsNullOrEmpty(m_configHash))
        {
            // A hash saved by an earlier ConfigLoaded is reused, so requests made before this
            // session's config arrives still carry one; with none saved the literal "empty" is
            // sent.
            m_configHash = PlayerPrefs.GetString("configHash", "empty");
        }
        if (!m_isDestroyed)
        {
            Singleton<LocalNotificationWrapper>.Instance.CreateComebackNotifications();
            // Any exception while starting Adjust is caught and dropped, so analytics setup never
            // stops the login below.
            try
            {
                AdjustEnvironment env = (m_url == PRODUCTION_SERVER_PATH) ? AdjustEnvironment.Production : AdjustEnvironment.Sandbox;
                AdjustConfig config = new AdjustConfig("YOUR_ADJUST_APP_TOKEN", env);
                /* Enable automatic session tracking. */
                config.setStartAutomatically(true);
                /* Set log level. */
                config.setLogLevel(AdjustLogLevel.Info);
                /* Start SDK. */
                Adjust.start(config);
            }
            catch (Exception)
            {
                
            }

            // "FBPermissionCheck" is the key written in OnLoggedIn.
            if (PlayerPrefs.HasKey("FBPermissionCheck"))
            {
                // OnLoggedIn later overwrites both this field and the key with the current
                // application version.
                m_previousFBPermission = PlayerPrefs.GetString("FBPermissionCheck");
            }

            if (!m_dontLogin)
            {
                Login();
            }
        }
    }

    /// <summary>
    /// Entry point for each login, also used as the Reload action of several ParseErrors popups.
    /// m_loggedIn is cleared so friend data waits for the new session.
    /// </summary>
    public void Login()
    {
        m_loggedIn = false;
        // A RequiredVersion saved earlier is checked before any network call. If
        // ConfigLoader.UpdateNeeded reports this build as too old, a popup whose button quits the
        // app is shown and no login happens.
        if (PlayerPrefs.HasKey("RequiredVersion"))
        {
            string requiredVersion = PlayerPrefs.GetString("RequiredVersion");
            string applicationVersion = BehaviourSingleton<Settings>.Instance.applicationVersionHACK;
            if (ConfigLoader.UpdateNeeded(applicationVersion, requiredVersion))
            {
                if (!Doors.Instance.IsOpen())
                {
                    Doors.Instance.Open();
                }
                PopupManager.Instance.ShowOkPopup(
                    "%UPDATE_GAME%",
                    "%UPDATE_GAME_MESSAGE%",
                    "%QUIT%",
                    Application.Quit);
                return;
            }
        }

        // FacebookLogin writes 1 and GuestLogin writes 0; Logout deletes the key, so a missing key
        // falls through to guest login.
        if (PlayerPrefs.HasKey("loginType") && PlayerPrefs.GetInt("loginType") == 1)/*had logged in before with facebook*/
        {
            FacebookLogin();
        }
        else
        {
            GuestLogin();
        }
    }

    /// <summary>
    /// Success callback of AuthenticationServer for both login types. The keys sessionID, nickname,
    /// softCurrency, hardCurrency, level, exp, rating, leagueWins, leagueLosses and achievements
    /// must be present. Indexing a missing one throws, and the rest of the method, including
    /// setting m_loggedIn, is skipped.
    /// </summary>
    void SessionLoaded(string playerDataJson)
    {
        DebugWrapper.Log(playerDataJson);
        Dictionary<string, object> playerData = JsonConvert.DeserializeObject<Dictionary<string, object>>(playerDataJson);
        // Stored first because every later request, FetchConfig below included, reads
        // PlayerData.sessionId.
        PlayerData.sessionId = (string) playerData["sessionID"];

        DebugWrapper.Log("Got sessionID");

        if (playerData.ContainsKey("retentionBattles"))
        {
            // Json.NET leaves a nested array as a JArray inside an object dictionary, so it is
            // converted to the typed list here.
            m_retentionBattleList = ((Newtonsoft.Json.Linq.JArray) playerData["retentionBattles"]).ToObject<List<RetentionBattleData>>();
        }

        PlayerData.nickname = (string) playerData["nickname"];
        // Convert accepts the boxed long or double Json.NET produces for numbers, as well as
        // numeric strings; a double of 12.6 would round to 13.
        PlayerData.softCurrency = Convert.ToInt32(playerData["softCurrency"]);
        PlayerData.hardCurrency = Convert.ToInt32(playerData["hardCurrency"]);
        PlayerData.playerLevel = Convert.ToInt32(playerData["level"]);
        PlayerData.playerExperience = Convert.ToInt64(playerData["exp"]);
        PlayerData.rating = Convert.ToInt32(playerData["rating"]);
        PlayerData.wins = Convert.ToInt32(playerData["leagueWins"]);
        PlayerData.losses = Convert.ToInt32(playerData["leagueLosses"]);

        if (playerData.ContainsKey("ffaCD"))
        {
            // The ffaCD cooldown is stored before the notification is built, so the notification
            // uses the fresh timer (and the level set above).
            PlayerData.FFATimer = Convert.ToInt64(playerData["ffaCD"]);
            Singleton<LocalNotificationWrapper>.Instance.CreateFFANotification();
        }

        // Missing daily fields become -1 rather than keeping values from an earlier session;
        // HandleBattleRewards uses the same -1 default.
        if (playerData.ContainsKey("timeToNextDaily"))
        {
            PlayerData.timeToNextDaily = Convert.ToInt32(playerData["timeToNextDaily"]);
        }
        else
        {
            PlayerData.timeToNextDaily = -1;
        }

        if (playerData.ContainsKey("dailyProgress"))
        {
            PlayerData.dailyProgress = Convert.ToInt32(playerData["dailyProgress"]);
        }
        else
        {
            PlayerData.dailyProgress = -1;
        }

        DebugWrapper.Log("Achievements: " + playerData["achievements"]);

        // The value is a string that Achievements parses; the IntroShown check below reads from
        // it, so this must run first.
        BehaviourSingleton<Achievements>.Instance.DeserializeData((string)playerData["achievements"]);

        if (playerData.ContainsKey("ffaShips"))
        {
            // ffaShips holds JSON text inside a string value, so it needs a second
            // DeserializeObject to become the list.
            PlayerData.FFAShips = JsonConvert.DeserializeObject<List<string>>((string) playerData["ffaShips"]);
        }

        // Config is requested on every login, whichever branch follows. Its reply arrives on its
        // own schedule and may land after the ship and tech requests from ContinueLogin.
        FetchConfig();

        // An IntroShown value of 0 sends the player to the intro scene, and ContinueLogin is not
        // called on that path.
        if (BehaviourSingleton<Achievements>.Instance.Get("IntroShown") == 0)
        {
            if (Application.loadedLevelName != "IntroScene")
            {
                Doors.Instance.CloseAndChangeScene("IntroScene");
            }
        }
        else
        {
            ContinueLogin();
        }

        // Set only after the session ID is stored. Friends that FBFriendCallback saved during the
        // login are sent now; FetchFriendData returns at once for an empty or null list.
        m_loggedIn = true;
        if (m_pendingFriends != null)
        {
            FetchFriendData();
        }
    }

    /// <summary>
    /// Ships are skipped while the first-time flow is at the Nickname step, and NicknameCallback
    /// loads them once a name is accepted. Techs are always requested.
    /// </summary>
    public void ContinueLogin()
    {
        if (BehaviourSingleton<FirstTimeFlow>.Instance.GetCurrentState() != FirstTimeFlow.FlowState.Nickname)
        {
            LoadShips();
        }
        LoadUnlockedTechs();
    }

    /// <summary>
    /// Guest and Facebook logins share this endpoint and differ only in parameters: the device ID
    /// alone, or the device ID plus the Facebook token.
    /// </summary>
    void LoadSessionKey(Dictionary<string, string> parameters)
    {
        StartCoroutine(CreatePostRequest(parameters, "AuthenticationServer", SessionLoaded));
    }

    /// <summary>
    /// The server answers "true" or an integer code. Codes 10 and 11 reach NicknameCallback because
    /// ParseErrors lets them through.
    /// </summary>
    public void SetNickname(string nickname)
    {
        m_attemptingNick = nickname;
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["sessionID"] = PlayerData.sessionId;
        parameters["nickname"] = nickname;
        StartCoroutine(CreatePostRequest(parameters, "VerifyNickname", NicknameCallback));
        DebugWrapper.Log("trying to set " + nickname); 
    }

    /// <summary>
    /// On "true" the first-time flow moves to AfterFlow and ships load. Any other body is read as
    /// an integer: 11 picks the taken-name text, any other code the invalid-name text. The load
    /// popup is hidden on both branches.
    /// </summary>
    void NicknameCallback(string result)
    {
        if (result.Equals("true"))
        {
            PlayerData.nickname = m_attemptingNick;
            BehaviourSingleton<FirstTimeFlow>.Instance.SetState(FirstTimeFlow.FlowState.AfterFlow);
            LoadShips();
        }
        else
        {
            string errorMessage = "%INVALID_NICKNAME%";

            int errorCode = Convert.ToInt32(result);
            if (errorCode == ERROR_TAKEN_NICKNAME)
            {
                errorMessage = "%NICKNAME_TAKEN%";
            }

            NicknamePrompt.Instance.NameFailed(Localizer.Instance.Convert(errorMessage));
        }
        PopupManager.Instance.HideLoadPopup();
    }

    /// <summary>
    /// Writes loginType 1 first. Only the cancel path in LoginCallback sets it back to 0, through
    /// GuestLogin, so an attempt that ends in an SDK error still leaves Facebook as the stored
    /// choice.
    /// </summary>
    public void FacebookLogin()
    {
        m_isFBLoginGoingOn = true;
        DebugWrapper.Log("want to logn with facbeook!");

        PlayerPrefs.SetInt("loginType", 1);
        if (!FB.IsInitialized)
        {
            // On first use the SDK is initialized and InitHacks waits one second before OnInit;
            // later calls go straight to OnInit.
            FB.Init(InitHacks);
        }
        else
        {
            OnInit();
        }
    }

    void InitHacks()
    {
        StartCoroutine(DelayedFBInit());
    }

    void OnInit()
    {
        // An existing Facebook session is reused without a prompt. Otherwise the SDK is logged out
        // and a fresh login with m_fbPermissions is requested, ending in LoginCallback.
        if (FB.IsLoggedIn)
        {
            DebugWrapper.Log("permissions ok, continue!");
            OnLoggedIn();
            EventManager.Send(new FBLoginEvent {success = true});
        }
        else
        {
            FB.LogOut();
            DebugWrapper.Log("request permissions");
            FB.LogInWithReadPermissions(m_fbPermissions, LoginCallback);
        }
    }

    private IEnumerator DelayedFBInit()
    {
        yield return new WaitForSeconds(1f);
        OnInit();

    }

    /// <summary>
    /// Expects a Graph reply whose data array holds permission and status pairs. A request error,
    /// or any entry of m_fbPermissions not marked granted, asks again; only when all are granted
    /// does the server login start. For example, public_profile granted with user_friends declined
    /// leads to RequestFBPermissions.
    /// </summary>
    void VerifyPermissions(IResult response)
    {
        if (response.Error != null)
        {
            DebugWrapper.Log("permissions not ok!");
            RequestFBPermissions();
            return;
        }

        DebugWrapper.Log("permissions ok!");
        bool needsRefresh = false;
        Dictionary<string, object> responseObject = JsonConvert.DeserializeObject<Dictionary<string, object>>(response.RawResult);
        object dataObject = responseObject["data"];
        List<Dictionary<string, string>> permissionList = ((Newtonsoft.Json.Linq.JArray)dataObject).ToObject<List<Dictionary<string, string>>>();
        List<string> successfullPermissionList = new List<string>();
        foreach (Dictionary<string, string> permissionPair in permissionList)
        {
            if (permissionPair["status"] == "granted")
            {
                successfullPermissionList.Add(permissionPair["permission"]);
            }
        }

        foreach (string permission in m_fbPermissions)
        {
            if (!successfullPermissionList.Contains(permission))
            {
                needsRefresh = true;
                break;
            }
        }

        if (needsRefresh)
        {
            DebugWrapper.Log("need to rerequest!");
            RequestFBPermissions(); 
        }
        else
        {
            DebugWrapper.Log("everything ok!");
            OnLoggedIn();
            EventManager.Send(new FBLoginEvent {success = true});
        }
    }

    private void RequestFBPermissions()
    {
        FB.LogInWithReadPermissions(m_fbPermissions, LoginCallback);
    }

    /// <summary>
    /// An SDK error sends a failed FBLoginEvent and stops. A result with no logged-in user counts
    /// as a cancel: it sends the failed event and falls back to guest login. Otherwise the success
    /// event goes out and the server login starts. The in-progress flag is cleared on all three
    /// paths.
    /// </summary>
    void LoginCallback(IResult result)
    {
        if (result.Error != null)
        {
            FBLoginEvent error = new FBLoginEvent();
            error.success = false;
            DebugWrapper.Log("Error: " + result.Error);
            EventManager.Send(error);
        }
        else if (!FB.IsLoggedIn)
        {
            DebugWrapper.Log("Player cancelled login");
            FBLoginEvent error = new FBLoginEvent();
            error.success = false;
            EventManager.Send(error);
            GuestLogin();
        }
        else
        {
            DebugWrapper.Log("Logged in with facebook");
            EventManager.Send(new FBLoginEvent {success = true});
            OnLoggedIn();
        }
        m_isFBLoginGoingOn = false;
    }

    /// <summary>
    /// Starts two requests side by side: the server session with the Facebook token and the Graph
    /// friend list. Either may finish first, and m_loggedIn together with m_pendingFriends lets
    /// whichever arrives second trigger FetchFriendData.
    /// </summary>
    void OnLoggedIn()
    {
        m_isFBLoginGoingOn = false;

        DebugWrapper.Log("OnLoggedIn " + AccessToken.CurrentAccessToken.UserId);

        // Records the application version of this Facebook login under FBPermissionCheck, which
        // Awake reads back on the next start.
        m_previousFBPermission = BehaviourSingleton<Settings>.Instance.applicationVersionHACK;
        PlayerPrefs.SetString("FBPermissionCheck", m_previousFBPermission);

        // The session is replaced: friends that arrive first wait for it.
        m_loggedIn = false;
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["deviceID"] = GetDeviceID();
        parameters["loginType"] = "facebook";
        parameters["fbAuth"] = AccessToken.CurrentAccessToken.TokenString;
        LoadSessionKey(parameters);
        FB.API("/me/friends?fields=name,id",HttpMethod.GET,FBFriendCallback);
    }

    /// <summary>
    /// Reduces the Graph friend list to its id values; on a Graph error any earlier pending list
    /// stays untouched. Friends are sent only once a session exists, so until then they wait in
    /// m_pendingFriends.
    /// </summary>
    private void FBFriendCallback(IResult result)
    {
        if (result.Error != null)
        {
            DebugWrapper.Log("error " + result.Error);
            return;
        }

        DebugWrapper.Log("fb result: " + result.RawResult);

        Dictionary<string, object> resultData = JsonConvert.DeserializeObject<Dictionary<string, object>>(result.RawResult);
        object dataObject = resultData["data"];
        List<Dictionary<string, string>> fbFriends = ((Newtonsoft.Json.Linq.JArray)dataObject).ToObject<List<Dictionary<string, string>>>();
        List<string> fbIDs = new List<string>();
        foreach (Dictionary<string, string> friend in fbFriends)
        {
            fbIDs.Add(friend["id"]);
        }

        m_pendingFriends = fbIDs;
        if (m_loggedIn)
        {
            FetchFriendData();
        }
    }

    /// <summary>
    /// The list is cleared before the request starts, so a second call returns early instead of
    /// sending the IDs twice. The IDs go out as one JSON array string in friendJson.
    /// </summary>
    public void FetchFriendData()
    {
        if (m_pendingFriends == null || m_pendingFriends.Count == 0)
        {
            return;
        }

        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["sessionID"] = PlayerData.sessionId;
        parameters["friendJson"] = JsonConvert.SerializeObject(m_pendingFriends);
        m_pendingFriends = null;
        StartCoroutine(CreatePostRequest(parameters, "GetFriendData", FriendDataFetched));
    }

    /// <summary>
    /// Starts as an empty list, not null, so SessionLoaded's null check passes and FetchFriendData
    /// returns on the zero count until friends arrive.
    /// </summary>
    List<string> m_pendingFriends = new List<string>();

    /// <summary>
    /// Expects a JSON array of objects with nickname and rating. The result replaces m_friendData
    /// entirely, sorted highest rating first.
    /// </summary>
    public void FriendDataFetched(string result)
    {
        List<Dictionary<string, object>> friendData = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(result);

        m_friendData = new List<FriendData>();

        for (int i = 0; i < friendData.Count; i++)
        {
            string nick = (string)friendData[i]["nickname"];
            int rating = Convert.ToInt32(friendData[i]["rating"]);
            FriendData newEntry = new FriendData(nick, rating);
            m_friendData.Add(newEntry);
        }
        m_friendData.Sort(FriendSort);
    }

    /// <summary>
    /// Puts higher ratings first in List.Sort: x at 1500 against y at 1200 returns -1, so x comes
    /// before y.
    /// </summary>
    private int FriendSort(FriendData x, FriendData y)
    {
        if (x.rating > y.rating)
        {
            return -1;
        }
        return 1;
    }

    /// <summary>
    /// Opens the request dialog limited to friends who do not use the app yet; does nothing without
    /// a logged-in Facebook user.
    /// </summary>
    public void InviteFacebookFriends()
    {
        if (!FB.IsLoggedIn)
        {
            return;
        }
        List<object> filters = new List<object>() {"app_non_users"};
        FB.AppRequest(
            Localizer.Instance.Convert("%FB_INVITE_MESSAGE%"),
            filters: filters,
            maxRecipients: 0,
            title: Localizer.Instance.Convert("%FB_INVITE_TITLE%"),
            callback: InviteCallback);
    }

    public void InviteCallback(IResult result)
    {
        DebugWrapper.Log("invite callback yay");
    }

    #endregion

    private string m_previousFBPermission;

    /// <summary>
    /// Parses the stats JSON string of the named module's prefab into a dictionary, without any
    /// server call.
    /// </summary>
    public Dictionary<string, object> GetModuleStats(string moduleName)
    {
        return JsonConvert.DeserializeObject<Dictionary<string, object>>(ModuleDatabase.Instance.GetModulePrefab(moduleName).GetStats());
    }

    /// <summary>
    /// ShipUploadCompleteEvent is sent whether or not the session was reported invalid.
    /// </summary>
    void ShipUploaded(string result)
    {
        DebugWrapper.Log(result);
        if (result.Equals(INVALID_SESSION_CODE))
        {
            InvalidSessionKey();
        }
        EventManager.Send<ShipUploadCompleteEvent>(new ShipUploadCompleteEvent());
    }

    /// <summary>
    /// battleReady goes through bool.ToString, so the server receives "True" or "False" with a
    /// capital first letter.
    /// </summary>
    public void UploadShip(string ship, int slot, bool battleReady)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["sessionID"] = PlayerData.sessionId;
        parameters["data"] = ship;
        parameters["slot"] = slot.ToString();
        parameters["battleReady"] = battleReady.ToString();
        StartCoroutine(CreatePostRequest(parameters, "UploadShip", ShipUploaded));
    }

	/// <summary>
	/// isLockedPurchase adds usingHard=true; without it the parameter is absent rather than false.
	/// </summary>
	public void PurchaseShip(string ship, int slot, bool isLockedPurchase = false)
	{
        DebugWrapper.Log(ship);
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters["sessionID"] = PlayerData.sessionId;
		parameters["data"] = ship;
		parameters["slot"] = slot.ToString();
		parameters["configHash"] = m_configHash;
        if (isLockedPurchase)
        {
            parameters["usingHard"] = "true";
        }
		StartCoroutine(CreatePostRequest(parameters, "BuyShip", ShipBought));
	}

	/// <summary>
	/// Reloads the ship list, then reports cost as the PlayerData balance minus the new one from
	/// the body. Soft 500 and newSoftValue 350 give softUsed 150; a missing key gives 0 used.
	/// PlayerData is not written here, and the body must hold a boolean success.
	/// </summary>
	void ShipBought(string result)
	{
        if (result.Equals(INVALID_SESSION_CODE))
        {
            InvalidSessionKey();
        }
		DebugWrapper.Log(result);

		Dictionary<string, object> results = JsonConvert.DeserializeObject<Dictionary<string, object>>(result);
		LoadShips();
		int softCurrency = PlayerData.softCurrency;
		int hardCurrency = PlayerData.hardCurrency;
		if (results.ContainsKey("newSoftValue"))
		{
			softCurrency = Convert.ToInt32(results["newSoftValue"]);
		}
		if (results.ContainsKey("newHardValue"))
		{
			hardCurrency = Convert.ToInt32(results["newHardValue"]);
		}

		int softUsed = PlayerData.softCurrency - softCurrency;
		int hardUsed = PlayerData.hardCurrency - hardCurrency;

		ShipPurchaseEvent buyEvent = new ShipPurchaseEvent();
		buyEvent.success = (bool) results["success"];
		buyEvent.newHardValue = hardCurrency;
		buyEvent.newSoftValue = softCurrency;
		buyEvent.hardUsed = hardUsed;
		buyEvent.softUsed = softUsed;
		
		EventManager.Send(buyEvent);

	}

	/// <summary>
	/// Payload shared by purchase-style events: balances after the action, how much each currency
	/// dropped (negative if it rose), and success. None of this class's handlers sets reason.
	/// </summary>
	public class PurchaseEvent : EventManager.IEvent
	{
		public int newSoftValue, newHardValue, softUsed, hardUsed;
		public bool success;
		public string reason = null;
	}

	/// <summary>
	/// Like PurchaseShip but with its own endpoint and no hard-currency option; FFAShipBought does
	/// not reload the ship list.
	/// </summary>
	public void PurchaseFFAShip(string ship, int slot)
    {
        DebugWrapper.Log(ship);
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["sessionID"] = PlayerData.sessionId;
        parameters["data"] = ship;
        parameters["slot"] = slot.ToString();
        parameters["configHash"] = m_configHash;
        StartCoroutine(CreatePostRequest(parameters, "PurchaseFFAShip", FFAShipBought));
    }

    private void FFAShipBought(string result)
    {
        if (result.Equals(INVALID_SESSION_CODE))
        {
            InvalidSessionKey();
        }
        DebugWrapper.Log(result);

        Dictionary<string, object> results = JsonConvert.DeserializeObject<Dictionary<string, object>>(result);
        int softCurrency = PlayerData.softCurrency;
        int hardCurrency = PlayerData.hardCurrency;
        if (results.ContainsKey("newSoftValue"))
        {
            softCurrency = Convert.ToInt32(results["newSoftValue"]);
        }
        if (results.ContainsKey("newHardValue"))
        {
            hardCurrency = Convert.ToInt32(results["newHardValue"]);
        }

        int softUsed = PlayerData.softCurrency - softCurrency;
        int hardUsed = PlayerData.hardCurrency - hardCurrency;

        FFAShipPurchaseEvent buyEvent = new FFAShipPurchaseEvent();
        buyEvent.success = (bool)results["success"];
        buyEvent.newHardValue = hardCurrency;
        buyEvent.newSoftValue = softCurrency;
        buyEvent.hardUsed = hardUsed;
        buyEvent.softUsed = softUsed;

        EventManager.Send(buyEvent);
    }

    /// <summary>
    /// Clears the flag first, so ffaBattleResultsReceived reads false until this battle's results
    /// parse.
    /// </summary>
    public void EnterFFABattle()
    {
        m_ffaBattleResultsReceived = false;
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["sessionID"] = PlayerData.sessionId;
        parameters["configHash"] = m_configHash;
        StartCoroutine(CreatePostRequest(parameters, "EnterFFABattle", FFAResultsIn));
    }

    bool m_ffaBattleResultsReceived = false;

    /// <summary>
    /// Uses the ships of the first replay entry. The cooldown is stored before the notification is
    /// built, then analytics gets the average blueprint requiredLevel: levels 3, 5 and 7 give 15/3
    /// = 5. The flag is set only after all of this succeeds.
    /// </summary>
    void FFAResultsIn(string result)
    {
        DebugWrapper.Log(result);
        try
        {
            m_ffaBattleResultData = JsonConvert.DeserializeObject<FFADataMoggula>(result);
            int sumLevels = 0;
            int shipCount = 0;
            List<FFADataMoggula.FFAShips> ships = m_ffaBattleResultData.replay[0].ships;
            shipCount = ships.Count;
            PlayerData.FFATimer = m_ffaBattleResultData.ffaCD;
            Singleton<LocalNotificationWrapper>.Instance.CreateFFANotification();
            foreach (FFADataMoggula.FFAShips shipEntry in ships)
            {
                sumLevels += BlueprintDatabase.Instance.GetBlueprint(shipEntry.ship).requiredLevel;
            }
            AnalyticsManager.Instance.TrackFFABattle(shipCount, (float)sumLevels / (float)shipCount, m_ffaBattleResultData.xpReward);
            m_ffaBattleResultsReceived = true;
        }
        catch (Exception)
        {
            // A failure such as bad JSON or an empty replay list shows a popup whose button
            // returns to LoadAssets, then rethrows, leaving the flag false.
            PopupManager.Instance.ShowOkPopup("%FFA_ERROR%", "%FFA_ERROR_UNKNOWN%", "%RELOAD%",
                    () =>
                    {
                        Doors.Instance.CloseAndChangeScene("LoadAssets");
                    });
            throw;
        }
    }

    public class ShipPurchaseEvent : PurchaseEvent
    {

    }

    public class FFAShipPurchaseEvent : PurchaseEvent
    {

    }

    /// <summary>
    /// Requests the ship list; ShipsLoaded always continues with FetchTimers.
    /// </summary>
    public void LoadShips ()
	{
		
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters["sessionID"] = PlayerData.sessionId;
		StartCoroutine(CreatePostRequest(parameters, "GetShipData", ShipsLoaded));
	}

    /// <summary>
    /// The body is a JSON array of strings, one per ship, passed on unchanged in ShipsLoadedEvent.
    /// FetchTimers runs on both branches, even after an invalid-session reply.
    /// </summary>
    void ShipsLoaded(string data)
    {
        if (data.Equals(INVALID_SESSION_CODE))
        {
            InvalidSessionKey();
        }
        else
        {
            DebugWrapper.Log("Entering shipyard for player " + PlayerData.nickname);
            DebugWrapper.Log("data " + data);
            var responses = JsonConvert.DeserializeObject<string[]>(data);
            ShipsLoadedEvent ev = new ShipsLoadedEvent();
            ev.ships = responses;
            EventManager.Send(ev);
        }
        FetchTimers();
    }

    /// <summary>
    /// Only logs and broadcasts InvalidSessionEvent; listeners decide what follows.
    /// </summary>
    void InvalidSessionKey()
    {
        DebugWrapper.Log("Invalid session key!");
        EventManager.Send(new InvalidSessionEvent());
    }

    /// <summary>
    /// Random.Range with int bounds excludes the upper bound, so with 4 assets the index is 0 to 3.
    /// The enemy JSON is sent as if it came from the server, with reroll price 0.
    /// </summary>
    void SendLocalShipToBattle()
    {
        TextAsset[] localEnemyShips = Resources.LoadAll<TextAsset>("EnemyShips/");
        int choice = UnityEngine.Random.Range(0, localEnemyShips.Length);
        var ev = new EnemyShipLoaded();
        ev.enemyJSON = localEnemyShips[choice].text;
        ev.rerollPrice = 0;
        EventManager.Send(ev);
    }

    /// <summary>
    /// With m_useLocalEnemies the server is skipped. Otherwise practice and reroll are added only
    /// when true, and callback becomes the request's failure callback, not a success one.
    /// </summary>
    public void FetchBattle(int slot, bool isPractice = false, bool isReroll = false, OneParamCB callback = null)
    {
        if (m_useLocalEnemies)
        {
            SendLocalShipToBattle();
        }
        else
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters["sessionID"] = PlayerData.sessionId;
            parameters["slot"] = slot.ToString();
            parameters["configHash"] = m_configHash;
            if (isPractice)
            {
                parameters["practice"] = "true";
            }
            if (isReroll)
            {
                parameters["reroll"] = "true";
            }

            StartCoroutine(CreatePostRequest(parameters, "FindLeagueOpponent", OpponentFound, callback));
        }

    }

    /// <summary>
    /// Falls back to a local enemy on a bare "2" body or on an opponent field equal to "empty". For
    /// a real opponent the new hard balance is written straight into PlayerData, unlike the
    /// purchase handlers, and nextRerollPrice defaults to 0.
    /// </summary>
    void OpponentFound(string result)
    {
        if (result.Equals(INVALID_SESSION_CODE))
        {
            InvalidSessionKey();
        }
        else if (result.Equals(EMPTY_POOL_CODE))
        {
            SendLocalShipToBattle();
        }
        else
        {
            DebugWrapper.Log(result);
            Dictionary<string, object> opponents = JsonConvert.DeserializeObject<Dictionary<string, object>>(result);
            if (((string)opponents["opponent"]).Equals("empty"))
            {
                SendLocalShipToBattle();
            }
            else
            {
                if (opponents.ContainsKey("newHardValue"))
                {
                    PlayerData.hardCurrency = Convert.ToInt32(opponents["newHardValue"]);
                }
                int rerollPrice = 0;
                if (opponents.ContainsKey("nextRerollPrice"))
                {
                    rerollPrice = Convert.ToInt32(opponents["nextRerollPrice"]);
                }
                var ev = new EnemyShipLoaded();
                ev.enemyJSON = (string)opponents["opponent"];
                ev.rerollPrice = rerollPrice;
                EventManager.Send(ev);
            }
        }
    }

    /// <summary>
    /// enemyJSON is the opponent ship text; rerollPrice is the next reroll's cost, 0 for local
    /// enemies.
    /// </summary>
    public class EnemyShipLoaded : EventManager.IEvent
    {
        public string enemyJSON;
        public int rerollPrice;
    }

	public class ShipUploadCompleteEvent : EventManager.IEvent
	{

	}

	public class ShipsLoadedEvent : EventManager.IEvent
	{
		public string[] ships;
	}

	public class TimersLoadedEvent : EventManager.IEvent
	{

	}

	public class InvalidSessionEvent : EventManager.IEvent
	{

	}

	/// <summary>
	/// Stores guest as the login type and authenticates with the device ID alone. Also the fallback
	/// after a cancelled Facebook login, a Facebook logout, and error code 17.
	/// </summary>
	public void GuestLogin()
    {
        PlayerPrefs.SetInt("loginType", 0);
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["deviceID"] = GetDeviceID();
        parameters["loginType"] = "guest";
        LoadSessionKey(parameters);
    }

    /// <summary>
    /// Sends the replay for the server to check; the outcome comes back in HandleBattleRewards.
    /// </summary>
    public void CashRewardForBattle(string replay)
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters["sessionID"] = PlayerData.sessionId;
		parameters["replay"] = replay;
		parameters["configHash"] = m_configHash;
		StartCoroutine(CreatePostRequest(parameters, "VerifyBattleResult", HandleBattleRewards));
	}

	/// <summary>
	/// An empty body gives a BattleRewardEvent with error set, and a body containing "Cheater"
	/// anywhere gives one with cheater set. Otherwise the fields are read from a flat map. An empty
	/// body does reach here, because ParseErrors fails to read it as an integer and passes it on.
	/// </summary>
	void HandleBattleRewards(string result)
	{
		if (!string.IsNullOrEmpty(result))
		{
			if (result.Equals(INVALID_SESSION_CODE))
			{
				InvalidSessionKey();
			}
            else
            {
                if (!result.Contains("Cheater"))
                {
                    DebugWrapper.Log(result);

                    // Read as string to string: Json.NET turns number and boolean values into
                    // their text, and each field is converted back below. Absent keys keep these
                    // defaults; the daily fields default to -1.
                    Dictionary<string, string> battleResult = JsonConvert.DeserializeObject<Dictionary<string, string>>(result);
                    int softGain = 0;
                    int hardGain = 0;
                    long experienceGain = 0;
                    int rating = 0;
                    int enemyRating = 0;
                    bool canSellShip = false;
                    int shipSellHardReward = 0;
                    int timerToNextPayDaily = -1;
                    int dailyProgress = -1;
                    bool shipEmptied = false;
                    int hardFromEmptying = 0;
                    bool sellOk = false;

                    if (battleResult.ContainsKey("rewardMoney"))
                    {
                        softGain = Convert.ToInt32(battleResult["rewardMoney"]);
                    }

                    if (battleResult.ContainsKey("rewardHard"))
                    {
                        hardGain = Convert.ToInt32(battleResult["rewardHard"]);
                    }

                    if (battleResult.ContainsKey("xp"))
                    {
                        experienceGain = Convert.ToInt64(battleResult["xp"]);
                    }

                    if (battleResult.ContainsKey("rating"))
                    {
                        rating = Convert.ToInt32(battleResult["rating"]);
                    }

                    if (battleResult.ContainsKey("enemyRating"))
                    {
                        enemyRating = Convert.ToInt32(battleResult["enemyRating"]);
                    }

                    if (battleResult.ContainsKey("canSell"))
                    {
                        // Convert.ToBoolean on a string accepts "true" or "false" in any letter
                        // case.
                        canSellShip = Convert.ToBoolean(battleResult["canSell"]);
                    }

                    if (battleResult.ContainsKey("hardReward"))
                    {
                        shipSellHardReward = Convert.ToInt32(battleResult["hardReward"]);
                    }

                    if (battleResult.ContainsKey("timeToNextDaily"))
                    {
                        // Going through decimal lets a fractional value pass: "12.7" becomes 12.7m
                        // and rounds to 13, where Convert.ToInt32 on the string alone would throw.
                        timerToNextPayDaily = Convert.ToInt32(Convert.ToDecimal(battleResult["timeToNextDaily"]));
                    }

                    if (battleResult.ContainsKey("dailyProgress"))
                    {
                        dailyProgress = Convert.ToInt32(battleResult["dailyProgress"]);
                    }

                    if (battleResult.ContainsKey("shipEmptied"))
                    {
                        shipEmptied = Convert.ToBoolean(battleResult["shipEmptied"]);
                    }

                    if (battleResult.ContainsKey("moneyFromEmpty"))
                    {
                        hardFromEmptying = Convert.ToInt32(battleResult["moneyFromEmpty"]);
                    }

                    if (battleResult.ContainsKey("sellOk"))
                    {
                        sellOk = Convert.ToBoolean(battleResult["sellOk"]);
                    }

                    // Overwritten even when absent, so a reply without timeToNextDaily stores -1.
                    // The daily quest is tracked only when progress changes, such as 2 to 3, not
                    // on a repeated 3.
                    PlayerData.timeToNextDaily = timerToNextPayDaily;
                    if (PlayerData.dailyProgress != dailyProgress)
                    {
                        AnalyticsManager.Instance.TrackDailyQuest(dailyProgress);
                    }
                    PlayerData.dailyProgress = dailyProgress;

                    //daily rewards hackkk
                    if (battleResult.ContainsKey("dailyRewards"))
                    {
                        // dailyRewards is a JSON object encoded inside a string. A non-empty one
                        // marks the daily as complete and fills DailyQuest from hardReward,
                        // softReward and xpReward, all of which must be present.
                        string dailyRewards = battleResult["dailyRewards"];
                        DebugWrapper.Log("rewards: " + dailyRewards);
                        if (!string.IsNullOrEmpty(dailyRewards))
                        {
                            DailyQuest.dailyComplete = true;
                            Dictionary<string, object> rewards = JsonConvert.DeserializeObject<Dictionary<string, object>>(dailyRewards);
                            DailyQuest.rewardHard = Convert.ToInt32(rewards["hardReward"]);
                            DailyQuest.rewardSoft = Convert.ToInt32(rewards["softReward"]);
                            DailyQuest.rewardXP = Convert.ToInt32(rewards["xpReward"]);
                        }
                    }



                    BattleRewardEvent battleEvent = new BattleRewardEvent();
                    battleEvent.softGain = softGain;
                    battleEvent.hardGain = hardGain;
                    battleEvent.experienceGain = experienceGain;
                    battleEvent.rating = rating;
                    battleEvent.enemyRating = enemyRating;
                    battleEvent.canSellShip = canSellShip;
                    battleEvent.shipSellHardReward = shipSellHardReward;
                    battleEvent.shipEmptied = shipEmptied;
                    battleEvent.hardFromEmptying = hardFromEmptying;
                    battleEvent.sellOk = sellOk;

                    EventManager.Send(battleEvent);
                }
                else
                {
                    EventManager.Send(new BattleRewardEvent() { cheater = true });
                }
            }
		}
		else
		{
			// cheater false with error true lets listeners tell a missing reply apart from a
			// flagged one.
			BattleRewardEvent battleEvent = new BattleRewardEvent();
			battleEvent.cheater = false;
			battleEvent.error = true;
			EventManager.Send(battleEvent);
		}
	}

    /// <summary>
    /// Always sends "empty" as configHash, whatever m_configHash holds. With m_useLocalConfig
    /// nothing is requested and m_configHash keeps its stored value.
    /// </summary>
    public void FetchConfig()
    {
        if (m_useLocalConfig)
        {
            return;
        }

        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["sessionID"] = PlayerData.sessionId;
        parameters["configHash"] = "empty";
        StartCoroutine(CreatePostRequest(parameters, "GetConfig", ConfigLoaded));
    }

    /// <summary>
    /// An empty body is ignored. Otherwise the hash is kept in memory and PlayerPrefs before the
    /// file is applied, so later requests and the next launch's Awake use the new hash.
    /// </summary>
    void ConfigLoaded(string result)
    {
        if (result.Length > 0)
        {
            if (result.Equals(INVALID_SESSION_CODE))
            {
                InvalidSessionKey();
            }
            else
            {
                DebugWrapper.Log(result);
                Dictionary<string, string> configData = JsonConvert.DeserializeObject<Dictionary<string, string>>(result);
                m_configHash = configData["hash"];
                PlayerPrefs.SetString("configHash", m_configHash);
                ConfigLoader.ApplyConfig(configData["file"]);
            }
        }
    }

    /// <summary>
    /// Asks for per-slot repair timers and durability; ShipsLoaded calls this after every ship list
    /// load.
    /// </summary>
    public void FetchTimers()
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["sessionID"] = PlayerData.sessionId;
        StartCoroutine(CreatePostRequest(parameters, "GetTimers", TimersReceived));
    }

    /// <summary>
    /// Expects an object keyed by slot number, each value holding integer repairTime and
    /// durability. {"0":{"repairTime":30,"durability":80}} yields slot 0 with timer 30f and
    /// durability 80, the string key parsed to an int by Json.NET. Both maps reach Shipyard before
    /// TimersLoadedEvent is sent.
    /// </summary>
    void TimersReceived(string result)
    {
        DebugWrapper.Log("timers " + result);
        if (result.Equals(INVALID_SESSION_CODE))
        {
            InvalidSessionKey();
        }
        else
        {
            Dictionary<int, Dictionary<string, int>> timers = JsonConvert.DeserializeObject<Dictionary<int, Dictionary<string, int>>>(result);

            var durabilityAndTimer = new Dictionary<int, float>();
            var durabilities = new Dictionary<int, int>();
            foreach (KeyValuePair<int, Dictionary<string, int>> slotTimer in timers)
            {
                DebugWrapper.Log(slotTimer.Value.GetType());
                Dictionary<string, int> data = slotTimer.Value;
                durabilityAndTimer.Add(slotTimer.Key, (float)data["repairTime"]);
                durabilities.Add(slotTimer.Key, data["durability"]);
            }

            BehaviourSingleton<Shipyard>.Instance.SetTimerAndDurabilities(durabilityAndTimer, durabilities);

            EventManager.Send(new TimersLoadedEvent());
        }
    }

    public void LoadUnlockedTechs()
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["sessionID"] = PlayerData.sessionId;
        StartCoroutine(CreatePostRequest(parameters, "GetTechs", TechsLoaded));
    }

    /// <summary>
    /// The unlocked tech names replace PlayerData.techUnlocks, and the event carries the same list
    /// instance.
    /// </summary>
    void TechsLoaded(string result)
    {
        DebugWrapper.Log("techs: " + result);
        if (result.Equals(INVALID_SESSION_CODE))
        {
            InvalidSessionKey();
        }
        else
        {
            List<string> unlockList = JsonConvert.DeserializeObject<List<string>>(result);
            PlayerData.techUnlocks = unlockList;
            UnlockedTechsLoaded ev = new UnlockedTechsLoaded();
            ev.unlockList = unlockList;
            EventManager.Send(ev);
        }
    }

    public class UnlockedTechsLoaded : EventManager.IEvent
    {
        public List<string> unlockList;
    }

    /// <summary>
    /// TechUnlocked computes amounts spent from PlayerData as the other purchases do and sends
    /// TechPurchaseEvent.
    /// </summary>
    public void UnlockTech(string tech)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["sessionID"] = PlayerData.sessionId;
        parameters["tech"] = tech;
        parameters["configHash"] = m_configHash;
        StartCoroutine(CreatePostRequest(parameters, "UnlockTech", TechUnlocked));
    }

    void TechUnlocked(string result)
    {
        if (result.Equals(INVALID_SESSION_CODE))
        {
            DebugWrapper.Log("Invalid session");
            InvalidSessionKey();
        }
        else
        {
            Dictionary<string, object> response = JsonConvert.DeserializeObject<Dictionary<string, object>>(result);
            int softCurrency = PlayerData.softCurrency;
            int hardCurrency = PlayerData.hardCurrency;
            if (response.ContainsKey("newSoftValue"))
            {
                softCurrency = Convert.ToInt32(response["newSoftValue"]);
            }
            if (response.ContainsKey("newHardValue"))
            {
                hardCurrency = Convert.ToInt32(response["newHardValue"]);
            }

            int softUsed = PlayerData.softCurrency - softCurrency;
            int hardUsed = PlayerData.hardCurrency - hardCurrency;

            TechPurchaseEvent buyEvent = new TechPurchaseEvent();
            buyEvent.success = (bool) response["success"];
            buyEvent.newHardValue = hardCurrency;
            buyEvent.newSoftValue = softCurrency;
            buyEvent.hardUsed = hardUsed;
            buyEvent.softUsed = softUsed;
            EventManager.Send(buyEvent);
        }
    }

    public class TechPurchaseEvent : PurchaseEvent
    {

    }

    public void LoadLeaderboard()
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["sessionID"] = PlayerData.sessionId;
        StartCoroutine(CreatePostRequest(parameters, "GetLeaderboard", LeaderboardsLoaded));
    }

    /// <summary>
    /// The leaderboard is stored in PlayerData and also sent in LeaderboardLoadedEvent.
    /// </summary>
    void LeaderboardsLoaded(string result)
    {
        if (result.Equals(INVALID_SESSION_CODE))
        {
            InvalidSessionKey();
        }
        else
        {
            DebugWrapper.Log(result);
            List<PlayerData.LeaderBoardItem> leaderboard = JsonConvert.DeserializeObject<List<PlayerData.LeaderBoardItem>>(result);
            PlayerData.leaderboard = leaderboard;
            LeaderboardLoadedEvent ev = new LeaderboardLoadedEvent();
            ev.leaderboard = leaderboard;
            EventManager.Send(ev);
        }
    }

    public class LeaderboardLoadedEvent : EventManager.IEvent
    {
        public List<PlayerData.LeaderBoardItem> leaderboard;
    }

    public string url
    {
        get { return m_url; }
    }

    public List<RetentionBattleData> retentionBattles
    {
        get { return m_retentionBattleList; }
    }

    /// <summary>
    /// Same endpoint and parameters as VerifyPurchase but with no failure callback, so nothing is
    /// registered with Biller for a retry. The event's bundle stays null and no amounts spent are
    /// set.
    /// </summary>
    public void VerifyQueuedPurchase(string bundle, string platform, string purchaseID)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["sessionID"] = PlayerData.sessionId;
        parameters["platform"] = platform;
        parameters["bundle"] = bundle;
        parameters["purchaseID"] = purchaseID;

        StartCoroutine(CreatePostRequest(parameters, "PurchaseVerificator", QueuesPurchaseVerified));
    }

    void QueuesPurchaseVerified(string result)
    {
        if (result.Equals(INVALID_SESSION_CODE))
        {
            InvalidSessionKey();
        }
        else
        {
            Dictionary<string, object> purchaseResult = JsonConvert.DeserializeObject<Dictionary<string, object>>(result);
            int softCurrency = PlayerData.softCurrency;
            int hardCurrency = PlayerData.hardCurrency;
            if (purchaseResult.ContainsKey("newSoftValue"))
            {
                softCurrency = Convert.ToInt32(purchaseResult["newSoftValue"]);
            }
            if (purchaseResult.ContainsKey("newHardValue"))
            {
                hardCurrency = Convert.ToInt32(purchaseResult["newHardValue"]);
            }

            bool success = (bool) purchaseResult["success"];
            BundlePurchaseEvent bundleEvent = new BundlePurchaseEvent();
            bundleEvent.success = success;
            bundleEvent.newSoftValue = softCurrency;
            bundleEvent.newHardValue = hardCurrency;
            bundleEvent.playerCancel = false;
            
            EventManager.Send(bundleEvent);
        }
    }

    /// <summary>
    /// RegisterPreviousItemForRetry is the failure callback, so a network failure or an error code
    /// other than 10 or 11 queues the item for another try.
    /// </summary>
    public void VerifyPurchase(string bundle, string platform, string purchaseID)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["sessionID"] = PlayerData.sessionId;
        parameters["platform"] = platform;
        parameters["bundle"] = bundle;
        parameters["purchaseID"] = purchaseID;

        StartCoroutine(CreatePostRequest(parameters, "PurchaseVerificator", PurchaseVerified,
            Biller.Instance.RegisterPreviousItemForRetry));
    }

    void PurchaseVerified(string result)
    {
        if (result.Equals(INVALID_SESSION_CODE))
        {
            InvalidSessionKey();
        }
        else
        {
            DebugWrapper.Log("purchase: " + result);
            Dictionary<string, object> purchaseResult = JsonConvert.DeserializeObject<Dictionary<string, object>>(result);
            int softCurrency = PlayerData.softCurrency;
            int hardCurrency = PlayerData.hardCurrency;
            if (purchaseResult.ContainsKey("newSoftValue"))
            {
                softCurrency = Convert.ToInt32(purchaseResult["newSoftValue"]);
            }
            if (purchaseResult.ContainsKey("newHardValue"))
            {
                hardCurrency = Convert.ToInt32(purchaseResult["newHardValue"]);
            }

            // Without a bundle key the event carries "invalid". A reply with success false also
            // queues the item for retry, passing an empty string.
            bool success = (bool)purchaseResult["success"];
            var bundle = "invalid";
            if (purchaseResult.ContainsKey("bundle"))
            {
                bundle = (string)purchaseResult["bundle"];
            }

            BundlePurchaseEvent bundleEvent = new BundlePurchaseEvent();
            bundleEvent.success = success;
            bundleEvent.newSoftValue = softCurrency;
            bundleEvent.newHardValue = hardCurrency;
            bundleEvent.bundle = bundle;
            bundleEvent.playerCancel = false;

            EventManager.Send(bundleEvent);

            if (!success)
            {
                Biller.Instance.RegisterPreviousItemForRetry(String.Empty);
            }
        }
    }

    /// <summary>
    /// SlotBought reports the new balances and amounts spent in ShipyardSlotPurchaseEvent, as the
    /// other purchases do.
    /// </summary>
    public void BuySlot()
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["sessionID"] = PlayerData.sessionId;
        parameters["configHash"] = m_configHash;
        StartCoroutine(CreatePostRequest(parameters, "BuySlot", SlotBought));
    }

    void SlotBought(string result)
    {
        if (result.Equals(INVALID_SESSION_CODE))
        {
            InvalidSessionKey();
        }
        else
        {
            DebugWrapper.Log(result);
            Dictionary<string, object> purchaseResult = JsonConvert.DeserializeObject<Dictionary<string, object>>(result);
            int softCurrency = PlayerData.softCurrency;
            int hardCurrency = PlayerData.hardCurrency;
            if (purchaseResult.ContainsKey("newSoftValue"))
            {
                softCurrency = Convert.ToInt32(purchaseResult["newSoftValue"]);
            }
            if (purchaseResult.ContainsKey("newHardValue"))
            {
                hardCurrency = Convert.ToInt32(purchaseResult["newHardValue"]);
            }

            int softUsed = PlayerData.softCurrency - softCurrency;
            int hardUsed = PlayerData.hardCurrency - hardCurrency;

            ShipyardSlotPurchaseEvent slotEvent = new ShipyardSlotPurchaseEvent();
            slotEvent.success = (bool) purchaseResult["success"];
            slotEvent.newHardValue = hardCurrency;
            slotEvent.newSoftValue = softCurrency;
            slotEvent.softUsed = softUsed;
            slotEvent.hardUsed = hardUsed;
            
            EventManager.Send(slotEvent);
        }
    }

    /// <summary>
    /// The caller's cost is sent as price along with the slot; the server reply decides the new
    /// balances, which ShipRepaired turns into amounts spent.
    /// </summary>
    public void InstantRepair(int slot, int cost)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["sessionID"] = PlayerData.sessionId;
        parameters["slot"] = slot.ToString();
        parameters["price"] = cost.ToString();
        parameters["configHash"] = m_configHash;
        StartCoroutine(CreatePostRequest(parameters, "InstantRepair", ShipRepaired));
    }

    void ShipRepaired(string result)
    {
        if (result.Equals(INVALID_SESSION_CODE))
        {
            InvalidSessionKey();
        }
        else
        {
            DebugWrapper.Log(result);
            Dictionary<string, object> repairResult = JsonConvert.DeserializeObject<Dictionary<string, object>>(result);
            int softCurrency = PlayerData.softCurrency;
            int hardCurrency = PlayerData.hardCurrency;
            if (repairResult.ContainsKey("newSoftValue"))
            {
                softCurrency = Convert.ToInt32(repairResult["newSoftValue"]);
            }
            if (repairResult.ContainsKey("newHardValue"))
            {
                hardCurrency = Convert.ToInt32(repairResult["newHardValue"]);
            }

            int softUsed = PlayerData.softCurrency - softCurrency;
            int hardUsed = PlayerData.hardCurrency - hardCurrency;

            ShipRepairedEvent repairEvent = new ShipRepairedEvent();
            repairEvent.success = (bool)repairResult["success"];
            repairEvent.newHardValue = hardCurrency;
            repairEvent.newSoftValue = softCurrency;
            repairEvent.softUsed = softUsed;
            repairEvent.hardUsed = hardUsed;

            EventManager.Send(repairEvent);
        }
    }

    public class ShipyardSlotPurchaseEvent : PurchaseEvent
    {

    }

    public class ShipRepairedEvent : PurchaseEvent
    {

    }

    /// <summary>
    /// Filled by HandleBattleRewards. On the error or cheater paths only those flags are set and
    /// the numbers stay 0.
    /// </summary>
    public class BattleRewardEvent : EventManager.IEvent
    {
        public bool error, cheater;
        public int softGain, hardGain;
        public long experienceGain;
        public int rating, enemyRating;
        public bool canSellShip;
        public int shipSellHardReward;
        public bool shipEmptied;
        public int hardFromEmptying;
        public bool sellOk;
    }

    public class ShipSellEvent : PurchaseEvent
    {
        
    }

    public class ShipUpgradeEvent : PurchaseEvent
    {

    }

    public class FBLoginEvent : EventManager.IEvent
    {
        public bool success;
    }

    /// <summary>
    /// playerCancel is false in every event this class sends; bundle is set only by
    /// PurchaseVerified.
    /// </summary>
    public class BundlePurchaseEvent : PurchaseEvent
    {
        public string bundle;
        public bool playerCancel = false;
    }

    /// <summary>
    /// Uploads the serialized achievements string; the reply is only checked for the
    /// invalid-session code.
    /// </summary>
    internal void SaveAchievements(string data)
    {
        DebugWrapper.Log("Upload achievements " + data);
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["sessionID"] = PlayerData.sessionId;
        parameters["achievements"] = data;
        StartCoroutine(CreatePostRequest(parameters, "UploadAchievements", AchievementsSaved));
    }

    private void AchievementsSaved(string data)
    {
        if (data.Equals(INVALID_SESSION_CODE))
        {
            InvalidSessionKey();
        }
    }

    /// <summary>
    /// onError becomes the request's failure callback. It gets the body of an error-code reply, or
    /// on a network failure the response text if one exists, else an empty string.
    /// </summary>
    public void SellShip(int slot, OneParamCB onError)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["sessionID"] = PlayerData.sessionId;
        parameters["slot"] = slot.ToString();
        parameters["configHash"] = m_configHash;
        StartCoroutine(CreatePostRequest(parameters, "SellShip", ShipSold, onError));
    }

    /// <summary>
    /// Sends the upgrade index for the slot; unlike most paid actions, no configHash goes with it.
    /// </summary>
    public void UpgradeShip(int modIndex, int slot)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["sessionID"] = PlayerData.sessionId;
        parameters["slot"] = slot.ToString();
        parameters["upgrade"] = modIndex.ToString();
        StartCoroutine(CreatePostRequest(parameters, "UpgradeShip", ShipUpgraded));
    }

    /// <summary>
    /// As for the other purchases, the amount spent is old minus new and the body must include
    /// "success"; a missing currency key keeps the current value.
    /// </summary>
    public void ShipUpgraded(string result)
    {
        if (result.Equals(INVALID_SESSION_CODE))
        {
            InvalidSessionKey();
        }
        else
        {
            Dictionary<string, object> response = JsonConvert.DeserializeObject<Dictionary<string, object>>(result);
            int softCurrency = PlayerData.softCurrency;
            int hardCurrency = PlayerData.hardCurrency;
            if (response.ContainsKey("newSoftValue")) softCurrency = Convert.ToInt32(response["newSoftValue"]);
            if (response.ContainsKey("newHardValue")) hardCurrency = Convert.ToInt32(response["newHardValue"]);

            var ev = new ShipUpgradeEvent
            {
                success = (bool) response["success"],
                newSoftValue = softCurrency,
                newHardValue = hardCurrency,
                softUsed = PlayerData.softCurrency - softCurrency,
                hardUsed = PlayerData.hardCurrency - hardCurrency,
            };
            EventManager.Send(ev);
        }
    }

    /// <summary>
    /// Only hard currency is read from the reply. The event always reports success with the soft
    /// balance unchanged, and softUsed and hardUsed stay 0.
    /// </summary>
    private void ShipSold(string result)
    {
        if (result.Equals(INVALID_SESSION_CODE))
        {
            InvalidSessionKey();
        }
        else
        {
            Dictionary<string, object> response = JsonConvert.DeserializeObject<Dictionary<string, object>>(result);
            int softCurrency = PlayerData.softCurrency;
            int hardCurrency = PlayerData.hardCurrency;
            if (response.ContainsKey("newHardValue")) hardCurrency = Convert.ToInt32(response["newHardValue"]);

            var ev = new ShipSellEvent
            {
                success = true,
                newSoftValue = softCurrency,
                newHardValue = hardCurrency,
            };
            EventManager.Send(ev);
        }
    }

    /// <summary>
    /// Every request funnels through here. The action, callback and parameters are stored first so
    /// ReAttemptRequest can resend the most recent call; the Retry popups resend this request
    /// itself. A retry resend carries no fail callback.
    /// Only timeouts are retried, up to 3 sends in all. Any other non-finished state gives up at
    /// once and shows the connection popup.
    /// </summary>
    IEnumerator CreatePostRequest(Dictionary<string, string> parameters, string urlExtension, OneParamCB callback, OneParamCB failCB = null)
    {
        // These fields are overwritten on every call, so ReAttemptRequest resends whichever request
        // started last. The Retry popups get retry, which resends the request that failed.
        m_previousAction = urlExtension;
        m_previousCB = callback;
        m_previousParams = parameters;
        System.Action retry = () => StartCoroutine(CreatePostRequest(parameters, urlExtension, callback));

        DebugWrapper.Log("starting request " + urlExtension);
        bool requestCompleted = false;
        // Three timeouts in a row end the loop: attempts goes 3, 2, 1, 0, and the popup shows on
        // the third.
        int attempts = 3;
        while (!requestCompleted && attempts > 0)
        {
            // A new request is built for each attempt, with the parameters sent as form fields.
            HTTPRequest request = new HTTPRequest(new Uri(m_url + "/" + urlExtension), HTTPMethods.Post);
            foreach (var item in parameters)
            {
                request.AddField(item.Key, item.Value);
            }
            request.ConnectTimeout = TimeSpan.FromSeconds(12);
			request.Timeout = TimeSpan.FromSeconds(12);
            request.SetHeader("Content-Type", "text/plain; charset=utf-8");
            request.Send();

            // HTTPRequest is enumerable, so yielding on it suspends this coroutine until the
            // request reaches a final state.
            yield return StartCoroutine(request);

			DebugWrapper.Log(request.State);
            if (request.State == HTTPRequestStates.Error)
            {
                DebugWrapper.Log("exception was :" + request.Exception);
            }

            if (request.State == HTTPRequestStates.Finished)
            {
                DebugWrapper.Log(request.Response.DataAsText);
                requestCompleted = true;
                // The success callback also receives bodies that ParseErrors returns true for.
                // That covers any non-integer body and the nickname codes 10 and 11, which
                // NicknameCallback expects to see, and the opponent search's empty pool code,
                // on which OpponentFound takes a local enemy.
                if ((urlExtension == "FindLeagueOpponent" && request.Response.DataAsText == EMPTY_POOL_CODE) || ParseErrors(request.Response.DataAsText, retry))
                {
                    callback(request.Response.DataAsText);
                }
                else if (failCB != null)
                {
                    failCB(request.Response.DataAsText);
                }
                break;
            }

            // A timeout before the last attempt only decrements and loops again, with no popup.
            if (request.State == HTTPRequestStates.TimedOut || request.State == HTTPRequestStates.ConnectionTimedOut)
            {
                attempts--;
                if (attempts == 0)
                {
                    if (!Doors.Instance.IsOpen())
                    {
                        Doors.Instance.Open();
                    }
                    requestCompleted = true;
					PopupManager.Instance.ShowWarningPopup("%ERROR_NET_CONNECTION%", "%ERROR_NET_CONNECTION_NOT_REACHED%", "%RETRY%", retry);
                    if (failCB != null)
                    {
                        failCB(request.Response != null ? request.Response.DataAsText : string.Empty);
                    }
                    break;
                }
            }
            else
            {
                // Any other state, Error included, ends at once with the popup, and no further
                // attempt is made.
                if (!Doors.Instance.IsOpen())
                {
                    Doors.Instance.Open();
                }
                requestCompleted = true;
                PopupManager.Instance.ShowWarningPopup("%ERROR_NET_CONNECTION%", "%ERROR_NET_CONNECTION_NOT_REACHED%", "%RETRY%", retry);
                if (failCB != null)
                {
                    failCB(request.Response != null ? request.Response.DataAsText : string.Empty);
                }
                break;
            }
        }
    }

    /// <summary>
    /// This returns true when the body is not a bare integer, so it counts as data to pass on. It
    /// also returns true for the nickname codes so the caller can show them. For any other integer
    /// it shows a popup (a Retry there runs retry), opens the Doors and returns false. A plain
    /// number such as a count or "true" can never reach a success callback as data, unless it
    /// happens to be 10 or 11.
    /// </summary>
    bool ParseErrors(string body, System.Action retry)
    {
        try
        {
            // Convert.ToInt32 on a string throws for an empty string, for text and for values
            // beyond the int range; all of these land in the catch and count as data.
            int errorCode = Convert.ToInt32(body);
            DebugWrapper.Log("error " + errorCode);
            switch (errorCode)
            {
                // 17 falls back to guest login, and the body still does not reach the callback.
                case ERROR_FB_ACCOUNT_NOT_FOUND:
                    GuestLogin();
                    break;
				case ERROR_MULTIPLE_MATCH_REGISTRATION:
					PopupManager.Instance.ShowWarningPopup("%BATTLE_REGISTERED%", "%BATTLE_REGISTERED_MESSAGE%", "%RELOAD%", Login);
					break;
                case ERROR_VERSION_MISMATCH:
					PopupManager.Instance.ShowWarningPopup("%OUTDATED_ERROR%", "%RELOAD_SHIPYARD%", "%RELOAD%", Login);
                    break;
                // -1 is handled like a version mismatch, with a Reload button that calls Login.
                case ERROR_INVALID_SESSION:
                    PopupManager.Instance.ShowWarningPopup("%OUTDATED_ERROR%", "%RELOAD_SHIPYARD%", "%RELOAD%", Login);
                    break;
                case ERROR_INVALID_NICKNAME:
                    return true;
                case ERROR_TAKEN_NICKNAME:
                    return true;
                case ERROR_UNEXPECTED_ERROR:
                    PopupManager.Instance.ShowWarningPopup("%ERROR_UNEXPECTED%", "%ERROR_UNEXPECTED_MESSAGE%", "%RETRY%", retry);
                    break;
                case ERROR_MAINTENANCE:
                    PopupManager.Instance.ShowWarningPopup("%MAINTENANCE%", "%MAINTENANCE_MESSAGE%", "%RETRY%", retry);
                    break;
				case ERROR_FB_LOGIN_FAIL:
					// 15 shows a popup with no action, so no login is retried from here.
					PopupManager.Instance.ShowWarningPopup("%LOGIN_FAILED%", "%FB_LOGIN_FAILED%", "OK", null);
					break;
                // Any unlisted integer lands here and sends the player back to Login; a "2"
                // (EMPTY_POOL_CODE) from the opponent search never gets here.
                default:
					PopupManager.Instance.ShowWarningPopup("%SYNC_ERROR%", "%SYNC_ERROR_MESSAGE%", "%SYNC_ERROR_OK%", Login);
                    break;
            }
            // Reached for every code except 10 and 11, which return early; the doors are opened on
            // each of these paths.
            if (!Doors.Instance.IsOpen())
            {
                Doors.Instance.Open();
            }
            return false;
        }
        catch (Exception)
        {
            return true;
        }
    }

    /// <summary>
    /// Resends whichever request any caller started last, with its callback but no failure
    /// callback.
    /// </summary>
    public void ReAttemptRequest()
    {
        DebugWrapper.Log("reattempt!");
        StartCoroutine(CreatePostRequest(m_previousParams, m_previousAction, m_previousCB));
    }

    /// <summary>
    /// Codes ParseErrors recognizes. The whole body is parsed as an integer first, so " 13" with
    /// spaces also matches 13.
    /// </summary>
    private const int ERROR_FB_ACCOUNT_NOT_FOUND = 17;
	private const int ERROR_MULTIPLE_MATCH_REGISTRATION = 16;
    private const int ERROR_VERSION_MISMATCH = 13;
    private const int ERROR_INVALID_SESSION = -1;
    private const int ERROR_INVALID_NICKNAME = 10;
    private const int ERROR_TAKEN_NICKNAME = 11;
    private const int ERROR_UNEXPECTED_ERROR = 3;
    private const int ERROR_MAINTENANCE = 14;
	private const int ERROR_FB_LOGIN_FAIL = 15;

    /// <summary>
    /// Set at the start of every CreatePostRequest and read only by ReAttemptRequest.
    /// </summary>
    private string m_previousAction = string.Empty;
    private Dictionary<string, string> m_previousParams = new Dictionary<string, string>();

    /// <summary>
    /// Signature of every response callback: the raw response body as text.
    /// </summary>
    public delegate void OneParamCB(string result);

	public bool UseLocalEnemies
	{
		get
		{
			return m_useLocalEnemies;
		}
	}

    /// <summary>
    /// null until the first FriendDataFetched; other code may also replace it through the setter.
    /// </summary>
    public List<FriendData> friendData
    {
        get
        {
            return m_friendData;
        }
        set
        {
            m_friendData = value;
        }
    }

    List<FriendData> m_friendData = null;

    private bool m_isFBLoginGoingOn = false;

    private string m_deviceID = null;

    private ServerManager.OneParamCB m_previousCB;

    /// <summary>
    /// True once SessionLoaded has stored a session; Login and OnLoggedIn clear it while a new
    /// session is pending.
    /// </summary>
    bool m_loggedIn = false;

    /// <summary>
    /// Deleting loginType makes the next Login use guest. With a Facebook session the method waits
    /// for the SDK to report logout, then logs in as guest without a scene change. Otherwise it
    /// goes to the intro scene and starts no login here.
    /// </summary>
    internal void Logout()
    {
        PlayerPrefs.DeleteKey("loginType");
        if (FB.IsLoggedIn)
        {
            FB.LogOut();
            StartCoroutine(ContinueFacebookLogout());
        }
        else
        {
            Doors.Instance.CloseAndChangeScene("IntroScene");
        }
    }

    /// <summary>
    /// Polls once per frame until FB.IsLoggedIn turns false.
    /// </summary>
    private IEnumerator ContinueFacebookLogout()
    {
        while (FB.IsLoggedIn)
        {
            yield return null;
        }
        GuestLogin();
    }

    /// <summary>
    /// Shape of the EnterFFABattle reply, which Json.NET fills by field name. This class reads only
    /// ffaCD, xpReward and the first replay entry's ships.
    /// </summary>
    public class FFADataMoggula
    {
        public int xpReward;
        public int hardReward;
        //FFA timer
        public int ffaCD;
        public List<string> destroyedByPlayer;
        public List<FFAReplayMoggula> replay;
        public class FFAReplayMoggula
        {
            public string nickname;
            public string target;
            public List<FFAShips> ships;
        }
        public class FFAShips
        {
            public bool commander;
            public bool alive;
            public string ship;
        }
    }
    public FFADataMoggula ffaBattleResultData
    {
        get
        {
            return m_ffaBattleResultData;
        }
    }
    FFADataMoggula m_ffaBattleResultData = null;

    /// <summary>
    /// False from EnterFFABattle until FFAResultsIn parses the reply, and it stays false after a
    /// parse failure.
    /// </summary>
    public bool ffaBattleResultsReceived
    {
        get
        {
            return m_ffaBattleResultsReceived;
        }
    }

}
