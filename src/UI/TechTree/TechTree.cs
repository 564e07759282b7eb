using Data;
using DG.Tweening;
using ShipBuilding.Modules;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;

namespace UI.TechTree
{
	/// <summary>
	/// Class responsible for showing tech tree in the shipyard
	/// </summary>
	public class TechTree : NonPersistentSingleton<TechTree>
	{
		// Container for weapon tech buttons
		[SerializeField]
		private Transform m_weaponsContainer;
		// Container for defense tech buttons
		[SerializeField]
		private Transform m_defenseContainer;
		// Container for utility tech buttons
		[SerializeField]
		private Transform m_utilityContainer;
		// Prefab for tech tree buttons
		[SerializeField]
		private TechTreeButton m_techTemplate;
		// Background sprite for unlocked techs
		[SerializeField]
		private Sprite m_unlockedBackground;
		// Last vertical scroll rect position
		private static float m_lastVerticalNormalizedPosition = 1f;
		// Scroll rect
		[SerializeField]
		private ScrollRect m_scrollRect;

		// The highest tier unlocked by the player
		private int m_unlockedLevel;
		// First tech which has been unlocked
		private TechTreeButton m_firstUnlockedTech;
		// A list of all the tech tree buttons
		private List<TechTreeButton> m_techTreeButtons = new List<TechTreeButton>();
		// Whether the scrollrect is being populated
		private bool m_isPopulating;

		// The module currently being purchased
		private Module m_modulePurchased;

		private void Start()
		{
			ShowTechs();
		}

		private void OnEnable()
		{
			ShipyardUI.Instance.HideTechNotification();
			// Attached only while enabled, so rebuilds on tech load happen only while the tree is
			// shown.
			EventManager.Attach<ServerManager.UnlockedTechsLoaded>(OnTechsLoaded);
		}

		private void OnDisable()
		{
			EventManager.Detach<ServerManager.UnlockedTechsLoaded>(OnTechsLoaded);
		}
		// On unlocked techs loaded show them
		private void OnTechsLoaded(ServerManager.UnlockedTechsLoaded e)
		{
			DebugWrapper.Log("On techs loaded");
			ShowTechs();
		}
		// On scrollrect scroll remember the position
		public void OnScroll(Vector2 pos)
		{
			// Positions set by the code while populating are not recorded as the player's scroll.
			if (!m_isPopulating)
			{
				m_lastVerticalNormalizedPosition = pos.y;
			}
		}
		// Show techs
		private void ShowTechs()
		{
			StartCoroutine(PopulateTechList());
		}

		// Do TechShow!
		private IEnumerator PopulateTechList()
		{
			m_isPopulating = true;

			// Show loading screen
			PopupManager.Instance.ShowLoadPopup();

			m_firstUnlockedTech = null;
			// Remove everything inside the container
			foreach (Transform t in m_weaponsContainer)
			{
				// Destroy takes effect at the end of the frame; yielding after each container
				// spreads the work over frames.
				Destroy(t.gameObject);
			}
			yield return null;

			// Remove everything inside the container
			foreach (Transform t in m_defenseContainer)
			{
				Destroy(t.gameObject);
			}
			yield return null;

			// Remove everything inside the container
			foreach (Transform t in m_utilityContainer)
			{
				Destroy(t.gameObject);
			}
			yield return null;

			m_techTreeButtons.Clear();

			// Get all the modules to an array
			List<Module> modules = BehaviourSingleton<ModuleDatabase>.Instance.GetModulesOfCategory(ModuleCategories.All);
			List<string> unlockedList = PlayerData.techUnlocks;

			// Each column gets one empty button at the top and another at the bottom.
			CreateTechButton(m_weaponsContainer, null, -1);
			CreateTechButton(m_defenseContainer, null, -1);
			CreateTechButton(m_utilityContainer, null, -1);
			Canvas.ForceUpdateCanvases();
			m_scrollRect.verticalNormalizedPosition = 1;
			yield return null;

			// Starts at 1 for the top row and adds one per level that has modules, e.g. 10 such
			// levels give 11.
			int rowCount = 1;

			// Most relevant module for player's level (purchasable one or the nearest locked one)
			int levelIndex = -1;
			int firstLockedIndex = -1;

			// Loop through levels
			for (int i = 1; i <= 50; i++)
			{
				// We get modules with required level equal to current level we're going through
				List<Module> modulesOnLevel = (from e in modules
											   where e.requiredPlayerLevel == i
											   select e).ToList();

				// Do we have any modules on this level?
				if (modulesOnLevel.Count > 0)
				{
					rowCount++;

					bool weaponsPut = false;
					bool defensePut = false;
					bool utilityPut = false;

					// Go through these modules
					foreach (var m in modulesOnLevel)
					{
						// Check the requirement for this module
						if (m.requiredPlayerLevel <= PlayerData.playerLevel)
						{
							// The first level at or below the player's level that still holds a
							// module not yet unlocked. Like the divisor below, this counts only
							// levels with modules: rowCount - 3 is k - 2 on the k-th of them.
							if (levelIndex == -1 && !unlockedList.Contains(m.name))
							{
								// We're closing in to the most relevant level index
								levelIndex = rowCount - 3;
							}
						}
						else if (firstLockedIndex == -1)
						{
							firstLockedIndex = rowCount - 3;
						}

						// A module whose flags span several groups gets a button in each matching
						// column.
						if ((int)(m.category & (ModuleCategories.Cannon | ModuleCategories.DeathCannon | ModuleCategories.Bomb)) > 0)
						{
							weaponsPut = true;
							CreateTechButton(m_weaponsContainer, m, i);
						}

						if ((int)(m.category & (ModuleCategories.Block | ModuleCategories.SmallBlock | ModuleCategories.Hull)) > 0)
						{
							defensePut = true;
							CreateTechButton(m_defenseContainer, m, i);
						}

						if ((int)(m.category & (ModuleCategories.Engine | ModuleCategories.RepairKit | ModuleCategories.UtilityModule)) > 0)
						{
							utilityPut = true;
							// Utility buttons always get level -1, unlike the weapon and defense
							// columns.
							CreateTechButton(m_utilityContainer, m, -1);
						}
					}

					// An empty filler keeps at least one button per level in every column.
					if (!weaponsPut)
					{
						CreateTechButton(m_weaponsContainer, null, i);
					}

					if (!defensePut)
					{
						CreateTechButton(m_defenseContainer, null, i);
					}

					if (!utilityPut)
					{
						CreateTechButton(m_utilityContainer, null, -1);
					}

					// Make sure everything's fine and move list downwards
					Canvas.ForceUpdateCanvases();
					// Layout is forced and the list kept at the top each frame while rows are
					// added.
					m_scrollRect.verticalNormalizedPosition = 1;
					yield return null;
				}
			}

			CreateTechButton(m_weaponsContainer, null, -1);
			CreateTechButton(m_defenseContainer, null, -1);
			CreateTechButton(m_utilityContainer, null, -1);

			Canvas.ForceUpdateCanvases();
			m_scrollRect.verticalNormalizedPosition = 1;
			yield return null;

			// With no relevant or locked level, index is -1 and the clamp keeps ver at 1. E.g.
			// index 4 and rowCount 11 give 1 - 4/11 ≈ 0.64.
			int index = levelIndex >= 0 ? levelIndex : firstLockedIndex;
			float ver = 1f - index / (float)rowCount;
			ver = Mathf.Clamp01(ver);

			// Hide loading
			PopupManager.Instance.HideLoadPopup();

			// Animate showing to the relevant module
			DOTween.To(() => m_scrollRect.verticalNormalizedPosition, x => m_scrollRect.verticalNormalizedPosition = x, ver, 0.1f);


			m_isPopulating = false;
		}

		private void CreateTechButton(Transform container, Module module, int level)
		{
			TechTreeButton button = Instantiate(m_techTemplate);
			button.module = module;
			// worldPositionStays false keeps the prefab's local layout under the container.
			button.transform.SetParent(container, false);
			button.gameObject.SetActive(true);
			button.SetLevel(level);

			// Kept so OnTechPurchase can find the button of the bought module.
			m_techTreeButtons.Add(button);
		}
		// Unlock given modules
		public void Unlock(Module module)
		{
			if (PlayerData.softCurrency >= module.cost)
			{
				if (BehaviourSingleton<FirstTimeFlow>.Instance.fakeStatistics)
				{
					FirstTimeFlow.FlowData data = BehaviourSingleton<FirstTimeFlow>.Instance.data;
					BehaviourSingleton<FirstTimeFlow>.Instance.fakeSoft -= module.cost;
					BehaviourSingleton<FirstTimeFlow>.Instance.fakeTechs.Add(module.name);
					data.OnTechUnlock.Invoke();
					// This event makes OnTechsLoaded rebuild the whole list, with no server
					// request.
					EventManager.Send(new ServerManager.UnlockedTechsLoaded()
					{
						unlockList = BehaviourSingleton<FirstTimeFlow>.Instance.fakeTechs
					});
				}
				else
				{
					PopupManager.Instance.ShowLoadPopup();
                    m_modulePurchased = module;
                    BehaviourSingleton<AnalyticsManager>.Instance.TrackCurrencyUse("TechPurchase", 0, module.cost, module.name);
                    // Attached before the request so the reply is caught; OnTechPurchase detaches
                    // itself, once per purchase.
                    EventManager.Attach<ServerManager.TechPurchaseEvent>(OnTechPurchase);
					BehaviourSingleton<ServerManager>.Instance.UnlockTech(module.name);
				}
			}
			else
			{
				// The hard cost is computed from the player's current soft balance.
				PopupManager.Instance.ShowNotEnoughSoft(PlayerData.softCurrency, module.GetHardCost(PlayerData.softCurrency), () =>
				{
					SpendHardOnUnlock(module);
				});
			}
		}

		private void SpendHardOnUnlock(Module module)
		{
			// Recomputed on confirmation, since the balance may change while the popup is open.
			int hardCost = module.GetHardCost(PlayerData.softCurrency);
            int softCost = PlayerData.softCurrency;
            // Tracked before the hard balance check, so it is logged even when the purchase is
            // refused.
            BehaviourSingleton<AnalyticsManager>.Instance.TrackCurrencyUse("TechPurchase", hardCost, softCost, module.name);

            if (PlayerData.hardCurrency < hardCost)
			{
				PopupManager.Instance.ShowNotEnoughHard();
			}
			else
			{
                m_modulePurchased = module;
                EventManager.Attach<ServerManager.TechPurchaseEvent>(OnTechPurchase);
				BehaviourSingleton<ServerManager>.Instance.UnlockTech(module.name);
			}
		}

		private void OnTechPurchase(ServerManager.TechPurchaseEvent e)
		{
			PopupManager.Instance.HideLoadPopup();
			EventManager.Detach<ServerManager.TechPurchaseEvent>(OnTechPurchase);
			// Balances take the server values on both success and failure.
			PlayerData.softCurrency = e.newSoftValue;
			PlayerData.hardCurrency = e.newHardValue;

			if (e.success)
			{
                // m_modulePurchased holds only the latest request; a second purchase before the
                // reply replaces it.
                PlayerData.techUnlocks.Add(m_modulePurchased.name);
                TechTreeButton button = m_techTreeButtons.FirstOrDefault(x => x.module == m_modulePurchased);

                if (button != null)
                {
                    button.module = m_modulePurchased;
                    button.AnimateUnlock();
                }
            }
			else
			{
				PopupManager.Instance.ShowOkPopup("%ERROR%", e.reason, "OK");
			}
		}
	}
}
