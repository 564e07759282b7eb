/*
 * Turns mouse input on the ship grid into module drags, pick-ups and placements. Each frame Update
 * either moves an active drag (HandleDragging) or drops it on release (HandleMouseUp). Otherwise
 * HandleDelayedMouse times a steady hold to lift a module or spawn the last used prefab, and turns
 * a tap into an instant placement. ButtonDrag starts a drag from a module button. The ship
 * property must be set before any drag.
 */
using UnityEngine;
using System.Linq;
using UnityEngine.UI;

namespace UI {
	public class ModuleUIHandler : NonPersistentSingleton<ModuleUIHandler> {
		private Ship m_ship;

		public ShipBuilding.Modules.Module lastModulePrefab {
			get { return m_lastModulePrefab; }
		}

		private ShipBuilding.Modules.Module m_dragModule;
		private ShipBuilding.Modules.Module m_lastModulePrefab;

		private bool m_isDraggingModule;
		private bool m_pickedUp;

		/// <summary>
		/// Returns the first ShipCell among all 2D colliders the ray passes through, or null if
		/// there is none.
		/// </summary>
		private ShipCell RaycastCell(Ray ray) {
			RaycastHit2D[] hits = Physics2D.GetRayIntersectionAll(ray);
			foreach(RaycastHit2D hit in hits) {
				if (hit.collider != null && hit.collider.gameObject.GetComponent<ShipCell>() != null)
					return hit.collider.gameObject.GetComponent<ShipCell>();
			}
			return null;
		}

		private Vector3 m_mouseDownPosition;

		[SerializeField]
		private float m_mouseHoldDownPreTimer;

		[SerializeField]
		private float m_mouseHoldDownTime = 0.5f;
		private float m_mouseDownTimer;
		private bool m_isPanning;
		private bool m_wasDraggingModule;
		[SerializeField]
		private Image m_holdCircleImage;

		[SerializeField]
		private RectTransform m_holdCircleTransform;

		public float buttonDownAmount;

		void Update() {
			HandleCircle();

			// Releasing the button clears all hold timers, so each press starts its hold from
			// zero.
			if (!Input.GetMouseButton(0)) {
				buttonDownAmount = 0;
				m_mouseDownTimer = 0f;
				m_mouseHoldDownPreTimer = 0;
			}
			if (m_isDraggingModule) {
				if (m_dragModule != null) {
					m_dragModule.OnModuleDragged ();
				}

				if (Input.GetMouseButtonUp(0)) {
					HandleMouseUp();
				} else {
					HandleDragging();
				}
			} else {
				if (Input.GetMouseButtonDown(0)) {
					HandleMouseDown();
				}
			}

			HandleDelayedMouse();
		}

		/// <summary>
		/// Anchors the hold circle at the cursor's viewport position and fills it with hold
		/// progress; for example, 0.25 s of a 0.5 s hold gives a fill of 0.5. The circle stays
		/// empty while dragging or panning, without a ship or a visible grid, with the button up,
		/// or when the first-time flow forbids dragging modules out.
		/// </summary>
		void HandleCircle() {
			Vector3 worldPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
			Vector3 viewportPos = Camera.main.WorldToViewportPoint(worldPos);
			m_holdCircleTransform.anchorMax = viewportPos;
			m_holdCircleTransform.anchorMin = viewportPos;

			if (this.m_isDraggingModule || this.m_isPanning) {
				m_holdCircleImage.fillAmount = 0;
			} else {
				if (m_ship == null || !m_ship.isGridVisible || !Input.GetMouseButton (0)) {
					m_holdCircleImage.fillAmount = 0;
				} else {
					float amount = m_mouseDownTimer / m_mouseHoldDownTime;
					if (buttonDownAmount > 0)
						amount = buttonDownAmount;

					m_holdCircleImage.fillAmount = amount;
				}
			}

			if (!FirstTimeFlow.Instance.data.canDragModulesOut)
				m_holdCircleImage.fillAmount = 0;
		}

		private void HandleDelayedMouse() {
			if (Input.GetMouseButton(0) && !m_isDraggingModule) {
				// Moving more than 5 pixels from the press position marks the gesture as a pan.
				// The start position stays fixed, so the timers are reset on every later frame and
				// the hold cannot complete.
				if ((Input.mousePosition - m_mouseDownPosition).magnitude > 5) {
					m_mouseHoldDownPreTimer = 0f;
					m_mouseDownTimer = 0f;
					m_isPanning = true;
				}

				// The hold timer only starts after a 0.2 s pre-delay, so with the default 0.5 s
				// hold a pick-up fires about 0.7 s after pressing.
				m_mouseHoldDownPreTimer += Time.deltaTime;
				if (m_mouseHoldDownPreTimer > 0.2f)
					m_mouseDownTimer += Time.deltaTime;

				ShipCell cell = GetCellFromMouse ();
				//Show a visual proof of holding a module. If there is no module in a cell the circle won't be shown.
				if (cell == null) {
					m_mouseDownTimer = 0;
					m_mouseHoldDownPreTimer = 0;
				}
				if (m_mouseDownTimer > m_mouseHoldDownTime) {
					// Over a UI element nothing is picked up, though the timer keeps running.
					if (MouseOverFix.Instance.isOver)
						return;

					var fData = FirstTimeFlow.Instance.data;
					if (cell && fData.canDragModulesOut) {
						var module = cell.GetModule ();
						if (module != null) {
							m_dragModule = module;
							m_isDraggingModule = true;
							// The layout before the pick-up is what undo restores; the drop adds none.
							m_ship.AddCurrentToUndo();
							m_pickedUp = true;
							// The module leaves the ship as soon as it is lifted, so if the drop
							// then fails it is destroyed and stays out of the layout.
							m_ship.ClearModule (module);
							m_ship.HighlightCells (m_dragModule);
							BuildCamera.Instance.OnModuleDragStart (true);
							Audio.UIAudio.Instance.PlayModuleDragSound();
						}
						else if (m_lastModulePrefab && (cell.GetModuleFlags() > 0)) {
							m_dragModule = Instantiate(m_lastModulePrefab);
							m_dragModule.SetKey (m_lastModulePrefab.name);
							m_isDraggingModule = true;
							m_ship.HighlightCells (m_dragModule);
							BuildCamera.Instance.OnModuleDragStart (true);
						}
					}
				}
			} else if (Input.GetMouseButtonUp(0) && !m_isPanning && !m_wasDraggingModule){
				ShipCell cell = GetCellFromMouse ();
				if (cell != null) {
					if (m_lastModulePrefab && (cell.GetModuleFlags() > 0)) {
						m_dragModule = Instantiate(m_lastModulePrefab);
						m_dragModule.SetKey (m_lastModulePrefab.name);
						m_isDraggingModule = true;
						BuildCamera.Instance.OnModuleDragStart (true);
						HandleMouseUp ();
					}
				}
			}

			// This flag is cleared at the end of each call, so it only blocks the tap branch in
			// the frame where Update has just run HandleMouseUp.
			m_wasDraggingModule = false;
		}

		private ShipCell GetCellFromMouse() {
			Vector3 worldPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
			RaycastHit2D[] hits = Physics2D.RaycastAll(worldPos, Vector2.zero);
			foreach(RaycastHit2D hit in hits) {
				if (hit.collider != null) {
					var cell = hit.collider.gameObject.GetComponent<ShipCell>();
					if (cell != null) {
						return cell;
					}
				}
			}

			return null;
		}

		private void HandleMouseUp() {
			// m_tap is still true when no HandleDragging frame has run since the last press, and
			// in that case the highlight is left as it is.
			if (!m_tap) {
				m_ship.CancelHighlight ();
			}
			BuildCamera.Instance.OnModuleDragEnd ();
			m_isDraggingModule = false;
			m_wasDraggingModule = true;
			bool pickedUp = m_pickedUp;
			m_pickedUp = false;

			if (MouseOverFix.Instance.isOver) {
				Destroy(m_dragModule.gameObject);
				return;
			}

			Vector3 worldPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);

			// The probe point is shifted by half of (size minus one) on each axis; for example, a
			// 3 by 2 module released at (10, 5) looks up the cell at (9, 4.5).
			Vector2 size = m_dragModule.GetSizeVector();
			size.x = (size.x-1)/2;
			size.y = (size.y-1)/2;

			var ray = new Ray(worldPos-(Vector3)size, Vector3.forward*1000);
			var cell = RaycastCell(ray);
			if (cell) {
				IntVector2 cellPos = cell.GridPosition;
				IntVector2 moduleSize = m_dragModule.GetSize();
				Ship.ModulePlacement placement = m_ship.CanPlace(cellPos.x, cellPos.y, moduleSize.x, moduleSize.y,m_dragModule);
				if (placement == Ship.ModulePlacement.Valid) {
					// A lifted module already stored an undo snapshot when it was picked up, so
					// only fresh placements add one here.
					if (!pickedUp)
						m_ship.AddCurrentToUndo();
					m_ship.PlaceModule(cellPos.x, cellPos.y, m_dragModule, true);
				} else if (placement == Ship.ModulePlacement.BlockedByOthers) {
					if (!pickedUp)
						m_ship.AddCurrentToUndo();
					m_ship.ClearModules(cellPos.x, cellPos.y, moduleSize.x, moduleSize.y);
					m_ship.PlaceModule(cellPos.x, cellPos.y, m_dragModule, true);
				} else if (placement == Ship.ModulePlacement.Invalid) {
					Destroy(m_dragModule.gameObject);
				}
			} else {
				Destroy(m_dragModule.gameObject);
			}
		}

		private bool m_tap = true;
		private void HandleDragging() {
			m_tap = false;
			Vector3 worldPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
			Vector2 size = m_dragModule.GetSizeVector();
			size.x = (size.x-1)/2;
			size.y = (size.y-1)/2;

			var ray = new Ray(worldPos-(Vector3)size, Vector3.forward*1000);
			var cell = RaycastCell(ray);
			Vector3 dragModulePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
			if(cell != null) {
				// Over a cell that accepts modules, the drag snaps to that cell's position plus
				// the same offset used to find the cell; otherwise it follows the cursor. The
				// colour shows the placement result: green for valid, yellow for replacing others,
				// red for invalid.
				if (cell.GetModuleFlags () > 0) {
					dragModulePos = cell.transform.position + (Vector3)size;
				}
				Ship.ModulePlacement placement = m_ship.CanPlace (cell.GridPosition.x, cell.GridPosition.y,m_dragModule.GetSize().x,m_dragModule.GetSize().y,m_dragModule);
				if (placement == Ship.ModulePlacement.Valid)
					m_dragModule.SetColor(Color.green);
				else if (placement == Ship.ModulePlacement.BlockedByOthers)
					m_dragModule.SetColor(Color.yellow);
				else if (placement == Ship.ModulePlacement.Invalid)
					m_dragModule.SetColor(Color.red);
			}
			dragModulePos.z = -1;
			m_dragModule.transform.position = dragModulePos;
			BuildCamera.Instance.OnModuleDrag ();
		}

		private void HandleMouseDown() {
			m_tap = true;
			m_isPanning = false;
			m_mouseDownTimer = 0f;
			m_mouseDownPosition=Input.mousePosition;
		}

		public void ButtonDrag(ModuleButton button) {
			var fData = FirstTimeFlow.Instance.data;
			// The first-time flow can restrict dragging to a list of allowed module names or
			// require a tap instead, and either one blocks the drag.
			if (fData.isModuleCategoryForced && !fData.canUseModules.Contains(button.GetModulePrefab().name)) {
				return;
			}

			if (FirstTimeFlow.Instance.ForcedTap)
				return;

			// Remembering the prefab lets later holds and taps on empty cells spawn copies of it.
			m_lastModulePrefab = button.GetModulePrefab();
			m_dragModule = button.GetModuleInstance();
			m_dragModule.SetKey(m_lastModulePrefab.name);
			m_isDraggingModule = true;
			m_ship.HighlightCells (m_dragModule);
			BuildCamera.Instance.OnModuleDragStart(false);
		}

		public bool IsDraggingModule {
			get { return m_isDraggingModule; }
		}

		public Ship ship {
			get { return m_ship; }
			set { m_ship = value; }
		}
	}
}
