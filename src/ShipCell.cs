/*
 * Base class for a ship grid cell. It holds the module type flags that decide which module types
 * fit, the placed module, whether this cell is that module's root, and the cell's grid position
 * and ship side. Subclasses override SetModule, Clear and UpdateGraphics, and both flag setters
 * call UpdateGraphics so visuals follow flag changes. SetShip must come before SetModule, which
 * reads m_ship. GetSaveData writes the position and, for root cells, the module key.
 */
using ShipBuilding.Modules;
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;

public class ShipCell : MonoBehaviour
{
    [EnumFlags]
    [SerializeField]
    protected ModuleTypes m_moduleTypeFlags;

    [SerializeField]
    protected Module m_module;

    /// <summary>
    /// Only the root cell becomes module.cell and writes the module key to save data, so a module
    /// set into several cells is saved once.
    /// </summary>
    private bool m_isRoot;
    private int m_side;

    protected Ship m_ship;

    public bool showHighlight;
    public bool showDim;

    private IntVector2 m_position = new IntVector2();

    //-------------------------------------------------------------------------
    public bool IsEmpty()
    {
        return m_module == null;
    }

    //-------------------------------------------------------------------------
    public void SetShip( Ship ship )
    {
        m_ship = ship;
        // The side is copied at this moment; a later SetSide changes it independently of the ship.
        m_side = ship.side;
    }

    //-------------------------------------------------------------------------
    public int GetSide()
    {
        return m_side;
    }

    //-------------------------------------------------------------------------
    public void SetSide( int side )
    {
        m_side = side;
    }

    //-------------------------------------------------------------------------
    public virtual void SetModule( Module module, bool isRoot = false )
    {
        // The module must not be null: it is dereferenced below.
        m_module = module;

        if( isRoot )
        {
            m_module.cell = this;
        }

        m_isRoot = isRoot;

        m_module.ship = m_ship;
        m_module.transform.parent = transform;

        // The cell's scale is divided out so the module keeps its own size; a cell scaled 2 gives
        // the module a local scale of 0.5. Cells right of the grid's middle are mirrored. For
        // example, with gridSize.x 5 the middle is 2.5, so x = 3 is flipped and x = 2 is not.
        float xMult = 1f / transform.localScale.x;
        float yMult = 1f / transform.localScale.y;
        if( m_position.x > m_ship.gridSize.x / 2f )
        {
            xMult = -xMult;
        }
        m_module.transform.localScale = new Vector3( xMult, yMult, 1 );
    }

    //-------------------------------------------------------------------------
    public Module GetModule()
    {
        return m_module;
    }

    //-------------------------------------------------------------------------
    public virtual void Clear()
    {
        // Only the reference is dropped; the module's parent, cell and ship fields are left as
        // they were.
        m_module = null;
    }

    //-------------------------------------------------------------------------
    public bool CanPlaceType( ModuleTypes types )
    {
        return HasModuleFlag( types );
    }

    //-------------------------------------------------------------------------
    private bool HasModuleFlag( ModuleTypes types )
    {
        // This is true when any bit is shared; a value with no bits always gives false.
        return ( 0 < ( m_moduleTypeFlags & types ) );
    }

    //-------------------------------------------------------------------------
    public void SetModuleFlags( ModuleTypes flags )
    {
        m_moduleTypeFlags = flags;
        UpdateGraphics();
    }

    //-------------------------------------------------------------------------
    public ModuleTypes GetModuleFlags()
    {
        return m_moduleTypeFlags;
    }

    //-------------------------------------------------------------------------
    public void SetModuleFlag( ModuleTypes flag, bool value )
    {
        if( value )
        {
            m_moduleTypeFlags |= flag;
        }
        else
        {
            // Only the given bits are cleared, and the others are kept.
            m_moduleTypeFlags = ( m_moduleTypeFlags & ~flag );
        }
        UpdateGraphics();
    }

    //-------------------------------------------------------------------------
    public IntVector2 GridPosition
    {
        get { return m_position; }
        set { m_position = value; }
    }

    //-------------------------------------------------------------------------
    public bool isDualCell
    {
        // .NET writes a combination of named [Flags] values as a comma-separated list, so a comma
        // means the cell carries more than one named type.
        get { return m_moduleTypeFlags.ToString().Contains( "," ); }
    }

    //-------------------------------------------------------------------------
    public virtual void UpdateGraphics()
    {

    }

    //-------------------------------------------------------------------------
    public Ship ship
    {
        get { return m_ship; }
    }

    //-------------------------------------------------------------------------
    public string GetSaveData()
    {
        // The result looks like {"x":1,"y":2,"module":key}; the "module" entry is omitted unless
        // this is the root cell of a placed module.
        Dictionary<string, object> data = new Dictionary<string, object>();

        data["x"] = m_position.x;
        data["y"] = m_position.y;

        if( m_module != null && m_isRoot )
        {
            data["module"] = m_module.moduleKey;
        }
        return JsonConvert.SerializeObject( data );
    }
}
