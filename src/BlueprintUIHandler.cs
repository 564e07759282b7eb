/*
 * Provides a grid editor for a ship blueprint: one EditorCell object is spawned per grid slot, and
 * mouse and keyboard input write module flags and mod numbers into the blueprint's flat grid and
 * modGrid arrays, both indexed x + width*y. Keys 1 to 5 pick the flags to paint, a left click on a
 * cell paints them, a right click clears a cell, and Space cycles a cell's mod. After each
 * left-click paint, CheckBuffer adds an empty row or column on any side a filled cell touches and
 * then rebuilds every cell object. TrimShip cuts the grid back to the filled area when the
 * application quits.
 */
using UnityEngine;
using System;
using Data;
using System.Collections.Generic;

public class BlueprintUIHandler : MonoBehaviour {
	[SerializeField] private Data.Blueprint m_editGrid;
	[SerializeField] private EditorCell m_emptyShell;

	private Camera m_camera;
	private bool m_dragging;
	private Vector3 m_previousMousePosition = new Vector3 ();
	private List<EditorCell> m_cells = new List<EditorCell>();
	/// <summary>
	/// Flags written by a left click; None makes a left click erase the cell.
	/// </summary>
	private ModuleTypes m_selectedFlags;
	/// <summary>
	/// Number of non-empty cells, recounted by RecreateEverything and adjusted on each paint or
	/// clear; shown as Size in OnGUI.
	/// </summary>
	private int m_count;

	// Use this for initialization
	void Start () {
		m_camera = Camera.main;
		// CheckBuffer rebuilds the cells only when it grows the grid, so the RecreateEverything
		// call after it makes sure the cell objects exist either way.
		CheckBuffer ();
		RecreateEverything ();
	}

	// Update is called once per frame
	void Update () {
		UpdateToggles ();
        if (Input.GetAxis("Mouse ScrollWheel") != 0)
        {
            // Scrolling up gives a positive axis value, which shrinks the orthographic size and so
            // zooms in.
            m_camera.orthographicSize -= Input.GetAxis("Mouse ScrollWheel") * Time.deltaTime * 150;
        }
		else if (Input.GetMouseButtonDown (0)) {
			m_previousMousePosition = Input.mousePosition;
			RaycastHit2D CheckCell = Physics2D.Raycast(m_camera.ScreenToWorldPoint(m_previousMousePosition), Vector2.zero);
			EditorCell Cell;
			if (CheckCell.collider != null) {
				Cell = (EditorCell)CheckCell.collider.GetComponent ("EditorCell");
				// The count changes only when a cell goes from empty to filled (+1) or filled to
				// empty (-1); replacing one set of flags with another leaves it alone.
				ModuleTypes previousFlags = m_editGrid.grid [Cell.pos];
				if (previousFlags == 0 && m_selectedFlags > 0) 
				{
					m_count += 1;
				}
				else if (previousFlags > 0 && m_selectedFlags == 0) 
				{
					m_count -= 1;
				}

				Cell.cell = m_selectedFlags;
				m_editGrid.grid [Cell.pos] = Cell.cell;
				// This runs after the grid write because it reads the grid to find the filled
				// area, and it may destroy and recreate every cell object, so Cell must not be
				// used after it.
				CheckBuffer ();
			}
			else
			{
				// Dragging starts only when the press misses every cell, so painting never also
				// pans the camera.
				m_dragging = true;
			}
		} else if(Input.GetMouseButtonDown(1))
		{
			RaycastHit2D CheckCell = Physics2D.Raycast(m_camera.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
			EditorCell Cell;
			if (CheckCell.collider != null) {
				Cell = (EditorCell)CheckCell.collider.GetComponent("EditorCell");
				// The count is lowered only if the cell held flags, so clearing an empty cell
				// leaves it unchanged.
				if (Cell.cell > 0) 
				{
					m_count -= 1;
				}

				Cell.cell = 0;
				m_editGrid.grid[Cell.pos] = Cell.cell;
			}
		}
		else if (Input.GetMouseButton(0) && m_dragging) 
		{
			Vector3 Delta = m_previousMousePosition-Input.mousePosition;
			// Delta is previous minus current, so moving the mouse right moves the camera left and
			// the grid follows the cursor; 0.02 scales pixels to world units.
			m_camera.transform.position = m_camera.transform.position + (Delta * 0.02f);
			m_previousMousePosition = Input.mousePosition;
		}
		else if(Input.GetMouseButtonUp(0))
		{
			m_dragging=false;
		}
	}

	/// <summary>
	/// Each number key toggles its selection: pressing it while that selection is already active
	/// resets to None.
	/// </summary>
	public void UpdateToggles()
	{
		if (Input.GetKeyDown (KeyCode.Alpha1)) {
			if(m_selectedFlags==ModuleTypes.Internal)
			{
				m_selectedFlags=ModuleTypes.None;
			}
			else
			{
				m_selectedFlags=ModuleTypes.Internal;
			}

		}
		if (Input.GetKeyDown (KeyCode.Alpha2)) {
			if(m_selectedFlags==ModuleTypes.External)
			{
				m_selectedFlags=ModuleTypes.None;
			}
			else
			{
				m_selectedFlags=ModuleTypes.External;
			}
		}
		if (Input.GetKeyDown (KeyCode.Alpha3)) {
			if(m_selectedFlags==ModuleTypes.Engine)
			{
				m_selectedFlags=ModuleTypes.None;
			}
			else
			{
				m_selectedFlags=ModuleTypes.Engine;
			}
		}
		if (Input.GetKeyDown (KeyCode.Alpha4)) {

			// Keys 4 and 5 select combined flags, External|Internal and Internal|Engine, which the
			// equality test matches only when exactly that pair is selected.
			ModuleTypes modType = ModuleTypes.External;
			modType = modType | ModuleTypes.Internal;

			if(m_selectedFlags==modType)
			{
				m_selectedFlags=ModuleTypes.None;
			}
			else 
			{
				m_selectedFlags = modType;
			}

		}
		if (Input.GetKeyDown (KeyCode.Alpha5)) {
			
			ModuleTypes modType = ModuleTypes.Internal;
			modType = modType | ModuleTypes.Engine;
			
			if(m_selectedFlags==modType)
			{
				m_selectedFlags=ModuleTypes.None;
			}
			else 
			{
				m_selectedFlags = modType;
			}
			
		}

		if (Input.GetKeyDown (KeyCode.Space))
		{
			RaycastHit2D CheckCell = Physics2D.Raycast(m_camera.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
			EditorCell Cell;
			if (CheckCell.collider != null) {
				Cell = (EditorCell)CheckCell.collider.GetComponent("EditorCell");
				Cell.modNumber++;
				// The mod number cycles 0..mods.Count, then back to 0; with 2 mods the cycle is 0,
				// 1, 2, 0.
				if(Cell.modNumber>m_editGrid.mods.Count)
				{
					Cell.modNumber=0;
				}
				if(Cell.modNumber>0)
				{
					// modGrid stores mod n as the bit 2^(n-1): mod 3 is stored as 4, and 0 means
					// no mod; RecreateEverything decodes it again.
					m_editGrid.modGrid[Cell.pos]=Mathf.FloorToInt(Mathf.Pow(2,Cell.modNumber-1));
				}
				else
				{
					m_editGrid.modGrid[Cell.pos]=0;
				}
			}
		}
	}

	/// <summary>
	/// Shrinks grid and modGrid to the bounding box of the non-empty cells, moving the cell at
	/// (xmin, ymin) to (0, 0).
	/// </summary>
	public void TrimShip()
	{
		// xmin and ymin start high and xmax and ymax start at 0, so a single filled cell sets all
		// four.
		int xmin = 99999;
		int xmax = 0;
		int ymin = 99999;
		int ymax = 0;
		for (int arraycount = 0; arraycount<m_editGrid.width; arraycount++) 
		{
			for (int yarraycount=0; yarraycount<m_editGrid.height; yarraycount++) 
			{
				ModuleTypes existingcell = m_editGrid.grid[arraycount+(m_editGrid.width)*yarraycount];
				if (existingcell > 0) 
				{
					if (arraycount>xmax)
						xmax=arraycount;
					if (yarraycount>ymax)
						ymax = yarraycount;
					if (arraycount<xmin)
						xmin = arraycount;
					if (yarraycount<ymin)
						ymin = yarraycount;
				}
			}
		}
		// With no filled cell there is no box to trim to, so the grid is kept as it is.
		if (xmax < xmin)
			return;
		ModuleTypes[] oldGrid = m_editGrid.grid;
		int[] oldModGrid = m_editGrid.modGrid;
		int oldHeight = m_editGrid.height;
		int oldWidth = m_editGrid.width;
		// This reduces to xmax - xmin + 1: filled columns 2 to 4 give a width of 3.
		int newwidth = m_editGrid.width - xmin - (m_editGrid.width) + xmax + 1;
		int newheight = m_editGrid.height  - ymin - (m_editGrid.height)  + ymax + 1;
		m_editGrid.grid = new ModuleTypes[newwidth*newheight];
		m_editGrid.modGrid = new int[newwidth*newheight];
		m_editGrid.width = newwidth;
		m_editGrid.height = newheight;
		// The bounds checks stop the copy at xmax and ymax, so only cells inside the box are
		// moved.
		for (int yarraycount=ymin; yarraycount<oldHeight; yarraycount++) 
		{
			if(yarraycount<newheight+ymin)
			{
				for (int arraycount = xmin; arraycount < oldWidth; arraycount++) 
				{
					if(arraycount<newwidth+xmin)
					{
						int moveToX = arraycount-xmin;
						int moveToY = yarraycount-ymin;
						m_editGrid.grid[moveToX+(moveToY)*newwidth] = oldGrid[arraycount+(yarraycount)*oldWidth];
						m_editGrid.modGrid[moveToX+(moveToY)*newwidth] = oldModGrid[arraycount+(yarraycount)*oldWidth];
					}
				}
			}
		}
	}

	/// <summary>
	/// Makes sure a filled cell never sits on the grid's edge, growing the grid by one on each
	/// touched side. On an empty grid xmin and ymin stay at 99999, so no left or top growth
	/// happens.
	/// </summary>
	public void CheckBuffer()
	{
		int xmin = 99999;
		int xmax = 0;
		int ymin = 99999;
		int ymax = 0;
		for (int arraycount = 0; arraycount<m_editGrid.width; arraycount++) 
		{
			for (int yarraycount=0; yarraycount<m_editGrid.height; yarraycount++) 
			{
				ModuleTypes existingcell = m_editGrid.grid[arraycount+(m_editGrid.width)*yarraycount];
				if (existingcell > 0) 
				{
					if (arraycount>xmax)
						xmax=arraycount;
					if (yarraycount>ymax)
						ymax = yarraycount;
					if (arraycount<xmin)
						xmin = arraycount;
					if (yarraycount<ymin)
						ymin = yarraycount;
				}
			}
		}

		int newwidth = m_editGrid.width;
		int newheight = m_editGrid.height;

		bool addtox = false;
		bool addtoy = false;

		// Done before the old arrays are captured, so modGrid matches grid in length for the copy
		// below; its old values are dropped.
		if (m_editGrid.modGrid.Length != m_editGrid.grid.Length)
			m_editGrid.modGrid = new int[newwidth * newheight];

		// A filled cell on the right or top edge needs a new column or row only at the far end, so
		// existing indices keep their x and y.
		if (xmax == (m_editGrid.width - 1))
			newwidth += 1;
		if (ymax == (m_editGrid.height - 1))
			newheight += 1;
		// A filled cell on the left or bottom edge needs a new column or row at index 0, so every
		// old cell moves up by one there.
		if (xmin == 0)
		{
			newwidth += 1;
			addtox=true;
		}
		if (ymin == 0)
		{
			newheight += 1;
			addtoy=true;
		}

		if (newwidth > m_editGrid.width || newheight > m_editGrid.height) {
			ModuleTypes[] oldGrid = m_editGrid.grid;
			int[] oldModGrid = m_editGrid.modGrid;
			int oldWidth = m_editGrid.width;
			int oldHeight = m_editGrid.height;
			m_editGrid.width = newwidth;
			m_editGrid.height = newheight;
			m_editGrid.grid = new ModuleTypes[newwidth*newheight];
			m_editGrid.modGrid = new int[newwidth*newheight];
			for (int yarraycount=0; yarraycount<oldHeight; yarraycount++) 
			{
				if(yarraycount<newheight)
				{
					for (int arraycount = 0; arraycount < oldWidth; arraycount++) 
					{
						if(arraycount<newwidth)
						{
							
							// Example: with addtox set, the old cell at (0, 2) lands at (1, 2) in
							// the wider grid.
							int moveToX = arraycount;
							int moveToY = yarraycount;
							if(addtoy)
								moveToY += 1;
							if(addtox)
								moveToX += 1;
							m_editGrid.grid[moveToX+(moveToY)*newwidth] = oldGrid[arraycount+(yarraycount)*oldWidth];
							m_editGrid.modGrid[moveToX+(moveToY)*newwidth] = oldModGrid[arraycount+(yarraycount)*oldWidth];
						}
					}
				}
			}
			// The cell objects carry old indices and positions, so they are all rebuilt after a
			// resize.
			RecreateEverything();
		}
	}

	void OnApplicationQuit()//Trimming the shipdata automatically when the app is closed.
	{
		TrimShip ();
	}

	/// <summary>
	/// Destroys every spawned cell and spawns one per grid slot, 1.3 units apart, copying flags and
	/// mod numbers from the blueprint and recounting filled cells.
	/// </summary>
	public void RecreateEverything()
	{
		m_count = 0;
		for (int cleanup = 0; cleanup< m_cells.Count; cleanup++) 
		{
			Destroy(m_cells[cleanup].gameObject);
		}
		m_cells.Clear ();

		float delta = 1.3f; //The distance between the cells
		for (int x=0;x<m_editGrid.width;x++) {
			for(int y=0; y< m_editGrid.height; y++)
			{
				EditorCell editCell = Instantiate(m_emptyShell, new Vector3(x*delta,y*delta,0f), new Quaternion());
				ModuleTypes currentFlag = m_editGrid.grid[x+m_editGrid.width*y];
				int currentMod = m_editGrid.modGrid[x+m_editGrid.width*y];
				DebugWrapper.Log("mod"+currentMod);
				editCell.cell=currentFlag;
				// Decodes the stored bit back to a mod number: 4 gives floor(log2 4) + 1 = 3; 0 is
				// handled apart because its log is not finite.
				int modValue = Mathf.FloorToInt(Mathf.Log(currentMod,2));
				editCell.modNumber=currentMod==0?0:modValue+1;
				//Stores instantiated prefabs, I *should* need these to perform operations on the existing grid, otherwise I'll have to go through *all* of the existing shells on every update.
				editCell.pos=x+m_editGrid.width*y;
				m_cells.Add(editCell);
				if(currentFlag>0)
				{
					m_count+=1;
				}
			}
		}
	}

	/// <summary>
	/// Draws the key legend across the top, the current selection below it, and the filled-cell
	/// count at a fixed pixel offset.
	/// </summary>
	void OnGUI () {
		GUI.Box(new Rect(0f,0f,Screen.width,Screen.height*0.07f),"1 = " + ModuleTypes.Internal.ToString() + " 2 = " + ModuleTypes.External.ToString() + " 3 = " + ModuleTypes.Engine.ToString() + " 4 = " + ModuleTypes.Internal.ToString()+"/"+ModuleTypes.External.ToString() + " 5 = " + ModuleTypes.Internal.ToString()+"/"+ModuleTypes.Engine.ToString() );
		GUI.Box(new Rect(0f,Screen.height*0.07f,130f,50f),"Selected:\r\n "+m_selectedFlags.ToString());
		GUI.Box(new Rect(0f,260f,130f,50f),"Size: "+m_count);
	}
}
