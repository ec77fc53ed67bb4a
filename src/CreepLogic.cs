/*
 * Turns a ground hazard into poison ooze or a lava puddle. SetCreep must be called after Awake has
 * cached the components: it picks the animation, sizes and arms the Hitbox and Hurtbox, snaps the
 * object onto nearby ground with raycasts, and chooses a per-type state function. FixedUpdate then
 * advances _wait_time and runs that state, which emits coloured cloud particles and fades the
 * sprite out before calling _Exit. ReceiveAttackResult only reacts for lava puddles, which a BOMB
 * effect removes at once.
 */
using UnityEngine;

public class CreepLogic : MonoBehaviour, IOwnHurtbox
{
    #region FIELDS
    public enum CREEP_TYPE
    {
        P1_POISON_OOZE,
        P1_LAVA_PUDDLE
    };

    private CREEP_TYPE _type;
    private Hitbox _hitbox;
    private Hurtbox _hurtbox;
    #endregion

    #region COMPONENT_REFERENCES
    private System.Action StateFn;
    #endregion

    #region CACHED_COMPONENTS
    private Animator _anim;
    private SpriteRenderer _sprite;
    private Transform _transform;
    #endregion

    #region ATTRIBUTES
    private int hp;
    #endregion

    #region STATE_VARIABLES
    /// <summary>
    /// Seconds since SetCreep, accumulated in FixedUpdate; both states start fading once it passes
    /// their lifetime threshold.
    /// </summary>
    float _wait_time;
    /// <summary>
    /// Counts fixed steps between particle bursts; each state resets it to 0 when it fires.
    /// </summary>
    int _misc_counter;
    bool _misc_bool;
    #endregion

    #region PHYSICS_PROPERTIES
    private float _gravity;
    private float _terminal_vy;
    #endregion

    // INITIALIZE & CACHE COMPONENTS

    #region UNITY_CALLBACKS
    void Awake()
    {
        tag = GL.tag_enemy_ghost;

        _transform = transform;
        _anim = GetComponentInChildren<Animator>();
        // The SpriteRenderer is read from the Animator's own object, so both must sit on the same
        // child.
        _sprite = _anim.GetComponent<SpriteRenderer>();
        _hurtbox = GetComponentInChildren<Hurtbox>();
        _hitbox = GetComponentInChildren<Hitbox>();
    } // Awake()

    #endregion

    #region INIT
    /// <summary>
    /// Resets the timer and the sprite tint so that a reused object starts opaque. velocity is used
    /// only as the direction to search for a surface. If no ground is found, the object exits at
    /// once.
    /// </summary>
    public void SetCreep(CREEP_TYPE creep_type, Vector2 velocity)
    {
        _type = creep_type;
        _wait_time = 0;
        _sprite.color = Color.white;

        switch (_type)
        {
            case CREEP_TYPE.P1_POISON_OOZE:
                _anim.SetInteger(GL.anim, 0);

                // Both types use a thin collider (height 0.075) raised 0.05 above the pivot, so it
                // lies along the surface the creep is attached to.
                _hitbox.SetColliderSize(true, 1f, 0.075f, new Vector2(0f, 0.05f));
                _hitbox.attack_stats = DB.AT_map["p1_acid_floor"];
                _hitbox.Activate(4f, 0f);
                _hitbox.DoNotHarmLayer(GL.num_layer_LIFTABLE);

                _hurtbox.Activate(false, 0f, 0f);

                // Ooze searches up to 1 unit for ground; the lava puddle searches 1.5.
                _AttachToSurface(velocity, GL.mask_GROUND, 1f);

                StateFn = _STATE_PoisonOoze;
                break;

            case CREEP_TYPE.P1_LAVA_PUDDLE:
                _anim.SetInteger(GL.anim, 1);

                _hitbox.SetColliderSize(true, 1.85f, 0.075f, new Vector2(0f, 0.05f));
                _hitbox.attack_stats = DB.AT_map["p1_lava_puddle"];
                _hitbox.Activate(16f, 0f);
                _hitbox.DoNotHarmLayer(GL.num_layer_LIFTABLE);

                _hurtbox.Activate(true, 0f, 0f);
                _hurtbox.SetColliderSize(new Vector2(1.85f, 0.075f), new Vector2(0f, 0.05f));
                _hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.NONE;

                _AttachToSurface(velocity, GL.mask_GROUND, 1.5f);

                StateFn = _STATE_LavaPuddle;
                break;
        } // switch
    } // SetCreep()

    // uses raycasts to attach creep to ground and set its rotation
    private void _AttachToSurface(Vector2 direction, int rxn_mask, float sticky_reach = 2f)
    {
        // Both distances start past the reach, so an axis with no motion or no hit can never be
        // chosen below.
        float vertical_dist = sticky_reach+1, horizontal_dist = sticky_reach+1;

        if (direction.y != 0)
        { // vertical direction
            RaycastHit2D hit = Physics2D.Raycast(_transform.position, (direction.y > 0 ? 
                Vector2.up : -Vector2.up), sticky_reach, rxn_mask);
            if (hit) 
            {
                vertical_dist = hit.distance;
            }
        }
        if (direction.x != 0)
        { // horizontal direction
            RaycastHit2D hit = Physics2D.Raycast(_transform.position, (direction.x > 0 ? 
                Vector2.right : -Vector2.right), sticky_reach, rxn_mask);
            if (hit) 
            {
                horizontal_dist = hit.distance;
            }
        }

        // Example with reach 1.5 and direction (-1,-1): a wall hit at 0.6 and a floor hit at 1.2
        // give 0.6 < 1.2, so the creep moves 0.6 left and rotates to 270. With no hits, both stay
        // at 2.5 and the creep exits.
        if (horizontal_dist < sticky_reach || vertical_dist < sticky_reach)
        { // chose the closest sticky axis
            // On equal distances the vertical side wins.
            if (horizontal_dist < vertical_dist)
            { // activate the horizontal side
                if (direction.x < 0)
                { // west side facing east
                    _transform.eulerAngles = new Vector3(0, 0, 270);
                    _transform.position = new Vector3(_transform.position.x-horizontal_dist, _transform.position.y,
                        _transform.position.z);
                }
                else
                { // east side facing west
                    _transform.eulerAngles = new Vector3(0, 0, 90);
                    _transform.position = new Vector3(_transform.position.x+horizontal_dist, _transform.position.y,
                        _transform.position.z);
                }
            }
            else
            { // activate the vertical side
                if (direction.y < 0)
                { // north side facing down
                    _transform.eulerAngles = new Vector3(0, 0, 0);
                    _transform.position = new Vector3(_transform.position.x, _transform.position.y-vertical_dist,
                        _transform.position.z);
                }
                else
                { // south side facing north
                    _transform.eulerAngles = new Vector3(0, 0, 180);
                    _transform.position = new Vector3(_transform.position.x, _transform.position.y+vertical_dist,
                        _transform.position.z);
                }
            }
        } // if (horizontal_dist < sticky_reach || vertical_dist < sticky_reach)
        else
        { // self-destruct
            // A zero direction, or no ground within reach on either axis, removes the creep.
            _Exit();
        } // else
    } // _AttachToSurface()
    #endregion

    #region STATES
    void _STATE_PoisonOoze()
    {
        _misc_counter++;

        // The counter reaches 11 before the check passes, so a cloud is emitted every 11th fixed
        // step.
        if (_misc_counter > 10)
        {
            _misc_counter = 0;
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, 
                new Vector3(_transform.position.x, _transform.position.y+0.6f, 0),
                -1, 0.5f*Vector2.one, DIRECTION.UP, "82ca9c");
        } // if (misc_counter > 10)

        if (_wait_time > 3)
        {
            // Alpha falls linearly from 1 at 3 s to 0 at 4.5 s; for example, at 3.75 s it is 0.5.
            // The creep exits once alpha drops below 0.01, at about 4.485 s.
            float alpha = (4.5f - _wait_time) / 1.5f;
            _sprite.color = new Color(1f, 1f, 1f, alpha);

            if (alpha < 0.01f)
                _Exit();
        } // if (_wait_time > 3)
    } // _STATE_PoisonOoze()

    void _STATE_LavaPuddle()
    {
        _misc_counter++;

        // Fires every 8th fixed step.
        if (_misc_counter > 7)
        {
            _misc_counter = 0;
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, 
                new Vector3(_transform.position.x, _transform.position.y+0.2f, 0),
                7, 0.7f*Vector2.one, DIRECTION.UP, "ed1c24");
        } // if (misc_counter > 7)

        if (_wait_time > 15)
        {
            // The same 1.5 s fade, from 15 s to 16.5 s.
            float alpha = (16.5f - _wait_time) / 1.5f;
            _sprite.color = new Color(1f, 1f, 1f, alpha);

            if (alpha < 0.01f)
                _Exit();
        } // if (_wait_time > 15)
    } // _STATE_LavaPuddle()
    #endregion

    #region FUNCTIONS
    public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
    {
        // Poison ooze falls through and always returns false.
        switch (_type)
        {
            case CREEP_TYPE.P1_LAVA_PUDDLE:
                return _AttackResult_LavaPuddle(attack_result);
        }

        return false;
    } // ReceiveAttackResult()

    private bool _AttackResult_LavaPuddle(Hurtbox.AttackResult attack_result)
    {
        // A BOMB effect removes the puddle; returning true reports that the attack destroyed it.
        if (attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.BOMB))
        {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD,
                _transform.position, 4, 0.9f*Vector2.one, DIRECTION.UP);
            _Exit();
            return true;
        }

        return false;
    } // _AttackResult_LavaPuddle()

    private void _Exit()
    {
        // The hitbox is deactivated before Recycle, so the object stops dealing damage as it
        // leaves.
        _hitbox.Deactivate();
        gameObject.Recycle();
    } // _Exit()

    #endregion

    #region UPDATE_DRAW
    void FixedUpdate()
    {
        _wait_time += Time.deltaTime;

        // StateFn stays null until SetCreep assigns a state, so the timer runs but nothing else
        // happens.
        if (StateFn != null)
            StateFn();
    }
    #endregion
}
