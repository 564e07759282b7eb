/*
 * Applies a serialized sorting order to this object's renderer at start.
 */
using UnityEngine;

public class LayerOrderSetter:MonoBehaviour
{
	[SerializeField]
	private int m_layer;
	
	void Start()
	{
		GetComponent<Renderer>().sortingOrder = m_layer;
	}
}
