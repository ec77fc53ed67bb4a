/*
 * A wall-mounted camera enemy that sweeps between two angle limits, looks along its facing angle
 * with a raycast, and strikes whatever player or enemy it keeps in sight with a lightning hitbox.
 * FixedUpdate adds to _wait_time and calls StateFn, a delegate that _GoToState swaps between
 * patrol (0), patrol rest (1), warning (2) and firing (3), resetting the shared timers and counter
 * on each switch. _PerformScan is called by the patrol, rest and warning states, and it enters
 * warning itself when it sees a new transform. Initialize must follow Awake, because it uses the
 * cached transform and creates the looping audio that state 0 plays.
 */
using UnityEngine;

public class SecurityCamLogic : MonoBehaviour, IOwnHurtbox, IGaleJumpable
{
    /// <summary>
    /// Distances in world units: beyond 15 a tracked target is dropped, 12 is the raycast length,
    /// and inside 9 the camera fires.
    /// </summary>
    const float _LOSE_INTEREST_RANGE = 15;
    const float _ATTENTION_RANGE = 12;
    const float _FIRE_RANGE = 9;
    SpriteRenderer _sprite;
    Transform _transform;
    /// <summary>
    /// Current state routine, run once per physics step by FixedUpdate.
    /// </summary>
    System.Action StateFn;
    LoopingAudioLogic _my_looping_audio;
    BoxCollider2D _platbox;
    /// <summary>
    /// Seconds since the last state change; _GoToState zeroes it, and the periodic scans subtract
    /// from it so leftover time carries over.
    /// </summary>
    float _wait_time;
    float _misc_state_timer;
    int _misc_state_count;
    string _object_code;
    string _defeated_GIS;

    Transform _lightning_point;
    Transform _target;
    bool _faces_right;
    bool _angle_going_up;

    /// <summary>
    /// Sweep limits in degrees on the 0–360 scale of eulerAngles.z, set by Initialize for each
    /// facing.
    /// </summary>
    float _high_angle, _low_angle;

    void Awake()
    {
        this.tag = GL.tag_enemy_pass;
        _transform = this.transform;
        _sprite = this.GetComponentInChildren<SpriteRenderer>();
        _platbox = this.GetComponent<BoxCollider2D>();
        StateFn = _STATE_Patrol;

        foreach (Transform child in _transform)
        {
            if (child.name == "LightningPoint")
            {
                _lightning_point = child;
            }
        }
    }

    int hp, max_hp;

    /// <summary>
    /// Resets the camera for a new spawn; angle example facing right: _high_angle 10, _low_angle
    /// 310, start 320 to 340; facing left the sprite is mirrored with limits 350 and 50 and a start
    /// of 10 to 30.
    /// </summary>
    public void Initialize(string object_code, string defeated_GIS, bool face_right = true)
    {
        _object_code = object_code;
        _defeated_GIS = defeated_GIS;
        _faces_right = face_right;
        _target = null;

        _my_looping_audio = PT2.sound_g.RequestLoopingAudioObj();
        _my_looping_audio.Follow(_transform);
        _my_looping_audio.SetUp(false, 0, "security_cam_moving");

        // Both values are set to 40; ReceiveAttackResult is the only other place that touches hp.
        max_hp = hp = 40;

        float angle;
        if (_faces_right)
        {
            _high_angle = 10;
            angle = 360 + -40 + 20 * Random.value;
            _low_angle = 360 - 50;
            _transform.localScale = Vector3.one;
        }
        else
        {
            _high_angle = 360 - 10;
            angle = 10 + 20 * Random.value;
            _low_angle = 50;
            _transform.localScale = GL.flipped_x;
        }
        _transform.eulerAngles = new Vector3(0, 0, angle);

        // _angle_going_up is not reset here; on a fresh object it starts false, so the flip in
        // state 0 sends the first sweep toward _high_angle.
        _GoToState(0);
    }

    void _GoToState(int new_state)
    {
        _wait_time = 0;
        _misc_state_timer = 0;
        _misc_state_count = 0;

        switch (new_state)
        {
            case 0:
                _my_looping_audio.Play();

                // Reversing the flag on every entry to patrol makes each patrol–rest cycle sweep
                // the opposite way.
                _angle_going_up = !_angle_going_up;
                _sprite.sprite = PT2.sprite_lib.security_camera_frames[0];
                StateFn = _STATE_Patrol;

                break;
            case 1:
                // The half-volume alert and wobble play only when giving up from the warning
                // state, not when coming from patrol or firing.
                if (StateFn == _STATE_WarningTarget)
                {
                    PT2.sound_g.PlayUncommonSfx("security_cam_alert", _transform.position, 0.5f);
                    PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.15f, 0.1f);
                }

                _my_looping_audio.Stop();

                // Clearing the target lets the next sighting of the same transform count as new in
                // _PerformScan.
                _target = null;
                _sprite.sprite = PT2.sprite_lib.security_camera_frames[0];
                StateFn = _STATE_PatrolRest;

                break;
            case 2:
                _my_looping_audio.Stop();

                PT2.sound_g.PlayUncommonSfx("security_cam_alert", _transform.position, 1f);
                PT2.juicer.J_ScaleSineWobble(_sprite.transform, 0.15f, 0.15f);
                _sprite.sprite = PT2.sprite_lib.security_camera_frames[1];
                StateFn = _STATE_WarningTarget;

                break;
            case 3:
                PT2.sound_g.PlayUncommonSfx("security_cam_lightning", _transform.position, 1f);
                StateFn = _STATE_Firing;

                break;
        }
    }

    void FixedUpdate()
    {
        _wait_time += Time.deltaTime;
        StateFn.Invoke();
    }

    const float _SPEED = 1, _PATROL_IDLE_TIME = 0.1f;

    void _STATE_Patrol()
    {
        float targ_angle = _angle_going_up ? _high_angle : _low_angle;
        // MoveTowardsAngle takes the shortest path through 0/360 and moves at most 1 degree per
        // step.
        float new_angle = Mathf.MoveTowardsAngle(_transform.eulerAngles.z, targ_angle, _SPEED);

        float diff = new_angle - _transform.eulerAngles.z;
        _transform.eulerAngles = new Vector3(0, 0, new_angle);

        // A zero change means the sweep limit is reached; after more than 0.1 s there the camera
        // rests and then reverses.
        if (diff == 0)
        {
            _misc_state_timer += Time.deltaTime;
            if (_misc_state_timer > _PATROL_IDLE_TIME)
            {
                _GoToState(1); return; // We're stuck...
            }
        }

        // Scans about every 0.1 s; subtracting instead of zeroing keeps the remainder.
        if (_wait_time > 0.1f)
        {
            _wait_time -= 0.1f;

            _PerformScan();
        }
    }

    void _STATE_PatrolRest()
    {
        // Rests for 1 s, still scanning every 0.1 s through _misc_state_timer, so a target seen
        // while resting starts the warning state.
        const float _PATROL_REST_TIME = 1;
        if (_wait_time > _PATROL_REST_TIME)
        {
            _GoToState(0); return;
        }

        _misc_state_timer += Time.deltaTime;
        if (_misc_state_timer > 0.1f)
        {
            _misc_state_timer -= 0.1f;
            _PerformScan();
        }
    }

    float _helper_FaceTargetWithinViewLimits()
    {
        // For a mirrored camera the vector is reversed, because the angle is applied under a
        // flipped x scale.
        Vector2 diff = _faces_right ? (_target.position - _transform.position) : (_transform.position - _target.position);
        float targ_angle = GL.M_Vector2ToAngle(diff);
        // Turns 1.5 degrees per step toward the target.
        float new_angle = Mathf.MoveTowardsAngle(_transform.eulerAngles.z, targ_angle, _SPEED * 1.5f);

        bool going_up = new_angle > _transform.eulerAngles.z;
        // In the direction of travel, a result within 2 degrees of a sweep limit snaps onto that
        // limit; for the mirrored camera "up" and "down" swap roles.
        if (_faces_right)
        {
            if (going_up)
            {
                if (Mathf.Abs(new_angle - _high_angle) < 2) new_angle = _high_angle;
            }
            else
            {
                if (Mathf.Abs(new_angle - _low_angle) < 2) new_angle = _low_angle;
            }
        }
        else
        {
            if (!going_up)
            {
                if (Mathf.Abs(new_angle - _high_angle) < 2) new_angle = _high_angle;
            }
            else // going down then
            {
                if (Mathf.Abs(new_angle - _low_angle) < 2) new_angle = _low_angle;
            }
        }

        _transform.eulerAngles = new Vector3(0, 0, new_angle);

        return new_angle;
    }

    void _STATE_WarningTarget()
    {
        const float _WARNING_SCAN_TIME = 0.1f;
        const float _EXTENDED_SCAN_TIME = 1;
        // Rescans roughly every 0.1 s; between rescans the camera keeps turning toward _target.
        if (_wait_time > _WARNING_SCAN_TIME)
        {
            _wait_time = 0;
            var old_target = _target; // It may not find the new target, meaning we'll lose sight of it...

            _PerformScan();

            // A miss keeps the previous target but adds one step of deltaTime, so the 1 s limit
            // takes many misses (about 50 with a 0.02 s step); a rescan that sees the same target
            // does not reset this count.
            if (_target == null)
            {
                _misc_state_timer += Time.deltaTime;
                if (_misc_state_timer > _EXTENDED_SCAN_TIME)
                {
                    _GoToState(1); return;
                }
                else
                {
                    _target = old_target;
                }
            }
        }

        float angle = _helper_FaceTargetWithinViewLimits();

        float dist_from_target = Vector2.Distance(_transform.position, _target.position);
        if (dist_from_target > _LOSE_INTEREST_RANGE)
        {
            _GoToState(1); return;
        }
        if (dist_from_target < _FIRE_RANGE)
        {
            _GoToState(3); return;
        }
    }

    /// <summary>
    /// Every 0.05 s the frame alternates (odd count frame 1, even count frame 2); at count 10,
    /// after 0.5 s, the bolt strikes, and at count 20, after 1 s, the camera goes to rest.
    /// </summary>
    void _STATE_Firing()
    {
        const float _FIRE_WINDUP = 0.05f;
        const int _FRAME_WINDUP = 10;
        const int _IN_BETWEEN_FRAMES = 10;

        // The camera keeps aiming while winding up; the target's distance is not checked again in
        // this state.
        _helper_FaceTargetWithinViewLimits();

        if (_wait_time < _FIRE_WINDUP)
        {
            return;
        }
        else
        {
            _wait_time -= _FIRE_WINDUP;
            _misc_state_count++;
            int img_index = ((_misc_state_count % 2) == 0) ? 2 : 1;

            _sprite.sprite = PT2.sprite_lib.security_camera_frames[img_index];

            if (_misc_state_count == _FRAME_WINDUP)
            {
                var atk_stat = DB.AT_map["sec_cam_lightning"];
                // The knockback points from the camera toward the target.
                atk_stat.knock_back_angle = GL.M_Vector2ToAngle(_target.position - _transform.position);

                PT2.p_g.GenerateClineParticles(ParticleGenerator.CLINE_PART.LIGHTNING,
                    _target.position, _lightning_point.position);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_RAYS, _target.position, 1, Vector2.zero, DIRECTION.RIGHT, "ffff00");
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.SPARK_DROPS, _target.position, 1, Vector2.zero, DIRECTION.RIGHT, "ffff00");

                // The damage is a 1×1 box at the target's position at the moment of the strike,
                // lasting 0.1 s.
                PT2.item_gen.BorrowHitbox(0.1f, true, _target.position, Vector2.one, atk_stat);
            }
            if (_misc_state_count == _FRAME_WINDUP + _IN_BETWEEN_FRAMES)
            {
                _GoToState(1); return;
            }
        }
    }

    void _PerformScan()
    {
        float angle = _transform.eulerAngles.z;

        // The camera's own box is turned off so the ray cannot stop on it.
        _platbox.enabled = false;
        // The ray starts at the sprite and points along the current angle, reversed for a mirrored
        // camera, up to 12 units, and hits only player or enemy layers.
        var hit_res = Physics2D.Raycast(_sprite.transform.position, (_faces_right ? 1 : -1) * GL.M_AngleToVector2(angle), _ATTENTION_RANGE, GL.mask_PLAYER_ENEMY);
        _platbox.enabled = true;
        bool target_found = (bool)hit_res;
        if (target_found)
        {
            // Seeing the same transform again neither resets the warning timers nor replays the
            // alert.
            if (_target == hit_res.transform) return; // Then let's skip set the animation again, to avoid spamming jingle

            _target = hit_res.transform;
            _GoToState(2); // then start the warning sequence again...
        }
        else
        {
            // On a miss _target is null when this returns; _STATE_WarningTarget relies on that to
            // detect a lost target.
            _target = null;
        }
    }

    public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
    {
        DebugTexter.Inform("Lightning Cam hit!");

        hp = 0;

        if (hp > 0)
        {
            int snd = 1;
            PT2.sound_g.PlayUncommonSfx("metal_hit_" + snd, _transform.position, 1f, 0.7f, GL.M_RandomPitch(1));
            return false;
        }
        else
        {
            PT2.sound_g.PlayUncommonSfx("metal_sweetener_1", _transform.position, 1f, 0.7f, GL.M_RandomPitch(1));

            // Defeat records the object code and runs the defeat GIS command at the camera's
            // position.
            PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _defeated_GIS, _transform.position);
            GL.C_DisownStickies(_transform, 3, attack_result.knock_back);

            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.ROBO_SCRAP, _transform.position, 1, Vector2.zero, DIRECTION.RIGHT);

            // Two scrap carcasses are thrown in opposite directions at 1.5 times the hit's
            // knockback.
            PT2.item_gen.CreateCarcass(7, _transform.position, 1.5f * attack_result.knock_back);
            PT2.item_gen.CreateCarcass(8, _transform.position, -1.5f * attack_result.knock_back);

            // The looping audio goes back to the sound system before the object is recycled;
            // Initialize requests a new one on reuse.
            _my_looping_audio.Release(); _my_looping_audio = null;
            this.gameObject.Recycle();
            return true;
        }
    }

    public GALE_JUMP_RXN ReceiveGalesJump(Transform bouncer_transform, ref Vector3 velocity)
    {
        // Gale always bounces off freely, with no change to the velocity.
        return GALE_JUMP_RXN.BOUNCE_FREE;
    }
}
