/*
 * Tallies module losses and damage for both sides from battle events, then turns the totals into
 * an end-of-battle summary placed over the camera view. Start subscribes and OnDestroy
 * unsubscribes. DisplayStats only reads the running totals, so it shows whatever was counted up to
 * the moment it is called.
 */
using UnityEngine;

public class BattleDataUI : NonPersistentSingleton<BattleDataUI>
{
	private int m_enemyModulesDestroyed;
	private int m_modulesLost;
	private float m_dmgDone;
	private float m_dmgReceived;
    [SerializeField]
    private TextMesh m_dmgRText;
    [SerializeField]
    private TextMesh m_dmgDText;
	[SerializeField]
	private TextMesh m_modulesDText;
	[SerializeField]
	private TextMesh m_modulesLText;
	[SerializeField]
	private TextMesh m_resultText;
    [SerializeField]
    private TextMesh m_tapText;

	private void Start()
	{
        EventManager.Attach<UI.ModuleDestroyedEvent>(OnModuleDestroyed);
        EventManager.Attach<UI.ModuleDamagedEvent>(OnModuleDamaged);
	}

	private void OnDestroy()
	{
		EventManager.Detach<UI.ModuleDestroyedEvent>(OnModuleDestroyed);
		EventManager.Detach<UI.ModuleDamagedEvent>(OnModuleDamaged);
	}

	/// <summary>
	/// Any module not on the player side counts as an enemy kill.
	/// </summary>
	private void OnModuleDestroyed(UI.ModuleDestroyedEvent e)
	{
		if (e.module.ship.side == Side.Player)
		{
			m_modulesLost++;
		}
		else
		{
			m_enemyModulesDestroyed++;
		}
	}

    private void OnModuleDamaged(UI.ModuleDamagedEvent e)
	{
		if (e.module.ship.side == Side.Player)
		{
			m_dmgReceived += e.damage;
		}
		else
		{
			m_dmgDone += e.damage;
		}
	}

	public void DisplayStats(bool win)
	{
		// The summary is placed 4 units further along z than the camera, keeping the camera's x
		// and y.
		Vector3 cameraPos = Camera.main.transform.position;
		cameraPos.z += 4;
		transform.position = cameraPos;

		SpriteRenderer blackBox = gameObject.GetComponent<SpriteRenderer>();
		blackBox.color = Color.white;
		m_resultText.text = (win) ? "Victory" : "Defeat";
		m_resultText.text += "\r\nvs.\r\n" + BattleManager.Instance.enemyName;

		Color c = m_tapText.color;
		c.a = 1;
		m_tapText.color = c;

		// F1 keeps one decimal, so 12.345 damage shows as 12.3.
		m_dmgDText.text = "Damage done: " + m_dmgDone.ToString("F1");
		m_modulesDText.text = "Modules destroyed: " + m_enemyModulesDestroyed;
		m_dmgRText.text = "Damage taken: " + m_dmgReceived.ToString("F1");
		m_modulesLText.text = "Modules Lost: " + m_modulesLost;
		
		// Scale follows zoom: an orthographic size of 10 gives a scale of 4 on each axis.
		float size = Camera.main.orthographicSize * 0.4f;
		gameObject.transform.localScale = new Vector3(size,size,size);
	}
}
