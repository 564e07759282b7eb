using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Data;

namespace UI
{
    /// <summary>
    /// The FFA battle screen: once the server's result is in, shows each fleet of the fight (the
    /// player's first) with its destroyed ships, and the rewards, which it hands to the player.
    /// </summary>
    public class FFABattleView : MonoBehaviour
    {
        [SerializeField] List<FFAFleetView> m_fleetViews;
        [SerializeField] List<Text> m_nicknameTexts;
        [SerializeField] Text m_xpRewardText;
        [SerializeField] Text m_hardRewardText;

        bool m_shown;

        void OnEnable()
        {
            m_shown = false;
            for (int i = 0; i < m_fleetViews.Count; i++)
            {
                m_fleetViews[i].Clear();
                m_nicknameTexts[i].text = "";
            }
            m_xpRewardText.text = "";
            m_hardRewardText.text = "";
        }

        void Update()
        {
            if (m_shown || !ServerManager.Instance.ffaBattleResultsReceived)
                return;
            m_shown = true;

            var result = ServerManager.Instance.ffaBattleResultData;
            for (int i = 0; i < result.replay.Count && i < m_fleetViews.Count; i++)
            {
                var ships = result.replay[i].ships;
                m_nicknameTexts[i].text = result.replay[i].nickname;
                for (int slot = 0; slot < ships.Count; slot++)
                {
                    m_fleetViews[i].SetSlotIcon(slot, BlueprintDatabase.Instance.GetBlueprint(ships[slot].ship).icon);
                    if (!ships[slot].alive)
                        m_fleetViews[i].ShowDestroyedIcon(slot);
                }
            }
            m_xpRewardText.text = TextNumberDotDivider.Convert(result.xpReward.ToString());
            m_hardRewardText.text = TextNumberDotDivider.Convert(result.hardReward.ToString());

            // The server has booked the rewards; the player's own numbers follow.
            PlayerData.AddExperience(result.xpReward);
            PlayerData.hardCurrency += result.hardReward;
        }
    }
}
