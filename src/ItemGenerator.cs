// Spawner on "LevelBuilder" (PT2.item_gen): damage numbers, borrowed hitboxes, carcasses, loot, pickups, mines, projectiles, explosions.
using System;
using System.Collections.Generic;
using UnityEngine;

public class ItemGenerator : MonoBehaviour
{
    /// <summary>
    /// CreateExplosion picks three values from each entry: the attack stat key looked up in
    /// DB.AT_map, the blast radius and the common sfx number.
    /// </summary>
    public enum COMPLEX_THING { P1_BOMB, P1_KOBOLD_BOMB, P1_JAVELIN_EXPLOSION }

    // prefabs (inspector)
    public ProjectileLogic projectile_prefab;
    public Hitbox hitbox_prefab;
    public DamageNumberLogic damage_number_prefab;
    public CarcassLogic carcass_prefab;
    public LootLogic loot_prefab;
    public PickupLogic pickup_prefab;
    public GaleMineLogic gale_mine_prefab;
    public EnemyHealthHudLogic enemy_health_bar_prefab;

    // Gale's mines in the order they were thrown; [0] is the next to detonate
    public List<GaleMineLogic> gale_mines = new List<GaleMineLogic>();

    // numbers and symbols on screen, with what to call when each one is done
    private List<DamageNumberLogic> _numbers_on_screen = new List<DamageNumberLogic>();
    /// <summary>
    /// Kept parallel to _numbers_on_screen, so entry i is the callback for number i. Both lists are
    /// always added to and removed from together, in _SpawnNumber, FixedUpdate and
    /// RemoveAllDisplayNumbersAndSymbols. Changing one without the other would pair callbacks with
    /// the wrong numbers.
    /// </summary>
    private List<Action> _number_callbacks = new List<Action>();

    // carcass ids >= 0 are PHO2 remains (carcass_sprites[id]), negative ids are PHO1 remains (stored after them)
    private const int P1_CARCASS_OFFSET = 8;

    // What a defeated enemy, a broken box or settled remains leave behind: GIS run at the drop position.
    private static Dictionary<string, string> _drop_tables = new Dictionary<string, string>
    {
        { "P1_BOX_S", "SPAWN_pickup,P1_RAI,1" },            { "P1_BOX_L", "SPAWN_pickup,P1_RAI,3" },
        { "P1_CAVE_BAT", "SPAWN_pickup,P1_RAI,1" },         { "P1_BEE", "SPAWN_pickup,P1_RAI,1" },
        { "P1_SPIDER", "SPAWN_pickup,P1_RAI,2" },           { "P1_SLIME", "SPAWN_pickup,P1_RAI,2" },
        { "P1_TOAD", "SPAWN_pickup,P1_RAI,3" },             { "P1_PERRO", "SPAWN_pickup,P1_RAI,3" },
        { "P1_WILD_BIRD", "SPAWN_pickup,P1_RAI,1" },        { "P1_ROAST_BIRD", "SPAWN_pickup,P1_RAI,1" },
        { "P1_DRAKE", "SPAWN_pickup,P1_RAI,5" },            { "P1_KOBOLD", "SPAWN_pickup,P1_RAI,5" },
        { "P1_ZOMBOT_WHITE", "SPAWN_pickup,P1_RAI,3" },     { "P1_ZOMBOT_RED", "SPAWN_pickup,P1_RAI,5" },
        { "P1_ZOMBOT_BROKEN", "SPAWN_pickup,P1_RAI,2" },    { "P1_BANDIT_BLUE", "SPAWN_pickup,P1_RAI,3" },
        { "P1_BANDIT_RED", "SPAWN_pickup,P1_RAI,5" },       { "P1_ARC", "SPAWN_pickup,P1_RAI,8" },
        { "P1_DART_STATUE", "SPAWN_pickup,P1_RAI,3" },      { "P1_DURI_FRUIT", "SPAWN_pickup,P1_RAI,1" },
        { "P1_AONC_ANURI_BONE", "SPAWN_pickup,P1_RAI,1" },  { "P1_SLIME_BOSS", "SPAWN_pickup,P1_RAI,25" },
        { "TOAD", "SPAWN_pickup,P2_KREBIT,2" },
        { "P2_BOX_KEEPER_S", "SPAWN_pickup,P2_KREBIT,1" },  { "P2_BOX_KEEPER_L", "SPAWN_pickup,P2_KREBIT,4" },
        { "P2_BOX_FAE_S", "SPAWN_pickup,P2_KREBIT,1" },     { "P2_BOX_FAE_L", "SPAWN_pickup,P2_KREBIT,4" },
    };

    /// <summary>
    /// Creates one pool per prefab before any spawn method here runs, with the sizes passed to
    /// CreatePool. For example, projectiles, hitboxes and pickups get 32 each, and health bars get
    /// 3.
    /// </summary>
    void Awake()
    {
        ObjectPoolExtensions.CreatePool(projectile_prefab, 32);
        ObjectPoolExtensions.CreatePool(hitbox_prefab, 32);
        ObjectPoolExtensions.CreatePool(damage_number_prefab, 16);
        ObjectPoolExtensions.CreatePool(carcass_prefab, 16);
        ObjectPoolExtensions.CreatePool(loot_prefab, 8);
        ObjectPoolExtensions.CreatePool(pickup_prefab, 32);
        ObjectPoolExtensions.CreatePool(gale_mine_prefab, 8);
        ObjectPoolExtensions.CreatePool(enemy_health_bar_prefab, 3);
    }

    void FixedUpdate()
    {
        // numbers switch themselves off when done: send them back to the pool
        for (int i = _numbers_on_screen.Count - 1; i >= 0; i--)
        {
            DamageNumberLogic dmg_num = _numbers_on_screen[i];
            // A number counts as running only while both its component is enabled and its object
            // is active. Switching off either one marks it as done.
            if (dmg_num.enabled && dmg_num.gameObject.activeInHierarchy) continue;

            // The callback is read before RemoveAt, because removing the entry shifts the indices.
            Action callback = _number_callbacks[i];
            _numbers_on_screen.RemoveAt(i);
            _number_callbacks.RemoveAt(i);
            // A number that only disabled its component is still active and is recycled here. One
            // whose object is already inactive is passed over, so it is not recycled twice.
            if (dmg_num.gameObject.activeInHierarchy) dmg_num.gameObject.Recycle();
            // Runs last, after both lists have dropped the entry. A callback that spawns a new
            // number only appends beyond index i.
            if (callback != null) callback();
        }
    }

    /* == Damage numbers and symbols == */

    DamageNumberLogic _SpawnNumber(Vector3 start_position, Action callback)
    {
        // Each spawned number or symbol is registered with its callback (possibly null), so
        // FixedUpdate can later recycle it and call the callback.
        DamageNumberLogic dmg_num = ObjectPoolExtensions.Spawn(damage_number_prefab, start_position);
        _numbers_on_screen.Add(dmg_num);
        _number_callbacks.Add(callback);
        return dmg_num;
    }

    public DamageNumberLogic DisplayNumber(Vector3 start_position, int number, DamageNumberLogic.DISPLAY_STYLE display_style = DamageNumberLogic.DISPLAY_STYLE.POPUP_AND_FALL, Transform target_to_follow = null)
    {
        // Numbers never get a callback; only symbols can have one.
        DamageNumberLogic dmg_num = _SpawnNumber(start_position, null);
        dmg_num.DisplayNumber(start_position, number, display_style, target_to_follow);
        return dmg_num;
    }

    public DamageNumberLogic DisplaySymbol(Vector3 start_position, DamageNumberLogic.SYMBOL symbol, DamageNumberLogic.DISPLAY_STYLE display_style, Action callback = null)
    {
        // The callback, if given, is run by FixedUpdate once the symbol has switched itself off.
        DamageNumberLogic dmg_num = _SpawnNumber(start_position, callback);
        dmg_num.DisplaySymbol(start_position, symbol, display_style);
        return dmg_num;
    }

    public void RemoveAllDisplayNumbersAndSymbols()
    {
        // Recycles every number still active and then empties both lists. Pending callbacks are
        // dropped without being called.
        foreach (DamageNumberLogic dmg_num in _numbers_on_screen)
        {
            if (dmg_num.gameObject.activeInHierarchy) dmg_num.gameObject.Recycle();
        }
        _numbers_on_screen.Clear();
        _number_callbacks.Clear();
    }

    /* == Borrowed hitboxes == */

    // hitbox_duration: how long the hitbox lasts; use_box_collider: box collider of 'size' (else a circle of radius size.x)
    public void BorrowHitbox(float hitbox_duration, bool use_box_collider, Vector3 centroid, Vector2 size, Hitbox.AttackStat attack_stats, Transform owner = null, Hitbox.TEAM_ORIENTATION owner_team = Hitbox.TEAM_ORIENTATION.ENEMY, float angle = 0f)
    {
        // The hitbox is spawned at the centroid, and every other setting, including the default
        // ENEMY team and angle 0f, is handed to SetBorrowedHitboxProperties.
        Hitbox hitbox = ObjectPoolExtensions.Spawn(hitbox_prefab, centroid);
        hitbox.SetBorrowedHitboxProperties(hitbox_duration, use_box_collider, size, attack_stats, owner, owner_team, angle);
    }

    // a hitbox over the same area as an existing box collider
    public void BorrowHitboxUsingRef(BoxCollider2D box_ref, float duration, Hitbox.AttackStat attack_stats, Transform owner, Hitbox.TEAM_ORIENTATION owner_team)
    {
        // Bounds is the collider's world-space axis-aligned box. The borrowed box uses its center
        // and size and keeps the default angle of 0f.
        Bounds area = box_ref.bounds;
        BorrowHitbox(duration, true, area.center, area.size, attack_stats, owner, owner_team);
    }

    /* == Remains, loot and pickups == */

    public void CreateCarcass(int carcass_id, Vector3 position, Vector2 velocity, bool spin = false, bool flip_x = false, string loot_name = null, string hex_color = null)
    {
        // Non-negative ids index carcass_sprites directly: id 3 gives index 3. Negative ids are
        // subtracted from the offset: id -1 gives 8 - (-1) = 9, and id -2 gives 10.
        int sprite_index = (carcass_id >= 0) ? carcass_id : P1_CARCASS_OFFSET - carcass_id;
        CarcassLogic carcass = ObjectPoolExtensions.Spawn(carcass_prefab, position);
        carcass.SetCarcass(PT2.sprite_lib.carcass_sprites[sprite_index], velocity, spin, flip_x, loot_name, hex_color);
    }

    // Drops what the named drop table holds; unless guaranteed, there is only an even chance of a drop.
    public void DropLoot(Vector3 position, string loot_name, bool guaranteed = false)
    {
        // An unknown table name throws before the random roll, so a misspelt name fails even on
        // calls that would have dropped nothing.
        if (!_drop_tables.ContainsKey(loot_name))
        {
            throw new Exception("DropLoot doesn't recognize the drop table : " + loot_name);
        }
        // Random.value lies in [0, 1], so a non-guaranteed drop returns with nothing about half
        // the time.
        if (!guaranteed && UnityEngine.Random.value < 0.5f)
        {
            return;
        }
        // The table entry is a GIS string such as "SPAWN_pickup,P1_RAI,3", run at the drop
        // position.
        PT2.GIS_ProcessInstructions(_drop_tables[loot_name], position);
    }

    public void SpawnLoot(int loot_type, int loot_amount, Vector3 spawn_position, string gis_event, Vector2 velocity, bool is_shiny, bool is_partial_amount, bool is_facing_right, bool loaded_with_level, float angle, float gravity_scale)
    {
        LootLogic loot = ObjectPoolExtensions.Spawn(loot_prefab, spawn_position);
        loot.SetAttributes(loot_type, loot_amount, gis_event, velocity, is_shiny, is_partial_amount, is_facing_right, loaded_with_level, angle, gravity_scale);
    }

    // Pays out the amount in the largest coins first, each popping up at its own angle.
    public void SpawnPickups(PickupLogic.PICKUP_CLASS p_class, int amount, Vector3 spawn_position)
    {
        // Each pass picks the largest coin that still fits the remaining amount. For P1_RAI,
        // amount 9 pays 5, then 3 (4 left), then 1. For P2_KREBIT, amount 7 pays 4, 2 and 1. An
        // amount of 0 or less spawns nothing. An unsupported class throws only when amount is
        // above 0.
        while (amount > 0)
        {
            PickupLogic.PICKUP_TYPE coin;
            int coin_value;
            if (p_class == PickupLogic.PICKUP_CLASS.P1_RAI)
            {
                if (amount >= 5) { coin = PickupLogic.PICKUP_TYPE.P1_5_rai; coin_value = 5; }
                else if (amount >= 3) { coin = PickupLogic.PICKUP_TYPE.P1_3_rai; coin_value = 3; }
                else { coin = PickupLogic.PICKUP_TYPE.P1_1_rai; coin_value = 1; }
            }
            else if (p_class == PickupLogic.PICKUP_CLASS.P2_KREBIT)
            {
                if (amount >= 8) { coin = PickupLogic.PICKUP_TYPE.P2_8_krebits; coin_value = 8; }
                else if (amount >= 4) { coin = PickupLogic.PICKUP_TYPE.P2_4_krebits; coin_value = 4; }
                else if (amount >= 2) { coin = PickupLogic.PICKUP_TYPE.P2_2_krebits; coin_value = 2; }
                else { coin = PickupLogic.PICKUP_TYPE.P2_1_krebits; coin_value = 1; }
            }
            else
            {
                throw new Exception("SpawnPickups has no pickups for PICKUP_CLASS : " + p_class);
            }

            PickupLogic pickup = ObjectPoolExtensions.Spawn(pickup_prefab, spawn_position);
            // Each coin gets its own random launch: x between -3 and 3, y between 8 and 12.
            pickup.SetPickup(coin, new Vector2(-3f + 6f * UnityEngine.Random.value, 8f + 4f * UnityEngine.Random.value));
            // A coin is only chosen when amount is at least its value, so amount ends at exactly
            // 0.
            amount -= coin_value;
        }
    }

    /* == Gale's mines == */

    public void CreateGaleMine(int mine_type, Vector3 position, Vector2 velocity)
    {
        // Each new mine is appended, so gale_mines[0] is always the oldest mine still queued.
        GaleMineLogic mine = ObjectPoolExtensions.Spawn(gale_mine_prefab, position);
        mine.SetMine(mine_type, velocity);
        gale_mines.Add(mine);
    }

    // Sets off the oldest mine; a dud (unlit too long) takes itself away and only leaves the queue.
    public void DetonateGaleMine(bool is_dud)
    {
        // With no mine queued, the call does nothing.
        if (gale_mines.Count == 0)
        {
            return;
        }

        // A dud is dropped without StartDetonateProcess being called. Otherwise the mine leaves
        // the queue only when StartDetonateProcess returns true; on false it stays first in line
        // for the next call.
        if (is_dud || gale_mines[0].StartDetonateProcess())
        {
            gale_mines.RemoveAt(0);
            if (gale_mines.Count > 0)
            {
                // The new front mine is told it is next, and only when one is left.
                gale_mines[0].YouAreNext();
            }
        }
    }

    public void RemoveMineFromArray(GaleMineLogic mine)
    {
        // Removes the first match only. The next mine is not told it is next here, even when the
        // removed one was at index 0.
        gale_mines.Remove(mine);
    }

    /* == Projectiles and explosions == */

    // The caller gives it its type and movement (SetProjectileType, SetMovement).
    public ProjectileLogic SummonProjectile(Vector3 position)
    {
        // Returns the pooled projectile without configuring it.
        return ObjectPoolExtensions.Spawn(projectile_prefab, position);
    }

    // A blast that hurts everyone around it, or only Gale's foes when it is Gale's own (is_friendly).
    public void CreateExplosion(COMPLEX_THING thing, Vector3 position, bool is_friendly = true)
    {
        string attack_stat;
        float radius;
        int sfx;
        // The switch only chooses values. All effects and the hitbox come after it, so an unknown
        // value throws before anything is shown or played.
        switch (thing)
        {
        case COMPLEX_THING.P1_BOMB:
            attack_stat = "p1_bomb"; radius = 2f; sfx = 27;
            break;
        case COMPLEX_THING.P1_KOBOLD_BOMB:
            attack_stat = "p1_kobold_bomb"; radius = 1.25f; sfx = 114;
            break;
        case COMPLEX_THING.P1_JAVELIN_EXPLOSION:
            attack_stat = "p1_javelin_explosion"; radius = 1.5f; sfx = 104;
            break;
        default:
            throw new Exception("CreateExplosion doesn't recognize requested enum COMPLEX_THING");
        }

        // Camera shake, sound, light burst and two particle kinds all play at the blast position
        // before the hitbox is made.
        PT2.camera_control.ActionShake(0.25f, 0.0625f, 2);
        PT2.sound_g.PlayCommonSfx(sfx, position, 1f, 0.5f, GL.M_RandomPitch(1f, 0.1f));
        PT2.juicer.J_BurstLight(GL.color_orange, position, 16f, 5f, 4f, -2f, 35f, LeanTweenType.easeOutQuad);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.BOMB_BLAST, position, 0, Vector2.zero, DIRECTION.RIGHT);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.POW_RAYS, position, 1, Vector2.zero, DIRECTION.RIGHT);

        // A circle (use_box_collider false) whose radius is size.x, lasting 0.1f, with no owner
        // transform. Friendly blasts use the FRIENDLY team; all others use NEUTRAL.
        BorrowHitbox(0.1f, false, position, new Vector2(radius, radius), DB.AT_map[attack_stat], null,
                     is_friendly ? Hitbox.TEAM_ORIENTATION.FRIENDLY : Hitbox.TEAM_ORIENTATION.NEUTRAL);
    }

    /* == HUD == */

    // A boss health bar under the GUI camera; unless all are shown at once, the bars already up leave.
    public EnemyHealthHudLogic GetEnemyHealthBar(int slot_position, string health_bar_color, float start_health_percentage, bool is_growing = false, bool show_all_health_bars_at_once = false)
    {
        // Unless all bars are to be shown, every bar currently out of the pool is told to Exit
        // before the new one is spawned.
        if (!show_all_health_bars_at_once)
        {
            foreach (EnemyHealthHudLogic bar_on_screen in ObjectPoolExtensions.GetSpawned(enemy_health_bar_prefab))
            {
                bar_on_screen.Exit();
            }
        }

        // The new bar is spawned after the loop, so it is never among the bars told to Exit.
        EnemyHealthHudLogic bar = ObjectPoolExtensions.Spawn(enemy_health_bar_prefab);
        // The last argument is true whenever the game is not PHO 2.
        bar.SetUp(slot_position, health_bar_color, start_health_percentage, is_growing, !PT2.IS_PHO_2);
        return bar;
    }
}
