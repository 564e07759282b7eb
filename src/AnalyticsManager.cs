using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Records the game's analytics events. No analytics service is linked in, so every event is kept
/// in order in <see cref="events"/> (as "Name key=value ...") and written to the log.
/// </summary>
public class AnalyticsManager : BehaviourSingleton<AnalyticsManager>
{
    private readonly List<string> m_events = new List<string>();

    public IList<string> events
    {
        // A read-only view over the live list, so events added later show through it.
        get { return m_events.AsReadOnly(); }
    }

    public void TrackTutorial(FirstTimeFlow.FlowState state)
    {
        Track("Tutorial", "state", state);
    }

    public void TrackFacebookLogin(string source)
    {
        Track("FacebookLogin", "source", source);
    }

    public void TrackFacebookShare(string league)
    {
        Track("FacebookShare", "league", league);
    }

    public void TrackCigarDude(int accepted, int hard, string blueprint)
    {
        Track("CigarDude", "accepted", accepted, "hard", hard, "blueprint", blueprint);
    }

    public void TrackHardGain(string source, string id, int amount)
    {
        Track("HardGain", "source", source, "id", id, "amount", amount);
    }

    public void TrackRevenue(double amount, string currency)
    {
        Track("Revenue", "amount", amount, "currency", currency);
    }

    public void TrackBundlePurchase(string bundle)
    {
        Track("BundlePurchase", "bundle", bundle);
    }

    public void TrackLeagueIncrease(string league)
    {
        Track("LeagueIncrease", "league", league);
    }

    public void TrackLevelUp()
    {
        // The level is read when this is called.
        Track("LevelUp", "level", PlayerData.playerLevel);
    }

    public void TrackFFABattle(int shipCount, float averageLevel, int xp)
    {
        Track("FFABattle", "ships", shipCount, "averageLevel", averageLevel, "xp", xp);
    }

    public void TrackDailyQuest(int progress)
    {
        Track("DailyQuest", "progress", progress);
    }

    public void TrackExpertView(bool enabled)
    {
        Track("ExpertView", "enabled", enabled);
    }

    public void TrackCurrencyUse(string reason, int hard, int soft, string item)
    {
        Track("CurrencyUse", "reason", reason, "hard", hard, "soft", soft, "item", item);
    }

    /// <summary>
    /// pairs alternate key and value, and a trailing key without a value is dropped. Example:
    /// Track("HardGain", "source", "shop", "id", "gems", "amount", 5) records "HardGain source=shop
    /// id=gems amount=5".
    /// </summary>
    private void Track(string name, params object[] pairs)
    {
        string entry = name;
        for (int i = 0; i + 1 < pairs.Length; i += 2)
        {
            // Invariant culture writes 0.5f as "0.5" on every locale. A null value writes as
            // nothing after "=".
            entry += " " + pairs[i] + "=" + System.Convert.ToString(pairs[i + 1], CultureInfo.InvariantCulture);
        }
        m_events.Add(entry);
        Debug.Log("Analytics: " + entry);
    }
}
