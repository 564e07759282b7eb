/*
 * Plays the win or lose hide animation state on this object's Animator.
 */
using UnityEngine;

public class BattleDetailElement : MonoBehaviour 
{
	public void HideWin()
	{
		GetComponent<Animator>().Play("BattleDetailBoxWinHide");
	}

	public void HideLose()
	{
		GetComponent<Animator>().Play("BattleDetailBoxLoseHide");
	}
}
