/*
 * FromJson reads a BlueprintData object from JSON, copies its fields onto a new Blueprint and
 * turns the row strings into two flat arrays of width times height cells. Each cell is at index x
 * + y * width, with y = 0 the bottom row. ToJson runs the same mapping backwards, so the two must
 * change together. grid holds the module types each cell accepts, and modGrid holds a bit mask
 * naming the mod that adds the cell, or 0 for a base cell. engineGlowPositions,
 * BuildCollisionPointList and GetMinSize index both arrays directly and rely on each having
 * exactly width * height entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;

namespace Data
{
    /// <summary>
    /// A ship hull: its cell grid (which module types each cell takes), the mods that add cells,
    /// prices, rewards and movement. Stored as JSON (Resources/Blueprints/*.json); the grid and the
    /// mod grid are written as rows of characters, the top row (highest y) first.
    /// Cell characters: '.' none, I Internal, X External, E Engine, B Internal+External,
    /// N Internal+Engine, Y External+Engine, A all three. Mod grid: '.' or the mod number 1..9.
    /// </summary>
    public class Blueprint : ScriptableObject
    {
        /// <summary>
        /// StringEnumConverter writes the value's name to JSON, so renaming a value breaks every
        /// file that uses it; BattleData leaves Hidden blueprints out of level unlocks, and
        /// BlueprintDatabase gives them no category name.
        /// </summary>
        public enum ShipCategory
        {
            Hidden,
            Light,
            Medium,
            Heavy
        }

        [Serializable]
        public class Mod
        {
            public string id;
            public string name;
            public string spriteName;
            public float spriteX;
            public float spriteY;
            public int hardCost;
        }

        /// <summary>
        /// Field names here are the JSON keys that FromJson and ToJson read and write; a key
        /// missing from a file keeps the default given here.
        /// </summary>
        private class BlueprintData
        {
            public string name;
            public string bpName;
            public string bpDescription;
            [JsonConverter(typeof(StringEnumConverter))]
            public ShipCategory category;
            public int size;
            public int tier;
            public int requiredLevel;
            public int cost;
            public int hardCost;
            public int repairCost;
            public int repairTime;
            public int durability;
            public int xpReward;
            public int softReward;
            public float hardReward;
            public int rerollCost;
            public float sellChance;
            public int ffaPriceExtra;
            public string supportShip;
            public int supportShipCount;
            public float baseMovementSpeed;
            public float baseTurnSpeed;
            public float engineGlowScale = 1f;
            /// <summary>
            /// FromJson reads three entries here and two from moduleOffsetFix, so a file must give
            /// arrays at least that long.
            /// </summary>
            public float[] shipGraphicOffset = new float[3];
            public int[] moduleOffsetFix = new int[2];
            public string[] grid;
            public string[] modGrid;
            public List<Mod> mods = new List<Mod>();
        }

        /// <summary>
        /// Parallel to s_cellTypes: a character's index here is the index of its module types
        /// there, so 'B' at index 4 gives Internal | External. Both arrays must stay in the same
        /// order, and each combination appears once so that ToJson's reverse search finds a single
        /// character.
        /// </summary>
        private const string CELL_CHARS = ".IXEBNYA";
        private static readonly ModuleTypes[] s_cellTypes =
        {
            ModuleTypes.None,
            ModuleTypes.Internal,
            ModuleTypes.External,
            ModuleTypes.Engine,
            ModuleTypes.Internal | ModuleTypes.External,
            ModuleTypes.Internal | ModuleTypes.Engine,
            ModuleTypes.External | ModuleTypes.Engine,
            ModuleTypes.Internal | ModuleTypes.External | ModuleTypes.Engine
        };

        public string bpName;
        public string bpDescription;
        public ShipCategory category;
        public Sprite icon;
        public int size;
        public int tier;
        public int requiredLevel;
        public int cost;
        public int hardCost;
        public int repairCost;
        public int repairTime;
        public int durability;
        public int xpReward;
        public int softReward;
        public float hardReward;
        public int rerollCost;
        public float sellChance;
        public int ffaPriceExtra;
        public string supportShipName;
        public int supportShipCount;
        public float baseMovementSpeed;
        public float baseTurnSpeed;
        public float engineGlowScale = 1f;
        public Vector3 shipGraphicOffset;
        public AudioClip engineLoopAudioClip;
        public int width;
        public int height;
        public ModuleTypes[] grid = new ModuleTypes[0];
        /// <summary>
        /// A cell added by mod 3 holds 4 (1 &lt;&lt; 2), and a base cell holds 0.
        /// </summary>
        public int[] modGrid = new int[0];
        public List<Mod> mods = new List<Mod>();

        private IntVector2 m_moduleOffsetFix = new IntVector2(0, 0);

        /// <summary>
        /// The blueprint of the ship that escorts this one, or null.
        /// </summary>
        public Blueprint supportShip
        {
            get
            {
                // Looked up on every read rather than cached; a name the database lacks gives null
                // and its warning.
                if (string.IsNullOrEmpty(supportShipName) || BehaviourSingleton<BlueprintDatabase>.Instance == null)
                {
                    return null;
                }
                return BehaviourSingleton<BlueprintDatabase>.Instance.GetBlueprint(supportShipName);
            }
        }

        /// <summary>
        /// Jet positions in ship-local units (the grid centred on the ship): the back edge of every
        /// base engine cell with no cell behind it.
        /// </summary>
        public IEnumerable<Vector2> engineGlowPositions
        {
            get
            {
                for (int x = 0; x < width; x++)
                {
                    for (int y = 0; y < height; y++)
                    {
                        int i = x + y * width;
                        // Behind means the next lower row: i - width is the cell at y - 1. The y
                        // == 0 test comes first, so that index is never negative. A mod cell there
                        // still blocks, since only its grid entry is tested.
                        bool open = y == 0 || grid[i - width] == 0;
                        if (modGrid[i] == 0 && (grid[i] & ModuleTypes.Engine) != 0 && open)
                        {
                            // x sits at the cell's centre and y at its lower edge, both shifted by
                            // half the grid: with width 4 and height 3, an engine at (1, 0) gives
                            // (-0.5, -1.5).
                            yield return new Vector2(x + 0.5f - width / 2f, y - height / 2f);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mod prices from the server config, matched by mod id (or name).
        /// </summary>
        public void ApplyModData(List<ModData> modData)
        {
            // Each entry updates the first mod whose id or name equals it; entries with no match
            // are ignored, and mods without an entry keep their price.
            foreach (ModData data in modData)
            {
                Mod mod = mods.Find(m => m.id == data.name || m.name == data.name);
                if (mod != null)
                {
                    mod.hardCost = data.hardPrice;
                }
            }
        }

        /// <summary>
        /// The convex hull of every cell (mod cells included), counter-clockwise, in grid units
        /// with the origin at the bottom-left corner.
        /// </summary>
        public List<Vector2> BuildCollisionPointList()
        {
            List<Vector2> corners = new List<Vector2>();
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    // Each occupied cell adds its four corners; Distinct below merges the corners
                    // that neighbouring cells share.
                    if (grid[x + y * width] != 0)
                    {
                        corners.Add(new Vector2(x, y));
                        corners.Add(new Vector2(x + 1, y));
                        corners.Add(new Vector2(x, y + 1));
                        corners.Add(new Vector2(x + 1, y + 1));
                    }
                }
            }
            // The monotone chain needs the points sorted by x, then y. A blueprint with no cells
            // gives an empty list, which is returned as is, while a single cell already gives four
            // points.
            List<Vector2> points = corners.Distinct().OrderBy(p => p.x).ThenBy(p => p.y).ToList();
            if (points.Count < 3)
            {
                return points;
            }
            List<Vector2> hull = new List<Vector2>();
            // Pass 0 builds the lower hull left to right; pass 1 runs over the reversed points for
            // the upper hull, and start keeps it from popping points of the lower hull. For one
            // cell, pass 0 keeps (0,0), (1,0) and pass 1 adds (1,1), (0,1).
            for (int pass = 0; pass < 2; pass++)
            {
                int start = hull.Count;
                foreach (Vector2 p in points)
                {
                    // A zero or negative cross product is a clockwise turn or a straight line, so
                    // corners lying along a straight edge are dropped as well.
                    while (hull.Count >= start + 2 && Cross(hull[hull.Count - 2], hull[hull.Count - 1], p) <= 0f)
                    {
                        hull.RemoveAt(hull.Count - 1);
                    }
                    hull.Add(p);
                }
                // The last point of each pass is the first point of the other, so it is removed to
                // avoid listing it twice.
                hull.RemoveAt(hull.Count - 1);
                points.Reverse();
            }
            return hull;
        }

        /// <summary>
        /// The cell offset added to modules of saves made before version 1.1.0.
        /// </summary>
        public IntVector2 GetModuleOffsetFix()
        {
            return new IntVector2(m_moduleOffsetFix.x, m_moduleOffsetFix.y);
        }

        /// <summary>
        /// Width and height of the bounding box of the base cells (mod cells left out).
        /// </summary>
        public IntVector2 GetMinSize()
        {
            // The minimums start at the far edge and the maximums at -1, so xMax < 0 afterwards
            // means no base cell was found and the size is (0, 0). Base cells spanning x 1..2 on
            // row 0 alone give (2, 1).
            int xMin = width, yMin = height, xMax = -1, yMax = -1;
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    int i = x + y * width;
                    if (grid[i] != 0 && modGrid[i] == 0)
                    {
                        xMin = Math.Min(xMin, x);
                        xMax = Math.Max(xMax, x);
                        yMin = Math.Min(yMin, y);
                        yMax = Math.Max(yMax, y);
                    }
                }
            }
            return xMax < 0 ? new IntVector2(0, 0) : new IntVector2(xMax - xMin + 1, yMax - yMin + 1);
        }

        public static Blueprint FromJson(string json)
        {
            BlueprintData data = JsonConvert.DeserializeObject<BlueprintData>(json);
            // A ScriptableObject is made with CreateInstance rather than a constructor.
            Blueprint bp = CreateInstance<Blueprint>();
            // This sets the Unity object name; BlueprintDatabase keys blueprints on it, and the
            // icon below is loaded by it.
            bp.name = data.name;
            bp.bpName = data.bpName;
            bp.bpDescription = data.bpDescription;
            bp.category = data.category;
            bp.size = data.size;
            bp.tier = data.tier;
            bp.requiredLevel = data.requiredLevel;
            bp.cost = data.cost;
            bp.hardCost = data.hardCost;
            bp.repairCost = data.repairCost;
            bp.repairTime = data.repairTime;
            bp.durability = data.durability;
            bp.xpReward = data.xpReward;
            bp.softReward = data.softReward;
            bp.hardReward = data.hardReward;
            bp.rerollCost = data.rerollCost;
            bp.sellChance = data.sellChance;
            bp.ffaPriceExtra = data.ffaPriceExtra;
            bp.supportShipName = data.supportShip;
            bp.supportShipCount = data.supportShipCount;
            bp.baseMovementSpeed = data.baseMovementSpeed;
            bp.baseTurnSpeed = data.baseTurnSpeed;
            bp.engineGlowScale = data.engineGlowScale;
            bp.shipGraphicOffset = new Vector3(data.shipGraphicOffset[0], data.shipGraphicOffset[1], data.shipGraphicOffset[2]);
            bp.m_moduleOffsetFix = new IntVector2(data.moduleOffsetFix[0], data.moduleOffsetFix[1]);
            // The parsed list is used as is, and ToJson hands back this same list.
            bp.mods = data.mods;
            bp.icon = Resources.Load<Sprite>("ShipIcons/" + data.name);

            bp.height = data.grid.Length;
            bp.width = bp.height > 0 ? data.grid[0].Length : 0;
            // A null or shorter modGrid fails here, before any array is made.
            if (data.modGrid == null || data.modGrid.Length != bp.height)
            {
                throw new FormatException("Blueprint " + data.name + ": grid and modGrid need the same number of rows");
            }
            bp.grid = new ModuleTypes[bp.width * bp.height];
            bp.modGrid = new int[bp.width * bp.height];
            for (int row = 0; row < bp.height; row++)
            {
                // Rows come top first, so with height 3, row 0 fills y = 2 and row 2 fills y = 0.
                int y = bp.height - 1 - row;
                if (data.grid[row].Length != bp.width || data.modGrid[row].Length != bp.width)
                {
                    throw new FormatException("Blueprint " + data.name + ": row " + row + " is not " + bp.width + " cells wide");
                }
                for (int x = 0; x < bp.width; x++)
                {
                    // Any character outside CELL_CHARS, a space included, is rejected.
                    int type = CELL_CHARS.IndexOf(data.grid[row][x]);
                    if (type < 0)
                    {
                        throw new FormatException("Blueprint " + data.name + ": unknown cell '" + data.grid[row][x] + "'");
                    }
                    char mod = data.modGrid[row][x];
                    bp.grid[x + y * bp.width] = s_cellTypes[type];
                    // A digit n from 1 to 9 becomes bit n - 1, so '3' gives 4; any other
                    // character, including '0' or a letter, means no mod, without an error.
                    bp.modGrid[x + y * bp.width] = mod >= '1' && mod <= '9' ? 1 << (mod - '1') : 0;
                }
            }
            return bp;
        }

        /// <summary>
        /// This blueprint in the format FromJson reads (what the blueprint editor hands back).
        /// </summary>
        public string ToJson()
        {
            BlueprintData data = new BlueprintData
            {
                name = name, bpName = bpName, bpDescription = bpDescription, category = category, size = size,
                tier = tier, requiredLevel = requiredLevel, cost = cost, hardCost = hardCost,
                repairCost = repairCost, repairTime = repairTime, durability = durability, xpReward = xpReward,
                softReward = softReward, hardReward = hardReward, rerollCost = rerollCost, sellChance = sellChance,
                ffaPriceExtra = ffaPriceExtra, supportShip = supportShipName, supportShipCount = supportShipCount,
                baseMovementSpeed = baseMovementSpeed, baseTurnSpeed = baseTurnSpeed, engineGlowScale = engineGlowScale,
                shipGraphicOffset = new[] { shipGraphicOffset.x, shipGraphicOffset.y, shipGraphicOffset.z },
                moduleOffsetFix = new[] { m_moduleOffsetFix.x, m_moduleOffsetFix.y },
                grid = new string[height], modGrid = new string[height], mods = mods
            };
            for (int row = 0; row < height; row++)
            {
                int y = height - 1 - row;
                char[] cells = new char[width];
                char[] modCells = new char[width];
                for (int x = 0; x < width; x++)
                {
                    // Array.IndexOf compares enum values, so a flag combination missing from
                    // s_cellTypes has no character and throws.
                    int type = Array.IndexOf(s_cellTypes, grid[x + y * width]);
                    if (type < 0)
                    {
                        throw new FormatException("Blueprint " + name + ": cell type " + grid[x + y * width] + " has no character");
                    }
                    cells[x] = CELL_CHARS[type];
                    modCells[x] = ModChar(modGrid[x + y * width]);
                }
                data.grid[row] = new string(cells);
                data.modGrid[row] = new string(modCells);
            }
            return JsonConvert.SerializeObject(data, Formatting.Indented);
        }

        /// <summary>
        /// The inverse of the mod decoding in FromJson: mask 4 gives '3' and 0 gives '.'. A mask
        /// with several bits set, such as 3, or a bit beyond 1 &lt;&lt; 8 throws.
        /// </summary>
        private char ModChar(int mask)
        {
            for (int n = 0; n < 9; n++)
            {
                if (mask == 1 << n)
                {
                    return (char)('1' + n);
                }
            }
            if (mask != 0)
            {
                throw new FormatException("Blueprint " + name + ": mod mask " + mask + " is not a single mod");
            }
            return '.';
        }

        /// <summary>
        /// The z component of (a - o) × (b - o): positive when o, a, b turn counter-clockwise, zero
        /// when they lie on one line.
        /// </summary>
        private static float Cross(Vector2 o, Vector2 a, Vector2 b)
        {
            return (a.x - o.x) * (b.y - o.y) - (a.y - o.y) * (b.x - o.x);
        }
    }
}
