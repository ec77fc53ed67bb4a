/*
 * A trap that settles onto the ground, then clamps onto any hurtbox or liftable object that comes
 * within reach and rides along as its child. Update adds to _wait_time and runs StateFn, which
 * _GoToState switches between idle (0), clamped (1) and carcass search (2). When the holder lets
 * go, InformDisowned throws the trap off as a carcass, looks for a corpse to cling to, or exits.
 * _Exit detaches, runs the save-file GIS command and recycles the object.
 */
using UnityEngine;

public class SnapTrapLogic : MonoBehaviour, IOwnHurtbox
{
    SpriteRenderer _sprite;
    Transform _transform;
    System.Action StateFn;
    CircleCollider2D _cc;
    float _wait_time;
    bool _stuck_to_carcass;
    bool _performed_attack;
    SpriteRenderer _carcass_sprite;
    string _object_code;
    string _activated_GIS;

    void Awake()
    {
        _sprite = this.GetComponentInChildren<SpriteRenderer>();
        _transform = this.transform;
        _cc = this.GetComponent<CircleCollider2D>();

        StateFn = _STATE_Setup;
    }

    /// <summary>
    /// Clears the per-spawn flags and any parent so a recycled trap starts on its own, untinted and
    /// unscaled.
    /// </summary>
    public void Initialize(string object_code, string activated_GIS)
    {
        this.tag = "sticky_trap";
        _object_code = object_code;
        _activated_GIS = activated_GIS;
        _transform.localScale = Vector3.one;
        _sprite.color = Color.white;
        _wait_time = 0;
        _transform.parent = null;
        _stuck_to_carcass = false;
        _performed_attack = false;

        StateFn = _STATE_Setup;
    }

    void _STATE_Setup()
    {
        // After 0.05 s it looks up to 4 units down for ground or a one-way platform and retries
        // each frame until it finds one.
        if (_wait_time > 0.05f)
        {
            var hit_res = Physics2D.Raycast(_transform.position, -Vector2.up, 4, GL.mask_GROUND_OWP);
            if ((bool)hit_res)
            {
                _transform.position = new Vector3(_transform.position.x, _transform.position.y - hit_res.distance);

                // Tilts to the slope: a normal of (-0.5, 0.866) gives 30 degrees and a rotation of
                // +30, and the mirror-image normal gives -30.
                var angle = Vector2.Angle(hit_res.normal, Vector2.up);
                if (hit_res.normal.x < 0)
                {
                    _transform.eulerAngles = new Vector3(0, 0, angle);
                }
                else
                {
                    _transform.eulerAngles = new Vector3(0, 0, -angle);
                }
                _GoToState(0);
            }
        }
    }

    void _GoToState(int new_state)
    {
        _wait_time = 0;
        switch (new_state)
        {
            case 0:
                _sprite.sprite = PT2.sprite_lib.trap_object_frames[0];
                StateFn = _STATE_Idle;
                break;
            case 1:
                // The chomp, save write and hitbox happen once per spawn; re-entering state 1 from
                // a carcass only changes state.
                if (!_performed_attack)
                {
                    PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _activated_GIS, _transform.position);
                    _performed_attack = true;
                    // The trigger circle is turned off once the trap has closed.
                    _cc.enabled = false;
                    // A neutral 0.6×0.6 bite lasting 0.1 s, so it can hit either side.
                    PT2.item_gen.BorrowHitbox(0.1f, false, _transform.position, new Vector2(0.6f, 0.6f), DB.AT_map["snap_trap_chomp"], null, Hitbox.TEAM_ORIENTATION.NEUTRAL);
                    _sprite.sprite = PT2.sprite_lib.trap_object_frames[1];

                    PT2.sound_g.PlayUncommonSfx("snap_trap_close", _transform.position, 1f, 0.7f, GL.M_RandomPitch(1));

                    // 0.015625 × 4 is a shake of 1/16 unit.
                    PT2.juicer.J_ShakeZero(_sprite.transform, 0.25f, 0.015625f * 4);
                }

                StateFn = _STATE_Stickied;
                break;
            case 2:
                StateFn = _STATE_FindCarcass;
                break;
        }
    }
    void Update()
    {
        _wait_time += Time.deltaTime;
        StateFn.Invoke();
    }

    void _AttemptToEnsnare()
    {
        // The trap's own circle is turned off so the overlap test does not return it.
        _cc.enabled = false;
        var result = Physics2D.OverlapCircle(_transform.position, 0.5f, GL.mask_HURTBOX_LIFTABLE);
        _cc.enabled = true;

        if ((bool)result)
        {
            bool sticking_to_hurtbox = result.gameObject.layer == GL.num_layer_HURTBOX;
            Vector3 diff = result.transform.position - _transform.position;
            // The trap moves a quarter of the way toward the object it caught.
            _transform.position = new Vector3(_transform.position.x + diff.x * 0.25f, _transform.position.y + diff.y * 0.25f);

            // A caught hurtbox with a parent means the trap attaches to that owner, so it follows
            // the whole object rather than just the hurtbox child.
            if (sticking_to_hurtbox && result.transform.parent != null)
            {
                _transform.parent = result.transform.parent;
            }
            else
            {
                _transform.parent = result.gameObject.transform;
            }

            // The trap is turned to face its new parent, mirrored when the parent is flipped on x.
            var angle = GL.M_Vector2ToAngle(_transform.parent.position - _transform.position);

            if (_transform.parent.localScale.x < 0)
            {
                angle = GL.M_MirrorAngle_X_axis(angle);
            }
            _transform.eulerAngles = new Vector3(0, 0, angle);
            _transform.localScale = Vector3.one;
            _GoToState(1);
        }
    }

    void _STATE_Idle()
    {
        if (_wait_time < 0.1f) return;
        _wait_time -= 0.1f;

        _AttemptToEnsnare();
    }

    void _STATE_Stickied()
    {
        // The local scale is forced back to one on each frame while attached.
        if (_transform.localScale != Vector3.one)
            _transform.localScale = Vector3.one;

        // On a carcass the trap copies the carcass sprite's tint.
        if (_stuck_to_carcass)
            _sprite.color = _carcass_sprite.color;
    }

    void _STATE_FindCarcass()
    {
        // The check waits until some time has passed since the state began before searching.
        if (_wait_time < 0.001f) return;

        if (!_stuck_to_carcass)
        {
            var result = Physics2D.OverlapCircle(_transform.position, 1, GL.mask_DEAD_DEADRESTED);
            if ((bool)result)
            {
                _stuck_to_carcass = true;
                // The trap is parented to the carcass sprite, not the carcass root, so it follows
                // the sprite and can copy its colour.
                _carcass_sprite = result.GetComponent<CarcassLogic>()._sprite;

                _transform.parent = _carcass_sprite.transform;
                _GoToState(1);
                return;
            }
        }
        // Random launch: x from -4 to 4 and y from 4 to 8.5, halved before use.
        Vector2 jump_vel = new Vector2(-4f + 8 * Random.value, 4 + 4.5f * Random.value);
        PT2.item_gen.CreateCarcass(6, _transform.position, 0.5f * jump_vel);
        _Exit();
    }

    public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
    {
        // Hits that carry only the LIGHT effect are ignored and reported as not taken.
        if (attack_result.IsExclusivelyThisAtkEffect(Hitbox.ATK_EFFECT.LIGHT))
        {
            return false;
        }

        _AttemptToEnsnare();

        // If the hit did not let it catch anything, the trap snaps shut as a carcass thrown along
        // the knockback, always upward, and is removed.
        if (_transform.parent == null)
        {
            PT2.sound_g.PlayUncommonSfx("snap_trap_close", _transform.position, 1f, 0.7f, GL.M_RandomPitch(1));
            PT2.item_gen.CreateCarcass(6, _transform.position, new Vector2(attack_result.knock_back.x, Mathf.Abs(attack_result.knock_back.y)));
            _Exit();
        }

        return true;
    }

    public void InformDisowned(Vector2 suggested_knockback, Transform disowning_parent)
    {
        // A liftable holder throws the trap off with its knockback plus a random hop; otherwise a
        // trap not yet on a carcass searches for one, and one already on a carcass exits.
        bool got_lifted = disowning_parent.gameObject.layer == GL.num_layer_LIFTABLE;

        _transform.parent = null;

        if (got_lifted)
        {
            Vector2 jump_vel = new Vector2(-4f + 8 * Random.value, 4 + 4.5f * Random.value);
            PT2.item_gen.CreateCarcass(6, _transform.position, 0.5f * suggested_knockback + jump_vel);
            _Exit();
        }
        else if (!_stuck_to_carcass) _GoToState(2);
        else _Exit();
    }

    void _Exit()
    {
        _transform.parent = null;
        // The same object code and GIS command as the chomp are written again as the trap leaves.
        PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _activated_GIS, _transform.position);
        this.gameObject.Recycle();
    }
}
