/*
 * Hides the forfeit button while the first-time flow is at or before its Buy2 state; pressing it
 * forfeits through BattleManager and then disables the button.
 */
using UnityEngine;
using UnityEngine.UI;

public class ForfeitButton : MonoBehaviour 
{	
    void Awake()
    {
        if (BehaviourSingleton<FirstTimeFlow>.Instance.GetCurrentState() <= FirstTimeFlow.FlowState.Buy2)
            this.gameObject.SetActive(false);
    }

	public void Forfeit()
    {
        BehaviourSingleton<BattleManager>.Instance.Forfeit();
        GetComponent<Button>().interactable = false;
    }
}
