/*
 * Reports whether the cursor is over anything the current EventSystem's raycasters hit, casting a
 * fresh pointer event at the mouse position on every read.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class MouseOverFix : NonPersistentSingleton<MouseOverFix> {
	public bool isOver {
		get {
			PointerEventData pointerEventData = new PointerEventData(EventSystem.current);
			pointerEventData.position = Input.mousePosition;
			List<RaycastResult> hits = new List<RaycastResult>();
			EventSystem.current.RaycastAll(pointerEventData, hits);
			return hits.Count > 0;
		}
	}
}
