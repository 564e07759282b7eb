/*
 * One square of the blueprint editor grid: it spawns a ShipBuildCell child to draw its module
 * flags, and holds its flat grid index and mod number, whose label updates when the value is set.
 */
using UnityEngine;
using ShipBuilding.Modules;

public class EditorCell : MonoBehaviour {
	private SpriteRenderer m_renderer;
	private ModuleTypes m_cellType;
	[SerializeField] private ShipCell m_shipCellPrefab;
	[SerializeField] private TextMesh m_modNumberText;

	private int m_pos;
	private int m_modNumber;
	private ShipCell m_shipCell;


	void Start()
	{
		ShipBuildCell buildCell = Instantiate(m_shipCellPrefab, this.transform.position+new Vector3(0f,0f,-1f), new Quaternion()) as ShipBuildCell;
		// The child's collider is turned off so the raycasts that pick cells hit only this
		// object's own collider.
		buildCell.gameObject.GetComponent<Collider2D>().enabled=false;
		buildCell.gameObject.transform.parent = this.gameObject.transform;
		buildCell.SetModuleFlags (m_cellType);
		buildCell.ForceRenderersOn ();
		m_shipCell = buildCell;
	}

	void Update()
	{

	}

	public SpriteRenderer spriteRenderer
	{
		get
		{
			if(m_renderer==null)
			{
				m_renderer = gameObject.GetComponent<SpriteRenderer>();
			}
			return m_renderer;
		}
	}

	public ModuleTypes cell
	{
		get
		{
			return m_cellType;
		}
		set
		{
			m_cellType=value;
			// Before Start has spawned the child, the value is only stored; Start then applies it
			// through SetModuleFlags.
			if (m_shipCell) 
			{
				m_shipCell.SetModuleFlags(value);
			}
		}
	}

	public int modNumber
	{
		get
		{
			return m_modNumber;
		}
		set
		{
			m_modNumber=value;
			m_modNumberText.text=m_modNumber.ToString();
		}
	}
	
	public int pos
	{
		get
		{
			return m_pos;
		}
		set
		{
			m_pos=value;
		}
	}
}
