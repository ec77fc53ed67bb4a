// The game's prefabs, built in code as its prefab assets would hold them, registered as "Prefabs/<ClassName>".
using UnityEngine;
using TEAM = Hitbox.TEAM_ORIENTATION;
using MAT = Hurtbox.HURTBOX_MATERIAL;

public static class Prefabs
{
    /// <summary>
    /// Runs the group builders in a fixed order with Engine.MakingPrefabs raised. The finally
    /// lowers the flag again even when a builder throws, so objects made afterwards, such as the
    /// scene's, are built with it off.
    /// </summary>
    public static void BuildAll()
    {
        Engine.MakingPrefabs = true;
        try
        {
            Level();
            Puzzles();
            Critters();
            Enemies();
            Bosses();
            Runtime();
            Engines();
        }
        finally { Engine.MakingPrefabs = false; }
    }

    // ---------------- helpers ----------------

    static GameObject Make(string name, GameObject parent = null, string layer = null, string tag = null, float x = 0f, float y = 0f)
    {
        // The layer name must be one the project defines, since NameToLayer turns it into the
        // layer number. A null layer or tag leaves the object at its default.
        GameObject go = new GameObject(name);
        if (parent != null) go.transform.parent = parent.transform;
        // The position is set after parenting, so x and y are offsets from the parent's origin, or
        // world coordinates when there is no parent.
        go.transform.localPosition = new Vector3(x, y, 0f);
        if (layer != null) go.layer = LayerMask.NameToLayer(layer);
        if (tag != null) go.tag = tag;
        return go;
    }

    /// <summary>
    /// The key comes from the object's name, so a root made by Root&lt;BoxLogic&gt; is found as
    /// "Prefabs/BoxLogic". Objects made by Make with an explicit name, such as "Hitbox" or "Light",
    /// register under that name instead.
    /// </summary>
    static GameObject Register(GameObject go) { Resources.RegisterPrefab("Prefabs/" + go.name, go); return go; }

    // A root named after its main class; the class is added by the caller once the parts are in place.
    static GameObject Root<T>(string layer = null, string tag = null) { return Make(typeof(T).Name, null, layer, tag); }

    /// <summary>
    /// Adds the main class only after the caller has built the colliders, bodies and children, then
    /// registers the object. It returns the component so the caller can fill its inspector fields
    /// afterwards.
    /// </summary>
    static T Finish<T>(GameObject go) where T : Component { T c = go.AddComponent<T>(); Register(go); return c; }

    /// <summary>
    /// The box is w by h, centred at (ox, oy) in the object's own space. A trigger box reports
    /// overlaps without blocking movement.
    /// </summary>
    static BoxCollider2D Box(GameObject go, float w, float h, bool trigger = false, float ox = 0f, float oy = 0f)
    {
        BoxCollider2D bc = go.AddComponent<BoxCollider2D>();
        bc.size = new Vector2(w, h);
        bc.offset = new Vector2(ox, oy);
        bc.isTrigger = trigger;
        return bc;
    }

    /// <summary>
    /// Hurt and Hit pass half their width as the radius, so a width of 0.8 gives a circle of radius
    /// 0.4 that spans the same 0.8 as the box it replaces.
    /// </summary>
    static CircleCollider2D Circle(GameObject go, float r, bool trigger = false, float ox = 0f, float oy = 0f)
    {
        CircleCollider2D cc = go.AddComponent<CircleCollider2D>();
        cc.radius = r;
        cc.offset = new Vector2(ox, oy);
        cc.isTrigger = trigger;
        return cc;
    }

    /// <summary>
    /// The default is a dynamic body under normal gravity. A kinematic body moves only when code
    /// moves it, and Unity applies no gravity to it, whatever its scale.
    /// </summary>
    static Rigidbody2D Body(GameObject go, bool kinematic = false, float gravity = 1f)
    {
        Rigidbody2D rb = go.AddComponent<Rigidbody2D>();
        rb.isKinematic = kinematic;
        rb.gravityScale = gravity;
        return rb;
    }

    // The animator's controller carries the animation-event table "Animations/<owner class>" (an empty one if none is written).
    static Animator Animate(GameObject go, string owner)
    {
        Animator anim = go.AddComponent<Animator>();
        // Graphic passes the root's name as the owner, and Root names the root after its class. A
        // VarmintLogic graphic therefore loads "Animations/VarmintLogic".
        anim.runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Animations/" + owner);
        return anim;
    }

    // The drawn child: SpriteRenderer (+ Animator) (+ SpriteEventScript, which the animation events reach).
    static GameObject Graphic(GameObject root, bool events = false, string name = "Graphic", bool animated = true)
    {
        // The child sits at the root's origin. Passing animated as false leaves a bare
        // SpriteRenderer with no Animator, and the animation events need both an Animator and the
        // SpriteEventScript.
        GameObject g = Make(name, root);
        g.AddComponent<SpriteRenderer>();
        if (animated) Animate(g, root.name);
        if (events) g.AddComponent<SpriteEventScript>();
        return g;
    }

    static SpriteRenderer Sprite(GameObject root, string name, int order = 0)
    {
        SpriteRenderer sr = Make(name, root).AddComponent<SpriteRenderer>();
        // Among the root's sprites, a higher order draws on top. "Highlight" at 1 covers the
        // Graphic child, which keeps the default order of 0.
        sr.sortingOrder = order;
        return sr;
    }

    static Hurtbox Hurt(GameObject root, TEAM team, float w = 1f, float h = 1f, string name = "Hurtbox", bool circle = false, float x = 0f, float y = 0f, MAT mat = MAT.NONE)
    {
        // The child goes on the "Hurtbox" layer at (x, y), and its collider is always a trigger. A
        // circle uses only w, as the diameter. logic_holder points back at the root, not at this
        // child.
        GameObject g = Make(name, root, "Hurtbox", null, x, y);
        if (circle) Circle(g, w / 2f, true); else Box(g, w, h, true);
        Hurtbox hb = g.AddComponent<Hurtbox>();
        hb.logic_holder = root.transform;
        hb.team_orientation = team;
        hb.hurtbox_material = mat;
        hb.poise = 1f; // the prefabs' knock-back divisor (0 would make NaN knock-backs)
        return hb;
    }

    static Hitbox Hit(GameObject root, TEAM team, float w = 1f, float h = 1f, string name = "Hitbox", bool circle = false, float x = 0f, float y = 0f)
    {
        // The shape follows the same rules as Hurt, on the "Hitbox" layer. No material or poise is
        // set, and for some values no team either: the callers below always pass one.
        GameObject g = Make(name, root, "Hitbox", null, x, y);
        if (circle) Circle(g, w / 2f, true); else Box(g, w, h, true);
        Hitbox hb = g.AddComponent<Hitbox>();
        hb.logic_holder = root.transform;
        hb.team_orientation = team;
        return hb;
    }

    // A walking/flying actor: solid platbox first (Mover2 takes the first collider), Mover2, the graphic.
    static GameObject Actor<T>(string layer, float w, float h, bool mover, bool events, bool animated = true)
    {
        // A width of 0 skips the platbox, and h is then ignored. Callers such as Varmint, Spider
        // and Creep either add their own collider afterwards or go without one.
        GameObject go = Root<T>(layer);
        if (w > 0f) Box(go, w, h);
        if (mover) go.AddComponent<Mover2>();
        Graphic(go, events, "Graphic", animated);
        return go;
    }

    // An enemy with its graphic, one hurtbox and (if asked) one hitbox.
    static T Enemy<T>(float w, float h, bool mover, bool events, bool hitbox, TEAM team = TEAM.ENEMY, string layer = "Enemy", MAT mat = MAT.NONE) where T : MonoBehaviour
    {
        // A zero size falls back to a 1 by 1 hurtbox and hitbox, while Actor still skips the
        // platbox. For example, Enemy<CreepLogic>(0, 0, ...) gets no solid collider but does get 1
        // by 1 hurt and hit boxes. The hurtbox is always created before the hitbox.
        GameObject go = Actor<T>(layer, w, h, mover, events);
        Hurt(go, team, w > 0f ? w : 1f, h > 0f ? h : 1f, mat: mat);
        if (hitbox) Hit(go, team, w > 0f ? w : 1f, h > 0f ? h : 1f);
        return Finish<T>(go);
    }

    static WaterReleaseLogic WaterReleaser(GameObject parent, string name, float x, float y)
    {
        // With no parent, x and y are ignored and the releaser is its own root at the origin. The
        // controller is always "Animations/WaterReleaseLogic", whatever the parent's name.
        // Registering is left to the caller, and only the parentless one is registered.
        GameObject g = parent == null ? Make(name) : Make(name, parent, null, null, x, y);
        g.AddComponent<SpriteRenderer>();
        Animate(g, "WaterReleaseLogic");
        return g.AddComponent<WaterReleaseLogic>();
    }

    // ---------------- terrain and level structure ----------------

    static void Level()
    {
        // All three collider kinds go on one object. Only the box is sized (1 by 1); the polygon
        // and edge colliders keep their default shapes.
        GameObject go = Root<TerrainLogic>("Ground");
        Box(go, 1f, 1f); go.AddComponent<PolygonCollider2D>(); go.AddComponent<EdgeCollider2D>();
        Finish<TerrainLogic>(go);

        go = Root<TriggerLogic>("NPC", "trigger");
        Box(go, 1f, 1f, true);
        Finish<TriggerLogic>(go);

        go = Root<AIZone>("AI_Zone");
        // Both zone colliders are triggers, so the zone only detects and never blocks.
        Box(go, 1f, 1f, true); go.AddComponent<PolygonCollider2D>().isTrigger = true;
        Finish<AIZone>(go);

        go = Root<WaterLogic>("Water");
        Box(go, 1f, 1f, true);
        Finish<WaterLogic>(go);

        go = Root<WaterCircleLogic>();
        // The renderer and animator sit on the root itself rather than on a Graphic child.
        go.AddComponent<SpriteRenderer>(); Animate(go, "WaterCircleLogic");
        Finish<WaterCircleLogic>(go);

        go = Root<FunnelStart>("Interactive", "door");
        // A 1 by 2 trigger on the "Interactive" layer with the "door" tag, plus a graphic that
        // receives animation events.
        Box(go, 1f, 2f, true);
        Graphic(go, true);
        Finish<FunnelStart>(go);

        go = Root<PipeNodeLogic>("Interactive");
        Box(go, 2f, 2f, true);
        Graphic(go);
        Finish<PipeNodeLogic>(go);

        go = Root<LiftDoorLogic>("Ground");
        Box(go, 1f, 4f);
        // The extra polygon and edge colliders start disabled, so at first only the 1 by 4 box is
        // solid. The object also carries a TerrainLogic beside its own class.
        go.AddComponent<PolygonCollider2D>().enabled = false; go.AddComponent<EdgeCollider2D>().enabled = false;
        go.AddComponent<TerrainLogic>();
        // "Front" at order 1 draws over "Back" at 0.
        Sprite(go, "Back", 0); Sprite(go, "Front", 1);
        Finish<LiftDoorLogic>(go);

        go = Root<SolidWallLogic>("Ground");
        Box(go, 1f, 3f); go.AddComponent<EdgeCollider2D>();
        Graphic(go);
        Finish<SolidWallLogic>(go);

        go = Root<MovingLadderLogic>("Ladder");
        Box(go, 1f, 4f, true);
        Graphic(go, false, "Graphic", false);
        Finish<MovingLadderLogic>(go);

        go = Root<ParallaxScroller>();
        go.AddComponent<MeshRenderer>();
        Finish<ParallaxScroller>(go);

        go = Root<AnimatedTileLogic>();
        SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
        Animator anim = Animate(go, "AnimatedTileLogic");
        AnimatedTileLogic tile = Finish<AnimatedTileLogic>(go);
        // The fields are filled after Finish because the component only exists once Finish has
        // added it.
        tile.sprite = sr; tile.anim = anim; tile._transform = go.transform;

        go = Root<LightUnitLogic>();
        go.AddComponent<Light>();
        Finish<LightUnitLogic>(go);

        go = Root<SpotLightLogic>();
        go.AddComponent<Light>().type = LightType.Spot;
        Finish<SpotLightLogic>(go);

        go = Root<MakeShiftOWPLogic>("OneWayPlatform");
        // The edge collider keeps its default points. A neutral 1 by 0.5 hurtbox sits at the same
        // origin.
        go.AddComponent<EdgeCollider2D>();
        Graphic(go, false, "Graphic", false);
        Hurt(go, TEAM.NEUTRAL, 1f, 0.5f);
        Finish<MakeShiftOWPLogic>(go);

        go = Root<SpinScript>();
        Graphic(go, false, "Graphic", false);
        Finish<SpinScript>(go);

        // test props: a LeanTween box, a sliding animated sprite that vanishes when touched
        go = Root<LeanTestLogic>();
        // The body is kinematic with no gravity, so the box stays where code puts it.
        go.AddComponent<SpriteRenderer>(); Box(go, 1f, 1f); Body(go, true, 0f);
        Finish<LeanTestLogic>(go);

        go = Root<TestScript>();
        go.AddComponent<SpriteRenderer>(); Animate(go, "TestScript"); Box(go, 1f, 1f, true); Body(go, true, 0f);
        Finish<TestScript>(go);

        go = Root<AONCLogic>();
        // Only a neutral 1 by 1 hurtbox; no renderer or collider on the root.
        Hurt(go, TEAM.NEUTRAL);
        Finish<AONCLogic>(go);
    }

    // ---------------- puzzles and liftables ----------------

    static void Puzzles()
    {
        GameObject go = Root<HitSwitchLogic>("Ground");
        // A solid 1 by 1 box, plus a radius-0.5 circle that starts disabled.
        Box(go, 1f, 1f); Circle(go, 0.5f).enabled = false;
        SpriteRenderer sprite = Graphic(go).GetComponent<SpriteRenderer>();
        SpriteRenderer highlight = Sprite(go, "Highlight", 1);
        // The hurtbox is 1.1 square, which reaches 0.05 past each side of the solid 1 by 1 box.
        Hurt(go, TEAM.NEUTRAL, 1.1f, 1.1f);
        HitSwitchLogic hs = Finish<HitSwitchLogic>(go);
        hs._sprite = sprite; hs._highlight = highlight;

        go = Root<MassCheckerLogic>();
        Graphic(go);
        Finish<MassCheckerLogic>(go);

        // The standalone releaser registers as "Prefabs/WaterReleaseLogic", the key that Scene's
        // table maps water_releaser_prefab to.
        Register(WaterReleaser(null, "WaterReleaseLogic", 0f, 0f).gameObject);

        go = Root<BambooSwitchLogic>("Interactive", "bamboo_switch");
        Box(go, 1.5f, 1f);
        Graphic(go);
        // 81/48 puts the releaser 1.6875 units to the right of the switch's origin.
        WaterReleaser(go, "WaterReleaser", 81f / 48f, -0.5624008f);
        Finish<BambooSwitchLogic>(go);

        go = Root<WaterLeafLogic>("Ground");
        // A 2.5 by 0.5 rectangle running from x -1.5 to 1, so its centre lies 0.25 left of the
        // origin.
        go.AddComponent<PolygonCollider2D>().SetPath(0, new[] { new Vector2(-1.5f, -0.25f), new Vector2(1f, -0.25f), new Vector2(1f, 0.25f), new Vector2(-1.5f, 0.25f) });
        Graphic(go, false, "AnimObject");
        // Order -1 draws this sprite behind "AnimObject", which is at 0.
        Sprite(go, "AnimObjectB", -1);
        WaterReleaser(go, "WaterReleaser", 1.5f, -0.3f);
        Finish<WaterLeafLogic>(go);

        go = Root<SproutSeedLogic>("Interactive", "seed");
        go.AddComponent<SpriteRenderer>(); Animate(go, "SproutSeedLogic");
        Box(go, 1f, 1f);
        EdgeCollider2D[] edges = new EdgeCollider2D[5];
        // Builds five 2-unit one-way edges (x -1 to 1) at heights 2 + 1.8 i: 2, 3.8, 5.6, 7.4 and
        // 9.2. All start disabled and go into edges from the bottom up.
        for (int i = 0; i < 5; i++)
        {
            edges[i] = Make("OWP", go, "OneWayPlatform", null, 0f, 2f + 1.8f * i).AddComponent<EdgeCollider2D>();
            edges[i].points = new[] { new Vector2(-1f, 0f), new Vector2(1f, 0f) };
            edges[i].enabled = false;
        }
        Finish<SproutSeedLogic>(go).edges = edges;

        go = Root<WaterWheelLogic>("Interactive", "water_wheel");
        // A solid circle of radius 1.5.
        Circle(go, 1.5f);
        Body(go, false, 0f);   // turned by AddTorque; the Interactive layer touches no terrain
        Graphic(go);
        Finish<WaterWheelLogic>(go);

        go = Root<FruitLogic>("Enemy");
        // A 0.4 radius gives a 0.8 diameter, matching the 0.8 hit and hurt boxes. The dynamic body
        // falls under normal gravity.
        Circle(go, 0.4f);
        Body(go);
        Graphic(go);
        Hit(go, TEAM.NEUTRAL, 0.8f, 0.8f);
        Hurt(go, TEAM.NEUTRAL, 0.8f, 0.8f);
        Finish<FruitLogic>(go);

        go = Root<ShootTargetLogic>("Enemy");
        Hurt(go, TEAM.NEUTRAL);
        // "MainGraphic" at order 1 draws over "StickGraphic" at 0.
        Sprite(go, "MainGraphic", 1);
        Sprite(go, "StickGraphic", 0);
        Finish<ShootTargetLogic>(go);

        // every liftable carries both (BoxLogic.MasterSetWhat always calls its special_logic)
        go = Root<BoxLogic>("Liftable");
        Box(go, 1f, 1f); Circle(go, 0.5f).enabled = false;
        Body(go);
        Graphic(go);
        go.AddComponent<SpecialLiftableLogic>();
        Finish<BoxLogic>(go);
        // The same object is registered a second time, so loading "Prefabs/SpecialLiftableLogic"
        // returns the BoxLogic root.
        Resources.RegisterPrefab("Prefabs/SpecialLiftableLogic", go);
    }

    // ---------------- NPCs and critters ----------------

    static void Critters()
    {
        GameObject go = Actor<NpcLogic>("NPC", 1f, 1.5f, true, false);
        go.tag = "npc";
        // Actor builds the platbox solid, and this turns it into a trigger, so the NPC reports
        // overlaps instead of colliding.
        go.GetComponent<BoxCollider2D>().isTrigger = true;
        Finish<NpcLogic>(go);

        // These actors are on the neutral team. Only AnimalLifeLogic gets a hitbox.
        Enemy<P1CohortLogic>(1f, 1.5f, true, true, false, TEAM.NEUTRAL);
        Enemy<AnimalLifeLogic>(1.5f, 1f, true, false, true, TEAM.NEUTRAL, mat: MAT.HIDE);
        Enemy<AnimalLifeSmallLogic>(0.5f, 0.5f, true, true, false, TEAM.NEUTRAL, mat: MAT.HIDE);
    }

    // ---------------- enemies ----------------

    static void Enemies()
    {
        GameObject go = Enemy<VarmintLogic>(0f, 0f, false, true, false).gameObject;
        // Width 0 gave no platbox, so this trigger box is added to the root after Finish. Enemy
        // has already made a 1 by 1 hurtbox, and the hitbox added next is a circle of diameter 1.
        Box(go, 1f, 1f, true); // on the Enemy layer, where GL.E_AlertNearbyAllies finds it
        Hit(go, TEAM.ENEMY, circle: true);

        go = Actor<SpiderLogic>("Enemy", 0f, 0f, false, true);
        // No platbox: a solid radius-0.5 circle on a kinematic body with no gravity.
        Circle(go, 0.5f);
        Body(go, true, 0f);
        Hurt(go, TEAM.ENEMY, mat: MAT.HIDE);
        Finish<SpiderLogic>(go);

        go = Root<JointCritterLogic>("Enemy");
        // The gravity scale of 4 only takes effect if the body becomes dynamic, since a kinematic
        // body ignores gravity.
        Body(go, true, 4f);
        go.AddComponent<DistanceJoint2D>();
        Hurt(go, TEAM.ENEMY, 0.8f, 0.8f);
        // With circle set, 0.8 becomes the diameter (radius 0.4), unlike the 0.8 box hurtbox.
        Hit(go, TEAM.ENEMY, 0.8f, 0.8f, circle: true);
        Graphic(go, true, "AnimObject");
        Sprite(go, "StringGraphic", -1);
        Finish<JointCritterLogic>(go);

        Enemy<FlySentryLogic>(1f, 1f, true, true, false, mat: MAT.METALLIC);
        // The Eye is made only after Enemy has created the Graphic, Hurtbox and Hitbox children,
        // so the order of those calls decides its child index.
        Make("Eye", Enemy<KeeperGunnerLogic>(1f, 1.5f, true, true, true, mat: MAT.HIDE).gameObject, null, null, 0.25f, 1.15f); // its 4th child (KeeperGunnerLogic.cs:536)

        go = Actor<SecurityCamLogic>("Enemy", 1f, 1f, false, false, false);
        // No mover, no events and no animator. "LightningPoint" sits half a unit below the
        // camera's origin.
        Make("LightningPoint", go, null, null, 0f, -0.5f);
        Hurt(go, TEAM.ENEMY, mat: MAT.METALLIC);
        Finish<SecurityCamLogic>(go);

        go = Root<SnapTrapLogic>("Hurtbox");
        // The root is its own hurtbox, on the "Hurtbox" layer with a radius-0.3 trigger circle.
        // Its logic_holder is therefore itself rather than a parent.
        Circle(go, 0.3f, true);
        Graphic(go, false, "Graphic", false);
        Hurtbox self = go.AddComponent<Hurtbox>();
        self.logic_holder = go.transform; self.team_orientation = TEAM.NEUTRAL; self.poise = 1f; self.hurtbox_material = MAT.METALLIC;
        Finish<SnapTrapLogic>(go);

        Enemy<MineLogic>(1f, 1f, true, true, false);
        Enemy<P1WarriorLogic>(1f, 1.5f, true, true, true);
        Enemy<GreenToadLogic>(1f, 1f, true, true, true, mat: MAT.HIDE);
        Enemy<SlimeLogic>(1f, 0.75f, true, true, true, mat: MAT.WEAK_HIDE);
        Enemy<BurrowingMonsterLogic>(1f, 1f, true, true, true);
        // With size 0 and no mover, Creep has no solid collider, only the 1 by 1 hurt and hit
        // boxes.
        Enemy<CreepLogic>(0f, 0f, false, false, true);

        go = Actor<RockMimicLogic>("Enemy", 2f, 2f, true, false);
        Hurt(go, TEAM.ENEMY, 2f, 2f, mat: MAT.ROCK);
        Hitbox body = Hit(go, TEAM.ENEMY, 2f, 2f, "BodyHitbox");
        // The hitbox named "BodyHitbox" is kept in _body_hitbox. The field is set after Finish has
        // added the class.
        Finish<RockMimicLogic>(go)._body_hitbox = body;

        // A null layer leaves the object on the default layer.
        go = Actor<TrapShooterLogic>(null, 1f, 1f, false, false);
        Hurt(go, TEAM.NEUTRAL, 1.1f, 1.1f, mat: MAT.ROCK);
        Finish<TrapShooterLogic>(go);
    }

    // ---------------- bosses ----------------

    static void Bosses()
    {
        GameObject go = Root<P1BossToadLogic>("Enemy");
        // Three solid colliders: a 4 by 2 box 0.5 below the origin, a 3 by 1 box 1 above it, and a
        // radius-1.5 circle 0.5 above it. All are added before Mover2, so the 4 by 2 box comes
        // first.
        Box(go, 4f, 2f, false, 0f, -0.5f);
        Box(go, 3f, 1f, false, 0f, 1f);
        Circle(go, 1.5f, false, 0f, 0.5f);
        go.AddComponent<Mover2>();
        Graphic(go, true);
        // The front hitbox sits 1.5 units left of the origin and the back one 1.5 right. The 16 by
        // 4 wind box reaches 8 units to each side.
        Hit(go, TEAM.ENEMY, 2f, 2f, "HitboxFront", false, -1.5f, 0f);
        Hit(go, TEAM.ENEMY, 2f, 2f, "HitboxBack", false, 1.5f, 0f);
        Hit(go, TEAM.ENEMY, 16f, 4f, "HitboxWindAll");
        Hurt(go, TEAM.ENEMY, 2f, 2f, "HurtboxFront");
        Hurt(go, TEAM.ENEMY, 1f, 1f, "HurtboxScar", false, 0f, 1.5f);
        Hurt(go, TEAM.ENEMY, 1.5f, 2f, "HurtboxBack1", false, 1f, 0f);
        Hurt(go, TEAM.ENEMY, 1.5f, 2f, "HurtboxBack2", false, 2f, 0f);
        Finish<P1BossToadLogic>(go);

        go = Actor<P1BossDrakeLogic>("Enemy", 3f, 2f, true, true);
        // Actor gives a 3 by 2 platbox, a mover and an event graphic. The circle hitbox has
        // diameter 2, and the tail box sits at (2, -0.5).
        Hit(go, TEAM.ENEMY, 2f, 2f, "HitboxCirc", true);
        Hit(go, TEAM.ENEMY, 2f, 1f, "HitboxTail", false, 2f, -0.5f);
        Hurt(go, TEAM.ENEMY, 2f, 2f, "HurtboxFront", mat: MAT.TOUGH_HIDE);
        Hurt(go, TEAM.ENEMY, 2f, 2f, "HurtboxBack", mat: MAT.TOUGH_HIDE);
        // The two box hurtboxes share position and size but differ in name. This circle (radius 1)
        // keeps the NONE material.
        Hurt(go, TEAM.ENEMY, 2f, 2f, "HurtboxCirc", true);
        Finish<P1BossDrakeLogic>(go);

        Enemy<SlimeBossLogic>(3f, 2f, true, true, true, mat: MAT.WEAK_HIDE);
        Enemy<P1BossKoboldLogic>(1f, 1.5f, true, true, true, mat: MAT.HIDE);
        Enemy<PeaceKeeperLogic>(3f, 3f, true, true, true, mat: MAT.METALLIC);
    }

    // ---------------- run-time spawns ----------------

    static void Runtime()
    {
        GameObject go = Root<ProjectileLogic>("Hitbox");
        // The root is itself the hitbox, on the "Hitbox" layer, with a 1 by 0.1875 trigger box and
        // a radius-0.25 trigger circle on a kinematic body.
        Box(go, 1f, 0.1875f, true); Circle(go, 0.25f, true);
        Body(go, true, 0f);
        Graphic(go);
        // The main class is added before the Hitbox, so Register is called directly instead of
        // Finish. No team is set here.
        go.AddComponent<ProjectileLogic>();
        Hitbox hb = go.AddComponent<Hitbox>();
        hb.logic_holder = go.transform; hb._cleanup_method = Hitbox.CLEANUP_METHOD.PROJECTILE;
        Register(go);

        go = Root<SmartProjectileLogic>("Enemy");
        // A solid 1 by 0.5 box on the "Enemy" layer, with both a hitbox and a metallic hurtbox of
        // the same size.
        Box(go, 1f, 0.5f);
        Graphic(go, true);
        Hit(go, TEAM.ENEMY, 1f, 0.5f);
        Hurt(go, TEAM.ENEMY, 1f, 0.5f, mat: MAT.METALLIC);
        Finish<SmartProjectileLogic>(go);

        go = Make("Hitbox", null, "Hitbox");
        Box(go, 1f, 1f, true); Circle(go, 0.5f, true).enabled = false;
        // Registers as "Prefabs/Hitbox". The circle starts disabled, leaving the 1 by 1 box
        // active.
        Finish<Hitbox>(go)._cleanup_method = Hitbox.CLEANUP_METHOD.BORROWED;

        go = Root<DamageNumberLogic>();
        // Both digit sprites draw at the same order, 0.
        Sprite(go, "Left Graphic", 0); Sprite(go, "Right Graphic", 0);
        Finish<DamageNumberLogic>(go);

        go = Root<LootLogic>("Loot", "loot");
        Circle(go, 0.25f);
        Body(go);
        SpriteRenderer sprite = Sprite(go, "Graphic", 1);
        // Unlike on the hit switch, the highlight (order 0) draws under the graphic (order 1).
        SpriteRenderer highlight = Sprite(go, "Highlight", 0);
        Hurt(go, TEAM.NEUTRAL, 0.5f, 0.5f, mat: MAT.TOUGH_HIDE); // the FRUIT hurt profile keeps it (a key's sets NONE)
        LootLogic loot = Finish<LootLogic>(go);
        loot._sprite = sprite; loot._highlight = highlight; loot._transform = go.transform;

        go = Root<PickupLogic>("Pickup");
        Box(go, 0.3f, 0.3f);
        Body(go);
        Graphic(go, false, "Graphic", false);
        Finish<PickupLogic>(go);

        go = Root<GaleMineLogic>("Ignore Raycast", "gale_mine");
        // On the "Ignore Raycast" layer: a dynamic radius-0.12 circle with a larger 0.4 hurtbox
        // around it.
        Circle(go, 0.12f);
        Body(go);
        Graphic(go, false, "Graphic", false);
        Hurt(go, TEAM.NEUTRAL, 0.4f, 0.4f, mat: MAT.METALLIC);
        Finish<GaleMineLogic>(go);

        go = Root<EnemyHealthHudLogic>();
        // "FrontGraphic" at order 1 draws over "BackGraphic" at 0.
        Sprite(go, "BackGraphic", 0); Sprite(go, "FrontGraphic", 1);
        Finish<EnemyHealthHudLogic>(go);

        go = Root<CarcassLogic>("Dead");
        // A dynamic 0.8 box on the "Dead" layer. Its sprite renderer is handed to _sprite.
        Box(go, 0.8f, 0.8f);
        Body(go);
        SpriteRenderer carcass = Graphic(go).GetComponent<SpriteRenderer>();
        Finish<CarcassLogic>(go)._sprite = carcass;
    }

    // ---------------- pooled prefabs of the scene's engines ----------------

    static void Engines()
    {
        // Six roots that carry only their class, each registered under the class name.
        Finish<SA_MoveNpcLogic>(Root<SA_MoveNpcLogic>());
        Finish<SA_SystemLogic>(Root<SA_SystemLogic>());
        Finish<SA_BgTalkLogic>(Root<SA_BgTalkLogic>());
        Finish<SA_ControlCameraLogic>(Root<SA_ControlCameraLogic>());
        Finish<SA_AnimateLogic>(Root<SA_AnimateLogic>());
        Finish<JuiceSlaveLogic>(Root<JuiceSlaveLogic>());

        GameObject go = Root<CustomParticleLogic>();
        // The 0.31 box starts disabled. The body is kinematic, so its gravity scale of 1 has no
        // effect.
        Box(go, 0.31f, 0.31f).enabled = false;
        Body(go, true);
        GameObject graphic = Graphic(go);
        CustomParticleLogic p = Finish<CustomParticleLogic>(go);
        // The particle keeps its sprite, the sprite's transform and its own transform in fields.
        p.sprite = graphic.GetComponent<SpriteRenderer>(); p.sprite_transform = graphic.transform; p._transform = go.transform;

        // The names are the keys that Scene's table maps shuriken_sphere_prefab and
        // shuriken_box_prefab to.
        foreach (string name in new[] { "ShurikenSphere", "ShurikenBox" })
        {
            go = Make(name);
            go.AddComponent<ParticleSystem>();
            go.AddComponent<Renderer>();
            go.AddComponent<ShurikenParticleLogic>();
            Register(go);
        }

        // Registers as "Prefabs/Light", the key that Scene's table gives light_prefab.
        go = Make("Light");
        go.AddComponent<Light>();
        Register(go);
    }
}
