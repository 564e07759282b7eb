/*
 * Runs the pre-battle screen, where the player sees a server-supplied opponent and can either pay
 * to fetch another or start the fight. Start does one of two things. Early in the first-time flow
 * it sends the start-battle event at once with a scripted enemy. Otherwise it calls Reroll, which
 * subscribes OnEnemyShipLoaded and asks the server for a battle. OnEnemyShipLoaded builds the
 * enemy ship, fills the category bars and starts the countdown. Update then runs the timer down,
 * and when it reaches zero it calls StartBattle and destroys this object.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using Newtonsoft.Json;
using Data;
using System.Collections.Generic;
using DG.Tweening;
using Holoville.HOTween;

public class RerollManager : NonPersistentSingleton<RerollManager> {

	[SerializeField] private Ship m_shipPrefab;
	[SerializeField] private float m_countDownAmount = 5f;

	[SerializeField] private Image m_timerProgressImage;
	[SerializeField] private Image m_ballistic;
	[SerializeField] private Image m_missile;
	[SerializeField] private Image m_laser;
	[SerializeField] private Image m_armor;
	[SerializeField] private Image m_shield;
	[SerializeField] private Text m_rerollCostText;
	[SerializeField] private Text m_enemyNameText;
	[SerializeField] private Text m_enemyClassText;
	[SerializeField] private GameObject m_loadingGraphic;
	[SerializeField] private Animator m_animator;
	[SerializeField] private Button m_rerollButton;
	[SerializeField] private Button m_fightButton;
	[SerializeField] private Button m_shopButton;
	[SerializeField]
	private Camera m_camera;

	Shipyard.SlotData m_playerData;
	Shipyard.SlotData m_enemyData;
	private bool m_canStartBattle = true;
	private float m_countDownTime;
	private int m_rerollPrice;
	private int m_battleSlot;
	private bool m_countingDown;
	private Ship m_ship;
	private bool m_isPracticeMatch;
	private int m_rerolls = 0;

	private void Start() {
		m_rerolls = 0;
		m_shopButton.interactable = false;

		m_battleSlot = BehaviourSingleton<BattleManager>.Instance.battleSlot;
		m_isPracticeMatch = BehaviourSingleton<BattleManager>.Instance.isPracticeMatch;
		// Before the Nickname state the enemy comes from the first-time flow's stored JSON, and no
		// server fetch or countdown takes place.
		if(BehaviourSingleton<FirstTimeFlow>.Instance.GetCurrentState() < FirstTimeFlow.FlowState.Nickname) {
			EventManager.Send( new BattleManager.StartBattleEvent() { playerData = BehaviourSingleton<Shipyard>.Instance.GetSlotData(m_battleSlot), enemyData = JsonConvert.DeserializeObject<Shipyard.SlotData>( BehaviourSingleton<FirstTimeFlow>.Instance.GetBattleShip()) } );
		}
		else {
			if(!m_isPracticeMatch) {
				BehaviourSingleton<UI.Doors>.Instance.Open();
			}
			// This is the first call, so the currency check is skipped and no reroll is counted or
			// tracked.
			Reroll(true, m_isPracticeMatch);
		}
	}

	private void OnEnemyShipLoaded(ServerManager.EnemyShipLoaded e) {
		// Detaching here keeps a later Reroll's Attach from leaving two handlers subscribed.
		EventManager.Detach<ServerManager.EnemyShipLoaded>(OnEnemyShipLoaded);
		m_countingDown = true;

		m_loadingGraphic.SetActive(false);

		int battleSlot = BehaviourSingleton<BattleManager>.Instance.battleSlot;
		m_playerData = BehaviourSingleton<Shipyard>.Instance.GetSlotData(battleSlot);
		m_enemyData = JsonConvert.DeserializeObject<Shipyard.SlotData>(e.enemyJSON);
		m_rerollPrice = e.rerollPrice;
		m_rerollCostText.text = e.rerollPrice.ToString();

		// The main string is JSON whose "blueprint" key names a blueprint. That blueprint's
		// supportShipCount scales the support ship's share of the bars.
		Dictionary<string, object> blueprintDict = JsonConvert.DeserializeObject<Dictionary<string,object>>(m_enemyData.main, new JsonSerializerSettings(){TypeNameHandling = TypeNameHandling.None});
		Blueprint blueprint = BehaviourSingleton<BlueprintDatabase>.Instance.GetBlueprint((string)blueprintDict["blueprint"]);
		int supportShipCount = blueprint.supportShipCount;

		m_ship = Instantiate(m_shipPrefab);
		m_ship.mods = m_enemyData.mods;
		m_ship.LoadData(m_enemyData.main, true, true); 

		m_enemyNameText.text = m_enemyData.playerName;
		m_enemyClassText.text = BehaviourSingleton<Utils.Localizer>.Instance.Convert(m_ship.GetName());

		m_ship.transform.localPosition = new Vector3(0,0,0);
		m_ship.transform.localRotation = Quaternion.Euler(0,0,180);
		m_ship.isBeingBuilt = false;
		m_ship.HideGrid(true);
		m_ship.LoadGraphics(false, false);
		var moduleDistribution = m_ship.GetModuleDistributionData();
		int lasers = moduleDistribution[ModuleCategories.Energy];
		int missiles = moduleDistribution[ModuleCategories.Missile];
		int ballistics = moduleDistribution[ModuleCategories.Ballistic];
		int shields = moduleDistribution[ModuleCategories.Shield];
		int armors = moduleDistribution[ModuleCategories.Armor];

		// Support counts are multiplied by supportShipCount. For example, a support with 2
		// missiles and a count of 3 adds 6 missiles. The temporary support instance is destroyed
		// once it has been counted.
		if(!string.IsNullOrEmpty(m_enemyData.support) && supportShipCount > 0) {
			var support = Instantiate(m_shipPrefab);
			support.mods = 0;
			support.LoadData(m_enemyData.support, true, false);
			var supportDistribution = support.GetModuleDistributionData();
			lasers += supportDistribution[ModuleCategories.Energy] * supportShipCount;
			missiles += supportDistribution[ModuleCategories.Missile] * supportShipCount;
			ballistics += supportDistribution[ModuleCategories.Ballistic] * supportShipCount;
			shields += supportDistribution[ModuleCategories.Shield] * supportShipCount;
			armors += supportDistribution[ModuleCategories.Armor] * supportShipCount;
			Destroy(support.gameObject);
		}

		// Each bar is its category's share of all modules. With 2 lasers, 1 missile, 3 ballistics,
		// 1 shield and 3 armors the total is 10, so the ballistic bar fills to 0.3.
		float total = lasers + missiles + ballistics + shields + armors;

		float ballisticP = (float)ballistics/total;
		float laserP = (float)lasers/total;
		float missileP = (float)missiles/total;
		float armorP = (float)armors/total;
		// Shields are weighted by 5, so 1 shield out of 10 fills 0.5. Image.fillAmount is clamped
		// to the range 0 to 1.
		float shieldP = 5f*(float)shields/total;

		m_ballistic.fillAmount = ballisticP;
		m_missile.fillAmount = missileP;
		m_laser.fillAmount = laserP;
		m_armor.fillAmount = armorP;
		m_shield.fillAmount = shieldP;
		// Practice matches start at zero, so the next Update starts the battle immediately.
		m_countDownTime = m_isPracticeMatch? 0 : m_countDownAmount;
		m_countingDown = true;

		m_rerollButton.interactable = true;
		m_fightButton.interactable = true;

		m_animator.Play("RerollIconsPopup");

		float gridSize = m_ship.gridSize.x;
		// Grid width is divided by the screen aspect ratio. At 16:9 a width of 16 gives 9. The
		// larger of that and the grid height, times 1.2, becomes the orthographic size, which is
		// tweened over half a second.
		float gridWithRatio = gridSize/((float) Screen.width/ (float)Screen.height);
		float calculatedSize = Mathf.Max( gridWithRatio, m_ship.gridSize.y ) * 1.2f;

		m_camera.transform.position = new Vector3(0, -m_ship.gridSize.y/3f, -15f);
		HOTween.To(m_camera, .5f, "orthographicSize", calculatedSize);
	}

	private void Update() {
		if(m_countingDown) {
			m_countDownTime -= Time.deltaTime;

			// The bar drains from 1 to 0 as the countdown runs out.
			m_timerProgressImage.fillAmount = m_countDownTime/m_countDownAmount;

			if(m_countDownTime <= 0) {
				StartBattle();
				Destroy(gameObject);
			}
		}

		if(m_ship != null) {
			// Rerolling is only allowed while an enemy ship is shown and the player holds at least
			// the reroll price in hard currency.
			m_rerollButton.interactable = PlayerData.hardCurrency >= m_rerollPrice;
		}
		else {
			m_rerollButton.interactable = false;
		}
	}

	public void StartBattle() {
		// The flag stops a second event if both the fight button and the countdown call this
		// method.
		if(m_canStartBattle) {
			EventManager.Send( new BattleManager.StartBattleEvent() { enemyData = m_enemyData, playerData = m_playerData, rerolls = m_rerolls } );
		}
		m_canStartBattle = false;
	}

	internal void Reroll(bool isFirst = false, bool instant = false) {
		// On the first call m_rerollPrice has not yet been set by the server, so the price check
		// is bypassed.
		if(PlayerData.hardCurrency >= m_rerollPrice || isFirst) {
			if(!isFirst) {
				m_rerolls++;
			}

			m_countingDown = false;
			DebugWrapper.Log("Entering battle with slot " + m_battleSlot);
			EventManager.Attach<ServerManager.EnemyShipLoaded>(OnEnemyShipLoaded);
			// Passing !isFirst marks the request as a reroll, and OnError unsubscribes the handler
			// if the request fails.
			BehaviourSingleton<ServerManager>.Instance.FetchBattle(m_battleSlot, m_isPracticeMatch, !isFirst, OnError);
			m_countDownTime = m_countDownAmount;

			if(!isFirst) {
				// m_ship is set here, because Update keeps rerolling disabled until
				// OnEnemyShipLoaded has created the ship.
				Destroy(m_ship.gameObject);
				m_ship = null;
				m_animator.Play("RerollIconsHide");
				BehaviourSingleton<AnalyticsManager>.Instance.TrackCurrencyUse("Reroll", m_rerollPrice, 0, null);
			}

			// Both buttons stay locked until OnEnemyShipLoaded turns them back on.
			m_rerollButton.interactable = false;
			m_fightButton.interactable = false;
			m_loadingGraphic.SetActive(true);
		}
	}

	private void OnError(string result) {
		// Only the subscription is removed here. The buttons stay disabled and the loading graphic
		// stays visible.
		EventManager.Detach<ServerManager.EnemyShipLoaded>(OnEnemyShipLoaded);
	}
}
