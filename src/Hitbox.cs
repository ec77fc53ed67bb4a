/*
 * Damage-dealing trigger that, once activated, stays live for a timed window and resolves each
 * overlap according to the other collider's layer. Activate stamps attack_stats with a fresh id
 * from a static counter, resets the remaining damage budget and timer, and can delay enabling its
 * collider through LeanTween. Update counts the window down and then hides or recycles the object
 * according to _cleanup_method. OnTriggerEnter2D sends hurtbox, hitbox, liftable and ground
 * contacts to their own handlers, subtracts the damage dealt from the budget, and reports the
 * resulting AttackResult to the IOwnHitbox found on logic_holder. SetBorrowedHitboxProperties
 * reconfigures an instance for another owner's attack and then activates it.
 */
using UnityEngine;

public class Hitbox : MonoBehaviour
{
    /// <summary>
    /// Shared by all hitboxes: each Activate copies it into attack_stats.activation_ID and then
    /// increments it, so consecutive activations get distinct ids that Hurtbox uses to ignore
    /// repeat contacts.
    /// </summary>
    private static int _GLOBAL_ACTIVATION_ID = 0;

    private Transform _transform;
    public Transform logic_holder;
    /// <summary>
    /// Null when logic_holder is null or has no IOwnHitbox; every result is reported through it
    /// only when it is set.
    /// </summary>
    private IOwnHitbox _my_hit;
    public TEAM_ORIENTATION team_orientation;
    public enum TEAM_ORIENTATION { FRIENDLY, ENEMY, NEUTRAL };
    public AttackStat attack_stats;
    /// <summary>
    /// Damage budget, reset from max_damage_limit by Activate and reduced by each hit's
    /// final_damage_transferred.
    /// </summary>
    private int _max_damage_counter;
    private float _time_til_deactivation;
    private bool _can_ignore_a_hurt_layer;
    /// <summary>
    /// Only consulted while _can_ignore_a_hurt_layer is true; Activate clears that flag, so
    /// DoNotHarmLayer has to be called after each Activate.
    /// </summary>
    private int _num_layer_to_ignore = -1;
    /// <summary>
    /// OWNED hides the object when it expires; BORROWED and PROJECTILE call Recycle instead.
    /// </summary>
    public CLEANUP_METHOD _cleanup_method = CLEANUP_METHOD.OWNED;
    public enum CLEANUP_METHOD { OWNED, BORROWED, PROJECTILE };
    public BoxCollider2D _bc;
    public CircleCollider2D _cc;
    /// <summary>
    /// Records which collider Activate switched off for its initial delay, so
    /// _DelayedActivationCall turns the same one back on.
    /// </summary>
    private COLLISION_TYPE _collision_type;

    private void Awake()
    {
        _transform = transform;
        // The as-cast yields null if no IOwnHitbox component is found.
        _my_hit = (logic_holder == null ? null : logic_holder.GetComponent(typeof(IOwnHitbox))) as IOwnHitbox;
        _bc = GetComponent<BoxCollider2D>();
        _cc = GetComponent<CircleCollider2D>();
        // Starts inactive so nothing collides until Activate; the references above are cached
        // first, while the object is still active.
        gameObject.SetActive(false);
    }

    private void Update()
    {
        // Update only runs while the object is active, so the countdown pauses when it is hidden;
        // Activate(0.1f) at 60 fps expires after about six frames.
        _time_til_deactivation -= Time.deltaTime;
        if (_time_til_deactivation <= 0)
        {
            if (_cleanup_method == CLEANUP_METHOD.BORROWED || _cleanup_method == CLEANUP_METHOD.PROJECTILE)
            {
                gameObject.Recycle();
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }

    private void _DelayedActivationCall()
    {
        // The polygon branch looks the collider up each time because only box and circle colliders
        // are cached.
        if (_collision_type == COLLISION_TYPE.BOX) { _bc.enabled = true; }
        else if (_collision_type == COLLISION_TYPE.CIRCLE) { _cc.enabled = true; }
        else { GetComponent<PolygonCollider2D>().enabled = true; }
    }

    public void Activate(float time_active = 0.1f, float initial_delay = 0)
    {
        _max_damage_counter = attack_stats.max_damage_limit;
        _time_til_deactivation = time_active;
        attack_stats.activation_ID = _GLOBAL_ACTIVATION_ID;
        _GLOBAL_ACTIVATION_ID++;

        _can_ignore_a_hurt_layer = false;
        gameObject.SetActive(true);

        // With a nonzero delay, the first enabled collider (box, then circle, otherwise polygon)
        // is turned off and re-enabled after initial_delay seconds; the countdown starts at once,
        // so Activate(0.3f, 0.1f) is hittable for about 0.2 s.
        if (initial_delay != 0)
        {
            if (_bc != null && _bc.enabled)
            {
                _bc.enabled = false;
                _collision_type = COLLISION_TYPE.BOX;
            }
            else if (_cc != null && _cc.enabled)
            {
                _cc.enabled = false;
                _collision_type = COLLISION_TYPE.CIRCLE;
            }
            else
            {
                GetComponent<PolygonCollider2D>().enabled = false;
                _collision_type = COLLISION_TYPE.POLYGON;
            }
            LeanTween.delayedCall(initial_delay, _DelayedActivationCall);
        }
    }

    public void Deactivate(float time_til_deactivation = 0)
    {
        // Stored even when the object is inactive, so a positive value only resets the window that
        // Update counts down.
        _time_til_deactivation = time_til_deactivation;

        if (!gameObject.activeInHierarchy) { return; }

        // Zero or less ends the hitbox immediately with the same cleanup rule as Update.
        if (time_til_deactivation <= 0)
        {
            if (_cleanup_method == CLEANUP_METHOD.BORROWED || _cleanup_method == CLEANUP_METHOD.PROJECTILE)
            {
                gameObject.Recycle();
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }

    public void DoNotHarmLayer(int num_layer_to_ignore)
    {
        _can_ignore_a_hurt_layer = true;
        _num_layer_to_ignore = num_layer_to_ignore;
    }

    /// <summary>
    /// Each early return below skips both the budget deduction and the owner report.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D other)
    {
        Hurtbox.AttackResult ar;

        int layer = other.gameObject.layer;

        // Water and interactive layers, and the layer set through DoNotHarmLayer, are never hit.
        if (layer == GL.num_layer_WATER)
        {
            return;
        }
        else if (_can_ignore_a_hurt_layer && _num_layer_to_ignore == layer)
        {
            return;
        }
        else if (layer == GL.num_layer_INTERACTIVE)
        {
            return;
        }
        else if (layer == GL.num_layer_HURTBOX)
        {
            var hurtbox = other.GetComponent<Hurtbox>();

            // Skips hurtboxes that share this hitbox's logic_holder, so an attacker never hits
            // itself; a null logic_holder disables this check.
            if (logic_holder != null && logic_holder == hurtbox.logic_holder)
            {
                return;
            }
            else if (!string.IsNullOrEmpty(attack_stats.atk_immune_tag) && hurtbox.IMMUNE_TAG_contains(attack_stats.atk_immune_tag))
            {
                // Reached when the attack carries a non-empty immune tag that the hurtbox lists.
                return;
            }
            else if (team_orientation != TEAM_ORIENTATION.NEUTRAL && team_orientation == hurtbox.team_orientation)
            {
                // Same non-neutral team means no friendly fire; NEUTRAL hitboxes can hit any team.
                return;
            }
            else if (attack_stats.collide_calc_mode == COLLIDE_PT_CALC_MODE.HITBOX_OFFSET_B)
            {
              // Passes the box collider's centre, mirroring the x offset when localScale.x is
              // negative: position (5,2), offset (1,0.5) and scale x -1 give (4,2.5). This mode
              // needs a box collider.
              ar = hurtbox.DoDamageToHurtbox(
                  attack_stats, 
                  new Vector3(_transform.position.x + (_transform.localScale.x > 0 ? _bc.offset.x : -_bc.offset.x),
                              _transform.position.y + _bc.offset.y, 
                              0));
            }
            else
            {
                ar = hurtbox.DoDamageToHurtbox(attack_stats, _transform.position);
            }

            // LOAD own script to determine if we should continue!
            if (hurtbox.ipeas_only) { return; }

            // NONE comes from the hurtbox's repeat-hit window; returning keeps one activation from
            // draining the budget twice.
            if (ar.atk_status == Hitbox.ATK_STATUS.NONE)
            {
                return;
            }
        }
        else if (layer == GL.num_layer_HITBOX)
        {
            // Clash between two hitboxes.
            var hitbox = other.GetComponent<Hitbox>();

            // if teams are not neutral and you are teammates, don't damage each other :)
            if (team_orientation != TEAM_ORIENTATION.NEUTRAL && team_orientation == hitbox.team_orientation)
            {
                return;
            }

            // If one atk is a body only, ignore atk:
            if (attack_stats.atk_class == ATK_CLASS.BODY || hitbox.attack_stats.atk_class == ATK_CLASS.BODY)
            {
                // A body attack on either side means the clash is ignored.
                return;
            }

            // Runs on the other hitbox, which informs its own owner and returns the outcome meant
            // for this one.
            ar = hitbox.ResolveHitboxesClang(attack_stats);

        }
        else if (layer == GL.num_layer_LIFTABLE)
        {
            var box = other.GetComponent<BoxLogic>();

            // Body attacks pass through boxes the player has thrown.
            if (attack_stats.atk_class == ATK_CLASS.BODY && box.thrown_by_player)
            {
                return;
            }
            else
            {
                var impact_pos = other.transform.position;
                var displacement_hit = Physics2D.Linecast(_transform.position, impact_pos, GL.mask_LIFTABLE);
                if (displacement_hit) { impact_pos = displacement_hit.point; }  // don't bother placing the IPEAS effect INSIDE of the colliding box, place it somewhere reasonable!

                ar = box.GetAttackResultAgainstLiftable(attack_stats, _transform.position, this, false);

                // Read after GetAttackResultAgainstLiftable, so it reflects hp after this hit;
                // indestructible boxes never count as defeated.
                bool target_defeated = (!box.is_indestructible && !(box.hp > 0));
                Hurtbox.IPEAS(impact_pos, target_defeated, box._hurtbox_material, attack_stats.hitbox_material);
            }
        }
        else if (layer == GL.num_layer_GROUND)
        {
            ar = _GetAttackResultForGroundRxn(other);
        }
        else
        {
            return;
        }

        // Ground and clash results are freshly constructed with final_damage_transferred left at
        // 0, so they never use up the budget.
        _max_damage_counter -= ar.final_damage_transferred;
        if (_max_damage_counter <= 0)
        {
            // Projectiles are not deactivated here; the status is rewritten to PROJ_END and handed
            // on to the owner.
            if (attack_stats.atk_class == ATK_CLASS.PROJECTILE) { ar.atk_status = ATK_STATUS.PROJ_END; }
            else { Deactivate(); }
        }
        // Reported after the budget check so the owner sees PROJ_END.
        if (_my_hit != null) { _my_hit.InformAttackResult(ar); }
    }

    /// <summary>
    /// Projectiles take their status from proj_rxn_to_ground, while body and disjoint attacks
    /// report NONE, the enum's first value. Disjoint attacks, and any attack with a BOMB or
    /// BOSS_MOVE effect, also damage terrain.
    /// </summary>
    private Hurtbox.AttackResult _GetAttackResultForGroundRxn(Collider2D other)
    {
        Hurtbox.AttackResult ar = new Hurtbox.AttackResult();
        ar.collided_layer_mask = GL.mask_GROUND;

        bool damage_terrain = attack_stats.HasAttackEffect(ATK_EFFECT.BOMB) || attack_stats.HasAttackEffect(ATK_EFFECT.BOSS_MOVE);

        if (attack_stats.atk_class == ATK_CLASS.PROJECTILE)
        {
            switch(attack_stats.proj_rxn_to_ground)
            {
                case PROJ_RXN_TO_GROUND.NO_RXN_PASS_THRU: ar.atk_status = ATK_STATUS.PROJ_CONTINUE; break;
                case PROJ_RXN_TO_GROUND.EXTINGUISH: ar.atk_status = ATK_STATUS.PROJ_END; break;
                case PROJ_RXN_TO_GROUND.REFLECT: ar.atk_status = ATK_STATUS.PROJ_REFLECTED; break;
            }
        }
        else if (attack_stats.atk_class == ATK_CLASS.DISJOINT) 
        {
            damage_terrain = true;
        } 
        else 
        {
            ar.atk_status = ATK_STATUS.NONE;
        }

        if (damage_terrain)
        {
            var terrain = other.GetComponent<TerrainLogic>();
            // Ground without TerrainLogic takes no damage and plays no effect; terrain hits always
            // count as not defeated.
            if (terrain != null)
            {
                terrain.DealDmgToTerrain(attack_stats);
                Hurtbox.IPEAS(_transform.position, false, terrain._hurt_material, attack_stats.hitbox_material);
            }
        }

        return ar;
    }

    /// <summary>
    /// Runs on the hitbox that was struck, with the striker's stats as other_attack. c is own
    /// knockback plus priority minus the other's: an absolute value under 3 makes both sides lose,
    /// 3 or more makes this side win, and -3 or less makes the other side win. Example: 10+0
    /// against 5+1 gives c=4, so this side gets ATK_SUCCESS or PROJ_CONTINUE and the other gets
    /// ATK_REBOUND or PROJ_END.
    /// </summary>
    public Hurtbox.AttackResult ResolveHitboxesClang(AttackStat other_attack)
    {
        Hurtbox.AttackResult ar = new Hurtbox.AttackResult();
        Hurtbox.AttackResult ar_for_hitbox_parent = new Hurtbox.AttackResult();

        ar.atk_status = ATK_STATUS.PROJ_CONTINUE;

        float c = attack_stats.knock_back_force + attack_stats.extra_priority 
            - (other_attack.knock_back_force + other_attack.extra_priority);

        bool is_attacker = false;
        bool is_damaged = false; // is_absorbed?

        if (Mathf.Abs(c) < 3)
        {
            is_attacker = false;
            is_damaged = false;
        }
        else if (c > 0)
        {
            is_attacker = true;
            is_damaged = false;
        }
        else
        {
            is_attacker = false;
            is_damaged = true;
        }

        if (attack_stats.atk_class == ATK_CLASS.PROJECTILE) 
        {
            ar.atk_status = is_attacker ? ATK_STATUS.PROJ_CONTINUE : ATK_STATUS.PROJ_END;
        } 
        else
        {
            ar.atk_status = is_attacker ? ATK_STATUS.ATK_SUCCESS : ATK_STATUS.ATK_REBOUND;
        }

        if (other_attack.atk_class == ATK_CLASS.PROJECTILE)
        {
            ar_for_hitbox_parent.atk_status = is_damaged ? ATK_STATUS.PROJ_CONTINUE : ATK_STATUS.PROJ_END;
        }
        else
        {
            ar_for_hitbox_parent.atk_status = is_damaged ? ATK_STATUS.ATK_SUCCESS : ATK_STATUS.ATK_REBOUND;
        }

        // This side's outcome goes to its own owner here; the returned outcome is reported by the
        // caller after its budget handling.
        if (_my_hit != null) { _my_hit.InformAttackResult(ar); }

        return ar_for_hitbox_parent;
    }

    /// <summary>
    /// Copies the stats, marks the hitbox BORROWED so expiry recycles it, rotates it about z, and
    /// enables exactly one collider, using size.x as the radius for a circle. It then refreshes the
    /// owner lookup and activates with no delay. Both colliders must exist.
    /// </summary>
    public void SetBorrowedHitboxProperties(float hitbox_duration, bool use_box_collider, Vector2 size, AttackStat borrowed_attack_stats, Transform borrowing_logic_holder, TEAM_ORIENTATION new_team_orientation, float angle = 0)
    {
        attack_stats = borrowed_attack_stats;
        _cleanup_method = CLEANUP_METHOD.BORROWED;

        _transform.eulerAngles = new Vector3(0,0,angle);
        if (use_box_collider)
        {
            _bc.enabled = true;
            _cc.enabled = false;
            _bc.size = size;
        }
        else
        {
            _bc.enabled = false;
            _cc.enabled = true;
            _cc.radius = size.x;
        }

        team_orientation = new_team_orientation;
        logic_holder = borrowing_logic_holder;
        _my_hit = (logic_holder == null ? null : logic_holder.GetComponent(typeof(IOwnHitbox))) as IOwnHitbox;
        Activate(hitbox_duration, 0);
    }

    /// <summary>
    /// For a circle, width becomes the radius and height is unused.
    /// </summary>
    public void SetColliderSize(bool is_box, float width, float height, Vector2 offset)
    {
        if (is_box)
        {
            _bc.size = new Vector2(width, height);
            _bc.offset = offset;
        }
        else
        {
            _cc.radius = width;
            _cc.offset = offset;
        }
    }

    /// <summary>
    /// AttackStat holds two effect slots: HasAttackEffect matches either slot, and
    /// IsExclusivelyThisAtkEffect requires both to match.
    /// </summary>
    public enum ATK_EFFECT
    {
        NONE,
        PHYSICAL,   // def effective , plain hit
        ELECTRIC,   // counter effective
        BOMB,       // blast effective
        SLASH,      // small slice effective
        FLAME,      // ice effective
        LIGHT,      // shield effective, 
        TUG,        // just pushes enemy away, not a really an attack!
        IGNORE_DEF, // ignores EVEN max def reduction!
        WIND_PUSH,  // wind push
        BOX_DESTROYER,
        BOSS_MOVE, // for impactful damage bombs and whatnot...
        SUPER_EFFECTIVE,
    }

    public enum HITBOX_MATERIAL
    {
        NONE,
        GALE_METAL_WPN,
        ELECTRIC_JOLT,
        BOMB_BLAST,
        CUT_STAB,
        WIND_PUSH,
        THROWN_SOLID_2,
        P1_ENEMY,
        P1_BAT,
        P1_ROCK,
        P1_STAB,
        P1_BOMB,
        THROWN_SOLID_1,
    }

    /// <summary>
    /// NONE is the default for a freshly constructed AttackResult, so any path that does not set
    /// atk_status reports NONE.
    /// </summary>
    public enum ATK_STATUS
    {
        NONE,       // used to not emit anything
        HURT_RECEIVED, // STAT IS USED WHEN A HITBOX COLLIDES AND HAS BEEN RECIEVED
            HURT_ABSORBED, // STAT IS USED WHEN A HITBOX COLLIDES BUT IS ABSORBED,
        PROJ_CONTINUE, // STAT IS USED, HITBOX PROJ_CONTINUE/HITBOX SPAWNED TO CONTINUE
        PROJ_END,
        PROJ_ABSORBED,
        PROJ_REFLECTED,
            ATK_SUCCESS, // *** IMPORTANT! THIS ONE DENOTES HIT LANDED VS AN ENEMY HURT BOX, ALLOWS FOR COUNTERS
            ATK_REBOUND, // STAT IS USED WHEN A HITBOX COLLIDES, CLEARS FROM PARENT
    };

    public enum PROJ_RXN_TO_GROUND
    {
        NO_RXN_PASS_THRU,
        EXTINGUISH,
        REFLECT,
    }

    public enum COLLIDE_PT_CALC_MODE
    {
        DEFAULT, HURTBOX, HITBOX, HITBOX_OFFSET_B
    }

    /// <summary>
    /// DISJOINT, the first value, is what a default AttackStat carries.
    /// </summary>
    public enum ATK_CLASS 
    {
        DISJOINT, BODY, PROJECTILE
    }

    /// <summary>
    /// A struct, so assignments copy it: SetBorrowedHitboxProperties keeps its own copy, and the
    /// activation_ID written by Activate stays with this hitbox.
    /// </summary>
    [System.Serializable]
    public struct AttackStat
    {
        // Result seen when atk connects
        public ATK_STATUS atk_status;
        public ATK_CLASS atk_class;
            public PROJ_RXN_TO_GROUND proj_rxn_to_ground;

        public ATK_EFFECT atk_effect1;
        public ATK_EFFECT atk_effect2;

        // Collision material of hitbox, checked vs the material of the hurtbox
        public HITBOX_MATERIAL hitbox_material;

        // Collision calculation point between two atk stats 
        public COLLIDE_PT_CALC_MODE collide_calc_mode;

        // Damage inflicted
        public int damage_amount;
        /// <summary>
        /// Initial damage budget per activation; projectiles that exhaust it report PROJ_END, and
        /// other attacks deactivate.
        /// </summary>
        public int max_damage_limit;

        // determines if we should use angle or direction calc
        public bool multi_directional_knock;
        public float knock_back_angle;
        public float knock_back_angle_variance;
        public float knock_back_force;

        // Priority when hitboxes collide! higher wins 
        // +/- b/w kb_force and this determines dmg rebound/collision judgement
        // use 3 as a leeway
        public float extra_priority; 

        public bool reflectable;
        public bool absorbable;

        public string atk_immune_tag;
        public string color;

        /// <summary>
        /// Overwritten by every Activate.
        /// </summary>
        public int activation_ID;

        /// <summary>
        /// Multi-directional knockback uses the direction from the hitbox to my_position; otherwise
        /// it uses the fixed knock_back_angle. Both pass knock_back_force as the strength.
        /// </summary>
        public Vector2 GetKnockback(Vector3 attacking_hitbox_pos, Vector3 my_position)
        {
            if (multi_directional_knock)
            {
                return GL.C_GetVector2FromAngle(GL.M_Vector2ToAngle(my_position - attacking_hitbox_pos), knock_back_force);
            }
            else
            {
                return GL.C_GetVector2FromAngle(knock_back_angle, knock_back_force);
            }
        }
        public bool HasAttackEffect(ATK_EFFECT atk_effect_to_check)
        {
            return atk_effect1 == atk_effect_to_check || atk_effect2 == atk_effect_to_check;
        }
        public bool IsExclusivelyThisAtkEffect(ATK_EFFECT atk_effect_to_check)
        {
            return atk_effect1 == atk_effect_to_check && atk_effect2 == atk_effect_to_check;
        }

        public string GetPrettyPrint(string atk_name = null)
        {
            // A null name is replaced with a placeholder; the result is one line listing the main
            // fields.
            if (atk_name == null)
            {
                atk_name = "no name atk";
            }
            atk_name += " : " + "atk_class=" + atk_class 
                + "/ DMG=" + damage_amount + " / MAX_DMG=" + max_damage_limit 
                + "/ kb_force=" + knock_back_force 
                + "/ hit_material=" + hitbox_material 
                + "/ effects=" + atk_effect1 + "," + atk_effect2 
                + "/ proj_rxn_ground=" + proj_rxn_to_ground 
                + "/ kb_angle=" + knock_back_angle 
                + "/ is_reflectable=" + reflectable 
                + "/ is_absorbable=" + absorbable 
                + "/ xtra_priority=" + extra_priority 
                + "/ color=" + color;

            return atk_name;
        }
    }
}
