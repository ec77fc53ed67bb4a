// Builds and runs the rooms: on "LevelBuilder" (PT2.level_builder); opens StreamingAssets/Levels/<room>.xml.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Xml;
using UnityEngine;

public class LevelBuildLogic : MonoBehaviour
{
    /// <summary>
    /// CreateObjectAtRuntime spawns the first four values by prefab name. The last three all spawn
    /// BoxLogic and set its WHAT to match.
    /// </summary>
    public enum RUNTIME_OBJ { CREEP, P1_SLIME, P1_DURI_FRUIT, P1_DUG_ROCK, P1_GALE_BOMB, P1_WOOD_L, P2_DANDY_ATTACHED }

    public static string level_name;
    public static int door_end_id;
    public static float time_level_loaded;
    public static float gales_max_light_intensity;
    public static Dictionary<string, GameObject> prefabs_in_memory = new Dictionary<string, GameObject>();
    /// <summary>
    /// Indexed by puzzle id. BroadcastPuzzleMsg records the last message only for ids 0 to 31, and
    /// _CleanLevel resets every slot to default for each room.
    /// </summary>
    public static PUZZLE_MSG[] _last_puzzle_messages = new PUZZLE_MSG[32];

    public GameObject trigger_prefab;
    public GameObject water_releaser_prefab;
    public AnimatedTileLogic animated_tile_prefab;
    public WaterCircleLogic water_circle_prefab;
    public ParallaxScroller[] parallax_scrollers;
    /// <summary>
    /// Maps a &lt;gis_pak&gt; id to its trimmed inner text. It is filled while a room is read and
    /// emptied by _CleanLevel.
    /// </summary>
    public Dictionary<int, string> _GIS_PAK_instruction_map = new Dictionary<int, string>();
    public TileMap tile_map;

    // Every prefab is "Prefabs/<main class>"; the scripts also ask for some by their old prefab names
    static readonly Dictionary<string, string> PREFAB_ALIASES = new Dictionary<string, string> {
        { "EnemySlime", "SlimeLogic" }, { "PuzzleFruit", "FruitLogic" },
        { "PuzzleMakeShiftOWP", "MakeShiftOWPLogic" }, { "SmartProjectile", "SmartProjectileLogic" },
    };
    // GIS SPAWN_enemy names (or the class name itself)
    static readonly Dictionary<string, string> GIS_ENEMY_NAMES = new Dictionary<string, string> {
        { "target", "ShootTargetLogic" },
    };
    // These set-ups read their object code themselves: the builder never skips them for it
    static readonly HashSet<string> SELF_OC_INITS = new HashSet<string> {
        "InitializeWeightSwitch", "InitializePerro", "InitializePuki",
    };
    const int NUM_PARALLAX_LAYERS = 4;

    /// <summary>
    /// Static, so the static BroadcastPuzzleMsg can reach it. Maps a puzzle id to every
    /// IPuzzleElement component on the objects that carry that id.
    /// </summary>
    static Dictionary<int, List<IPuzzleElement>> _puzzle_elements = new Dictionary<int, List<IPuzzleElement>>();
    List<GameObject> _level_objects = new List<GameObject>();
    Dictionary<int, AnimatedTileLogic> _controlled_anim_tiles = new Dictionary<int, AnimatedTileLogic>();
    Dictionary<int, Vector3> _entrances = new Dictionary<int, Vector3>();   // door/entrance id -> where Gale's feet go
    /// <summary>
    /// Entrance ids in the order they were added. The first one is where Gale goes when her
    /// door_end_id is not in the room.
    /// </summary>
    List<int> _entrance_order = new List<int>();
    /// <summary>
    /// Pairs each object's component with its attribute dictionary. Its "late" methods run only
    /// once every element of the room exists.
    /// </summary>
    List<KeyValuePair<Component, Dictionary<string, string>>> _late_inits = new List<KeyValuePair<Component, Dictionary<string, string>>>();

    void Awake()
    {
        // The static dictionaries outlive this instance, so they are emptied before the first
        // prefabs are loaded.
        prefabs_in_memory.Clear();
        _puzzle_elements.Clear();
        tile_map = new TileMap(transform);
        _LoadPrefabs();
    }

    // Boot: the game opens the save file's room, entering as a checkpoint load does.
    void Start()
    {
        PT2.LoadLevel(PT2.save_file.DEBUG_save_room, 9000);
    }

    #region Opening a room

    public void OpenLevel(string room_name)
    {
        XmlDocument doc = new XmlDocument();
        // The room file is loaded and parsed before _CleanLevel runs. A missing or malformed file
        // throws while the previous room is still intact.
        doc.Load(Application.dataPath + "/StreamingAssets/Levels/" + room_name + ".xml");
        XmlElement level = doc.DocumentElement;
        Dictionary<string, string> level_atts = _Attributes(level);

        // Cleaning comes before the prefab reload. _LoadPrefabs then re-registers the aliased and
        // inspector prefabs in prefabs_in_memory.
        _CleanLevel();
        _LoadPrefabs();
        level_name = room_name;
        PT2.sound_g.ManageUncommonSfxMemory(_Get(level_atts, "sound_packs"), _Get(level_atts, "solo_sfx"));

        // width and height are required. A missing key or a non-numeric value throws before any
        // element is built.
        int width = int.Parse(level_atts["width"]);
        int height = int.Parse(level_atts["height"]);
        // Must run before any <tiles> element, because AddLayer and Fill size and clamp their
        // arrays by this width.
        tile_map.Clear(width);
        PT2.camera_control.camera_configs.Clear();
        // Camera config 0 spans the whole room, centred so tiles sit on integer coordinates. For
        // example, width 40 and height 20 give centre (19.5, 9.5) and size 40 by 20, covering x
        // from -0.5 to 39.5.
        PT2.camera_control.camera_configs[0] = new Bounds(new Vector3(0.5f * width - 0.5f, 0.5f * height - 0.5f, 0f), new Vector3(width, height, 0f));
        _SetUpParallax();

        // Elements are built in document order. Any failure is rethrown with the room, the element
        // name and its kind and name, keeping the original exception as inner.
        foreach (XmlNode node in level.ChildNodes)
        {
            XmlElement e = node as XmlElement;
            if (e == null) continue;
            Dictionary<string, string> a = _Attributes(e);
            try { _CreateElement(e, a); }
            catch (Exception ex) { throw new Exception("Room '" + room_name + "', <" + e.Name + " " + _Get(a, "kind") + " " + _Get(a, "name") + ">: " + ex.Message, ex); }
        }

        // Bindings that need every object of the room in place (e.g. lift doors to their hit switch)
        foreach (KeyValuePair<Component, Dictionary<string, string>> late in _late_inits)
            foreach (string method_name in late.Value["late"].Split(';'))
                _Invoke(late.Key, method_name, late.Value);
        // The late pass calls each ;-separated method named in an object's "late" attribute with
        // that same attribute dictionary. The list is then emptied so the next room starts with
        // none.
        _late_inits.Clear();

        // The full rebuild checks every chunk of every layer, not only the ones changed while this
        // room was filled.
        tile_map.Build(true);

        // Gale arrives at the door she was sent to (or the room's first one)
        Vector3 feet;
        // When door_end_id has no entrance here, the first entrance added is used. When the room
        // has no entrance at all, the failed TryGetValue leaves feet at Vector3.zero.
        if (!_entrances.TryGetValue(door_end_id, out feet) && _entrance_order.Count > 0) feet = _entrances[_entrance_order[0]];
        // Lifts Gale by half her standing height plus 0.01 so she stands just above the feet
        // point. With a height of 2, she is placed 1.01 above it.
        Vector3 arrival = feet + new Vector3(0f, PT2.gale_script.QueryFloat(GALE_QUERY_FLOAT.STANDING_HEIGHT) / 2f + 0.01f, 0f);
        PT2.gale_script.GetTransform().position = arrival;
        // The arrival point also becomes her checkpoint, so a respawn before any other checkpoint
        // returns her to this door.
        PT2.gale_interacter.RecordCheckpoint(arrival, 0, "keep", true);
        PT2.camera_control.SwitchCameraConfig(0, 0, true);
        PT2.camera_control.RefindGale();

        // The mode Gale takes at the RESET that follows the load (map rooms walk her in map mode)
        string value;
        // gale_mode is read as the name of a GALE_MODE value and is NORMAL when absent. An unknown
        // name makes Enum.Parse throw.
        GALE_MODE mode = level_atts.TryGetValue("gale_mode", out value) ? (GALE_MODE)Enum.Parse(typeof(GALE_MODE), value) : GALE_MODE.NORMAL;
        // The method is reached through the concrete class: GaleLogicOne if that is what
        // gale_script is, otherwise a cast to GaleLogic.
        if (PT2.gale_script is GaleLogicOne) ((GaleLogicOne)PT2.gale_script).SetGaleModeOnLevelLoad(mode);
        else ((GaleLogic)PT2.gale_script).SetGaleModeOnLevelLoad(mode);

        // Music and lighting of the room
        if (level_atts.TryGetValue("music", out value)) PT2.sound_g.PlayMusic(value);
        // Missing attributes fall back to white ambient, white sun colour, UNLIT lighting and a
        // sun value of 0.
        PT2.light_eng.SetLighting(
            level_atts.TryGetValue("ambient", out value) ? GL.C_HexToColor(value) : Color.white,
            level_atts.TryGetValue("sun_color", out value) ? GL.C_HexToColor(value) : Color.white,
            level_atts.TryGetValue("light", out value) ? (LightEngine.LIGHTING)Enum.Parse(typeof(LightEngine.LIGHTING), value) : LightEngine.LIGHTING.UNLIT,
            level_atts.TryGetValue("sun", out value) ? _Float(value) : 0f);
        // Without gale_light, Gale's light may reach an intensity of 10.
        gales_max_light_intensity = level_atts.TryGetValue("gale_light", out value) ? _Float(value) : 10f;

        // Taken as the last step, so it marks the moment the room finished building.
        time_level_loaded = Time.time;
    }

    // Everything the last room made goes back to its pool, and the engines forget it
    void _CleanLevel()
    {
        PT2.p_g.CleanAllParticles();
        PT2.light_eng.RecycleAllLights();
        PT2.sound_g.StopAllLoopingAudio();
        PT2.director.CleanNameTransformMap(true);
        PT2.director._LevelTransitionClean();

        // tiles first, so that the objects they hang on are recycled without them
        if (animated_tile_prefab != null) animated_tile_prefab.RecycleAll();
        if (water_circle_prefab != null) water_circle_prefab.RecycleAll();
        if (water_releaser_prefab != null) water_releaser_prefab.RecycleAll();
        if (trigger_prefab != null) trigger_prefab.RecycleAll();
        for (int i = 0; i < _level_objects.Count; i++)
        {
            // Only objects that still exist and are active are recycled. Ones already switched off
            // are passed over.
            if (_level_objects[i] != null && _level_objects[i].activeSelf) _level_objects[i].Recycle();
        }
        _level_objects.Clear();

        _puzzle_elements.Clear();
        // A fresh array of the same length, so every slot goes back to its default PUZZLE_MSG.
        _last_puzzle_messages = new PUZZLE_MSG[_last_puzzle_messages.Length];
        _controlled_anim_tiles.Clear();
        _entrances.Clear();
        _entrance_order.Clear();
        _late_inits.Clear();
        _GIS_PAK_instruction_map.Clear();
        // Every slot of the shared pipes array is reset to null, so pipe index ids from the
        // previous room leave nothing behind.
        Array.Clear(PipeNodeLogic.pipes_array, 0, PipeNodeLogic.pipes_array.Length);
        WaterLogic.colliders_with_circles.Clear();
    }

    // One element of the room file
    void _CreateElement(XmlElement e, Dictionary<string, string> a)
    {
        // Any element name not listed here throws. OpenLevel then reports it with the room and
        // element names.
        switch (e.Name)
        {
            case "obj": _CreateObject(a); break;
            case "entrance": _AddEntrance(int.Parse(a["id"]), _TmxPos(a)); break;
            case "tiles": _CreateTiles(e, a); break;
            case "parallax":
                // layer indexes parallax_scrollers directly. sort holds "layer name,order", and
                // the name is resolved to GL.sort_layer_<name>.
                ParallaxScroller scroller = parallax_scrollers[int.Parse(a["layer"])];
                string[] sort = a["sort"].Split(',');
                scroller.SetSortLayerAndOrder(_SortLayerId(sort[0]), int.Parse(sort[1]));
                // LoadNewArt takes its arguments from the attributes matching its parameter names.
                _Invoke(scroller, "LoadNewArt", a);
                break;
            case "emitter":
                Vector3 emit_pos = _TmxPos(a);
                // The world position, with y flipped, is written back into the attributes in
                // invariant culture. CreateNewParticleEmitter's x_position and y_position
                // parameters then read the converted values through _Invoke.
                a["x_position"] = emit_pos.x.ToString(CultureInfo.InvariantCulture);
                a["y_position"] = emit_pos.y.ToString(CultureInfo.InvariantCulture);
                _Invoke(PT2.p_g, "CreateNewParticleEmitter", a);
                break;
            // The camera uid becomes the key of a config covering the tile rectangle. uid 0
            // overwrites the whole-room config set in OpenLevel.
            case "camera": PT2.camera_control.camera_configs[int.Parse(a["uid"])] = _TmxRect(a); break;
            case "gis_pak": _GIS_PAK_instruction_map[int.Parse(a["id"])] = e.InnerText.Trim(); break;
            default: throw new Exception("unknown element");
        }
    }

    // One room object: its prefab, spawned at its place, set up by its own set-up methods ("init") with the room's values
    void _CreateObject(Dictionary<string, string> a)
    {
        string kind = a["kind"];
        string object_code;
        // An object with an object_code is skipped when the save file says not to spawn it. The
        // exception is an object whose init is one of SELF_OC_INITS; those are always built and
        // decide for themselves.
        if (a.TryGetValue("object_code", out object_code) && !SELF_OC_INITS.Contains(_Get(a, "init"))
            && !PT2.save_file.OC_ShouldISpawn(object_code, _Get(a, "ql"))) return;

        Vector3 position = _TmxPos(a);
        if (kind == "SpotLight")
        {
            // A spot light is requested from the light engine with the attributes, rather than
            // spawned from a prefab. It is named but is not added to _level_objects.
            Light spot = (Light)_Invoke(PT2.light_eng, "RequestSpotLight", a);
            spot.transform.position = position;
            _RegisterName(a, spot.transform);
            return;
        }

        GameObject go;
        if (kind == "AnimatedTileLogic")
        {
            if (animated_tile_prefab == null) { Debug.LogWarning("No prefab for AnimatedTileLogic: skipped"); return; }
            // Animated tiles come from their own pool and are not added to _level_objects.
            // _CleanLevel recycles them through RecycleAll.
            go = GetAnimatedTile(position).gameObject;
        }
        else
        {
            // A kind with no prefab is skipped; _Prefab has already logged the warning.
            go = _SpawnGameObjectAndPoolDuringRuntime(kind, position);
            if (go == null) return;
        }
        // The component used from here on is the one whose class is named by kind in this
        // assembly.
        Component comp = go.GetComponent(typeof(LevelBuildLogic).Assembly.GetType(kind));
        if (comp is LightUnitLogic) ((LightUnitLogic)comp).SetFollowTarget(null);   // a pooled light forgets whom it followed

        string init = _Get(a, "init");
        // Terrain is always set up from its shape attributes, whatever init says.
        if (kind == "TerrainLogic")
        {
            _SetUpTerrain((TerrainLogic)comp, a);
        }
        else if (init == null)
        {
            // props set up in the inspector: public fields, and the box's size
            foreach (KeyValuePair<string, string> att in a)
            {
                // Only public instance fields whose names match an attribute are set. Other
                // attributes such as x or y are ignored, and a field type _Convert cannot read
                // throws.
                FieldInfo field = comp.GetType().GetField(att.Key, BindingFlags.Public | BindingFlags.Instance);
                if (field != null) field.SetValue(comp, _Convert(att.Value, field.FieldType));
            }
            BoxCollider2D box = go.GetComponent<BoxCollider2D>();
            // width and height are read together, so an object that has width must also have
            // height.
            if (box != null && a.ContainsKey("width")) box.size = new Vector2(_Float(a["width"]), _Float(a["height"]));
        }
        else
        {
            // init may list several methods separated by ';'. They are called in that order, each
            // with the full attribute set.
            foreach (string method_name in init.Split(';')) _Invoke(comp, method_name, a);
        }
        if (!go.activeSelf) return;     // it removed itself (e.g. terrain already destroyed)

        Light light = go.GetComponent<Light>();
        if (light != null)
        {
            string value;
            // These attributes override the prefab's light only when present.
            if (a.TryGetValue("light_color", out value)) light.color = GL.C_HexToColor(value);
            if (a.TryGetValue("light_range", out value)) light.range = _Float(value);
            if (a.TryGetValue("light_intensity", out value)) light.intensity = _Float(value);
        }

        _RegisterName(a, go.transform);
        if (a.ContainsKey("late")) _late_inits.Add(new KeyValuePair<Component, Dictionary<string, string>>(comp, a));
        if (a.ContainsKey("puzzle_id"))
        {
            // Every IPuzzleElement component on the object is registered under the id, not only
            // the component named by kind.
            int puzzle_id = int.Parse(a["puzzle_id"]);
            if (!_puzzle_elements.ContainsKey(puzzle_id)) _puzzle_elements[puzzle_id] = new List<IPuzzleElement>();
            foreach (Component c in go.GetComponents<Component>())
                if (c is IPuzzleElement) _puzzle_elements[puzzle_id].Add((IPuzzleElement)c);
        }
        // Pipe nodes are placed in the shared array at their index_id, which every pipe node must
        // have.
        if (comp is PipeNodeLogic) PipeNodeLogic.pipes_array[int.Parse(a["index_id"])] = (PipeNodeLogic)comp;
        if (comp is AnimatedTileLogic && a.ContainsKey("id")) _controlled_anim_tiles[int.Parse(a["id"])] = (AnimatedTileLogic)comp;
        if (comp is FunnelStart && a.ContainsKey("id"))
        {
            // A funnel start with an id becomes an entrance at its bottom edge. At y 10 with
            // suggested_height 2, the feet go to y 9; without suggested_height, the height is
            // taken as 2.
            float door_height = a.ContainsKey("suggested_height") ? _Float(a["suggested_height"]) : 2f;
            _AddEntrance(int.Parse(a["id"]), new Vector3(position.x, position.y - door_height / 2f, 0f));
        }
    }

    // shape: rect (x, y = top-left tile), poly or edge (x, y = anchor; points in tiles, y down), map_node (z = location id)
    void _SetUpTerrain(TerrainLogic terrain, Dictionary<string, string> a)
    {
        // Without a shape attribute the terrain is a rectangle. Any shape other than map_node,
        // rect or poly is built as an edge.
        string shape = a.ContainsKey("shape") ? a["shape"] : "rect";
        if (shape == "map_node")
        {
            // The map node keeps its x and y, and its z becomes the location id from the "z"
            // attribute.
            terrain.transform.position = new Vector3(terrain.transform.position.x, terrain.transform.position.y, int.Parse(a["z"]));
            terrain.SetMapNode(_Float(a["width"]), _Float(a["height"]));
            return;
        }

        COLLISION_TYPE collision_type;
        if (shape == "rect")
        {
            int x = int.Parse(a["x"]), y = int.Parse(a["y"]), w = int.Parse(a["width"]), h = int.Parse(a["height"]);
            // Centres the box on its tiles with y flipped. For x 4, y 10, width 3 and height 2,
            // the position is (5, 116.5). The collider then gets 3 by 2 with bottom-left tile (4,
            // 127 - 11 = 116).
            terrain.transform.position = new Vector3(x + (w - 1) / 2f, 127f - y - (h - 1) / 2f, 0f);
            terrain.SetRectangularCollider(w, h, x, 127 - (y + h - 1));
            collision_type = COLLISION_TYPE.BOX;
        }
        else if (shape == "poly")
        {
            terrain.SetPolygonCollider(GL.P_ParsePolyLine(a["points"], 1f));
            collision_type = COLLISION_TYPE.POLYGON;
        }
        else
        {
            terrain.SetEdgeCollider(GL.P_ParsePolyLine(a["points"], 1f));
            collision_type = COLLISION_TYPE.LINE;
        }
        terrain.SetProperties(collision_type);
        terrain.SetExtraProperties(_Get(a, "properties"));
    }

    // <tiles layer="1" sort="fg_tiles,0"><fill x y width height tile/></tiles>; layer 0 is the top layer
    void _CreateTiles(XmlElement e, Dictionary<string, string> a)
    {
        int layer = int.Parse(a["layer"]);
        string[] sort = a["sort"].Split(',');
        // The layer is created or re-sorted before its fills, since Fill needs layers[layer] to
        // exist.
        tile_map.AddLayer(layer, _SortLayerId(sort[0]), int.Parse(sort[1]));
        foreach (XmlNode node in e.ChildNodes)
        {
            XmlElement fill = node as XmlElement;
            if (fill == null) continue;
            Dictionary<string, string> f = _Attributes(fill);
            int x = int.Parse(f["x"]), y = int.Parse(f["y"]), h = int.Parse(f["height"]);
            // Fill rows count up from the bottom, so y is flipped. A fill at y 0 with height 1
            // covers row 127, and y 5 with height 3 starts at row 127 - 7 = 120.
            tile_map.Fill(layer, x, 127 - (y + h - 1), int.Parse(f["width"]), h, int.Parse(f["tile"]));
        }
    }

    /// <summary>
    /// When no scrollers are set, NUM_PARALLAX_LAYERS of them are instantiated from the
    /// ParallaxScroller prefab. Without that prefab the array stays empty.
    /// </summary>
    void _SetUpParallax()
    {
        if (parallax_scrollers == null || parallax_scrollers.Length == 0)
        {
            GameObject prefab = _Prefab("ParallaxScroller");
            parallax_scrollers = new ParallaxScroller[prefab == null ? 0 : NUM_PARALLAX_LAYERS];
            for (int i = 0; i < parallax_scrollers.Length; i++)
                parallax_scrollers[i] = Instantiate(prefab).GetComponent<ParallaxScroller>();
        }
        for (int i = 0; i < parallax_scrollers.Length; i++)
            parallax_scrollers[i].SetSortLayerAndOrder(GL.sort_layer_back_parallax, -100 + i);
    }

    void _AddEntrance(int id, Vector3 feet)
    {
        // A repeated id replaces the stored position, yet is appended to the order list again.
        _entrances[id] = feet;
        _entrance_order.Add(id);
    }

    static void _RegisterName(Dictionary<string, string> a, Transform t)
    {
        string name;
        // The name is registered with the director and also becomes the object's own name.
        if (a.TryGetValue("name", out name)) { PT2.director.name_transform_map[name] = t; t.name = name; }
    }

    #endregion

    #region Runtime objects

    public static void BroadcastPuzzleMsg(int puzzle_id, PUZZLE_MSG msg)
    {
        // An id outside 0 to 31 is not recorded, but is still broadcast.
        if (puzzle_id >= 0 && puzzle_id < _last_puzzle_messages.Length) _last_puzzle_messages[puzzle_id] = msg;

        List<IPuzzleElement> elements;
        if (!_puzzle_elements.TryGetValue(puzzle_id, out elements)) return;
        // Iterates over a copy, so an Activate that changes the list does not disturb the loop.
        // Elements on inactive objects are skipped.
        foreach (IPuzzleElement element in elements.ToArray())
        {
            if (((Component)element).gameObject.activeInHierarchy) element.Activate(msg);
        }
    }

    public GameObject CreateObjectAtRuntime(RUNTIME_OBJ obj, Vector3 position, DIRECTION facing = DIRECTION.NONE)
    {
        GameObject go;
        switch (obj)
        {
            // These names pass through PREFAB_ALIASES in _Prefab; "EnemySlime", for example, loads
            // Prefabs/SlimeLogic.
            case RUNTIME_OBJ.CREEP: go = _SpawnGameObjectAndPoolDuringRuntime("CreepLogic", position); break;
            case RUNTIME_OBJ.P1_SLIME: go = _SpawnGameObjectAndPoolDuringRuntime("EnemySlime", position); break;
            case RUNTIME_OBJ.P1_DURI_FRUIT: go = _SpawnGameObjectAndPoolDuringRuntime("PuzzleFruit", position); break;
            case RUNTIME_OBJ.P1_DUG_ROCK: go = _SpawnGameObjectAndPoolDuringRuntime("PuzzleMakeShiftOWP", position); break;
            default:
                go = _SpawnGameObjectAndPoolDuringRuntime("BoxLogic", position);
                BoxLogic.WHAT what = obj == RUNTIME_OBJ.P1_GALE_BOMB ? BoxLogic.WHAT.P1_GALE_BOMB
                                   : obj == RUNTIME_OBJ.P1_WOOD_L ? BoxLogic.WHAT.P1_WOOD_L : BoxLogic.WHAT.P2_DANDY_ATTACHED;
                go.GetComponent<BoxLogic>().MasterSetWhat(what, null, null);
                break;
        }
        // With DIRECTION.NONE the object keeps the prefab's scale, which
        // _SpawnGameObjectAndPoolDuringRuntime has already set.
        if (facing == DIRECTION.LEFT) go.transform.localScale = GL.flipped_x;
        else if (facing == DIRECTION.RIGHT) go.transform.localScale = Vector3.one;
        return go;
    }

    public GameObject _SpawnGameObjectAndPoolDuringRuntime(string prefab_name, Vector3 position)
    {
        GameObject prefab = _Prefab(prefab_name);
        if (prefab == null) return null;

        GameObject go = prefab.Spawn(position);
        // A pooled object may come back flipped from earlier use, so its scale is reset to the
        // prefab's.
        go.transform.localScale = prefab.transform.localScale;
        go.name = prefab.name + "(Clone)";                   // a pooled object drops the room name it had before
        BoxLogic liftable = go.GetComponent<BoxLogic>();
        if (liftable != null) liftable.GaleCarry(false);      // a pooled liftable comes back landing on one-way platforms
        // Every object spawned here, at load or at runtime, is recycled by the next _CleanLevel.
        _level_objects.Add(go);
        return go;
    }

    // SPAWN_enemy,<name>,<position>[,...]: enemies with a GIS_Initialize* get the args; others take
    // init$<set-up methods> and <parameter>$<value> pairs
    public void GIS_CreateEnemy(string[] args)
    {
        _GIS_SpawnEnemy(args, null);
    }

    public void GIS_CreateEnemyAtPosition(string[] args, Vector3 position)
    {
        _GIS_SpawnEnemy(args, position);
    }

    void _GIS_SpawnEnemy(string[] args, Vector3? position)
    {
        string kind;
        // Names found in GIS_ENEMY_NAMES are mapped to their class; any other name is taken as the
        // class name itself.
        if (!GIS_ENEMY_NAMES.TryGetValue(args[1], out kind)) kind = args[1];
        Type type = typeof(LevelBuildLogic).Assembly.GetType(kind);
        // The class is checked before spawning, so an unknown name leaves nothing behind.
        if (type == null) throw new Exception("SPAWN_enemy: no enemy class '" + kind + "', nothing spawned");
        // Without a position the enemy is spawned at the origin. _GIS_SetUpEnemy then places it
        // from args[2] or leaves it to the GIS_Initialize method.
        GameObject go = _SpawnGameObjectAndPoolDuringRuntime(kind, position ?? Vector3.zero);
        if (go == null) return;
        try { _GIS_SetUpEnemy(go.GetComponent(type), args, position); }
        catch (Exception e)
        {
            // a set-up that fails leaves nothing in the room
            _level_objects.Remove(go);
            go.Recycle();
            throw new Exception("SPAWN_enemy: " + kind + " not spawned: " + e.Message);
        }
    }

    void _GIS_SetUpEnemy(Component comp, string[] args, Vector3? position)
    {
        // The first public method whose name starts with GIS_Initialize gets the raw args and
        // nothing else runs. GetMethods returns methods in no guaranteed order, so a class should
        // have just one.
        foreach (MethodInfo m in comp.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
        {
            if (!m.Name.StartsWith("GIS_Initialize")) continue;
            if (position != null && !(comp is ShootTargetLogic))
            {
                Vector3 p = position.Value;
                List<string> with_pos = new List<string>(args);
                // A given position is inserted as args[2], pushing the rest back. For (3, 4.5, 0)
                // the inserted text is "vec3(3/4.5/0)". ShootTargetLogic always gets its args
                // unchanged.
                with_pos.Insert(2, "vec3(" + p.x.ToString(CultureInfo.InvariantCulture) + "/" + p.y.ToString(CultureInfo.InvariantCulture) + "/" + p.z.ToString(CultureInfo.InvariantCulture) + ")");
                args = with_pos.ToArray();
            }
            _Call(m, comp, new object[] { args });
            return;
        }

        // Otherwise every arg from index 2 on is read as name$value. An arg with no '$', or with
        // '$' as its first character, is ignored.
        Dictionary<string, string> a = new Dictionary<string, string>();
        for (int i = 2; i < args.Length; i++)
        {
            int split = args[i].IndexOf('$');
            if (split > 0) a[args[i].Substring(0, split)] = args[i].Substring(split + 1);
        }
        // A given position wins; otherwise args[2] is parsed as the position.
        comp.transform.position = position ?? PT2.GIS_ParseVec(args[2]);
        // An init entry is required here; without it the lookup throws and the enemy is recycled
        // by the caller.
        foreach (string method_name in a["init"].Split(';')) _Invoke(comp, method_name, a);
    }

    public AnimatedTileLogic GetAnimatedTile(Vector3 position)
    {
        return animated_tile_prefab.Spawn(position);
    }

    public Animator GetControlledAnimTile(int tile_id)
    {
        // An id not registered by a room object throws KeyNotFoundException.
        return _controlled_anim_tiles[tile_id].anim;
    }

    public void EraseTiles(string layers, int start_x, int start_y, int width, int height, int shave_extra)
    {
        // shave_extra widens the area by that many tiles on every side. Start 10, width 4 and
        // shave 1 erase columns 9 to 14, that is width 6.
        tile_map.Erase(layers, start_x - shave_extra, start_y - shave_extra, width + 2 * shave_extra, height + 2 * shave_extra);
    }

    public void DebugCmd()
    {
        int num_puzzle_elements = 0;
        foreach (List<IPuzzleElement> list in _puzzle_elements.Values) num_puzzle_elements += list.Count;
        DebugTexter.Inform("Room '" + level_name + "': " + _level_objects.Count + " objects spawned, " + num_puzzle_elements
            + " puzzle elements, " + _controlled_anim_tiles.Count + " controlled tiles, " + _GIS_PAK_instruction_map.Count + " GIS packs, door " + door_end_id);
    }

    #endregion

    #region Prefabs and values

    void _LoadPrefabs()
    {
        foreach (KeyValuePair<string, string> alias in PREFAB_ALIASES)
        {
            // Warnings are off, so a missing aliased prefab is simply not registered.
            GameObject prefab = _Prefab(alias.Value, false);
            if (prefab != null) prefabs_in_memory[alias.Key] = prefab;
        }
        // Inspector-set prefabs are kept; a prefab is only loaded when the field is empty.
        if (trigger_prefab == null) trigger_prefab = _Prefab("TriggerLogic", false);
        if (water_releaser_prefab == null) water_releaser_prefab = _Prefab("WaterReleaseLogic", false);
        if (animated_tile_prefab == null)
        {
            GameObject prefab = _Prefab("AnimatedTileLogic", false);
            if (prefab != null) animated_tile_prefab = prefab.GetComponent<AnimatedTileLogic>();
        }
        if (water_circle_prefab == null)
        {
            GameObject prefab = _Prefab("WaterCircleLogic", false);
            if (prefab != null) water_circle_prefab = prefab.GetComponent<WaterCircleLogic>();
        }
        // Registered under their class names, so room objects of these kinds reuse the same
        // prefab.
        if (trigger_prefab != null) prefabs_in_memory["TriggerLogic"] = trigger_prefab;
        if (water_releaser_prefab != null) prefabs_in_memory["WaterReleaseLogic"] = water_releaser_prefab;
        if (animated_tile_prefab != null) prefabs_in_memory["AnimatedTileLogic"] = animated_tile_prefab.gameObject;
        if (water_circle_prefab != null) prefabs_in_memory["WaterCircleLogic"] = water_circle_prefab.gameObject;
    }

    static GameObject _Prefab(string name, bool warn = true)
    {
        GameObject prefab;
        // The cache is keyed by the requested name. An entry that has become null is loaded again.
        if (prefabs_in_memory.TryGetValue(name, out prefab) && prefab != null) return prefab;

        string class_name;
        if (!PREFAB_ALIASES.TryGetValue(name, out class_name)) class_name = name;
        prefab = Resources.Load<GameObject>("Prefabs/" + class_name);
        // Cached under the requested name, so an alias and its class name each get their own entry
        // pointing at the same prefab.
        if (prefab != null) prefabs_in_memory[name] = prefab;
        else if (warn) Debug.LogWarning("LevelBuildLogic: no prefab 'Prefabs/" + class_name + "', object skipped");
        return prefab;
    }

    // Calls target's method with the values named after its parameters (missing ones: the default)
    static object _Invoke(object target, string method_name, Dictionary<string, string> a)
    {
        // Looked up by name alone. An overloaded method name makes GetMethod throw
        // AmbiguousMatchException.
        MethodInfo m = target.GetType().GetMethod(method_name, BindingFlags.Public | BindingFlags.Instance);
        if (m == null) throw new Exception("'" + target.GetType().Name + "' has no set-up method '" + method_name + "'");

        ParameterInfo[] ps = m.GetParameters();
        object[] args = new object[ps.Length];
        for (int i = 0; i < ps.Length; i++)
        {
            Type t = ps[i].ParameterType;
            string value;
            // Each parameter takes the attribute with its name first, then its declared default,
            // then white for a Color, then zero or null. Enum defaults are turned back into the
            // enum type before being passed.
            if (a.TryGetValue(ps[i].Name, out value)) args[i] = _Convert(value, t);
            else if (ps[i].HasDefaultValue) args[i] = t.IsEnum ? Enum.ToObject(t, ps[i].DefaultValue) : ps[i].DefaultValue;
            else if (t == typeof(Color)) args[i] = Color.white;
            else args[i] = t.IsValueType ? Activator.CreateInstance(t) : null;
        }
        return _Call(m, target, args);
    }

    static object _Call(MethodInfo m, object target, object[] args)
    {
        // Rethrows the set-up method's own exception with its original stack trace, instead of the
        // reflection wrapper. The return null is never reached.
        try { return m.Invoke(target, args); }
        catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); return null; }
    }

    static object _Convert(string s, Type t)
    {
        if (t == typeof(string)) return s;
        if (t == typeof(int)) return int.Parse(s, CultureInfo.InvariantCulture);
        if (t == typeof(float)) return _Float(s);
        // bool.Parse accepts "true" or "false" in any letter case; anything else throws.
        if (t == typeof(bool)) return bool.Parse(s);
        // A char takes the first character of the string, so an empty value throws.
        if (t == typeof(char)) return s[0];
        if (t.IsEnum) return Enum.Parse(t, s);
        if (t == typeof(Color)) return GL.C_HexToColor(s);
        if (t == typeof(Color32)) return (Color32)GL.C_HexToColor(s);
        if (t == typeof(Vector2[])) return GL.P_ParsePolyLine(s, 1f);
        if (t == typeof(Vector2) || t == typeof(Vector3))
        {
            string[] n = s.Split(',');
            // Vectors are written "x,y" or "x,y,z". "1.5,2" gives (1.5, 2, 0), and a Vector2 drops
            // z.
            Vector3 v = new Vector3(_Float(n[0]), _Float(n[1]), n.Length > 2 ? _Float(n[2]) : 0f);
            return t == typeof(Vector2) ? (object)(Vector2)v : v;
        }
        throw new Exception("LevelBuildLogic can't read a " + t.Name + " from '" + s + "'");
    }

    static float _Float(string s)
    {
        return float.Parse(s, CultureInfo.InvariantCulture);
    }

    static string _Get(Dictionary<string, string> a, string key)
    {
        string value;
        return a.TryGetValue(key, out value) ? value : null;
    }

    static Dictionary<string, string> _Attributes(XmlElement e)
    {
        Dictionary<string, string> a = new Dictionary<string, string>();
        foreach (XmlAttribute att in e.Attributes) a[att.Name] = att.Value;
        return a;
    }

    // tmx(x/y) -> (x, 127 - y), as GIS does
    static Vector3 _TmxPos(Dictionary<string, string> a)
    {
        // A missing x or z gives 0, and a missing y gives 0 rather than 127.
        return new Vector3(a.ContainsKey("x") ? _Float(a["x"]) : 0f, a.ContainsKey("y") ? 127f - _Float(a["y"]) : 0f, a.ContainsKey("z") ? _Float(a["z"]) : 0f);
    }

    // x, y = top-left tile; width, height in tiles
    static Bounds _TmxRect(Dictionary<string, string> a)
    {
        float x = _Float(a["x"]), y = _Float(a["y"]), w = _Float(a["width"]), h = _Float(a["height"]);
        // For x 0, y 0, width 10 and height 6, the centre is (4.5, 124.5) and the size 10 by 6.
        return new Bounds(new Vector3(x + (w - 1f) / 2f, 127f - y - (h - 1f) / 2f, 0f), new Vector3(w, h, 0f));
    }

    static int _SortLayerId(string sort_layer_name)
    {
        // Reads the static GL field named sort_layer_ plus the given name, for example
        // sort_layer_fg_tiles, as an int.
        return (int)typeof(GL).GetField("sort_layer_" + sort_layer_name).GetValue(null);
    }

    #endregion
}

// The room's tile layers (LevelBuildLogic.tile_map), rebuilt after tiles are erased.
// Tiles are kept by world position (x, y); each layer draws through 16 chunks of 32 columns.
public class TileMap
{
    /// <summary>
    /// 16 chunks of 32 give 512 columns. Wider rooms put their extra columns in the last chunk, and
    /// rows run from 0 to 127, matching the 127 - y flip.
    /// </summary>
    const int CHUNK_WIDTH = 32, NUM_CHUNKS = 16, MAP_HEIGHT = 128;

    public Dictionary<int, int[,]> layers = new Dictionary<int, int[,]>();     // layer -> tile id at [x, y] (0: none)
    Dictionary<int, MeshRenderer[]> _layer_chunks = new Dictionary<int, MeshRenderer[]>();
    Dictionary<int, TileLayerManager> _layer_managers = new Dictionary<int, TileLayerManager>();
    /// <summary>
    /// A layer and chunk share one key. Layer 2 chunk 5 is stored as 2 * 16 + 5 = 37.
    /// </summary>
    HashSet<int> _dirty_chunks = new HashSet<int>();       // layer * NUM_CHUNKS + chunk
    Transform _root;
    int _width;

    public TileMap(Transform root)
    {
        _root = root;
    }

    public void Clear(int width)
    {
        _width = width;
        // Every known layer gets a blank array of the new width. Chunk renderers and layer
        // managers stay for reuse.
        foreach (int layer in new List<int>(layers.Keys)) layers[layer] = new int[width, MAP_HEIGHT];
    }

    public void AddLayer(int layer, int sort_layer, int sort_number)
    {
        // Renderers and a manager are made once per layer number and are kept across rooms.
        if (!_layer_chunks.ContainsKey(layer))
        {
            Transform layer_transform = new GameObject("tiles_" + layer).transform;
            layer_transform.parent = _root;
            _layer_chunks[layer] = new MeshRenderer[NUM_CHUNKS];
            for (int i = 0; i < NUM_CHUNKS; i++)
            {
                GameObject chunk = new GameObject("chunk_" + i);
                _layer_chunks[layer][i] = chunk.AddComponent<MeshRenderer>();
                _layer_chunks[layer][i].enabled = false;
                chunk.transform.parent = layer_transform;
            }
            _layer_managers[layer] = new TileLayerManager(layer_transform, layer == 0);
        }
        // Gives the layer an array when it has none yet, sized by the last Clear width.
        if (!layers.ContainsKey(layer)) layers[layer] = new int[_width, MAP_HEIGHT];
        _layer_managers[layer].SetSortLayerAndNumber(sort_layer, sort_number);
    }

    public void Fill(int layer, int start_x, int start_y, int width, int height, int tile_id)
    {
        int[,] tiles = layers[layer];
        // The area is clamped to the map, so parts outside it, including negative starts, are
        // dropped silently.
        for (int x = Math.Max(start_x, 0); x < Math.Min(start_x + width, _width); x++)
        {
            for (int y = Math.Max(start_y, 0); y < Math.Min(start_y + height, MAP_HEIGHT); y++) tiles[x, y] = tile_id;
            // Each filled column marks its chunk dirty. Column 70 marks chunk 2, and column 600
            // marks chunk 15.
            _dirty_chunks.Add(layer * NUM_CHUNKS + Math.Min(x / CHUNK_WIDTH, NUM_CHUNKS - 1));
        }
    }

    // layers: "0,1" (layer numbers) or "all"
    public void Erase(string layers_to_erase, int start_x, int start_y, int width, int height)
    {
        foreach (string layer in layers_to_erase.Split(','))
        {
            // "all" fills every layer with 0. Layer numbers not in the map are skipped, and a
            // non-numeric entry makes int.Parse throw.
            if (layer == "all") { foreach (int l in layers.Keys) Fill(l, start_x, start_y, width, height, 0); }
            else if (layers.ContainsKey(int.Parse(layer))) Fill(int.Parse(layer), start_x, start_y, width, height, 0);
        }
    }

    // A chunk draws while it holds a tile; full_rebuild redoes every chunk, otherwise only the changed ones
    public void Build(bool full_rebuild)
    {
        foreach (KeyValuePair<int, MeshRenderer[]> layer in _layer_chunks)
        {
            int[,] tiles;
            // A layer with chunks but no array leaves tiles null, so all its checked chunks are
            // disabled.
            layers.TryGetValue(layer.Key, out tiles);
            for (int c = 0; c < NUM_CHUNKS; c++)
            {
                if (!full_rebuild && !_dirty_chunks.Contains(layer.Key * NUM_CHUNKS + c)) continue;
                bool has_tiles = false;
                // The last chunk runs to the map width, so the extra columns of wide rooms are
                // counted in it.
                int end_x = c == NUM_CHUNKS - 1 ? _width : Math.Min((c + 1) * CHUNK_WIDTH, _width);
                // The scan stops at the first non-zero tile it finds.
                for (int x = c * CHUNK_WIDTH; tiles != null && x < end_x && !has_tiles; x++)
                    for (int y = 0; y < MAP_HEIGHT && !has_tiles; y++) has_tiles = tiles[x, y] != 0;
                layer.Value[c].enabled = has_tiles;
            }
            // Sort settings are committed for every layer on each build, even when none of its
            // chunks changed.
            _layer_managers[layer.Key].CommitSortLayerAndNumber();
        }
        // Emptied after the pass, so the next partial build only checks chunks changed since this
        // one.
        _dirty_chunks.Clear();
    }
}
