/*
 * Tallies one battle between a player ship and an enemy ship into a single record and returns it
 * as JSON. The constructor subscribes to module-destroyed events, and SetStartValues stores each
 * side's starting stats. GameEnd stores the outcome and the ratio of destroyed slots to tp, and
 * GetReplay serializes the record.
 */
using Newtonsoft.Json;

public class BattleRecorder
{
    RecordData m_data = new RecordData();

    public BattleRecorder(string playerShip, string enemyShip)
    {
        EventManager.Attach<UI.ModuleDestroyedEvent>(OnModuleDestroyed);

        m_data.playerShip = playerShip;
        m_data.enemyShip = enemyShip;
    }

	/// <summary>
	/// Stops the subscription made in the constructor, so later module-destroyed events no longer
	/// change this record.
	/// </summary>
	public void DetachEventListeners()
	{
		EventManager.Detach<UI.ModuleDestroyedEvent>(OnModuleDestroyed);
	}

    void OnModuleDestroyed(UI.ModuleDestroyedEvent e)
    {
		// Losses on the Hero side count modules only, while enemy losses also add up slots.
		if ( e.module.ship.side == ShipSide.Hero )
		{
			m_data.modulesLost++;
		}
		else
		{
			// The slot count is the module's footprint area, so a 2 by 3 module adds 6.
			int destroyed = e.module.GetSize().x * e.module.GetSize().y;

			m_data.slotsDestroyed += destroyed;
			m_data.modulesKilled++;
		}
    }

    public void GameEnd(bool result)
    {
        m_data.result = result;
        // Call SetStartValues first, because this divides slotsDestroyed by the tp it stores.
        m_data.dr = m_data.slotsDestroyed / m_data.tp;
    }

    public string GetReplay()
    {
        return JsonConvert.SerializeObject(m_data);
    }

	public void SetStartValues(float pDPS, float eDPS, float pSpeed, float eSpeed, long pMass, long eMass, long pHp, long eHp, int tp)
	{
		m_data.playerDPS = pDPS;
		m_data.enemyDPS = eDPS;
		m_data.enemySpeed = eSpeed;
		m_data.playerSpeed = pSpeed;
		m_data.playerMass = pMass;
		m_data.enemyMass = eMass;
		m_data.playerHP = pHp;
		m_data.enemyHP = eHp;
		m_data.tp = tp;
	}
}
