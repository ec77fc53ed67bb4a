// Spawner on "LevelBuilder" (PT2.item_gen): damage numbers, borrowed hitboxes, carcasses, loot, pickups, mines, projectiles, explosions.
using System;
using System.Collections.Generic;
using UnityEngine;

public class ItemGenerator : MonoBehaviour
{
    public enum COMPLEX_THING { P1_BOMB, P1_KOBOLD_BOMB, P1_JAVELIN_EXPLOSION }

    public List<GaleMineLogic> gale_mines = new List<GaleMineLogic>();

    public DamageNumberLogic DisplayNumber(Vector3 start_position, int number, DamageNumberLogic.DISPLAY_STYLE display_style = DamageNumberLogic.DISPLAY_STYLE.POPUP_AND_FALL, Transform target_to_follow = null) { throw new NotImplementedException("step 8"); }

    public DamageNumberLogic DisplaySymbol(Vector3 start_position, DamageNumberLogic.SYMBOL symbol, DamageNumberLogic.DISPLAY_STYLE display_style, Action callback = null) { throw new NotImplementedException("step 8"); }

    public void RemoveAllDisplayNumbersAndSymbols() { throw new NotImplementedException("step 8"); }

    public void BorrowHitbox(float box_X, bool is_true, Vector3 centroid, Vector2 size, Hitbox.AttackStat attack_stats, Transform owner = null, Hitbox.TEAM_ORIENTATION owner_team = Hitbox.TEAM_ORIENTATION.NEUTRAL, float angle = 0f) { throw new NotImplementedException("step 8"); }

    public void BorrowHitboxUsingRef(BoxCollider2D box_ref, float duration, Hitbox.AttackStat attack_stats, Transform owner, Hitbox.TEAM_ORIENTATION owner_team) { throw new NotImplementedException("step 8"); }

    public void CreateCarcass(int carcass_id, Vector3 position, Vector2 velocity, bool spin = false, bool flip_x = false, string loot_name = null, string hex_color = null) { throw new NotImplementedException("step 8"); }

    public void DropLoot(Vector3 position, string loot_name, bool flag = false) { throw new NotImplementedException("step 8"); }

    public void SpawnLoot(int loot_type, int loot_amount, Vector3 spawn_position, string gis_event, Vector2 velocity, bool is_shiny, bool is_partial_amount, bool is_facing_right, bool loaded_with_level, float angle, float gravity_scale) { throw new NotImplementedException("step 8"); }

    public void SpawnPickups(PickupLogic.PICKUP_CLASS p_class, int amount, Vector3 spawn_position) { throw new NotImplementedException("step 8"); }

    public void CreateGaleMine(int mine_type, Vector3 position, Vector2 velocity) { throw new NotImplementedException("step 8"); }

    public void DetonateGaleMine(bool is_dud) { throw new NotImplementedException("step 8"); }

    public void RemoveMineFromArray(GaleMineLogic mine) { throw new NotImplementedException("step 8"); }

    public ProjectileLogic SummonProjectile(Vector3 position) { throw new NotImplementedException("step 8"); }

    public void CreateExplosion(COMPLEX_THING thing, Vector3 position, bool flag = true) { throw new NotImplementedException("step 8"); }

    public EnemyHealthHudLogic GetEnemyHealthBar(int slot_position, string health_bar_color, float start_health_percentage, bool is_growing = false, bool show_all_health_bars_at_once = false) { throw new NotImplementedException("step 8"); }
}
