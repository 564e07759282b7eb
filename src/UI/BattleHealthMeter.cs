/*
 * Shows how much of the main player's ship is damaged or destroyed as two bar fills, tweened with
 * HOTween. The ship must be set before Init, which reads its module count and subscribes to module
 * events; OnDestroy unsubscribes.
 */
using UnityEngine;
using Holoville.HOTween;

namespace UI
{
	public class BattleHealthMeter : NonPersistentSingleton<BattleHealthMeter>
	{
		[SerializeField]
		private UnityEngine.UI.Image m_greenBar;
		[SerializeField]
		private UnityEngine.UI.Image m_redBar;
		[SerializeField]
		private UnityEngine.UI.Image m_yellowBar;
		[SerializeField]
		private EaseType m_easeType;
		[SerializeField]
		private float m_tweenDuration;

		private int m_brokenModuleCount;
		private int m_damagedModuleCount;

		private Ship m_ship;
		public Ship ship { set { m_ship = value; } }
		private int m_totalModules;

		public void Init()
		{
			m_totalModules = m_ship.moduleCount;
			EventManager.Attach<ModuleDestroyedEvent>(OnModuleDestroyed);
			EventManager.Attach<ModuleLostHalfHealth>(OnModuleDamaged);
			m_redBar.fillAmount = 0f; 
			m_yellowBar.fillAmount = 0f; 
		}

		private void OnDestroy()
		{
			EventManager.Detach<ModuleDestroyedEvent>(OnModuleDestroyed);
			EventManager.Detach<ModuleLostHalfHealth>(OnModuleDamaged);
		}

		private void OnModuleDamaged(ModuleLostHalfHealth e)
		{
			// Only modules below half their max health add to the yellow count.
			if (e.module.ship.isMainPlayer && e.module.health < e.module.maxHealth * 0.5f)
			{
				m_damagedModuleCount++;
				float fill = ((float)m_damagedModuleCount / (float)m_totalModules);

				// Tweens from the current fill, so repeated events animate toward each new share.
				HOTween.To(m_yellowBar, m_tweenDuration, "fillAmount", fill, false, m_easeType, 0);
			}
		}

		private void OnModuleDestroyed(ModuleDestroyedEvent e)
		{
			if (e.module.ship.isMainPlayer)
			{
				m_brokenModuleCount++;
				// The fill is the share of all modules: 3 destroyed out of 12 gives 0.25.
				float fill = ((float)m_brokenModuleCount / (float)m_totalModules);

				HOTween.To(m_redBar, m_tweenDuration, "fillAmount", fill, false, m_easeType, 0);
			}
		}
	}
}
