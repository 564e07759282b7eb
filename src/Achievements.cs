using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The player's named int values (tutorial state, fake tutorial stats, "IntroShown", "gender",
/// counters, unlocked league achievements, start time). The server keeps them as one JSON object
/// string: it hands it back at login (DeserializeData) and receives it through UploadFile.
/// SaveFile mirrors the values in persistentDataPath so they exist before the login answers.
/// </summary>
public class Achievements : BehaviourSingleton<Achievements>
{
    public class AchievementsLoadedEvent : EventManager.IEvent
    {
    }

    public class Achievement
    {
        public string id;
        public string title;
        public string description;
    }

    private const string FILE_NAME = "/achievements.json";
    private const string UNLOCK_PREFIX = "ach_";
    private const string START_TIME = "startTime";
    private const string MAX_RATING = "maxRating";

    /// <summary>
    /// One achievement per distinct league achievement name, in league order.
    /// </summary>
    public static readonly List<Achievement> achievements = PlayerData.leagueData
        .Select(l => l.achievementName).Distinct()
        .Select(id => new Achievement
        {
            id = id,
            title = "%ACHIEVEMENT_" + id.ToUpperInvariant() + "%",
            description = "%ACHIEVEMENT_" + id.ToUpperInvariant() + "_DESC%"
        }).ToList();

    private Dictionary<string, int> m_values = new Dictionary<string, int>();

    protected override void Awake()
    {
        base.Awake();
        if (m_isDestroyed)
        {
            return;
        }
        string path = Application.persistentDataPath + FILE_NAME;
        if (File.Exists(path))
        {
            m_values = Parse(File.ReadAllText(path));
        }
    }

    private void OnEnable()
    {
        if (m_isDestroyed)
        {
            return;
        }
        EventManager.Attach<ServerManager.TechPurchaseEvent>(OnTechPurchase);
        EventManager.Attach<ServerManager.BattleRewardEvent>(OnBattleReward);
    }

    private void OnDisable()
    {
        EventManager.Detach<ServerManager.TechPurchaseEvent>(OnTechPurchase);
        EventManager.Detach<ServerManager.BattleRewardEvent>(OnBattleReward);
    }

    public int Get(string key)
    {
        int value;
        return m_values.TryGetValue(key, out value) ? value : 0;
    }

    public void Set(string key, int value)
    {
        m_values[key] = value;
    }

    public void SaveFile()
    {
        File.WriteAllText(Application.persistentDataPath + FILE_NAME, SerializeData());
    }

    public void UploadFile()
    {
        ServerManager server = BehaviourSingleton<ServerManager>.Instance;
        if (server != null)
        {
            server.SaveAchievements(SerializeData());
        }
    }

    public string SerializeData()
    {
        return JsonConvert.SerializeObject(m_values);
    }

    /// <summary>
    /// Replaces every value with the server's copy (an empty text means a new player), restores
    /// the gender and tells listeners at once: the login reads the tutorial state right after.
    /// </summary>
    public void DeserializeData(string data)
    {
        m_values = Parse(data);
        PlayerData.gender = (PlayerData.Genders)Get("gender");
        Set(MAX_RATING, Math.Max(Get(MAX_RATING), PlayerData.rating));
        SaveFile();
        EventManager.Send(new AchievementsLoadedEvent());
    }

    public void RegisterStartTime()
    {
        if (Get(START_TIME) == 0)
        {
            Set(START_TIME, (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds());
            SaveFile();
        }
    }

    /// <summary>
    /// Seconds since RegisterStartTime (the start of the first build), 0 before it.
    /// </summary>
    public double TimeFromStart()
    {
        int start = Get(START_TIME);
        return start == 0 ? 0d : DateTimeOffset.UtcNow.ToUnixTimeSeconds() - (double)start;
    }

    public bool IsUnlocked(string id)
    {
        return Get(UNLOCK_PREFIX + id) > 0;
    }

    public void UnlockLeagueAchi(string achievementName)
    {
        if (IsUnlocked(achievementName))
        {
            return;
        }
        Set(UNLOCK_PREFIX + achievementName, 1);
        Achievement achievement = achievements.Find(a => a.id == achievementName);
        AchievementPopupper popupper = BehaviourSingleton<AchievementPopupper>.Instance;
        if (achievement != null && popupper != null)
        {
            popupper.ShowPopup(achievement.title);
        }
        SaveFile();
        UploadFile();
    }

    /// <summary>
    /// The highest rating the player has reached, including the last battle's result.
    /// </summary>
    public int GetMaxRating()
    {
        return Get(MAX_RATING);
    }

    private void OnTechPurchase(ServerManager.TechPurchaseEvent e)
    {
        if (e.success)
        {
            Set("TechsUnlocked", Get("TechsUnlocked") + 1);
            SaveFile();
            UploadFile();
        }
    }

    private void OnBattleReward(ServerManager.BattleRewardEvent e)
    {
        if (e.error || e.cheater)
        {
            return;
        }
        // A practice match changes nothing.
        BattleManager battle = BehaviourSingleton<BattleManager>.Instance;
        if (battle == null || battle.isPracticeMatch)
        {
            return;
        }
        string counter = battle.PlayerWonLastMatch ? "BattlesWon" : "BattlesLost";
        Set(counter, Get(counter) + 1);
        if (battle.PlayerWonLastMatch)
        {
            Set("ShipsDestroyed", Get("ShipsDestroyed") + 1);
        }
        Set(MAX_RATING, Math.Max(Get(MAX_RATING), e.rating));
        SaveFile();
        UploadFile();
    }

    private static Dictionary<string, int> Parse(string data)
    {
        if (string.IsNullOrWhiteSpace(data))
        {
            return new Dictionary<string, int>();
        }
        try
        {
            return JsonConvert.DeserializeObject<Dictionary<string, int>>(data) ?? new Dictionary<string, int>();
        }
        catch (JsonException ex)
        {
            Debug.LogWarning("Achievements: unreadable data, starting empty (" + ex.Message + ")");
            return new Dictionary<string, int>();
        }
    }
}
