/*
 * Shows one module as a tech tree button in one of three states: unlocked when its name is in the
 * unlock list, available when the player level meets its required level, and locked otherwise.
 * Assigning module applies the matching background sprite, icon tint and lock, unlock and
 * highlight objects. ShowInfo repeats the same checks to choose what the info popup offers. The
 * unlock list is FirstTimeFlow's fakeTechs while its fakeStatistics flag is set, and
 * PlayerData.techUnlocks otherwise.
 */
using Assets.Scripts.UI.Facebook;
using Audio;
using Data;
using ShipBuilding.Modules;
using System.Collections.Generic;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;

namespace UI.TechTree
{
    public class TechTreeButton : MonoBehaviour
    {
        [SerializeField]
        private Button m_button;
        [SerializeField]
        private Image m_lock;
        [SerializeField]
        private Image m_icon;
        [SerializeField]
        private Image m_background;
        [SerializeField]
        private Text m_nameText;
        [SerializeField]
        private Text m_levelText;
        [SerializeField]
        private Text m_costText;
        [SerializeField]
        private Sprite m_techUnlockedBackgroundSprite;
        [SerializeField]
        private Sprite m_techAvailableBackgroundSprite;
        [SerializeField]
        private Sprite m_techLockedBackgroundSprite;
        [SerializeField]
        private Color m_unlockedColor;
        [SerializeField]
        private Color m_lockedColor;
        [SerializeField]
        private Color m_availableColor;
        [SerializeField]
        private GameObject m_ftfHighlight;
        [SerializeField]
        private GameObject m_unlockedHighlight;
        [SerializeField]
        private GameObject m_unlock;
        [SerializeField]
        private Animator m_animator;
        [SerializeField]
        private AudioClip m_unlockClip;


        private Module m_module;
        /// <summary>
        /// Setting null hides the background, lock, icon and all three highlight objects. For a
        /// module, unlocks and player level are read once, when module is assigned.
        /// </summary>
        public Module module
        {
            get
            {
                return m_module;
            }
            set
            {
                m_module = value;

                if(m_module == null)
                {
                    m_unlock.gameObject.SetActive(false);
                    m_unlockedHighlight.gameObject.SetActive(false);
                    m_ftfHighlight.gameObject.SetActive(false);

                    m_background.gameObject.SetActive(false);
                    m_lock.gameObject.SetActive(false);
                    m_icon.gameObject.SetActive(false);
                }
                else
                {
                    // The lock is turned on here and then turned off again below for unlocked and
                    // available modules.
                    m_background.gameObject.SetActive(true);
                    m_lock.gameObject.SetActive(true);
                    m_icon.gameObject.SetActive(true);

                    m_icon.sprite = m_module.icon;

                    List<string> techUnlocks = PlayerData.techUnlocks;
                    if(BehaviourSingleton<FirstTimeFlow>.Instance.fakeStatistics) {
                        techUnlocks = BehaviourSingleton<FirstTimeFlow>.Instance.fakeTechs;
                    }

                    if (techUnlocks.Contains(m_module.name))
                    {
                        m_unlock.gameObject.SetActive(false);
                        m_unlockedHighlight.gameObject.SetActive(true);
                        m_lock.gameObject.SetActive(false);
                        m_icon.color = m_unlockedColor;
                        m_background.sprite = m_techUnlockedBackgroundSprite;
                    }
                    else
                    {
                        m_unlockedHighlight.gameObject.SetActive(false);

                        // Equal levels count as available: required level 5 with player level 5
                        // shows the unlock object, while player level 4 shows the lock.
                        if (m_module.requiredPlayerLevel <= PlayerData.playerLevel)
                        {
                            m_lock.gameObject.SetActive(false);
                            m_unlock.gameObject.SetActive(true);
                            m_background.sprite = m_techAvailableBackgroundSprite;
                            m_icon.color = m_availableColor;
                        }
                        else
                        {
                            m_lock.gameObject.SetActive(true);
                            m_unlock.gameObject.SetActive(false);
                            m_background.sprite = m_techLockedBackgroundSprite;
                            m_icon.color = m_lockedColor;
                        }
                    }

                    // The first-time-flow highlight appears only on the module named Ballistic1x2
                    // while the flow is in its Tech1 state; every other case hides it.
                    if(BehaviourSingleton<FirstTimeFlow>.Instance.GetCurrentState() == FirstTimeFlow.FlowState.Tech1 && m_module.name == "Ballistic1x2")
                    {
                        m_ftfHighlight.gameObject.SetActive(true);
                    }
                    else
                    {
                        m_ftfHighlight.gameObject.SetActive(false);
                    }
                }
            }
        }

        public Button button
        {
            get
            {
                return m_button;
            }
        }

        /// <summary>
        /// Does nothing without a module. Unlocked modules open the popup with no buy callback and
        /// a cost of -1. Locked ones show the cost but get no callback. Only available modules
        /// receive OnBuy.
        /// </summary>
        public void ShowInfo()
        {
            if(m_module != null)
            {
                List<string> techUnlocks = PlayerData.techUnlocks;
                if (BehaviourSingleton<FirstTimeFlow>.Instance.fakeStatistics)
                {
                    techUnlocks = BehaviourSingleton<FirstTimeFlow>.Instance.fakeTechs;
                }

                if (techUnlocks.Contains(m_module.name))
                {
                    PopupManager.Instance.ShowModuleInfo(m_module, null, -1L);
                }
                else
                {
                    if (m_module.requiredPlayerLevel <= PlayerData.playerLevel)
                    {
                        PopupManager.Instance.ShowModuleInfo(m_module, OnBuy, m_module.cost);
                    }
                    else
                    {
                        PopupManager.Instance.ShowModuleInfo(m_module, null, m_module.cost);
                    }
                }

            }
        }

        /// <summary>
        /// Runs when the popup invokes the callback that ShowInfo handed it, passing the current
        /// module to TechTree to unlock.
        /// </summary>
        private void OnBuy()
        {
            TechTree.Instance.Unlock(m_module);
        }

        /// <summary>
        /// A level of 0 or more is written to the level text. -1 or lower hides the text object
        /// instead, and nothing in this class shows it again.
        /// </summary>
        internal void SetLevel(int level)
        {
            if(level > -1)
            {
                m_levelText.text = level.ToString();
            }
            else
            {
                m_levelText.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Plays the unlock clip on the UI audio channel and starts the TechTreeButtonUnlock
        /// animator state.
        /// </summary>
        internal void AnimateUnlock()
        {
            AudioManager.Instance.Play(AudioManager.Channel.UI, m_unlockClip);
            m_animator.Play("TechTreeButtonUnlock");
        }
    }
}
