/*
 * Returns a random localized tip for a module category, drawn from lists set in the inspector.
 */
using UnityEngine;
using System.Collections.Generic;
using Utils;

public class TipManager : NonPersistentSingleton<TipManager>
{
	[SerializeField]
	private List<string> m_ballisticTips = new List<string>();
	[SerializeField]
	private List<string> m_missileTips = new List<string>();
	[SerializeField]
	private List<string> m_laserTips = new List<string>();
	[SerializeField]
	private List<string> m_miscTips = new List<string>();

	private Dictionary<ModuleCategories, List<string>> m_tipDatabase = new Dictionary<ModuleCategories, List<string>>();

    private void Start()
	{
		// Energy draws from the laser list and Engine from the misc list; other categories have no
		// entry.
		m_tipDatabase.Add(ModuleCategories.Ballistic, m_ballisticTips);
		m_tipDatabase.Add(ModuleCategories.Missile, m_missileTips);
		m_tipDatabase.Add(ModuleCategories.Energy, m_laserTips);
		m_tipDatabase.Add(ModuleCategories.Engine, m_miscTips);
	}

	public string GetTip(ModuleCategories category)
	{
		// Range's upper bound is exclusive, so any index in the list can come out; the list needs
		// at least one tip.
		return Localizer.Instance.Convert(m_tipDatabase[category][UnityEngine.Random.Range(0, m_tipDatabase[category].Count)]);
	}
}
