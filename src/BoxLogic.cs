/*
 * Configures and runs a liftable physics object (crate, pot, boulder, bomb and similar) in a 2D
 * Unity scene. MasterSetWhat sets up one WHAT type by calling the private setters in a fixed
 * order: collider, rigidbody, hit points, break effects and buoyancy. The Unity callbacks then act
 * on that state. Contact callbacks turn a thrown or fast liftable into an attack looked up by
 * _attack_stat_string; it damages what it hits and, through GetAttackResultAgainstLiftable,
 * damages itself, which either breaks and recycles the object or applies knockback and spin.
 * FixedUpdate tracks one-way platforms with short downward linecasts, and the water trigger
 * callbacks swap gravity and drag while deeply submerged, restoring them afterwards.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class BoxLogic : MonoBehaviour {
    /// <summary>
    /// Chosen by _SetBuoyancy and read in OnTriggerStay2D: FLOAT_WOOD gets a negative gravity scale
    /// in deep water so the body rises, while SINK_METAL keeps a positive gravity scale with
    /// heavier drag.
    /// </summary>
    private enum BUOYANCY { FLOAT_WOOD, SINK_METAL };
    /// <summary>
    /// Each value maps in _SetLiftableCollider to one box size or circle radius; the SQUARE,
    /// WALNUT_BUCKET and P1_GALE_BOMB values use the box collider, the CIRCLE values the circle
    /// collider.
    /// </summary>
    private enum COLLIDER_PROFILE {
        SMALL_SQUARE, MID_SQUARE, BIG_SQUARE,
        SMALL_CIRCLE, BIG_CIRCLE, WALNUT_BUCKET, P1_GALE_BOMB
    };
    /// <summary>
    /// Selects the particles, sound and camera effects played in _CustomEffectsAndSound when a
    /// liftable breaks; NOTHING and both METAL_BOX values play none.
    /// </summary>
    private enum DESTROY_BEHAVIOR {
        NOTHING,
        WOODEN_BOX_S, WOODEN_BOX_L, METAL_BOX_S, METAL_BOX_L,
        P1_WOOD_L, P1_WOOD_S, P1_ANURI_CERAMIC_POT_L, P1_ANURI_CERAMIC_POT_S, P1_ATAI_CERAMIC_POT_S,
        P1_BOULDER_S_BLUE, P1_BOULDER_L_BLUE,
        P1_BOULDER_S_BROWN, P1_BOULDER_L_BROWN
    };
    /// <summary>
    /// Each value sets max_hp, hp, is_indestructible, poise and is_reflectable in
    /// _SetLiftableDamageAttrs; only BOULDER also sets an immunities string.
    /// </summary>
    private enum DMG_PROFILE {
        P1_BOMB,
        BREAKABLE_X_SMALL, BREAKABLE_SMALL, INVINCIBLE_SMALL,
        BREAKABLE_BIG, BREAKABLE_MID, BOULDER,
        INVINCIBLE_BIG, REFLECTIVE_BIG_BOX
    };
    private enum PHYSICS_MATERIAL { BOX_REGULAR, CIRCLE_REGULAR };
    /// <summary>
    /// Each value sets mass and gravity scale in _SetLiftableRigidBody; BIG_PUFF_SUSPEND has zero
    /// gravity scale, so the body stays where it is until something moves it.
    /// </summary>
    private enum RIGIDBODY_PROFILE {
        SMALL, BIG, BOULDER,
        BIG_PUFF, BIG_PUFF_SUSPEND
    };

    /// <summary>
    /// Public type selector passed to MasterSetWhat; every value except NONE has a case there, and
    /// NONE reaches the default branch and throws. Unity stores enum fields such as _what by their
    /// integer value, so inserting a value before existing ones changes what stored values mean.
    /// </summary>
    public enum WHAT {
        NONE,
        P1_CHEST_S,
        P1_WOOD_S, P1_WOOD_L,
        P1_METAL_S, P1_METAL_L,
        P1_ANURI_CERAMIC_POT_L, P1_ANURI_CERAMIC_POT_S,
        P1_ANURI_METAL_POT_L, P1_ANURI_METAL_POT_S,
        P1_ATAI_METAL_POT_S, P1_ATAI_CERAMIC_POT_S,
        P1_GALE_BOMB,

        P1_BOULDER_S_BLUE, P1_BOULDER_L_BLUE,
        P1_BOULDER_S_BROWN, P1_BOULDER_L_BROWN,

        P1_SCRAP_L, P1_SCRAP_S,

        P2_WOOD_S, P2_WOOD_L, P2_METAL_S, P2_METAL_L, P2_MIRROR_L,
        P2_WALNUT_BUCKET, P2_DANDY_ATTACHED, P2_DANDY_FREE,

        TEST_PING_PONG, TEST_BIG_SPHERE
    };
    /// <summary>
    /// Static and shared by all instances. It is assigned from PT2.IS_PHO_2 in the first Awake that
    /// loads the physics materials. It is passed to Hurtbox.IPEAS when a thrown or fast liftable
    /// hits a hurtbox, a player, an enemy or the ground.
    /// </summary>
    public static Hitbox.HITBOX_MATERIAL THROWN_BOX_MATERIAL;
    public WHAT _what;
    /// <summary>
    /// Set per type by _SetAttributes to 1, 4 or 6 depending on the WHAT value.
    /// </summary>
    public float weight;
    /// <summary>
    /// Marks a throw in flight. Both contact callbacks clear it on the first contact that gets past
    /// their early returns, so the thrown-only effects happen once per throw. Entering deep water
    /// and _SetLiftableRigidBody also clear it.
    /// </summary>
    bool _thrown_by_player;
    public bool thrown_by_player {
        get { return _thrown_by_player; }
        set { _thrown_by_player = value; }
    }
    /// <summary>
    /// Copied from the rigidbody at the end of each FixedUpdate. The contact callbacks compare its
    /// magnitude with 18, so an unthrown liftable that was moving fast before the contact still
    /// counts as an attack.
    /// </summary>
    public Vector2 previous_velocity;
    /// <summary>
    /// Set by _SetLiftableCollider: true means the box collider is the active one, false the circle
    /// collider. Every method that needs bounds, offsets or IgnoreCollision branches on it.
    /// </summary>
    public bool _is_box;
    public Hurtbox.HURTBOX_MATERIAL _hurtbox_material;
    /// <summary>
    /// Key into DB.AT_map for the attack this liftable deals on impact. It is null for P1_GALE_BOMB
    /// and both dandy types, which makes the contact callbacks return before any damage.
    /// </summary>
    string _attack_stat_string;
    [HideInInspector] public BoxCollider2D _box_collider;
    public SpecialLiftableLogic special_logic;

    [HideInInspector] public CircleCollider2D _circle_collider;
    [HideInInspector] public SpriteRenderer _sprite;
    [HideInInspector] public Animator _anim;
    [HideInInspector] public Rigidbody2D _rb;
    [HideInInspector] public Transform _transform;
    /// <summary>
    /// The one OWP edge collider this liftable currently collides with, or null.
    /// _DetectOneWayPlatforms sets it; _SeparateFromOneWayPlatform or GaleCarry(true) clears it.
    /// </summary>
    [HideInInspector] public EdgeCollider2D _my_owp;
    /// <summary>
    /// Counts consecutive FixedUpdate steps in which no ray touched _my_owp; any hit resets it to
    /// 0.
    /// </summary>
    int _frames_without_OWP = 0;
    /// <summary>
    /// False while GaleCarry(true) is in effect, which stops FixedUpdate from running either OWP
    /// routine.
    /// </summary>
    bool _reacts_owp = true;
    /// <summary>
    /// Remaining artificial bounces spent by _DetectOneWayPlatforms. _SetAttributes overwrites this
    /// initial 1 with its num_artificial_bounces argument, which is 0 unless a caller passes it.
    /// </summary>
    int _artificial_bounces = 1;

    /// <summary>
    /// Copy of the fixed_angle flag last given to _SetAttributes, kept alongside _rb.fixedAngle.
    /// </summary>
    public bool always_fixed_angle;

    /// <summary>
    /// Half extents of the active collider, set by _SetLiftableCollider; a circle uses its radius
    /// for both. The OWP raycasts are laid out from these values.
    /// </summary>
    float _half_height, _half_width;

    /// <summary>
    /// Index into PT2.sprite_lib.liftable_sprites of the first damage sprite; 0 turns off damage
    /// sprites in _UpdateSpriteImageFromDamage.
    /// </summary>
    int _damage_frame_start;
    DESTROY_BEHAVIOR _destroy_behavior;
    string _object_code;
    /// <summary>
    /// Passed with _object_code to PT2.save_file.OC_WriteAndDoGisCmd when the liftable breaks. When
    /// it is null, _default_loot_drop_string, if set, is used to drop loot instead.
    /// </summary>
    string _destroyed_GIS;
    string _default_loot_drop_string;

    /// <summary>
    /// Each computed hit lowers hp. A liftable that is not is_indestructible breaks once hp is 0 or
    /// less. The invincible big profiles start at 0 and still never break, because
    /// is_indestructible is tested first.
    /// </summary>
    public int max_hp, hp;
    public bool is_indestructible, is_reflectable;
    /// <summary>
    /// Divisor for knockback: GetAttackResultAgainstLiftable sets velocity to knockback / poise. A
    /// boulder (20) therefore gets a twentieth of the velocity a poise-1 box gets, and the bomb
    /// (0.75) gets a third more.
    /// </summary>
    public float poise;
    /// <summary>
    /// Null for every damage profile except BOULDER. When set, damage goes through
    /// _CalculateDamageFromImmunitiesString, where an attack matching no entry ends at 0 damage.
    /// </summary>
    string _immunities;

    /// <summary>
    /// Caches the sprite, animator, both colliders, the rigidbody and special_logic for later use.
    /// The Animator is read from the object that holds the child SpriteRenderer, not from this
    /// object.
    /// </summary>
    void Awake() {
        thrown_by_player = false;
        _transform = transform;
        _sprite = GetComponentInChildren<SpriteRenderer>();
        _anim = _sprite.GetComponent<Animator>();
        _box_collider = GetComponent<BoxCollider2D>();
        _circle_collider = GetComponent<CircleCollider2D>();
        _rb = GetComponent<Rigidbody2D>();
        special_logic = GetComponent<SpecialLiftableLogic>();
        // The shared physics materials and THROWN_BOX_MATERIAL are static, so only the first
        // liftable to wake while they are still null loads them from Resources.
        if (pm2d_crate_regular == null) {
            pm2d_crate_regular = Resources.Load<PhysicsMaterial2D>("Materials/Liftable_CrateRegular");
            pm2d_circle_regular = Resources.Load<PhysicsMaterial2D>("Materials/Liftable_CircleRegular");
            THROWN_BOX_MATERIAL = PT2.IS_PHO_2 ? Hitbox.HITBOX_MATERIAL.THROWN_SOLID_2 : Hitbox.HITBOX_MATERIAL.THROWN_SOLID_1;
        }
    }

    void OnTriggerEnter2D(Collider2D other) {
        // Water entries within 0.1 s after _last_kinematic_change_time make no splash. After a
        // splash the submersion flag is cleared, so the next deep-water transition in
        // OnTriggerStay2D plays the big splash.
        float time_since_kinematic_change = Time.time - _last_kinematic_change_time;
        if (other.gameObject.layer == GL.num_layer_WATER && time_since_kinematic_change > 0.1f) {
            _WaterSplashRxn(true);
            _did_submersion_splash = false;
        }

        // As in OnCollisionEnter2D, a throw ignores Gale's own object; here the check is against
        // the hurtbox game object.
        if (_thrown_by_player && other.gameObject == PT2.gale_script.GetGaleObject(GALE_OBJ_REQ.HURTBOX_GAME_OBJ)) { return; }

        // An unthrown liftable only hits if its last recorded speed was at least 18 units per
        // second; a liftable landing at 12, for example, does nothing here.
        if (!_thrown_by_player && previous_velocity.magnitude < 18.0f) { return; }

        if (_attack_stat_string == null) { return; }

        // A thrown liftable touching a BODY-class hitbox returns with the throw still active. Any
        // other hitbox continues and ends the throw below, but only HURTBOX-layer contacts deal
        // damage.
        if (_thrown_by_player && other.gameObject.layer == GL.num_layer_HITBOX) {
            Hitbox hbx2 = other.gameObject.GetComponent<Hitbox>();
            if (hbx2.attack_stats.atk_class == Hitbox.ATK_CLASS.BODY) { return; }
        }

        GL.E_AlertNearbyAllies(911, _transform.position, new Vector2(10.0f, 10.0f));
        // The flag is cleared before the gale_mine tag check, so touching a gale_mine still ends
        // the throw without dealing damage.
        bool was_thrown = _thrown_by_player;
        _thrown_by_player = false;

        if (other.tag == "gale_mine") { return; }

        int oth_layer = other.gameObject.layer;
        // Damage goes to the hurtbox, and the same attack stat is applied to this liftable with
        // was_thrown. A thrown boulder that reaches a hurtbox therefore takes 1000 damage through
        // its DESTROYED_BY_THROW entry.
        if (oth_layer == GL.num_layer_HURTBOX) {
            Hurtbox hrt = other.GetComponent<Hurtbox>();
            Hurtbox.AttackResult _ar = hrt.DoDamageToHurtbox(DB.AT_map[_attack_stat_string], _transform.position);
            GetAttackResultAgainstLiftable(DB.AT_map[_attack_stat_string], hrt.transform.position, null, was_thrown);
            // Read after the self-damage, so IPEAS learns whether this contact broke the liftable.
            bool _destroyed = !is_indestructible && (hp <= 0);
            Vector3 hit_pos = _transform.position;
            // The effect position defaults to the liftable's centre and moves to the first
            // hurtbox-mask point on the line towards the other collider, if the line hits one.
            RaycastHit2D _rchit = Physics2D.Linecast(
                _transform.position, other.transform.position, GL.mask_HURTBOX
            );
            if (_rchit) { hit_pos = _rchit.point; }
            Hurtbox.IPEAS(hit_pos, _destroyed, _hurtbox_material, THROWN_BOX_MATERIAL);
        }
    }

    /// <summary>
    /// Handles solid contacts by the layer that was hit. Players and enemies take damage through a
    /// Hurtbox on themselves or a child. Ground and OWP contacts damage only this liftable, and
    /// another liftable takes the attack as well. Unlike the trigger path, the thrown flag is
    /// cleared before the attack-stat check, so even a liftable with no attack ends its throw on
    /// first contact.
    /// </summary>
    void OnCollisionEnter2D(Collision2D other) {
        // ignore if we are still very close to source when thrown by Gale
        if (_thrown_by_player && other.gameObject == PT2.gale_script.GetGaleObject(GALE_OBJ_REQ.GAME_OBJ)) { return; }

        // ignore liftable borne forward in gale's hands without diving attack
        if (!_thrown_by_player && previous_velocity.magnitude < 18.0f) { return; }

        bool was_thrown = _thrown_by_player;
        _thrown_by_player = false;

        if (_attack_stat_string == null) { return; }

        GL.E_AlertNearbyAllies(911, _transform.position, new Vector2(10.0f, 10.0f));
        int other_layer = other.gameObject.layer;
        if (other_layer == GL.num_layer_PLAYER || other_layer == GL.num_layer_ENEMY) {
            // This path needs a Hurtbox on the hit object or one of its children; the effect is
            // placed at the first contact point.
            Hurtbox hrt = other.gameObject.GetComponentInChildren<Hurtbox>();
            Hurtbox.AttackResult _ar = hrt.DoDamageToHurtbox(DB.AT_map[_attack_stat_string], _transform.position);
            GetAttackResultAgainstLiftable(DB.AT_map[_attack_stat_string], hrt.transform.position, null, was_thrown);
            bool _destroyed = !is_indestructible && (hp <= 0);
            Hurtbox.IPEAS(other.contacts[0].point, _destroyed, _hurtbox_material, THROWN_BOX_MATERIAL);
            return;
        } else if (other_layer == GL.num_layer_GROUND || other_layer == GL.num_layer_ONEWAYPLATFORM) {
            // Passing Vector3.zero as hitbox_position makes GetAttackResultAgainstLiftable skip
            // setting a knockback velocity, so the physics response to the ground is kept.
            GetAttackResultAgainstLiftable(DB.AT_map[_attack_stat_string], Vector3.zero, null, was_thrown);
            bool _destroyed = !is_indestructible && (hp <= 0);
            Hurtbox.IPEAS(other.contacts[0].point, _destroyed, _hurtbox_material, THROWN_BOX_MATERIAL);
            DebugTexter.Inform("LIFTABLE BOX DESTROYED VIA GROUND!");
            return;
        } else if (other_layer == GL.num_layer_LIFTABLE) {
            // The other liftable receives the attack with was_thrown false, so its
            // DESTROYED_BY_THROW entry never triggers from being struck, while this one uses its
            // own was_thrown. Both effects use the attack's hitbox_material instead of
            // THROWN_BOX_MATERIAL.
            BoxLogic bl = other.gameObject.GetComponent<BoxLogic>();
            bl.GetAttackResultAgainstLiftable(DB.AT_map[_attack_stat_string], _transform.position, null, false);
            GetAttackResultAgainstLiftable(DB.AT_map[_attack_stat_string], Vector3.zero, null, was_thrown);
            bool s1 = !is_indestructible && (hp <= 0);
            Hurtbox.IPEAS(other.contacts[0].point, s1, _hurtbox_material, DB.AT_map[_attack_stat_string].hitbox_material);
            bool s2 = !bl.is_indestructible && (bl.hp <= 0);
            Hurtbox.IPEAS(other.contacts[0].point, s2, bl._hurtbox_material, DB.AT_map[_attack_stat_string].hitbox_material);
            return;
        }
    }

    public void GaleCarry(bool on) { // the Gale magnetize & carry modes turn OWP collisions on and off
        if (on) {
            // Turning carry on drops any attached OWP and ignores collisions with it again, so a
            // carried liftable does not collide with it. Turning carry off only re-enables
            // detection, which resumes at the next FixedUpdate once the body is falling.
            _reacts_owp = false;
            if (_my_owp != null) {
                if (_is_box) { Physics2D.IgnoreCollision(_box_collider, _my_owp, true); }
                else { Physics2D.IgnoreCollision(_circle_collider, _my_owp, true); }
                _my_owp = null;
            }
        } else {
            _reacts_owp = true;
        }
    }

    /// <summary>
    /// With no OWP attached it looks for one below; with one attached it checks that it still
    /// touches it. previous_velocity is stored last, after a possible artificial bounce has changed
    /// the velocity.
    /// </summary>
    void FixedUpdate() {
        var current_ver = _rb.velocity.y;
        if (_reacts_owp) {
            // only detect OWP's when we are coming down!
            if (_my_owp == null) {
                _DetectOneWayPlatforms();
            } else {
                _SeparateFromOneWayPlatform();
            }
        }
        previous_velocity = _rb.velocity;
    }

    /// <summary>
    /// Casts four short rays down from just above the collider's bottom, and the attachment stays
    /// if any ray hits the attached OWP. Only after two steps in a row without such a hit
    /// (_frames_without_OWP reaching 2) are collisions with that platform ignored again and the
    /// attachment dropped. A single missed step therefore does not detach it.
    /// </summary>
    void _SeparateFromOneWayPlatform() {
        int number_of_raycasts = 4;
        float min_x_pos = _transform.position.x - _half_width;
        // Rays span the full width: for a half width of 1, the separation is 2/3 and the rays
        // start at x offsets -1, -1/3, 1/3 and 1 from the transform. The collider's x offset is
        // not included.
        float separation_x = 2.0f * _half_width / (number_of_raycasts - 1);

        // special step to correct for object offset
        float pos_y;
        // Rays start 0.2 above the collider's bottom edge, including its y offset, and the
        // 0.5-long ray ends 0.3 below it. For example, transform y 5, offset 0 and half height 1
        // give a start at 4.2 and an end at 3.7.
        if (_is_box) { pos_y = _transform.position.y + _box_collider.offset.y - _half_height + 0.2f; }
        else { pos_y = _transform.position.y + _circle_collider.offset.y - _half_height + 0.2f; }

        Vector2 dir = new Vector2(0.0f, -0.5f);
        for (int i = 0; i < number_of_raycasts; i++) {
            Vector2 st = new Vector2(min_x_pos + i * separation_x, pos_y);
            RaycastHit2D hit = Physics2D.Linecast(st, st + dir, GL.mask_OWP);
            if (hit && hit.collider == _my_owp) {
                _frames_without_OWP = 0;
                return;
            }
        }
        // unless we are actively hitting the owp we are attached to, we don't want to be attached to one
        _frames_without_OWP++;
        if (_frames_without_OWP > 1) {
            if (_is_box) { Physics2D.IgnoreCollision(_box_collider, _my_owp, true); }
            else { Physics2D.IgnoreCollision(_circle_collider, _my_owp, true); }
            _my_owp = null;
        }
    }

    /// <summary>
    /// Attaches only while falling, using the same four-ray layout as _SeparateFromOneWayPlatform.
    /// The first ray that hits the OWP mask makes that collider _my_owp and turns collision with it
    /// back on.
    /// </summary>
    void _DetectOneWayPlatforms() {
        if (_rb.velocity.y >= 0.0f) { return; }
        if (_my_owp != null) { return; }
        // hits along the bottom of the box
        int number_of_raycasts = 4;
        float separation_x = 2.0f * _half_width / (number_of_raycasts - 1);
        float pos_y;
        if (_is_box) { pos_y = _transform.position.y + _box_collider.offset.y - _half_height + 0.2f; }
        else { pos_y = _transform.position.y + _circle_collider.offset.y - _half_height + 0.2f; }
        float min_x_pos = _transform.position.x - _half_width;

        Vector2 dir = new Vector2(0.0f, -0.5f);
        for (int i = 0; i < number_of_raycasts; i++) {
            Vector2 st = new Vector2(min_x_pos + i * separation_x, pos_y);
            RaycastHit2D hit = Physics2D.Linecast(st, st + dir, GL.mask_OWP);
            if (hit) {
                _frames_without_OWP = 0;
                _my_owp = hit.collider as EdgeCollider2D;
                if (_is_box) { Physics2D.IgnoreCollision(_box_collider, _my_owp, false); }
                else { Physics2D.IgnoreCollision(_circle_collider, _my_owp, false); }
                // For example, velocity (4, -10) becomes (2.68, 5): horizontal speed drops by a
                // third, and vertical speed flips to half its size upward. In MasterSetWhat only
                // P1_GALE_BOMB sets a count of 1, unless OUTERMOD_artificial_bounces changes it.
                if (_artificial_bounces > 0) { // number of bounces subtle effect
                    _rb.velocity = new Vector2(0.67f*_rb.velocity.x, -0.50f*_rb.velocity.y);
                    _artificial_bounces--; }
                return;
            }
        }
    }

    /// <summary>
    /// final_multiplier starts at 0, so an attack with none of the listed effects deals no damage.
    /// A DESTROYED_BY_THROW entry returns 1000 outright when the liftable was thrown, whatever the
    /// proposed damage. With the boulder string, an unthrown BOMB hit of 5 (tripled earlier to 15)
    /// gives 150, a plain hit gives 0, and a thrown hit gives 1000.
    /// </summary>
    int _CalculateDamageFromImmunitiesString(int proposed_dmg, Hitbox.AttackStat attack_stats, bool liftable_was_thrown) {
        // == "ATK_EFFECT,Multiplier;..." - the highest matching multiplier is used
        float final_multiplier = 0.0f;
        var instructions = _immunities.Split(';');
        for (int i = 0; i < instructions.Length; i++) {
            var i_and_m = instructions[i].Split(',');
            if (i_and_m[0] == "DESTROYED_BY_THROW") {
                if (liftable_was_thrown) { return 1000; }
            } else {
                // Each entry other than DESTROYED_BY_THROW must be an ATK_EFFECT name, a comma and
                // a number. Enum.Parse throws on an unknown or empty name, so a trailing ';'
                // fails. The invariant culture makes "1.5" parse the same in every locale.
                Hitbox.ATK_EFFECT atk_eff = (Hitbox.ATK_EFFECT)System.Enum.Parse(typeof(Hitbox.ATK_EFFECT), i_and_m[0]);
                float mult = float.Parse(i_and_m[1], System.Globalization.CultureInfo.InvariantCulture);
                if (attack_stats.HasAttackEffect(atk_eff) && (mult > final_multiplier)) { final_multiplier = mult; }
            }
        }
        // The cast truncates toward zero: 7 damage at 0.5 gives 3.
        return (int)(proposed_dmg * final_multiplier);
    }

    // return value is used by the thrown liftable, but not by the perm. liftable
    public Hurtbox.AttackResult GetAttackResultAgainstLiftable(
        Hitbox.AttackStat attack_stats, Vector3 hitbox_position, Hitbox _attacking_hitbox, bool was_thrown
    ) {
        // Computes damage, then either breaks the liftable or pushes and spins it. Damage starts
        // at damage_amount, or 0 when LIGHT is the attack's only effect. BOMB triples it, then
        // _immunities filters it, and BOX_DESTROYER forces hp to 0 after the subtraction. For
        // example, BREAKABLE_MID at hp 20 hit by a 5-damage BOMB attack drops to 5.
        int proposed_final_damage = 0;

        bool exclusively_lit = attack_stats.IsExclusivelyThisAtkEffect(Hitbox.ATK_EFFECT.LIGHT);
        if (!exclusively_lit) { proposed_final_damage = attack_stats.damage_amount; }
        if (attack_stats.HasAttackEffect(Hitbox.ATK_EFFECT.BOMB)) { proposed_final_damage *= 3; }
        if (_immunities != null) { proposed_final_damage = _CalculateDamageFromImmunitiesString(proposed_final_damage, attack_stats, was_thrown); }

        hp -= proposed_final_damage;

        if (attack_stats.HasAttackEffect(Hitbox.ATK_EFFECT.BOX_DESTROYER)) { hp = 0; }
        // _destroyed is true when the liftable survives (indestructible, or hp still above 0). The
        // !_destroyed branch below is therefore the breaking path, and the effects call receives
        // true only when breaking.
        bool _destroyed = is_indestructible || (hp > 0);
        // Compares against the liftable currently held through PT2.gale_script, so a held liftable
        // that survives a hit gets no knockback or torque.
        bool am_the_liftable = this == PT2.gale_script.GetLiftableMover()._logic;

        _CustomEffectsAndSound(!_destroyed, attack_stats.GetKnockback(hitbox_position, _transform.position));
        if (!_destroyed) { // breaks and spawns a new liftable or whatever
            // On breaking, it calls PT2.save_file.OC_WriteAndDoGisCmd with the object code, GIS
            // and position, and drops default loot only when there is no GIS. It then recycles the
            // object and calls GL.C_DisownStickies with knockback divided by poise. The
            // special_logic call and the sprite update at the end are skipped on this path.
            PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _destroyed_GIS, _transform.position);
            if (_destroyed_GIS == null && _default_loot_drop_string != null) { // for the breaking animations
                PT2.item_gen.DropLoot(_transform.position, _default_loot_drop_string, true);
            }
            ObjectPoolExtensions.Recycle(gameObject);
            GL.C_DisownStickies(_transform, 1, attack_stats.GetKnockback(hitbox_position, _transform.position) / poise);
            return _GenerateAttackResult(attack_stats);
        } else if (!am_the_liftable && !exclusively_lit) { // do not something physics factors if, say, the Gale Bomb is extinguished
            // Vector3.zero means there is no attacker position, as with ground, OWP and the
            // attacker's own self-damage in collisions. In that case the current velocity is kept
            // and only the torque below is added.
            if (hitbox_position != Vector3.zero) {
                _rb.velocity = attack_stats.GetKnockback(hitbox_position, _transform.position) / poise;
            }
            // The spin depends on horizontal velocity. When GL.M_InRange(0, 0.25f, vx) holds, the
            // torque is random in [-50, 50]. Otherwise moving right gives [-150, -50] and moving
            // left gives [50, 150]. In Unity 2D negative torque is clockwise, so a liftable moving
            // right spins clockwise.
            if (GL.M_InRange(0, 0.25f, _rb.velocity.x)) {
                _rb.AddTorque(-50.0f + 100.0f * UnityEngine.Random.value);
            } else if (_rb.velocity.x > 0) {
                _rb.AddTorque(-50.0f - 100.0f * UnityEngine.Random.value);
            } else {
                _rb.AddTorque(50.0f + 100.0f * UnityEngine.Random.value);
            }
        }
        // Reached only by hits the liftable survives, as is the sprite update below.
        if (special_logic != null) { special_logic.OUTSIDE_ReceiveDamage(attack_stats); }

        _UpdateSpriteImageFromDamage();
        return _GenerateAttackResult(attack_stats);
    }

    /// <summary>
    /// Builds the result returned to the attacker. A projectile is reflected only when both the
    /// attack and this liftable are reflectable, which only P2_MIRROR_L's profile sets; otherwise
    /// it continues, and every other class succeeds. final_damage_transferred reports the attack's
    /// own damage_amount, not the amount taken after BOMB and immunities.
    /// </summary>
    Hurtbox.AttackResult _GenerateAttackResult(Hitbox.AttackStat attack_stats) {
        Hurtbox.AttackResult ar; ar = new Hurtbox.AttackResult();
        if (attack_stats.atk_class == Hitbox.ATK_CLASS.PROJECTILE) {
            if (attack_stats.reflectable && is_reflectable)
                ar.atk_status = Hitbox.ATK_STATUS.PROJ_REFLECTED;
            else
                ar.atk_status = Hitbox.ATK_STATUS.PROJ_CONTINUE;
        }
        else { ar.atk_status = Hitbox.ATK_STATUS.ATK_SUCCESS; }
        ar.final_damage_transferred = attack_stats.damage_amount;
        ar.collided_layer_mask = GL.mask_LIFTABLE;
        ar.atk_class = attack_stats.atk_class;
        return ar;
    }

    /// <summary>
    /// Picks a damage sprite at offset (int)((1 - hp/max_hp) * 4) from _damage_frame_start. For
    /// example, P1_WOOD_L (start 19, max 40) at hp 25 has lost 0.375, giving offset 1 and sprite
    /// 20. Only surviving hits call it, so a breakable liftable has hp from 1 to max_hp here and
    /// the offset stays between 0 and 3.
    /// </summary>
    void _UpdateSpriteImageFromDamage() {
        if (_damage_frame_start != 0) {
            float fraction_of_hp_lost = 1.0f - ((float)hp / (float)max_hp);
            int sprite_num = (int)(fraction_of_hp_lost * 4);
            _sprite.sprite = PT2.sprite_lib.liftable_sprites[_damage_frame_start + sprite_num];
        }
    }

    /// <summary>
    /// Plays break effects for the current DESTROY_BEHAVIOR. Every case that does anything returns
    /// early unless is_destroyed is true, so surviving hits produce no effect here. Particle counts
    /// are fixed per case, and the debris calls receive knock_back.
    /// </summary>
    void _CustomEffectsAndSound(bool is_destroyed, Vector2 knock_back) {
        switch (_destroy_behavior) {
        case DESTROY_BEHAVIOR.P1_WOOD_S: {
            if (!is_destroyed) { break; }
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 1, Vector2.one);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_WOOD_CHIPS, _transform.position, 4, knock_back, DIRECTION.RIGHT);
        } break;
        case DESTROY_BEHAVIOR.P1_WOOD_L: {
            if (!is_destroyed) { break; }
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 2, Vector2.one);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_WOOD_CHIPS, _transform.position, 4, knock_back, DIRECTION.RIGHT);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_WOOD_PLANKS, _transform.position, 4, knock_back, DIRECTION.RIGHT);
        } break;
        case DESTROY_BEHAVIOR.P1_ANURI_CERAMIC_POT_S: {
            if (!is_destroyed) { break; }
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 1, Vector2.one);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_CERAM_CHIPS_B, _transform.position, 2, knock_back, DIRECTION.RIGHT);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS, _transform.position, 3, Vector2.zero, DIRECTION.UP, "d19f42");
        } break;
        case DESTROY_BEHAVIOR.P1_ATAI_CERAMIC_POT_S: {
            if (!is_destroyed) { break; }
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 1, Vector2.one);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_CERAM_CHIPS_R, _transform.position, 2, knock_back, DIRECTION.RIGHT);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS, _transform.position, 3, Vector2.zero, DIRECTION.UP, "ab2f21");
        } break;
        case DESTROY_BEHAVIOR.P1_ANURI_CERAMIC_POT_L: {
            if (!is_destroyed) { break; }
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 2, Vector2.one);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_CERAM_CHIPS_B, _transform.position, 5, knock_back, DIRECTION.RIGHT);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS, _transform.position, 4, Vector2.zero, DIRECTION.UP, "d19f42");
        } break;
        case DESTROY_BEHAVIOR.P1_BOULDER_S_BLUE:
        case DESTROY_BEHAVIOR.P1_BOULDER_S_BROWN: {
            if (!is_destroyed) { break; }
            PT2.sound_g.PlayCommonSfx(171, _transform.position, 1.0f, 0.6f, GL.M_RandomPitch(1.2f, 0.1f));
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 1, Vector2.one);
            // The blue and brown small boulders share this case; the variant only chooses which
            // color string the rubble gets.
            PT2.p_g.GenerateCustomParticles(
                ParticleGenerator.C_PART.P1_DEBRIS_RUBBLE_SMALL, _transform.position, 3, knock_back, DIRECTION.NONE,
                _destroy_behavior == DESTROY_BEHAVIOR.P1_BOULDER_S_BLUE ? "91bed0" : "dab372"
            );
        } break;
        case DESTROY_BEHAVIOR.P1_BOULDER_L_BLUE:
        case DESTROY_BEHAVIOR.P1_BOULDER_L_BROWN: {
            if (!is_destroyed) { break; }
            PT2.sound_g.PlayCommonSfx(171, _transform.position, 1.0f, 0.3f, GL.M_RandomPitch(1.0f, 0.1f));
            // Only the large boulders move the camera, and their big rubble gets half the
            // knock_back given to the small rubble.
            PT2.camera_control.ActionRotate(0.4f, 1.0f, 2.0f);
            PT2.camera_control.ActionShake(0.5f, 0.0625f, 2);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 2, Vector2.one);
            PT2.p_g.GenerateCustomParticles(
                ParticleGenerator.C_PART.P1_DEBRIS_RUBBLE_BIG, _transform.position, 2, 0.5f * knock_back, DIRECTION.NONE,
                _destroy_behavior == DESTROY_BEHAVIOR.P1_BOULDER_L_BLUE ? "91bed0" : "dab372"
            );
            PT2.p_g.GenerateCustomParticles(
                ParticleGenerator.C_PART.P1_DEBRIS_RUBBLE_SMALL, _transform.position, 3, knock_back, DIRECTION.NONE,
                _destroy_behavior == DESTROY_BEHAVIOR.P1_BOULDER_L_BLUE ? "91bed0" : "dab372"
            );
        } break;
        case DESTROY_BEHAVIOR.NOTHING: { } break;
        case DESTROY_BEHAVIOR.METAL_BOX_S:
        case DESTROY_BEHAVIOR.METAL_BOX_L: {
        } break;
        case DESTROY_BEHAVIOR.WOODEN_BOX_S: {
            if (!is_destroyed) { break; }
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_WOOD_CHIPS, _transform.position, 4, knock_back, DIRECTION.RIGHT);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.DUST_CLOUD, _transform.position, 0, Vector2.one, DIRECTION.RIGHT);
        } break;
        case DESTROY_BEHAVIOR.WOODEN_BOX_L: {
            if (!is_destroyed) { break; }
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_WOOD_CHIPS, _transform.position, 4, knock_back, DIRECTION.RIGHT);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_WOOD_PLANKS, _transform.position, 4, knock_back, DIRECTION.RIGHT);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.DUST_CLOUD, _transform.position, 1, Vector2.one, DIRECTION.RIGHT);
        } break;
        }
    }

    //--SETTER FUNCS: USED BY MasterSetWhat--//
    void _SetBuoyancy(BUOYANCY buoy_type) {
        // Records gravity scale and both drags as the values restored on leaving deep water, so it
        // must run after _SetLiftableRigidBody, as every MasterSetWhat case does. Clearing
        // _in_deep_water_last_frame means a liftable set up while already deep gets the water
        // physics again on the next OnTriggerStay2D.
        _buoy_type = buoy_type;
        _orig_gravity = _rb.gravityScale;
        _orig_drag = _rb.drag;
        _orig_ang_drag = _rb.angularDrag;
        _in_deep_water_last_frame = false;
        _did_submersion_splash = true; // there should be no splash due to position settings
    }
    BUOYANCY _buoy_type;

    /// <summary>
    /// Acts only when a water overlap crosses the 0.7 submersion threshold between calls; while it
    /// stays on one side, nothing runs. Entering deep water ends any throw, cuts vertical speed by
    /// a third and swaps in water gravity and drag, and leaving restores the saved values. For
    /// example, a FLOAT_WOOD crate falling at -9 enters deep water at -6 with gravity scale -1.5,
    /// so it rises.
    /// </summary>
    void OnTriggerStay2D(Collider2D other) {
        if (other.gameObject.layer != GL.num_layer_WATER) { return; }
        Bounds bound1 = _is_box ? _box_collider.bounds : _circle_collider.bounds;
        float submersion_ratio = GL.C_GetWaterSubmersionPercent(bound1, other.bounds);
        bool deep_water = submersion_ratio >= 0.7f;
        if (deep_water == _in_deep_water_last_frame) { return; }
        // at the end of this, the liftable has either (A) just exited its frame in "deep water"
        // or has (B) just entered its frame in "deep water"
        if (!deep_water) { // (A)
            _in_deep_water_last_frame = false;
            _rb.gravityScale = _orig_gravity;
            _rb.drag = _orig_drag;
            _rb.angularDrag = _orig_ang_drag;
        } else { // (B)
            // _did_submersion_splash is false only after OnTriggerEnter2D or OnTriggerExit2D
            // cleared it. Each surface crossing therefore gives at most one big splash, and a
            // freshly set-up liftable gives none.
            if (!_did_submersion_splash) {
                _did_submersion_splash = true;
                _WaterSplashRxn(false);
            } // if we splashed recently there is no need to play a sound
            _in_deep_water_last_frame = true;
            thrown_by_player = false;
            switch (_buoy_type) {
                case BUOYANCY.FLOAT_WOOD: {
                    _rb.velocity = new Vector2(_rb.velocity.x, _rb.velocity.y / 1.5f);
                    _rb.gravityScale = -1.5f;
                    _rb.drag = 5.0f;
                    _rb.angularDrag = 3.0f;
                } break;
                case BUOYANCY.SINK_METAL: {
                    _rb.velocity = new Vector2(_rb.velocity.x, _rb.velocity.y / 1.5f);
                    _rb.gravityScale = 1.5f;
                    _rb.drag = 4.2f;
                    _rb.angularDrag = 4.2f;
                } break;
            }
        }
    }
    bool _in_deep_water_last_frame;
    bool _big_water_rxn_imminent;
    /// <summary>
    /// Values recorded by _SetBuoyancy and restored when leaving deep water or the water trigger.
    /// </summary>
    float _orig_gravity, _orig_drag, _orig_ang_drag;

    /// <summary>
    /// Plays a small or big splash at the liftable, but nothing during the first 0.2 s after
    /// LevelBuildLogic.time_level_loaded. water_color starts at the default and is passed by ref to
    /// GL.E_FindWaterSurface, which may replace it. The big splash also calls
    /// special_logic.OUTSIDE_WaterSubmerged and adds a splash animation at the position that call
    /// returns.
    /// </summary>
    void _WaterSplashRxn(bool is_small_rxn) {
        if (Time.time - LevelBuildLogic.time_level_loaded < 0.2f) { return; }
        string water_color = WaterLogic.default_water_splash_color;
        Bounds my_bounds = _is_box ? _box_collider.bounds : _circle_collider.bounds;
        Vector3 water_surface_pos = GL.E_FindWaterSurface(_transform.position, my_bounds.size.y, ref water_color);
        if (is_small_rxn) {
            PT2.sound_g.PlayCommonSfx(144, _transform.position, 1.0f, 0.4f, GL.M_RandomPitch(1.0f, 0.1f)); // SMALL
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 5, Vector2.zero, DIRECTION.UP, water_color);
        } else {
            PT2.sound_g.PlayCommonSfx(141, _transform.position, 1.0f, 0.4f, GL.M_RandomPitch(1.0f, 0.1f)); // BIG
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 5, Vector2.zero, DIRECTION.UP, water_color);
            special_logic.OUTSIDE_WaterSubmerged();
            int water_splash_frame;
            // The splash frame follows the height of the world bounds: 2 for at least 2 units, 1
            // for at least 1, else 0. BIG_SQUARE's 2 gives 2, and the walnut bucket's 0.62 gives
            // 0. The bounds are axis-aligned, so a 1-unit box turned 45 degrees is about 1.41 tall
            // and gets frame 1.
            if (my_bounds.size.y >= 2) { water_splash_frame = 2; }
            else if (my_bounds.size.y >= 1) { water_splash_frame = 1; }
            else { water_splash_frame = 0; }
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.ANIM_WATER_SPLASH, water_surface_pos, water_splash_frame, Vector2.zero, DIRECTION.UP, water_color);
        }
    }
    bool _did_submersion_splash;



    void OnTriggerExit2D(Collider2D other) {
        // Leaving any water trigger splashes, clears both water flags and restores the saved
        // physics every time, even if the liftable never went deep.
        if (other.gameObject.layer == GL.num_layer_WATER) {
            _WaterSplashRxn(true);
            _did_submersion_splash = false;
            _in_deep_water_last_frame = false;
            _rb.gravityScale = _orig_gravity;
            _rb.drag = _orig_drag;
            _rb.angularDrag = _orig_ang_drag;
        }
    }

    // some sprite anims are of general way
    void _SetLiftableNonSpecialGraphic(int sprite_number) {
        // The Animator is disabled so it does not override the chosen sprite; cases that skip this
        // call leave its enabled state as it was.
        _anim.enabled = false;
        if (_sprite == null) { throw new System.Exception("BS!"); }
        if (PT2.sprite_lib == null) { throw new System.Exception("BS2!"); }
        _sprite.sprite = PT2.sprite_lib.liftable_sprites[sprite_number];
    }

    // colliders are of general way
    void _SetLiftableCollider(COLLIDER_PROFILE lift_type, PHYSICS_MATERIAL physics_material) {
        // Sizes the collider for the profile and sets _is_box, then applies the shared physics
        // material, leaves only the chosen collider enabled and records half extents for the OWP
        // raycasts. For example, MID_SQUARE (1.5 by 1.4375) gives half width 0.75 and half height
        // 0.71875.
        switch (lift_type) {
        case COLLIDER_PROFILE.SMALL_SQUARE: {
            _is_box = true;
            _box_collider.size = new Vector2(1.0f, 1.0f);
        } break;
        case COLLIDER_PROFILE.MID_SQUARE: {
            _is_box = true;
            _box_collider.size = new Vector2(1.5f, 1.4375f);
        } break;
        case COLLIDER_PROFILE.BIG_SQUARE: {
            _is_box = true;
            _box_collider.size = new Vector2(2.0f, 2.0f);
        } break;
        case COLLIDER_PROFILE.SMALL_CIRCLE: {
            _is_box = false;
            _circle_collider.radius = 0.5f;
        } break;
        case COLLIDER_PROFILE.BIG_CIRCLE: {
            _is_box = false;
            _circle_collider.radius = 1.0f;
        } break;
        case COLLIDER_PROFILE.WALNUT_BUCKET: {
            _is_box = true;
            _box_collider.size = new Vector2(1.0f, 0.620f);
        } break;
        case COLLIDER_PROFILE.P1_GALE_BOMB: {
            _is_box = true;
            _box_collider.size = new Vector2(0.5615f, 0.325f);
        } break;
        default: {
            throw new System.Exception("Unimplemented SetLiftableCollider use-case"); }
        }
        PhysicsMaterial2D pm2d = null;
        // Both materials are the statics loaded in Awake, so Awake must have run before
        // MasterSetWhat.
        switch (physics_material) {
        case PHYSICS_MATERIAL.BOX_REGULAR: { pm2d = pm2d_crate_regular; } break;
        case PHYSICS_MATERIAL.CIRCLE_REGULAR: { pm2d = pm2d_circle_regular; } break;
        }
        if (_is_box) {
            _box_collider.sharedMaterial = pm2d;
            _box_collider.enabled = false; _box_collider.enabled = true; // bit of a hack, but forces real immediate update
            // The unused collider is disabled so only one shape takes part in physics.
            _circle_collider.enabled = false;
            _half_height = _box_collider.size.y / 2;
            _half_width = _box_collider.size.x / 2;
        } else {
            _circle_collider.sharedMaterial = pm2d;
            _circle_collider.enabled = false; _circle_collider.enabled = true; // bit of a hack, but forces real immediate update
            _box_collider.enabled = false;
            _half_width = _half_height = _circle_collider.radius;
        }
    }
    /// <summary>
    /// Shared by all instances and loaded once, in the first Awake that finds them null.
    /// </summary>
    static PhysicsMaterial2D pm2d_crate_regular, pm2d_circle_regular;

    // rigidbodies are of general way
    public float _last_kinematic_change_time;
    /// <summary>
    /// Mass and gravity scale per profile: SMALL 1 and 4, BIG 2 and 5, BOULDER 8 and 5, BIG_PUFF 1
    /// and 0.5, BIG_PUFF_SUSPEND 1 and 0. The zero drags written here are what _SetBuoyancy then
    /// records as the values to restore.
    /// </summary>
    void _SetLiftableRigidBody(RIGIDBODY_PROFILE box_type) {
        /* Basics:
         * All boxes (currently) get 0 drag and 0 angular drag in their Rigidbody2D
         * All boxes do not get thrown (after all, they've just been set) and have 0 velocity */
        _rb.drag = 0.0f; _rb.angularDrag = 0.0f;
        _thrown_by_player = false;
        _rb.velocity = Vector2.zero;
        switch (box_type) {
        case RIGIDBODY_PROFILE.SMALL: {
            _rb.mass = 1.0f; _rb.gravityScale = 4.0f;
        } break;
        case RIGIDBODY_PROFILE.BIG: {
            _rb.mass = 2.0f; _rb.gravityScale = 5.0f;
        } break;
        case RIGIDBODY_PROFILE.BOULDER: {
            _rb.mass = 8.0f; _rb.gravityScale = 5.0f;
        } break;
        case RIGIDBODY_PROFILE.BIG_PUFF: {
            _rb.mass = 1.0f; _rb.gravityScale = 0.5f;
        } break;
        case RIGIDBODY_PROFILE.BIG_PUFF_SUSPEND: {
            _rb.mass = 1.0f; _rb.gravityScale = 0.0f;
        } break;
        default: { throw new System.Exception("Unimplemented SetLiftableRigidBody use-case"); }
        }
    }

    // hp/etc. attributes are of general way
    void _SetLiftableDamageAttrs(DMG_PROFILE damage_type) {
        // Clearing _immunities first keeps a boulder's immunity string from carrying over when the
        // same object is set to another type.
        _immunities = null;
        switch (damage_type) {
        case DMG_PROFILE.P1_BOMB: {
            max_hp = hp = 10;
            is_indestructible = true;
            poise = 0.75f;
            is_reflectable = false;
        } break;
        case DMG_PROFILE.BREAKABLE_X_SMALL: {
            max_hp = hp = 1;
            is_indestructible = false;
            is_reflectable = false;
            poise = 1.0f;
        } break;
        case DMG_PROFILE.BREAKABLE_SMALL: {
            max_hp = hp = 5;
            is_indestructible = false;
            is_reflectable = false;
            poise = 1.0f;
        } break;
        case DMG_PROFILE.BOULDER: {
            max_hp = hp = 10;
            is_indestructible = false;
            poise = 20.0f;
            is_reflectable = false;
            _immunities = "BOMB,10;DESTROYED_BY_THROW";
        } break;
        case DMG_PROFILE.BREAKABLE_BIG: {
            max_hp = hp = 40;
            is_indestructible = false;
            poise = 2.0f;
            is_reflectable = false;
        } break;
        case DMG_PROFILE.BREAKABLE_MID: {
            max_hp = hp = 20;
            is_indestructible = false;
            poise = 2.0f;
            is_reflectable = false;
        } break;
        case DMG_PROFILE.INVINCIBLE_SMALL: {
            max_hp = hp = 10;
            is_indestructible = true;
            poise = 1.0f;
            is_reflectable = false;
        } break;
        case DMG_PROFILE.INVINCIBLE_BIG: {
            // Zero hp does not break these, because is_indestructible is tested before hp in the
            // break check.
            max_hp = hp = 0;
            is_indestructible = true;
            poise = 2.0f;
            is_reflectable = false;
        } break;
        case DMG_PROFILE.REFLECTIVE_BIG_BOX: {
            max_hp = hp = 0;
            is_indestructible = true;
            poise = 2.0f;
            is_reflectable = true;
        } break;
        }
    }

    void _SetAttributes(DESTROY_BEHAVIOR destruct_type, bool fixed_angle, string object_code, string destroyed_GIS, int damage_frame_start, float new_weight, Hurtbox.HURTBOX_MATERIAL hurtbox_material, string attack_stat_to_use, string default_loot_drop_string, int num_artificial_bounces = 0) {
        // Stores the per-type settings that the hit path reads: break effects, object code and
        // GIS, damage sprite start, hurtbox material, attack stat key and loot string. It also
        // sets the rigidbody's fixedAngle and resets the sprite child's rotation.
        // num_artificial_bounces defaults to 0, so only callers that pass it get OWP bounces.
        _artificial_bounces = num_artificial_bounces;
        _rb.fixedAngle = fixed_angle;
        always_fixed_angle = fixed_angle;
        _destroy_behavior = destruct_type;
        _object_code = object_code;
        _destroyed_GIS = destroyed_GIS;
        _damage_frame_start = damage_frame_start;
        _hurtbox_material = hurtbox_material;
        _attack_stat_string = attack_stat_to_use;
        _default_loot_drop_string = default_loot_drop_string;
        weight = new_weight;
        _sprite.transform.eulerAngles = Vector3.zero; // reset the rotation
    }

    public BoxLogic OUTERMOD_artificial_bounces(int num_bounces) {
        // Chainable override of the bounce count; _SetAttributes overwrites the count, so call
        // this after MasterSetWhat.
        _artificial_bounces = num_bounces;
        return this;
    }

    // setter funcs performed by outside sources should have a horrible long name
    public void MasterSetWhat(WHAT lift_type, string object_code, string destroyed_GIS) {
        // Each case runs the same sequence: graphic (skipped for the bomb, dandy and walnut
        // types), collider, rigidbody, damage profile, attributes, buoyancy, then
        // special_logic.SetBehavior. The order matters because _SetBuoyancy records the drag and
        // gravity that _SetLiftableRigidBody has just written. Every case calls special_logic, so
        // the component must be present.
        _what = lift_type;
        switch (lift_type) {
        case WHAT.P1_GALE_BOMB: {
            _SetLiftableCollider(COLLIDER_PROFILE.P1_GALE_BOMB, PHYSICS_MATERIAL.CIRCLE_REGULAR);
            _SetLiftableRigidBody(RIGIDBODY_PROFILE.SMALL);
            _SetLiftableDamageAttrs(DMG_PROFILE.P1_BOMB);
            // A null attack stat means the bomb never deals impact damage, and its indestructible
            // P1_BOMB profile keeps it from breaking.
            _SetAttributes(DESTROY_BEHAVIOR.NOTHING, true, object_code, destroyed_GIS, 0, 1.0f, Hurtbox.HURTBOX_MATERIAL.ROCK, null, "P1_BOX_S", num_artificial_bounces: 1);
            _SetBuoyancy(BUOYANCY.FLOAT_WOOD);
            special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.P1_GALE_BOMB);
        } break;
        case WHAT.P1_CHEST_S:
        case WHAT.P1_WOOD_S: {
            // The chest and the wood crate share everything except the sprite index.
            if (lift_type == WHAT.P1_CHEST_S) { _SetLiftableNonSpecialGraphic(39); /* chest */ }
            else { _SetLiftableNonSpecialGraphic(17); /* WOOD crate */ }
            _SetLiftableCollider(COLLIDER_PROFILE.SMALL_SQUARE, PHYSICS_MATERIAL.CIRCLE_REGULAR);
            _SetLiftableRigidBody(RIGIDBODY_PROFILE.SMALL);
            _SetLiftableDamageAttrs(DMG_PROFILE.BREAKABLE_X_SMALL);
            _SetAttributes(DESTROY_BEHAVIOR.P1_WOOD_S, true, object_code, destroyed_GIS, 0, 1.0f, Hurtbox.HURTBOX_MATERIAL.LIFT_WOOD_S, "p1_liftable_small", "P1_BOX_S");
            _SetBuoyancy(BUOYANCY.FLOAT_WOOD);
            special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.NONE);
        } break;
        case WHAT.P1_SCRAP_S: {
            _SetLiftableNonSpecialGraphic(23);
            _SetLiftableCollider(COLLIDER_PROFILE.SMALL_SQUARE, PHYSICS_MATERIAL.CIRCLE_REGULAR);
            _SetLiftableRigidBody(RIGIDBODY_PROFILE.SMALL);
            _SetLiftableDamageAttrs(DMG_PROFILE.BREAKABLE_X_SMALL);
            _SetAttributes(DESTROY_BEHAVIOR.P1_WOOD_S, true, object_code, destroyed_GIS, 0, 1.0f, Hurtbox.HURTBOX_MATERIAL.LIFT_WOOD_S, "p1_liftable_small", "P1_BOX_S");
            _SetBuoyancy(BUOYANCY.FLOAT_WOOD);
            special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.NONE);
        } break;
        case WHAT.P1_WOOD_L: {
            _SetLiftableNonSpecialGraphic(19);
            _SetLiftableCollider(COLLIDER_PROFILE.BIG_SQUARE, PHYSICS_MATERIAL.CIRCLE_REGULAR);
            _SetLiftableRigidBody(RIGIDBODY_PROFILE.BIG);
            _SetLiftableDamageAttrs(DMG_PROFILE.BREAKABLE_BIG);
            // Damage sprites start at 19, the same index as the intact sprite, so offset 0 keeps
            // the look and heavier damage steps through 20 to 22.
            _SetAttributes(DESTROY_BEHAVIOR.P1_WOOD_L, true, object_code, destroyed_GIS, 19, 4.0f, Hurtbox.HURTBOX_MATERIAL.LIFT_WOOD_L, "p1_liftable_large", "P1_BOX_L");
            _SetBuoyancy(BUOYANCY.FLOAT_WOOD);
            special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.NONE);
        } break;
        case WHAT.P1_SCRAP_L: {
            _SetLiftableNonSpecialGraphic(24);
            _SetLiftableCollider(COLLIDER_PROFILE.BIG_SQUARE, PHYSICS_MATERIAL.CIRCLE_REGULAR);
            _SetLiftableRigidBody(RIGIDBODY_PROFILE.BIG);
            _SetLiftableDamageAttrs(DMG_PROFILE.BREAKABLE_BIG);
            _SetAttributes(DESTROY_BEHAVIOR.P1_WOOD_L, true, object_code, destroyed_GIS, 24, 4.0f, Hurtbox.HURTBOX_MATERIAL.LIFT_WOOD_L, "p1_liftable_large", "P1_BOX_L");
            _SetBuoyancy(BUOYANCY.FLOAT_WOOD);
            special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.NONE);
        } break;
        case WHAT.P1_METAL_S: {
            _SetLiftableNonSpecialGraphic(16);
            _SetLiftableCollider(COLLIDER_PROFILE.SMALL_SQUARE, PHYSICS_MATERIAL.CIRCLE_REGULAR);
            _SetLiftableRigidBody(RIGIDBODY_PROFILE.SMALL);
            _SetLiftableDamageAttrs(DMG_PROFILE.INVINCIBLE_SMALL);
            // Metal liftables get an indestructible profile and no loot string, so they never
            // break.
            _SetAttributes(DESTROY_BEHAVIOR.NOTHING, true, object_code, destroyed_GIS, 0, 1.0f, Hurtbox.HURTBOX_MATERIAL.LIFT_METAL_S, "p1_liftable_small", null);
            _SetBuoyancy(BUOYANCY.SINK_METAL);
            special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.NONE);
        } break;
        case WHAT.P1_METAL_L: {
            _SetLiftableNonSpecialGraphic(18);
            _SetLiftableCollider(COLLIDER_PROFILE.BIG_SQUARE, PHYSICS_MATERIAL.CIRCLE_REGULAR);
            _SetLiftableRigidBody(RIGIDBODY_PROFILE.BIG);
            _SetLiftableDamageAttrs(DMG_PROFILE.INVINCIBLE_BIG);
            _SetAttributes(DESTROY_BEHAVIOR.NOTHING, true, object_code, destroyed_GIS, 0, 4.0f, Hurtbox.HURTBOX_MATERIAL.LIFT_METAL_L, "p1_liftable_large", null);
            _SetBuoyancy(BUOYANCY.SINK_METAL);
            special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.NONE);
        } break;
        case WHAT.P1_ATAI_CERAMIC_POT_S:
        case WHAT.P1_ANURI_CERAMIC_POT_S: {
            if (lift_type == WHAT.P1_ATAI_CERAMIC_POT_S) { _SetLiftableNonSpecialGraphic(40); }
            else { _SetLiftableNonSpecialGraphic(37); }
            _SetLiftableCollider(COLLIDER_PROFILE.SMALL_SQUARE, PHYSICS_MATERIAL.CIRCLE_REGULAR);
            _SetLiftableRigidBody(RIGIDBODY_PROFILE.SMALL);
            _SetLiftableDamageAttrs(DMG_PROFILE.BREAKABLE_X_SMALL);
            _SetAttributes(lift_type == WHAT.P1_ATAI_CERAMIC_POT_S ? DESTROY_BEHAVIOR.P1_ATAI_CERAMIC_POT_S : DESTROY_BEHAVIOR.P1_ANURI_CERAMIC_POT_S, true, object_code, destroyed_GIS, 0, 1.0f, Hurtbox.HURTBOX_MATERIAL.LIFT_CERAMIC_S, "p1_liftable_small", "P1_BOX_S");
            _SetBuoyancy(BUOYANCY.SINK_METAL);
            special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.NONE);
        } break;
        case WHAT.P1_ANURI_CERAMIC_POT_L: {
            _SetLiftableNonSpecialGraphic(32);
            _SetLiftableCollider(COLLIDER_PROFILE.MID_SQUARE, PHYSICS_MATERIAL.CIRCLE_REGULAR);
            _SetLiftableRigidBody(RIGIDBODY_PROFILE.BIG);
            _SetLiftableDamageAttrs(DMG_PROFILE.BREAKABLE_MID);
            _SetAttributes(DESTROY_BEHAVIOR.P1_ANURI_CERAMIC_POT_L, true, object_code, destroyed_GIS, 32, 4.0f, Hurtbox.HURTBOX_MATERIAL.LIFT_CERAMIC_L, "p1_liftable_large", "P1_BOX_L");
            _SetBuoyancy(BUOYANCY.SINK_METAL);
            special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.NONE);
        } break;
        case WHAT.P1_ATAI_METAL_POT_S:
        case WHAT.P1_ANURI_METAL_POT_S: {
            if (lift_type == WHAT.P1_ATAI_METAL_POT_S) { _SetLiftableNonSpecialGraphic(41); }
            else { _SetLiftableNonSpecialGraphic(38); }
            _SetLiftableCollider(COLLIDER_PROFILE.SMALL_SQUARE, PHYSICS_MATERIAL.CIRCLE_REGULAR);
            _SetLiftableRigidBody(RIGIDBODY_PROFILE.SMALL);
            _SetLiftableDamageAttrs(DMG_PROFILE.INVINCIBLE_SMALL);
            _SetAttributes(DESTROY_BEHAVIOR.NOTHING, true, object_code, destroyed_GIS, 0, 1.0f, Hurtbox.HURTBOX_MATERIAL.LIFT_METAL_H, "p1_liftable_small", null);
            _SetBuoyancy(BUOYANCY.SINK_METAL);
            special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.NONE);
        } break;
        case WHAT.P1_ANURI_METAL_POT_L: {
            _SetLiftableNonSpecialGraphic(36);
            _SetLiftableCollider(COLLIDER_PROFILE.MID_SQUARE, PHYSICS_MATERIAL.CIRCLE_REGULAR);
            _SetLiftableRigidBody(RIGIDBODY_PROFILE.BIG);
            _SetLiftableDamageAttrs(DMG_PROFILE.INVINCIBLE_BIG);
            _SetAttributes(DESTROY_BEHAVIOR.NOTHING, true, object_code, destroyed_GIS, 0, 4.0f, Hurtbox.HURTBOX_MATERIAL.LIFT_METAL_S, "p1_liftable_large", null);
            _SetBuoyancy(BUOYANCY.SINK_METAL);
            special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.NONE);
        } break;
        case WHAT.P1_BOULDER_S_BLUE:
        case WHAT.P1_BOULDER_S_BROWN: {
            _SetLiftableNonSpecialGraphic(lift_type == WHAT.P1_BOULDER_S_BLUE ? 28 : 30);
            _SetLiftableCollider(COLLIDER_PROFILE.SMALL_SQUARE, PHYSICS_MATERIAL.BOX_REGULAR);
            _SetLiftableRigidBody(RIGIDBODY_PROFILE.BOULDER);
            // Boulders combine mass 8, poise 20 and the BOULDER immunities, so only BOMB hits (ten
            // times) or a hit taken while thrown (1000) damage them.
            _SetLiftableDamageAttrs(DMG_PROFILE.BOULDER);
            _SetAttributes(lift_type == WHAT.P1_BOULDER_S_BLUE ? DESTROY_BEHAVIOR.P1_BOULDER_S_BLUE : DESTROY_BEHAVIOR.P1_BOULDER_S_BROWN, true, object_code, destroyed_GIS, 0, 4.0f, Hurtbox.HURTBOX_MATERIAL.WEAK_ROCK, "p1_liftable_large", "P1_BOX_L");
            _SetBuoyancy(BUOYANCY.SINK_METAL);
            special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.NONE);
        } break;
        case WHAT.P1_BOULDER_L_BLUE:
        case WHAT.P1_BOULDER_L_BROWN: {
            _SetLiftableNonSpecialGraphic(lift_type == WHAT.P1_BOULDER_L_BLUE ? 29 : 31);
            _SetLiftableCollider(COLLIDER_PROFILE.BIG_SQUARE, PHYSICS_MATERIAL.BOX_REGULAR);
            _SetLiftableRigidBody(RIGIDBODY_PROFILE.BOULDER);
            _SetLiftableDamageAttrs(DMG_PROFILE.BOULDER);
            _SetAttributes(lift_type == WHAT.P1_BOULDER_L_BLUE ? DESTROY_BEHAVIOR.P1_BOULDER_L_BLUE : DESTROY_BEHAVIOR.P1_BOULDER_L_BROWN, true, object_code, destroyed_GIS, 0, 6.0f, Hurtbox.HURTBOX_MATERIAL.WEAK_ROCK, "p1_liftable_large", "P1_BOX_L");
            _SetBuoyancy(BUOYANCY.SINK_METAL);
            special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.NONE);
        } break;

        case WHAT.P2_WOOD_S: {
            _SetLiftableNonSpecialGraphic(1);
            _SetLiftableCollider(COLLIDER_PROFILE.SMALL_SQUARE, PHYSICS_MATERIAL.BOX_REGULAR);
            _SetLiftableRigidBody(RIGIDBODY_PROFILE.SMALL);
            _SetLiftableDamageAttrs(DMG_PROFILE.BREAKABLE_SMALL);
            // P2 and test types pass false for fixed_angle, so they can rotate, unlike the P1
            // types above.
            _SetAttributes(DESTROY_BEHAVIOR.WOODEN_BOX_S, false, object_code, destroyed_GIS, 0, 1.0f, Hurtbox.HURTBOX_MATERIAL.LIFT_WOOD_S, "liftable_small", "P2_BOX_KEEPER_S");
            _SetBuoyancy(BUOYANCY.FLOAT_WOOD);
            special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.NONE);
        } break;
        case WHAT.P2_WOOD_L: {
            _SetLiftableNonSpecialGraphic(2);
            _SetLiftableCollider(COLLIDER_PROFILE.BIG_SQUARE, PHYSICS_MATERIAL.BOX_REGULAR);
            _SetLiftableRigidBody(RIGIDBODY_PROFILE.BIG);
            _SetLiftableDamageAttrs(DMG_PROFILE.BREAKABLE_BIG);
            _SetAttributes(DESTROY_BEHAVIOR.WOODEN_BOX_L, false, object_code, destroyed_GIS, 2, 4.0f, Hurtbox.HURTBOX_MATERIAL.LIFT_WOOD_L, "liftable_large", "P2_BOX_KEEPER_L");
            _SetBuoyancy(BUOYANCY.FLOAT_WOOD);
            special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.NONE);
        } break;
        case WHAT.P2_METAL_S: {
            _SetLiftableNonSpecialGraphic(0);
            _SetLiftableCollider(COLLIDER_PROFILE.SMALL_SQUARE, PHYSICS_MATERIAL.BOX_REGULAR);
            _SetLiftableRigidBody(RIGIDBODY_PROFILE.SMALL);
            _SetLiftableDamageAttrs(DMG_PROFILE.INVINCIBLE_SMALL);
            _SetAttributes(DESTROY_BEHAVIOR.METAL_BOX_S, false, object_code, destroyed_GIS, 0, 1.0f, Hurtbox.HURTBOX_MATERIAL.LIFT_METAL_S, "liftable_small", null);
            _SetBuoyancy(BUOYANCY.SINK_METAL);
            special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.NONE);
        } break;
        case WHAT.P2_METAL_L: {
            _SetLiftableNonSpecialGraphic(6);
            _SetLiftableCollider(COLLIDER_PROFILE.BIG_SQUARE, PHYSICS_MATERIAL.BOX_REGULAR);
            _SetLiftableRigidBody(RIGIDBODY_PROFILE.BIG);
            _SetLiftableDamageAttrs(DMG_PROFILE.INVINCIBLE_BIG);
            _SetAttributes(DESTROY_BEHAVIOR.METAL_BOX_L, false, object_code, destroyed_GIS, 0, 4.0f, Hurtbox.HURTBOX_MATERIAL.LIFT_METAL_L, "liftable_large", null);
            _SetBuoyancy(BUOYANCY.SINK_METAL);
            special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.NONE);
        } break;
        case WHAT.P2_MIRROR_L: {
            _SetLiftableNonSpecialGraphic(15);
            _SetLiftableCollider(COLLIDER_PROFILE.BIG_SQUARE, PHYSICS_MATERIAL.BOX_REGULAR);
            _SetLiftableRigidBody(RIGIDBODY_PROFILE.BIG);
            _SetLiftableDamageAttrs(DMG_PROFILE.REFLECTIVE_BIG_BOX);
            _SetAttributes(DESTROY_BEHAVIOR.METAL_BOX_L, false, object_code, destroyed_GIS, 0, 4.0f, Hurtbox.HURTBOX_MATERIAL.LIFT_METAL_S, "liftable_large", null);
            _SetBuoyancy(BUOYANCY.SINK_METAL);
            special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.NONE);
        } break;
        case WHAT.P2_DANDY_ATTACHED: {
            _SetLiftableCollider(COLLIDER_PROFILE.BIG_CIRCLE, PHYSICS_MATERIAL.CIRCLE_REGULAR);
            // Zero gravity scale keeps the attached dandy where it is, while P2_DANDY_FREE below
            // uses BIG_PUFF with gravity scale 0.5.
            _SetLiftableRigidBody(RIGIDBODY_PROFILE.BIG_PUFF_SUSPEND);
            _SetLiftableDamageAttrs(DMG_PROFILE.INVINCIBLE_BIG);
            _SetAttributes(DESTROY_BEHAVIOR.NOTHING, false, object_code, destroyed_GIS, 0, 1.0f, Hurtbox.HURTBOX_MATERIAL.CLOUD, null, "P2_BOX_FAE_L");
            _SetBuoyancy(BUOYANCY.FLOAT_WOOD);
            special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.DANDY_ATTACHED);
        } break;
        case WHAT.P2_DANDY_FREE: {
            _SetLiftableCollider(COLLIDER_PROFILE.BIG_CIRCLE, PHYSICS_MATERIAL.CIRCLE_REGULAR);
            _SetLiftableRigidBody(RIGIDBODY_PROFILE.BIG_PUFF);
            _SetLiftableDamageAttrs(DMG_PROFILE.INVINCIBLE_BIG);
            _SetAttributes(DESTROY_BEHAVIOR.NOTHING, false, object_code, destroyed_GIS, 0, 1.0f, Hurtbox.HURTBOX_MATERIAL.CLOUD, null, "P2_BOX_FAE_L");
            _SetBuoyancy(BUOYANCY.FLOAT_WOOD);
            special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.DANDY_FREE);
        } break;
        case WHAT.P2_WALNUT_BUCKET: {
            _SetLiftableCollider(COLLIDER_PROFILE.WALNUT_BUCKET, PHYSICS_MATERIAL.BOX_REGULAR);
            _SetLiftableRigidBody(RIGIDBODY_PROFILE.SMALL);
            _SetLiftableDamageAttrs(DMG_PROFILE.INVINCIBLE_SMALL);
            _SetAttributes(DESTROY_BEHAVIOR.WOODEN_BOX_S, false, object_code, destroyed_GIS, 0, 1.0f, Hurtbox.HURTBOX_MATERIAL.LIFT_WOOD_S, "liftable_small", "P2_BOX_FAE_S");
            _SetBuoyancy(BUOYANCY.FLOAT_WOOD);
            special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.WALNUT);
        } break;
        case WHAT.TEST_PING_PONG: {
            _SetLiftableNonSpecialGraphic(7);
            _SetLiftableCollider(COLLIDER_PROFILE.SMALL_CIRCLE, PHYSICS_MATERIAL.CIRCLE_REGULAR);
            _SetLiftableRigidBody(RIGIDBODY_PROFILE.SMALL);
            _SetLiftableDamageAttrs(DMG_PROFILE.INVINCIBLE_SMALL);
            _SetAttributes(DESTROY_BEHAVIOR.WOODEN_BOX_L, false, object_code, destroyed_GIS, 0, 1.0f, Hurtbox.HURTBOX_MATERIAL.LIFT_WOOD_S, "liftable_small", null);
            _SetBuoyancy(BUOYANCY.SINK_METAL);
            special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.NONE);

        } break;
        case WHAT.TEST_BIG_SPHERE: {
            _SetLiftableNonSpecialGraphic(10);
            _SetLiftableCollider(COLLIDER_PROFILE.BIG_CIRCLE, PHYSICS_MATERIAL.CIRCLE_REGULAR);
            _SetLiftableRigidBody(RIGIDBODY_PROFILE.BIG);
            _SetLiftableDamageAttrs(DMG_PROFILE.INVINCIBLE_BIG);
            _SetAttributes(DESTROY_BEHAVIOR.WOODEN_BOX_S, false, object_code, destroyed_GIS, 0, 4.0f, Hurtbox.HURTBOX_MATERIAL.LIFT_WOOD_S, "liftable_large", null);
            _SetBuoyancy(BUOYANCY.SINK_METAL);
            special_logic.SetBehavior(SpecialLiftableLogic.SPECIAL_BEHAVIOR.NONE);
        } break;
        // NONE and any value without a case end here.
        default: { throw new System.Exception("Requested Liftable Type is not implemented! Culprit: " + lift_type.ToString()); }
        }
    }
}
