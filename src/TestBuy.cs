/*
 * BuyTest asks the Biller singleton to buy the item named test.
 */
using UnityEngine;




public class TestBuy : MonoBehaviour {
	
	public void BuyTest() {
		Biller.Instance.BuyItem("test");
	}
	
}
