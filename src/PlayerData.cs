/*
 * Holds the player's profile and progress as static fields shared across the game. While
 * FirstTimeFlow's fakeStatistics flag is set, experience, currencies and level read fake values.
 * Only the experience setter also writes the fake value; the other setters always write the real
 * fields. Titles by level and leagues by rating come from ascending tables scanned from the top.
 * Recent enemy names are kept in a ring persisted to PlayerPrefs.
 */
using UnityEngine;
using Newtonsoft.Json;
using System.Collections.Generic;

public class PlayerData
{
    public enum Genders
    {
        None,
        Male,
        Female
    }
    public static string sessionId;
    public static string nickname = "default";
    public static List<string> techUnlocks = new List<string>();
	private static long m_playerExperience;
    public static long playerExperience
	{ 
		get
		{
			return BehaviourSingleton<FirstTimeFlow>.Instance.fakeStatistics?BehaviourSingleton<FirstTimeFlow>.Instance.fakeExperience:m_playerExperience;
		}
		set
		{
			if(BehaviourSingleton<FirstTimeFlow>.Instance.fakeStatistics)
			{
				BehaviourSingleton<FirstTimeFlow>.Instance.fakeExperience = value;
			}
			else
			{
				m_playerExperience = value;
			}
		}
	}
	public static float experiencePercentageToNextLevel
	{
		get
		{
			long xpRequired = BehaviourSingleton<Settings>.Instance.GetXPRequirementForLevel(PlayerData.playerLevel+1);
		    // Divides current experience by the requirement for the next level, so 150 of 300
		    // gives 0.5. In float arithmetic a zero requirement yields infinity, or NaN when
		    // experience is also zero.
		    return ((float)playerExperience) / ((float)xpRequired);
		}
	}

	private static int m_softCurrency;
	public static int softCurrency
	{
		get
		{
			return BehaviourSingleton<FirstTimeFlow>.Instance.fakeStatistics?BehaviourSingleton<FirstTimeFlow>.Instance.fakeSoft:m_softCurrency;
		}
		set
		{
			m_softCurrency = value;
		}
	}
	private static int m_hardCurrency;
	public static int hardCurrency
	{
		get
		{
			return BehaviourSingleton<FirstTimeFlow>.Instance.fakeStatistics?BehaviourSingleton<FirstTimeFlow>.Instance.fakeHard:m_hardCurrency;
		}
		set
		{
			m_hardCurrency = value;
		}
	}	
	private static int m_playerLevel;
	public static int playerLevel
	{
		get
		{
			return BehaviourSingleton<FirstTimeFlow>.Instance.fakeStatistics?BehaviourSingleton<FirstTimeFlow>.Instance.fakeLevel:m_playerLevel;
		}
		set
		{
			m_playerLevel = value;
		}
	}
	public static string title
	{
		get
		{
			// Scans from the highest threshold down, so the first match is the highest title
			// reached. Level 9 stops at minLevel 8, and level 0 matches none.
			for(int i=titleData.Count-1;i>=0;i--)
			{
				if(titleData[i].minLevel<=playerLevel)
				{
					return BehaviourSingleton<Utils.Localizer>.Instance.Convert(titleData[i].title);
				}
			}
			return BehaviourSingleton<Utils.Localizer>.Instance.Convert("%TITLE_UNKNOWN%");
		}
	}

    /// <summary>
    /// One title threshold: a level at or above minLevel earns this localization key.
    /// </summary>
    public class TitleData
    {
        public int minLevel;
        public string title;
    }
	/// <summary>
	/// Must stay in ascending minLevel order for the downward scan in title.
	/// </summary>
	public static readonly List<TitleData> titleData = new List<TitleData>
	{
		new TitleData{minLevel=1 ,title = "%TITLE_1%"},
		new TitleData{minLevel=5 ,title = "%TITLE_2%"},
		new TitleData{minLevel=8 ,title = "%TITLE_3%"},
		new TitleData{minLevel=11,title = "%TITLE_4%"},
		new TitleData{minLevel=14,title = "%TITLE_5%"},
		new TitleData{minLevel=17,title = "%TITLE_6%"},
		new TitleData{minLevel=20,title = "%TITLE_7%"},
		new TitleData{minLevel=23,title = "%TITLE_8%"},
		new TitleData{minLevel=26,title = "%TITLE_9%"},
		new TitleData{minLevel=29,title = "%TITLE_10%"},
		new TitleData{minLevel=32,title= "%TITLE_11%"},
		new TitleData{minLevel=35,title = "%TITLE_12%"},
		new TitleData{minLevel=38,title = "%TITLE_13%"},
		new TitleData{minLevel=41,title = "%TITLE_14%"},
		new TitleData{minLevel=44,title = "%TITLE_15%"},
		new TitleData{minLevel=47,title = "%TITLE_16%"},
		new TitleData{minLevel=50,title = "%TITLE_17%"},
	};

    public class LeagueData
    {
        public int minRating;
        public float damageAndHealthBonus;
        public string name;
        public bool canLosePoints;
        public string achievementName;
        public string shareImageUrl;
    }

    /// <summary>
    /// Sorted by ascending minRating. Because the first threshold is -1, any rating of -1 or more
    /// falls in some league.
    /// </summary>
    public static readonly List<LeagueData> leagueData = new List<LeagueData>
    {
        new LeagueData{minRating=-1 , damageAndHealthBonus = 0.05f,name="%LEAGUE_STONE%",canLosePoints = false,achievementName ="les",shareImageUrl="http://leagues.example/Facebook_preview_stone_158x158.png"},
        new LeagueData{minRating=25 , damageAndHealthBonus = 0.03f,name="%LEAGUE_IRON%",canLosePoints = false, achievementName ="lei",shareImageUrl="http://leagues.example/Facebook_preview_iron_158x158.png"},
        new LeagueData{minRating=100, damageAndHealthBonus = 0.015f,name="%LEAGUE_BRONZE%",canLosePoints = false, achievementName ="leb",shareImageUrl="http://leagues.example/Facebook_preview_bronze_158x158.png"},
        new LeagueData{minRating=250, damageAndHealthBonus = 0.005f,name="%LEAGUE_SILVER%",canLosePoints = false, achievementName ="les",shareImageUrl="http://leagues.example/Facebook_preview_silver_158x158.png"},
        new LeagueData{minRating=450, damageAndHealthBonus = 0.0f,name="%LEAGUE_GOLD%",canLosePoints = false, achievementName ="leg",shareImageUrl="http://leagues.example/Facebook_preview_gold_158x158.png"},
        new LeagueData{minRating=650, damageAndHealthBonus = 0.0f,name="%LEAGUE_PLATINUM%",canLosePoints = false, achievementName ="lep",shareImageUrl="http://leagues.example/Facebook_preview_platinum_158x158.png"},
        new LeagueData{minRating=850, damageAndHealthBonus = 0.0f,name="%LEAGUE_DIAMOND%",canLosePoints = true, achievementName ="led",shareImageUrl="http://leagues.example/Facebook_preview_diamond_158x158.png"},
        new LeagueData{minRating=925, damageAndHealthBonus = 0.0f,name="%LEAGUE_CHAMPION%",canLosePoints = true, achievementName ="lec",shareImageUrl="http://leagues.example/Facebook_preview_champion_158x158.png"},
        new LeagueData{minRating=1000, damageAndHealthBonus = 0.0f,name="%LEAGUE_MASTER%",canLosePoints = true, achievementName ="lem",shareImageUrl="http://leagues.example/Facebook_preview_master_158x158.png"}
    };

	/// <summary>
	/// Ring of enemy names persisted in PlayerPrefs; ms_currentIndex is the next slot to write.
	/// </summary>
	static List<string> ms_enemyNames = new List<string>();
	static int ms_currentIndex = 0;

    public class LeaderBoardItem
    {
        public int rank;
        public int rating;
        public string name;
    }

    public static List<LeaderBoardItem> leaderboard;

    public static int rating;
    public static int wins;
    public static int losses;
    public static int timeToNextDaily = -1;
    public static int dailyProgress = -1;
    public static List<string> FFAShips = new List<string>();
    public static float FFATimer = 0f;
    public static Genders gender = Genders.None;
   
	public static string GetEnemyName()
	{
		if(ms_enemyNames.Count == 0)
		{
			InstansiateEnemyNames();
		}
		// Random.Range with int bounds excludes the upper bound, so every index can be picked.
		return ms_enemyNames[Random.Range(0,ms_enemyNames.Count)];
	}

	static void InstansiateEnemyNames()
	{
		if(PlayerPrefs.HasKey("EnemyNames"))
		{
			ms_enemyNames = JsonConvert.DeserializeObject<List<string>>(PlayerPrefs.GetString("EnemyNames"));
			ms_currentIndex = PlayerPrefs.GetInt("EnemyIndex");
		}
		else
		{
			// Without a saved list the index stays 0, so the first inserted name overwrites the
			// first default.
			ms_enemyNames =  new List<string>{"EO Holvard", "EO Admiral", "EO Kestrane", "EO Dorvik", "EO Melkon"};
		}
	}

	public static void InsertEnemyName(string name)
	{
		// Names containing these substrings (matched case-sensitively) are never stored, and
		// neither are names already present.
		if(name.Contains("default") || name.Contains("Training") || name.Contains("Challenger")) {return;}
		if(ms_enemyNames.Count == 0)
		{
			InstansiateEnemyNames();
		}
		if(ms_enemyNames.Contains(name)){return;}

		// Overwrites the slot at the index, or appends when the index is past the end. Starting
		// from five defaults, the sixth insert appends. The list then grows to 15, after which the
		// index wraps to 0 and overwrites the oldest name.
		if(ms_currentIndex>=ms_enemyNames.Count)
		{
			ms_enemyNames.Add(name);
		}
		else
		{
			ms_enemyNames[ms_currentIndex] = name;
		}
		ms_currentIndex++;
		if(ms_currentIndex>=15)
		{
			ms_currentIndex = 0;
		}
		// Both values are saved after every insert, so the ring resumes where it left off.
		PlayerPrefs.SetInt("EnemyIndex",ms_currentIndex);
		PlayerPrefs.SetString("EnemyNames",JsonConvert.SerializeObject(ms_enemyNames));
	}

    public static int GetLeagueIndexForRating(int r)
    {
        // Scans from the top league down. Rating 300 returns 3, the league whose threshold is 250.
        // A rating below -1 falls through to 0.
        for (int i = leagueData.Count - 1; i >= 0; i--)
        {
            LeagueData league = leagueData[i];

            if (league.minRating <= r)
            {
                return i;
            }
        }

        return 0;
    }

    public static LeagueData GetLeagueForRating(int r)
    {
        for (int i = leagueData.Count - 1; i >= 0; i--)
        {
            LeagueData league = leagueData[i];

            if (league.minRating <= r)
            {
                return league;
            }
        }

        // Unlike the index lookup, a rating below every threshold gives null here.
        return null;
    }

    public static LeagueData GetNextLeague(LeagueData league)
    {
        // A league not in the list has IndexOf -1, so j is 0 and the first league is returned. The
        // last league yields null.
        int j = leagueData.IndexOf(league) + 1;

        if (j >= 0 && j < leagueData.Count)
        {
            return leagueData[j];
        }
        return null;
    }

	internal static bool AddExperience (long amount)
	{
		long oldExperience = PlayerData.playerExperience;
		long currentExpRequirement = BehaviourSingleton<Settings>.Instance.GetXPRequirementForLevel(PlayerData.playerLevel + 1);
		// This sum is replaced below when the level rises.
		PlayerData.playerExperience += amount;
		
		// Levels up at most once per call. With a requirement of 1000, old experience 900 and
		// amount 250, the player gains a level and keeps 150 experience. Any surplus beyond the
		// following level's requirement also stays as experience.
		if(oldExperience+amount>=currentExpRequirement)
		{
			PlayerData.playerLevel ++;
			PlayerData.playerExperience = (oldExperience+amount)-currentExpRequirement;
			BehaviourSingleton<AnalyticsManager>.Instance.TrackLevelUp();
			return true;
		}
		return false;
	}
}
