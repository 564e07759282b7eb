/*
 * Keeps per-slot ship data, build timers, durabilities and iteration counts, and passes slot data
 * to and from the server. Slot data arrives as JSON strings in a ships-loaded event, which
 * rebuilds the slots and switches scene. Edits then go through setters that fire build or sell
 * events, and SaveSlotOnServer uploads one slot. Iteration counts are the only state saved
 * locally: they are read when the component is enabled and written when it is disabled.
 */
using UnityEngine;
using Newtonsoft.Json;
using System.IO;
using System.Collections.Generic;
using UI;
using UI.Popup;
using Utils;

public class Shipyard : BehaviourSingleton<Shipyard>
{
	private int m_slotsOpen;

    /// <summary>
    /// Each timer is stored as an absolute time on the realtimeSinceStartup clock, not as a
    /// remaining duration.
    /// </summary>
    private Dictionary<int, float> m_timers = new Dictionary<int, float>(); 
    private Dictionary<int, int> m_durabilities = new Dictionary<int, int>();

	private Dictionary<int, int> m_iterationCounts = new Dictionary<int, int>();

	private void OnEnable()
	{
		EventManager.Attach<ServerManager.ShipsLoadedEvent>(OnShipsLoaded);
		EventManager.Attach<ServerManager.ShipyardSlotPurchaseEvent>(OnSlotPurchase);

		Load();
	}

	private void OnDisable()
	{
		EventManager.Detach<ServerManager.ShipsLoadedEvent>(OnShipsLoaded);
		EventManager.Detach<ServerManager.ShipyardSlotPurchaseEvent>(OnSlotPurchase);

		Save();
	}

	private void Save()
	{
		// Json.NET writes the int keys as strings, and Load reads them back into ints.
		string iterationCountsString = JsonConvert.SerializeObject(m_iterationCounts);
		File.WriteAllText(Application.persistentDataPath + "/iterationCounts.json", iterationCountsString);
	}

	private void Load()
	{
		// With no file yet, the counts keep their current contents, which start empty.
		if (File.Exists(Application.persistentDataPath + "/iterationCounts.json"))
		{
			m_iterationCounts =
				JsonConvert.DeserializeObject<Dictionary<int, int>>(File.ReadAllText(Application.persistentDataPath + "/iterationCounts.json"));
		}
	}

	private void OnSlotPurchase(ServerManager.ShipyardSlotPurchaseEvent e)
	{
		// A failed purchase shows its error and then still applies the event's currency values and
		// reloads ships.
		if(!e.success)
        {
            PopupManager.Instance.ShowOkPopup("%ERROR%", e.reason, "OK", null);
        }

		PlayerData.hardCurrency = e.newHardValue;
		PlayerData.softCurrency = e.newSoftValue;
		PopupManager.Instance.HideLoadPopup();
		ServerManager.Instance.LoadShips();

        FirstTimeFlow.FlowData data = FirstTimeFlow.Instance.data;
        if(data.OnSlotPurchase != null)
        {
            data.OnSlotPurchase();
        }
	}

	private void OnShipsLoaded(ServerManager.ShipsLoadedEvent e)
	{
		SetShips(e.ships);
		Doors.Instance.CloseAndChangeScene("PlayerMenu");
	}

    public void SetTimerAndDurabilities(Dictionary<int, float> timers, Dictionary<int, int> durabilities)
    {
        foreach (KeyValuePair<int, float> pair in timers)
        {
            // For example, a 120-second timer read at 50 seconds of realtime is stored as 170.
            m_timers[pair.Key] = Time.realtimeSinceStartup + pair.Value;

            // Timers over 30 seconds schedule a notification keyed by slot; shorter ones clear
            // that slot's notification.
            if (pair.Value > 30)
            {
                LocalNotificationWrapper.Instance.CreateLocalNotification((int)pair.Value, Localizer.Instance.Convert("%SHIP_READY_NOTIFICATION%"), pair.Key);
            }
            else
            {
                LocalNotificationWrapper.Instance.ClearNotification(pair.Key);
            }
        }

        foreach (KeyValuePair<int, int> pair in durabilities)
        {
            m_durabilities[pair.Key] = pair.Value;
        }
    }

	/// <summary>
	/// Returns the stored absolute time, not the seconds left; -1 means the slot has no timer.
	/// </summary>
	public float GetTimeleftInSlot(int slot)
	{
		if(m_timers.ContainsKey(slot))
			return m_timers[slot];

		return -1;
	}

    public void SetDurability(int slot, int amount)
    {
        m_durabilities[slot] = amount;
    }

    public int GetDurability(int slot)
    {
		// A negative stored timer makes durability report int.MaxValue; a slot without any data
		// reports 0.
		if(m_timers.ContainsKey(slot) && m_timers[slot] < 0)
			return int.MaxValue;

        if (m_durabilities.ContainsKey(slot))
            return m_durabilities[slot];

        return 0;
    }

    public class SlotData
    {
        public string main;
        public string support;
        public string playerName;
        public int rating;
        public int mods;
        public bool canSell;
    }

	private Dictionary<int, SlotData> m_slotDatas = new Dictionary<int, SlotData>();
    private void SetShips(string[] ships)
    {
		m_slotDatas.Clear();
		int i;
        // Slots are keyed 0 to n-1 in the order of the array, and the open count equals the array
        // length.
        for(i = 0; i < ships.Length; i++)
        {
			m_slotDatas.Add(i, JsonConvert.DeserializeObject<SlotData>(ships[i]));
		}

        m_slotsOpen = i;
	}

    private void SaveShipOnServer(int slot, bool battleReady)
    {
		// The current nickname is written into the slot before it is serialized.
		m_slotDatas[slot].playerName = PlayerData.nickname;
        string data = JsonConvert.SerializeObject(m_slotDatas[slot]);
        DebugWrapper.Log("SlotData: " + data);
		ServerManager.Instance.UploadShip(data, slot,battleReady);
	}

	public void SaveShipToBulk(int slot, int rating)
	{
	}

	public bool SetSlotMain (string data, int slot)
	{
		// The build event fires only when the data actually changes; the return value says whether
		// it did.
		bool shipChanged = m_slotDatas [slot].main != data;
		m_slotDatas [slot].main = data;
		if (shipChanged) 
		{
			EventManager.Send(new ShipBuiltEvent ());
			return true;
		}
		return false;
	}

	public int GetNumberOfSlots()
	{
		return m_slotDatas.Count;
	}

    public void SetSlotSell(bool value, int slot)
    {
        m_slotDatas[slot].canSell = value;
    }

    public bool SetSlotSupport(string data, int slot)
	{
		bool shipChanged = m_slotDatas [slot].support != data;
		m_slotDatas [slot].support = data;
		if (shipChanged)
		{
			EventManager.Send (new ShipBuiltEvent ());
			return true;
		}
		return false;
	}

	public void SaveSlotOnServer(int slot, bool battleReady)
	{
		SaveShipOnServer(slot, battleReady);
	}
	public void ClearSlot(int slot)
	{
		// Only the two ship strings are cleared; canSell and mods keep their values.
		m_slotDatas [slot].main = string.Empty;
		m_slotDatas [slot].support = string.Empty;
		EventManager.Send(new ShipSoldEvent());
	}


	public string GetMainShipData(int slot)
	{
		// Unknown slots give an empty string here, while GetSlotData, GetMods and the setters
		// throw KeyNotFoundException.
		if(m_slotDatas.ContainsKey(slot))
			return m_slotDatas[slot].main;
		return string.Empty;
	}

	public string GetSupportShipData(int slot)
	{
		if (m_slotDatas.ContainsKey(slot))
			return m_slotDatas [slot].support;
		return string.Empty;
	}

	public SlotData GetSlotData(int slot)
	{
		return m_slotDatas [slot];
	}

	public class ShipBuiltEvent : EventManager.IEvent { }
	public class ShipSoldEvent : EventManager.IEvent { }

	public int slotsOpen
	{
		get
		{
			return m_slotsOpen;
		}
	}

	public void SetTimer(int slot, float newTime)
    {
        m_timers[slot] = Time.realtimeSinceStartup + newTime;
    }

    public void ResetIterationCount(int slot)
    {
        if (m_iterationCounts.ContainsKey(slot))
            m_iterationCounts[slot] = 0;
    }

    public int AddIterationCount(int slot)
    {
		if (!m_iterationCounts.ContainsKey(slot))
		{
			m_iterationCounts.Add(slot, 0);
		}

		// The first call for a slot returns 1.
		return m_iterationCounts[slot] += 1;
    }

	internal int GetMods(int slot)
	{
		return m_slotDatas[slot].mods;
	}

    internal void SetSlotMask(int slot, int mask)
    {
		m_slotDatas[slot].mods = mask;
    }
}
