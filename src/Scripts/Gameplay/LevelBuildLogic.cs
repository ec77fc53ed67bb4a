// Builds and runs the rooms: on "LevelBuilder" (PT2.level_builder); opens StreamingAssets/Levels/<room>.xml.
using System;
using System.Collections.Generic;
using UnityEngine;

public class LevelBuildLogic : MonoBehaviour
{
    public enum RUNTIME_OBJ { CREEP, P1_SLIME, P1_DURI_FRUIT, P1_DUG_ROCK, P1_GALE_BOMB, P1_WOOD_L, P2_DANDY_ATTACHED }

    public static string level_name;
    public static int door_end_id;
    public static float time_level_loaded;
    public static float gales_max_light_intensity;
    public static Dictionary<string, GameObject> prefabs_in_memory = new Dictionary<string, GameObject>();
    public static PUZZLE_MSG[] _last_puzzle_messages;

    public GameObject trigger_prefab;
    public GameObject water_releaser_prefab;
    public AnimatedTileLogic animated_tile_prefab;
    public WaterCircleLogic water_circle_prefab;
    public ParallaxScroller[] parallax_scrollers;
    public Dictionary<int, string> _GIS_PAK_instruction_map = new Dictionary<int, string>();
    public TileMap tile_map;

    public void OpenLevel(string room_name) { throw new NotImplementedException("step 9"); }

    public static void BroadcastPuzzleMsg(int puzzle_id, PUZZLE_MSG msg) { throw new NotImplementedException("step 9"); }

    public GameObject CreateObjectAtRuntime(RUNTIME_OBJ obj, Vector3 position, DIRECTION facing = DIRECTION.NONE) { throw new NotImplementedException("step 9"); }

    public GameObject _SpawnGameObjectAndPoolDuringRuntime(string prefab_name, Vector3 position) { throw new NotImplementedException("step 9"); }

    public void GIS_CreateEnemy(string[] args) { throw new NotImplementedException("step 9"); }

    public void GIS_CreateEnemyAtPosition(string[] args, Vector3 position) { throw new NotImplementedException("step 9"); }

    public AnimatedTileLogic GetAnimatedTile(Vector3 position) { throw new NotImplementedException("step 9"); }

    public Animator GetControlledAnimTile(int tile_id) { throw new NotImplementedException("step 9"); }

    public void EraseTiles(string layers, int start_x, int start_y, int width, int height, int shave_extra) { throw new NotImplementedException("step 9"); }

    public void DebugCmd() { throw new NotImplementedException("step 9"); }
}

// The room's tile layers (LevelBuildLogic.tile_map), rebuilt after tiles are erased.
public class TileMap
{
    public void Build(bool full_rebuild) { throw new NotImplementedException("step 9"); }
}
