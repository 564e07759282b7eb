/*
 * Lists the battles stored in ServerManager.retentionBattles as rows cloned from a template. Each
 * row is colored by win or loss and filled with enemy and player names and ships, and wins also
 * show the soft-currency reward. Rows animate in one after another, and closing the popup empties
 * the stored list.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils;
using System.Collections;

namespace UI.Popup
{
	public class RetentionDetailPopup : Popup 
	{
		[SerializeField]
		private GameObject m_element;
		[SerializeField]
		private ScrollRect m_scrollRect;
		[SerializeField]
		private RectTransform m_container;
		[SerializeField]
		private Color m_winColor;
		[SerializeField]
		private Color m_loseColor;
		[SerializeField]
		private float m_animationDelayStep = 0.4f;

		private void Start()
		{
			// The first row animates after 1 s and each later row m_animationDelayStep after the
			// one before: 1.0, 1.4 and 1.8 s with the default step.
			float delay = 1.0f;
			foreach (RetentionBattleData data in BehaviourSingleton<ServerManager>.Instance.retentionBattles)
			{
				GameObject go = Instantiate(m_element);
				Animator animator = go.GetComponent<Animator>();
				go.transform.SetParent(m_container, false);
				go.GetComponent<Image>().color = data.result ? m_winColor : m_loseColor;
				// Child objects are found by path in the template, so renaming a child breaks
				// these lookups.
				go.transform.FindChild("EnemyName").GetComponent<Text>().text = PlayerData.GetEnemyName();
				go.transform.FindChild("EnemyShip").GetComponent<Text>().text = Localizer.Instance.Convert(BehaviourSingleton<Data.BlueprintDatabase>.Instance.GetBlueprint(data.blueprint).bpName);
				
				go.transform.FindChild("PlayerName").GetComponent<Text>().text = PlayerData.nickname;
				go.transform.FindChild("PlayerShip").GetComponent<Text>().text = Localizer.Instance.Convert(NonPersistentSingleton<ShipyardUI>.Instance.GetShip(data.slot).GetName());
				
				if (data.result)
				{
					StartCoroutine(AnimateElement(animator, "BattleDetailBoxWin", delay));
					go.transform.FindChild("Win/SoftGain").GetComponent<Text>().text = data.rewardMoney.ToString();
				}
				else
					StartCoroutine(AnimateElement(animator, "BattleDetailBoxLose", delay));				
				
				delay += m_animationDelayStep;
			}
			
			// A normalized y of 1 scrolls the list to its top.
			m_scrollRect.normalizedPosition = new Vector2(0f, 1f);

			// The template is destroyed only after every row has been cloned from it.
			Destroy(m_element);
		}

		public override void Close()
		{
			base.Close();
			// The stored battles are emptied so that a later popup does not list the same battles
			// again.
			BehaviourSingleton<ServerManager>.Instance.retentionBattles.Clear();
		}

		private IEnumerator AnimateElement(Animator animator, string animation, float delay)
		{
			yield return new WaitForSeconds(delay);
			// Plays the base state, then the result state, in the same frame.
			animator.Play("BattleDetailBox");
			animator.Play(animation);
		}
	}
}
