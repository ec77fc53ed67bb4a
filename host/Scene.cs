// The game's scene built in code as Unity's scene file holds it: the engines on
// LevelBuilder, MainCam, GuiCamera and its HUDs, TVHud, Director and its dialoguers, SpriteLoader, the debug text,
// the console and the hero (GaleLogic for P2, GaleLogicOne for P1) with her children and inspector fields.
using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Scene
{
    // Prefab fields whose class neither the field's type nor its name tells.
    static readonly Dictionary<string, string> _prefab_classes = new Dictionary<string, string>
    {
        { "shuriken_sphere_prefab", "ShurikenSphere" }, { "shuriken_box_prefab", "ShurikenBox" },
        { "light_prefab", "Light" }, { "water_releaser_prefab", "WaterReleaseLogic" },
    };

    // SpriteLib's sheets and how many slices the code indexes in each (all_item_sprites is loaded by PT2.Initialize).
    static readonly (string, int)[] _sprite_sheets =
    {
        ("carcass_sprites", 64), ("custom_particles", 64), ("door_sprites", 32), ("gale_tool_frames", 8),
        ("hud_sprites", 40), ("liftable_sprites", 48), ("menu_graphics", 2), ("pickup_sprites", 16), ("pipe_sprites", 16),
        ("projectile_sprites", 32), ("puzzle_sprites", 40), ("p1_tiles", 512), ("enemy_gunner_frames", 8),
        ("trap_object_frames", 4), ("security_camera_frames", 4),
    };

    public static GameObject Build(bool p1)
    {
        // Prefabs must be registered first, because WirePrefabs in LevelBuilder, Director and
        // GaleOne loads them. A missing prefab only logs a warning and leaves the field as it was.
        Prefabs.BuildAll();
        Engine.BeginScene();
        // The main camera comes before LevelBuilder because the four parallax quads are parented
        // under its transform.
        Transform main_cam = MainCam();
        LevelBuilder(main_cam);
        GuiCamera();
        TVHud();
        Director();
        SpriteLoader();
        // Passing RectTransform among the components makes the object a UI object from the start.
        Obj("DebugText", null, typeof(RectTransform), typeof(TextMeshProUGUI), typeof(DebugTexter));
        Obj("Console", null, typeof(ConsoleInitializer));
        GameObject hero = p1 ? GaleOne() : GaleTwo();   // last, so that the engines are awake before PT2.Initialize
        Engine.EndScene();
        return hero;
    }

    // ---- helpers ----
    static GameObject Obj(string name, Transform parent, params Type[] components)
    {
        // The constructor adds each listed component. A parented child sits at its parent's origin
        // and copies the parent's layer. That is why objects under GuiCamera and the hero inherit
        // the layer those objects were given before their children were made.
        GameObject go = new GameObject(name, components);
        if (parent != null)
        {
            go.transform.parent = parent;
            go.transform.localPosition = Vector3.zero;
            go.layer = parent.gameObject.layer;
        }
        return go;
    }

    static T Add<T>(string name, Transform parent, float x = 0f, float y = 0f, float z = 0f) where T : Component
    {
        T c = Obj(name, parent, typeof(T)).GetComponent<T>();
        // Overwrites the position Obj set. Under a camera at z -10, a local z of 10 puts the
        // object at world z 0.
        c.transform.localPosition = new Vector3(x, y, z);
        return c;
    }

    static SpriteRenderer Sr(string name, Transform parent, float x = 0f, float y = 0f, float z = 0f) { return Add<SpriteRenderer>(name, parent, x, y, z); }

    static TextMeshPro Tmp(string name, Transform parent, float x = 0f, float y = 0f, string text = null)
    {
        TextMeshPro t = Add<TextMeshPro>(name, parent, x, y);
        // A null text leaves TextMeshPro's own default text.
        if (text != null) t.text = text;
        return t;
    }

    static Material Mat(string shader)
    {
        Material m = new Material(Shader.Find(shader));
        // The material is named after its shader path, for example "Sprites/Default".
        m.name = shader;
        return m;
    }

    static Sprite[] Sprites(string sheet, int count)
    {
        // The array always has count entries, loaded from "Art/<sheet>_<i>". For ("menu_graphics",
        // 2) that is menu_graphics_0 and menu_graphics_1.
        Sprite[] sprites = new Sprite[count];
        for (int i = 0; i < count; i++) sprites[i] = Resources.Load<Sprite>("Art/" + sheet + "_" + i);
        return sprites;
    }

    static BoxCollider2D Box(GameObject go, float w, float h, float x = 0f, float y = 0f, bool trigger = false)
    {
        // Reuses a BoxCollider2D that Obj's component list already added, as on the hero root,
        // instead of stacking a second one.
        BoxCollider2D bc = go.GetComponent<BoxCollider2D>() ?? go.AddComponent<BoxCollider2D>();
        bc.size = new Vector2(w, h);
        bc.offset = new Vector2(x, y);
        bc.isTrigger = trigger;
        return bc;
    }

    // Sets every public "<name>_prefab" field from the registered prefab of its class: the field's type when it is a
    // game class, else the table above, else the field's name in PascalCase (+ "Logic").
    static void WirePrefabs(object target)
    {
        // Only public instance fields are seen. The table is checked first, before the field's
        // type, and only GameObject fields fall back to the name.
        foreach (FieldInfo f in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            bool is_go = f.FieldType == typeof(GameObject);
            // Fields are skipped unless the name ends in "_prefab" and the type is GameObject or a
            // Component subclass.
            if (!f.Name.EndsWith("_prefab") || !(is_go || typeof(Component).IsAssignableFrom(f.FieldType))) continue;
            GameObject prefab = null;
            string cls;
            if (_prefab_classes.TryGetValue(f.Name, out cls)) prefab = Resources.Load<GameObject>("Prefabs/" + cls);
            else if (!is_go) prefab = Resources.Load<GameObject>("Prefabs/" + f.FieldType.Name);
            else
            {
                string pascal = "";
                // Cuts off the seven characters of "_prefab" and capitalises each part.
                // "gale_mine_prefab" becomes "GaleMine", and empty parts from doubled underscores
                // are dropped.
                foreach (string part in f.Name.Substring(0, f.Name.Length - 7).Split('_'))
                    if (part.Length > 0) pascal += char.ToUpperInvariant(part[0]) + part.Substring(1);
                // "Prefabs/<Pascal>Logic" is tried first, then the bare name. "GaleMine" thus
                // finds "Prefabs/GaleMineLogic".
                prefab = Resources.Load<GameObject>("Prefabs/" + pascal + "Logic") ?? Resources.Load<GameObject>("Prefabs/" + pascal);
            }
            // A component field takes the matching component from the prefab root. A field of type
            // SpecialLiftableLogic gets it from the BoxLogic object registered under that name.
            object value = prefab == null ? null : is_go ? (object)prefab : prefab.GetComponent(f.FieldType);
            // On a miss, the field keeps its current value and only a warning is logged.
            if (value == null) Debug.LogWarning("Scene: no prefab for " + target.GetType().Name + "." + f.Name);
            else f.SetValue(target, value);
        }
    }

    // ---- LevelBuilder and the cameras ----
    static void LevelBuilder(Transform main_cam)
    {
        GameObject lb = Obj("LevelBuilder", null, typeof(LevelBuildLogic), typeof(LightEngine), typeof(ParticleGenerator),
                            typeof(ItemGenerator), typeof(SoundGenerator), typeof(JuiceEngine));
        // Six materials are built by shader name, two of them palette shaders. Each call makes a
        // separate Material.
        LightEngine le = lb.GetComponent<LightEngine>();
        le.tile_atlas_material = Mat("Sprites/Default");
        le.top_tile_layer = Mat("Sprites/Default");
        le.adaptive_light_group = Mat("Sprites/Diffuse");
        le.always_bright_group = Mat("Sprites/Default");
        le.palette_swap_adaptive_group = Mat("DP Shaders/Sprite Palette Lighting");
        le.palette_swap_always_bright = Mat("DP Shaders/Sprite Palette");
        // The two particle materials keep this order: alpha blended at index 0, additive at 1.
        lb.GetComponent<ParticleGenerator>().shuriken_materials = new Material[] { Mat("Particles/Alpha Blended"), Mat("Particles/Additive") };

        // LevelBuildLogic's four parallax layers: quads that follow the camera, behind the level.
        ParallaxScroller[] scrollers = new ParallaxScroller[4];
        // Each quad sits at local z 60 - i, so 60, 59, 58, 57. With the camera at world z -10,
        // that puts them at world z 50 down to 47, far behind the level at z 0, with quad 0
        // furthest back. The 42 by 23.625 scale is the camera's full view: 2 × 11.8125 tall and
        // 16/9 of that wide.
        for (int i = 0; i < scrollers.Length; i++)
        {
            GameObject quad = Obj("Parallax" + i, main_cam, typeof(MeshRenderer), typeof(ParallaxScroller));
            quad.transform.localPosition = new Vector3(0f, 0f, 60f - i);
            quad.transform.localScale = new Vector3(42f, 23.625f, 1f);
            MeshRenderer mr = quad.GetComponent<MeshRenderer>();
            // Each quad gets its own material holding a 1 by 1 texture, and starts with its
            // renderer off.
            mr.material = Mat("Unlit/Transparent");
            mr.material.SetTexture("_MainTex", new Texture2D(1, 1, TextureFormat.RGBA32, false));
            mr.enabled = false;
            scrollers[i] = quad.GetComponent<ParallaxScroller>();
        }
        lb.GetComponent<LevelBuildLogic>().parallax_scrollers = scrollers;
        // Runs after the parallax wiring, on every MonoBehaviour of LevelBuilder, so each engine
        // gets its own prefab fields.
        foreach (MonoBehaviour m in lb.GetComponents<MonoBehaviour>()) WirePrefabs(m);
    }

    static Transform MainCam()
    {
        // The "MainCamera" tag marks this as the main camera. At z -10 it looks toward +z at the
        // level.
        GameObject cam = Obj("MainCam", null, typeof(Camera), typeof(CameraLogic));
        cam.tag = "MainCamera";
        cam.transform.position = new Vector3(0f, 0f, -10f);
        cam.GetComponent<Camera>().orthographicSize = 11.8125f;   // 672x378 px at 16 px a unit (ParallaxScroller's 42 x 23.625)
        cam.GetComponent<CameraLogic>()._transform = cam.transform;
        return cam.transform;
    }

    static void GuiCamera()
    {
        // The layer is set before any HUD child exists, so every child made below copies it. An
        // orthographic size of 12 shows 24 units of height.
        GameObject gui = Obj("GuiCamera", null, typeof(Camera));
        gui.layer = GL.num_layer_SEPARATE_GUI;
        gui.transform.position = new Vector3(0f, 0f, -10f);
        gui.GetComponent<Camera>().orthographicSize = 12f;
        Transform g = gui.transform;

        ThingWheelLogic wheel = Add<ThingWheelLogic>("ThingWheel", g, 0f, 0f, 10f);
        Sr("HighlightDiamond", wheel.transform);
        // The tool HUD sits at (-18, 9.5) in the GUI camera's space. Its number sprite is offset
        // (0.4, -0.4) from it.
        wheel.tool_hud_graphic = Sr("ToolHud", g, -18f, 9.5f, 10f);
        wheel.tool_hud_number_graphic = Sr("ToolHudNumber", wheel.tool_hud_graphic.transform, 0.4f, -0.4f);

        Transform heart = Add<HeartHudLogic>("HeartHud", g, -18f, 10.5f, 10f).transform;
        Sr("HeartGraphic", heart);
        Tmp("HPDisplay", heart, 1.5f, 0f, "100");
        Sr("HeartOutlineGraphic", heart);

        Transform stamina = Add<StaminaHudLogic>("StaminaHud", g, -16f, 9f, 10f).transform;
        Sr("StaminaBG", stamina);
        Sr("StaminaBarBlack", stamina);
        Sr("StaminaBarGreen", stamina);

        Transform money = Add<MoneyHudLogic>("MoneyHud", g).transform;
        Sr("MoneyBG", money);
        Sr("CurrencyGraphic", money, -1f, 0f);
        Tmp("AmountDisplay", money, 1f, 0f);

        Transform battery = Add<BatteryHudLogic>("BatteryHud", g, -18f, 7.5f, 10f).transform;
        Sr("BatteryBG", battery);
        Sr("BatteryGraphic", battery);
        Tmp("BatteryCounter", battery, -1.5f, 0f);

        Transform menu = Add<MenuLogic>("Menu", g, 0f, 0f, 10f).transform;
        Sr("BG", menu);
        Sr("FG", menu);
        Tmp("Text", menu, 0f, -8f);
        Tmp("CapacityText", menu, 12f, -10f);
        Transform grid = Add<ItemGridLogic>("ItemGrid", menu).transform;
        Sr("RealCursor", grid);
        Sr("ShadowCursor", grid);
        Obj("LeftPane", grid);
        Obj("RightPane", grid);

        Transform sub = Add<SubCommandsLogic>("SubCommands", g).transform;
        Sr("BG", sub);
        Tmp("Text", sub);

        DisplayMessagesLogic messages = Add<DisplayMessagesLogic>("DisplayMessages", g, 0f, 0f, 10f);
        // The first message node is a plain object. Its "BG" sprite and "Text" are its children.
        messages.first_msg_node = Obj("MsgNode", messages.transform).transform;
        Sr("BG", messages.first_msg_node);
        Tmp("Text", messages.first_msg_node);

        Transform board = Add<GameBoardLogic>("GameBoard", g, 0f, 0f, 10f).transform;
        Tmp("Timer", board);
        // Here the BG sprite is a child of the score text, not of the board.
        Sr("BG", Tmp("ScoreDisplay", board).transform);

        Transform covers = Add<ScreenCoversLogic>("ScreenCovers", g, 0f, 0f, 10f).transform;
        Sr("top_bar", covers, 0f, 12f);
        Sr("bottom_bar", covers, 0f, -12f);
        // The haze starts fully transparent.
        Sr("haze_screen", covers).color = Color.clear;

        // Runs after every GUI child exists and moves only SpriteRenderers to the UI sorting
        // layer. TextMeshPro objects keep their own sorting.
        foreach (SpriteRenderer sr in gui.GetComponentsInChildren<SpriteRenderer>()) sr.sortingLayerID = GL.sort_layer_ui_elements;
    }

    // ---- TVHud, Director, SpriteLoader ----
    static void TVHud()
    {
        GameObject tv = Obj("TVHud", null, typeof(RectTransform), typeof(CanvasGroup), typeof(TVHudLogic));
        Obj("PauseScreen", tv.transform, typeof(RectTransform), typeof(Image));
        // The fader image is black, while the pause screen keeps Image's default color.
        Obj("ScreenFader", tv.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>().color = Color.black;
    }

    static void Director()
    {
        // The Director carries ControlAdapter beside DirectorLogic. The three dialoguers are
        // stored in their fields before WirePrefabs runs on the logic.
        GameObject dir = Obj("Director", null, typeof(ControlAdapter), typeof(DirectorLogic));
        DirectorLogic logic = dir.GetComponent<DirectorLogic>();
        logic.dialoguer0 = Dialoguer(0, dir.transform);
        logic.dialoguer1 = Dialoguer(1, dir.transform);
        logic.dialoguer2 = Dialoguer(2, dir.transform);
        WirePrefabs(logic);
    }

    // "Dialoguer<digits>" (DialoguerLogic.Start parses the digits); inactive until DirectorLogic.Awake turns it on.
    static DialoguerLogic Dialoguer(int index, Transform parent)
    {
        GameObject go = Obj("Dialoguer" + index, parent, typeof(RectTransform), typeof(DialoguerLogic));
        DialoguerLogic d = go.GetComponent<DialoguerLogic>();
        // The bubble and tail are children of the dialoguer. The text is a child of the bubble, so
        // it moves with the bubble.
        d.text_bubble = (RectTransform)Obj("TextBubble", go.transform, typeof(RectTransform), typeof(Image)).transform;
        d.text_tail = (RectTransform)Obj("TextTail", go.transform, typeof(RectTransform), typeof(Image)).transform;
        GameObject text = Obj("DialogueText", d.text_bubble, typeof(RectTransform), typeof(TextMeshProUGUI));
        d.text_transform = (RectTransform)text.transform;
        d.text_mesh_pro = text.GetComponent<TextMeshProUGUI>();
        // Deactivated only after all its children and fields are set up.
        go.SetActive(false);
        return d;
    }

    static void SpriteLoader()
    {
        SpriteLib lib = Obj("SpriteLoader", null, typeof(SpriteLib)).GetComponent<SpriteLib>();
        // Each sheet name must match a public field on SpriteLib. For any other name, GetField
        // returns null and the SetValue call throws.
        foreach ((string sheet, int count) in _sprite_sheets) typeof(SpriteLib).GetField(sheet).SetValue(lib, Sprites(sheet, count));
    }

    // ---- the hero ----
    // Root (logic, Mover2, platbox, LiftableMover), Interacter (+ sign), Hurtbox; the platbox has the standing size.
    static GameObject Hero(Type logic, float w, float h)
    {
        // The root's BoxCollider2D comes from the component list, and Box resizes that same
        // collider. The tag and layer are set before the children exist, so children copy the
        // player layer unless it is overridden below.
        GameObject hero = Obj("Gale", null, logic, typeof(Mover2), typeof(BoxCollider2D), typeof(LiftableMover));
        hero.tag = GL.tag_player;
        hero.layer = GL.num_layer_PLAYER;
        Box(hero, w, h);

        GameObject interacter = Obj("Interacter", hero.transform, typeof(BoxCollider2D), typeof(GaleInteracter));
        interacter.layer = GL.num_layer_INTERACTER;
        interacter.tag = GL.tag_player;
        // The interacter is a trigger the same size as the platbox. The "Sign" sprite is placed h
        // above its centre, one body height up.
        Box(interacter, w, h, 0f, 0f, true);
        Sr("Sign", interacter.transform, 0f, h);

        Hurtbox hurtbox = Obj("Hurtbox", hero.transform, typeof(BoxCollider2D), typeof(Hurtbox)).GetComponent<Hurtbox>();
        hurtbox.gameObject.layer = GL.num_layer_HURTBOX;
        // A friendly trigger hurtbox of the standing size, with poise 1, tied back to the root.
        Box(hurtbox.gameObject, w, h, 0f, 0f, true);
        hurtbox.logic_holder = hero.transform;
        hurtbox.team_orientation = Hitbox.TEAM_ORIENTATION.FRIENDLY;
        hurtbox.poise = 1f;
        return hero;
    }

    static SpriteRenderer Graphic(Transform parent, string controller, Type events)
    {
        // The event script type is passed in, so P2 gets GaleSpriteScript and P1 gets
        // SpriteEventScript. "ItemSprite" sits 1.5 above the graphic.
        GameObject g = Obj("Graphic", parent, typeof(SpriteRenderer), typeof(Animator), typeof(DPSpritePalette), events);
        g.GetComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Animations/" + controller);
        Sr("ItemSprite", g.transform, 0f, 1.5f);
        return g.GetComponent<SpriteRenderer>();
    }

    static void HeroHitbox(Transform hero, string name, float w, float h, float x, float y)
    {
        // A friendly trigger box w by h at (x, y) on the hitbox layer, tied to the hero root. The
        // team is always FRIENDLY.
        GameObject go = Obj(name, hero, typeof(BoxCollider2D), typeof(Hitbox));
        go.layer = GL.num_layer_HITBOX;
        Box(go, w, h, x, y, true);
        Hitbox hitbox = go.GetComponent<Hitbox>();
        hitbox.logic_holder = hero;
        hitbox.team_orientation = Hitbox.TEAM_ORIENTATION.FRIENDLY;
    }

    static Light Lamp(string name, Transform parent, LightType type)
    {
        Light light = Add<Light>(name, parent);
        light.type = type;
        // Both lamps start with a range of 0.
        light.range = 0f;
        return light;
    }

    static GameObject GaleTwo()
    {
        // The P2 platbox is 0.625 by 1.875.
        GameObject hero = Hero(typeof(GaleLogic), 0.625f, 1.875f);
        Transform t = hero.transform;
        GaleLogic gale = hero.GetComponent<GaleLogic>();
        // Hero made exactly one Hurtbox child, so this picks that one.
        gale._hurtbox = hero.GetComponentInChildren<Hurtbox>();
        gale.original_texture = new Texture2D(64, 64, TextureFormat.RGBA32, false);
        // P2's graphic is nested under "GraphicHolder", and its GaleSpriteScript is pointed back
        // at the logic.
        Graphic(Obj("GraphicHolder", t).transform, "GaleLogic", typeof(GaleSpriteScript)).GetComponent<GaleSpriteScript>().gale_logic = gale;
        Sr("AimReticule1", t);
        Sr("AimReticule2", t);
        Sr("AimReticule3", t);
        // The front boxes sit 0.9 to 1 unit ahead, air_2 0.75 behind, and the up and down boxes
        // 1.25 above and below the centre.
        HeroHitbox(t, "Hitbox_front_1", 1.5f, 1.25f, 0.9f, 0f);
        HeroHitbox(t, "Hitbox_front_2", 1.5f, 1.25f, 0.9f, 0f);
        HeroHitbox(t, "Hitbox_front_3", 1.75f, 1.5f, 1f, 0f);
        HeroHitbox(t, "Hitbox_air_1", 1.75f, 1.5f, 0.75f, 0f);
        HeroHitbox(t, "Hitbox_air_2", 1.75f, 1.5f, -0.75f, 0f);
        HeroHitbox(t, "Hitbox_up", 1.25f, 1.5f, 0f, 1.25f);
        HeroHitbox(t, "Hitbox_down", 1f, 1.25f, 0f, -1.25f);

        // The flashlight follows Gale by position (GaleLogic.LateUpdate), so it is a root object.
        Transform flashlight = Obj("GaleFlashlight", null).transform;
        gale._flashlight_parent_transform = flashlight;
        gale._flashlight_sprite_transform = Sr("FlashlightSprite", flashlight).transform;
        gale._flashlight_spotlight_light = Lamp("FlashlightSpotlight", flashlight, LightType.Spot);
        gale._flashlight_spotlight_transform = gale._flashlight_spotlight_light.transform;
        return hero;
    }

    static GameObject GaleOne()
    {
        // 0.9/1.6 and 2.3/1.6 give a 0.5625 by 1.4375 platbox.
        GameObject hero = Hero(typeof(GaleLogicOne), 0.9f / 1.6f, 2.3f / 1.6f);
        Transform t = hero.transform;
        GaleLogicOne gale = hero.GetComponent<GaleLogicOne>();
        gale._hurtbox = hero.GetComponentInChildren<Hurtbox>();
        gale.original_texture = new Texture2D(64, 64, TextureFormat.RGBA32, false);
        // P1's graphic goes straight under the root, with SpriteEventScript as its event receiver.
        Graphic(t, "GaleLogicOne", typeof(SpriteEventScript));
        Sr("AimReticule", t);
        HeroHitbox(t, "Hitbox_front", 1.25f, 1f, 0.8f, 0f);
        HeroHitbox(t, "Hitbox_air", 1.5f, 1.25f, 0.5f, 0f);
        HeroHitbox(t, "Hitbox_charged", 1.75f, 1.25f, 0.9f, 0f);
        HeroHitbox(t, "Hitbox_head", 0.75f, 0.5f, 0f, 0.9f);

        // The lamp follows Gale by position (GaleLogicOne.LateUpdate), so it is a root object.
        Transform lamp = Obj("GaleLamp", null).transform;
        gale._lamp_parent_transform = lamp;
        gale._lamp_sprite_transform = Sr("LampSprite", lamp).transform;
        gale._lamp_bulblight = Lamp("LampBulbLight", lamp, LightType.Point);
        gale._lamp_spotlight_transform = Lamp("LampSpotlight", lamp, LightType.Spot).transform;
        // Of the two heroes, only GaleLogicOne has its "_prefab" fields wired in this scene build.
        WirePrefabs(gale);
        return hero;
    }
}
