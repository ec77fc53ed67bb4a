/*
 * A scripted shooting-gallery target built from a GIS argument list: GIS_InitializeTarget reads
 * key$value options, sets the sprite and hurtbox size for the chosen type, and then walks a
 * '!'-separated move script. _GetNextMove reads that script: entry 0 is the start position, odd
 * entries are waits in seconds, even entries are destinations, and running past the end recycles
 * the object. FixedUpdate adds to _wait_time and runs StateFn. A hit awards 1000 points at most
 * once, plays effects, and switches to EXITING, which slides the target off screen and recycles
 * it.
 */
using UnityEngine;

public class ShootTargetLogic : MonoBehaviour, IOwnHurtbox
{
    enum TARGET_STATES
    {
        WAIT,
        MOVING,
        EXITING,
    }

    enum TARGET_TYPE
    {
        DUMMY,
        PUKI,
        PERRO,
    }

    TARGET_TYPE _target_type = TARGET_TYPE.DUMMY;

    System.Action StateFn;
    Transform _transform;
    SpriteRenderer _sprite;
    Transform _stick_transform;
    SpriteRenderer _stick_sprite;
    Hurtbox _hurtbox;

    float _wait_time;
    int _move_index;
    string _move_instruction_string;
    float _spd;
    Vector3 _next_destination;

    DIRECTION _exit_direction;
    void Awake()
    {
        this.tag = GL.tag_enemy_ghost;

        _transform = this.transform;

        foreach (Transform child in _transform)
        {
            if (child.name == "Hurtbox")
                _hurtbox = child.GetComponent<Hurtbox>();
            else if (child.name == "MainGraphic")
                _sprite = child.GetComponent<SpriteRenderer>();
            else if (child.name == "StickGraphic")
            {
                _stick_transform = child;
                _stick_sprite = child.GetComponent<SpriteRenderer>();
            }
        }
    }

    /// <summary>
    /// Options start at index 2, each of the form "key$value", for example "spd$6" or "exit$UP"; an
    /// unknown key or a missing move script throws, and Enum.Parse throws on an unknown type or
    /// direction name.
    /// </summary>
    public void GIS_InitializeTarget(string[] args)
    {
        _target_type = TARGET_TYPE.DUMMY;
        _spd = 4;
        _exit_direction = DIRECTION.DOWN;
        _move_instruction_string = null;
        for (int i = 2; i < args.Length; i++)
        {
            string[] val = args[i].Split('$');

            if (val[0] == "type") _target_type = (TARGET_TYPE)(System.Enum.Parse(typeof(TARGET_TYPE), val[1]));
            else if (val[0] == "spd") _spd = float.Parse(val[1], System.Globalization.CultureInfo.InvariantCulture);
            else if (val[0] == "exit") _exit_direction = (DIRECTION)(System.Enum.Parse(typeof(DIRECTION), val[1]));
            else if (val[0] == "move") _move_instruction_string = val[1];
            else throw new System.Exception("GIS 'SPAWN_loot' command was given invalid input string : " + val[0]);
        }
        if (_move_instruction_string == null)
            throw new System.Exception("Shooting Target object requires the 'move' parameter to be specified");

        if (_target_type == TARGET_TYPE.DUMMY)
        {
            _sprite.sprite = PT2.sprite_lib.puzzle_sprites[32];
            _hurtbox.SetColliderSize(new Vector2(0.875f, 2), Vector2.zero);
        }
        else if (_target_type == TARGET_TYPE.PUKI)
        {
            _sprite.sprite = PT2.sprite_lib.puzzle_sprites[33];
            _hurtbox.SetColliderSize(new Vector2(54f / 32, 1f), Vector2.zero);
        }
        else if (_target_type == TARGET_TYPE.PERRO)
        {
            _sprite.sprite = PT2.sprite_lib.puzzle_sprites[34];
            _hurtbox.SetColliderSize(new Vector2(0.750f, 30f / 32), Vector2.zero);
        }


        // The stick graphic is flipped vertically for targets that leave upward.
        _stick_transform.localScale = new Vector3(1, (_exit_direction == DIRECTION.UP) ? -1 : 1, 1);
        // Colour and hurtbox are reset because a previous hit greyed the sprite and the object may
        // be reused.
        _sprite.color = Color.white;
        _hurtbox.Activate(true);

        _move_index = 0;
        _GetNextMove();
    }

    void FixedUpdate()
    {
        _wait_time += Time.deltaTime;
        if (StateFn != null) StateFn.Invoke();
    }

    /// <summary>
    /// The WAIT state passes a negative time here so that the wait counts up toward zero.
    /// </summary>
    void _GoToState(TARGET_STATES target_state, float new_wait_time = 0)
    {
        _wait_time = new_wait_time;

        switch (target_state)
        {
            case TARGET_STATES.WAIT: StateFn = _STATE_TargetWait; break;
            case TARGET_STATES.MOVING: StateFn = _STATE_TargetMoving; break;
            case TARGET_STATES.EXITING: StateFn = _STATE_TargetExit; break;
        }
    }

    void _STATE_TargetWait()
    {
        // Example: a wait entry of "1.5" sets _wait_time to -1.5, so the next move starts after
        // 1.5 s.
        if (_wait_time > 0)
        {
            _GetNextMove();
        }
    }

    void _STATE_TargetMoving()
    {
        // A value below 0.01 counts as arrival; the target wobbles and reads its next entry.
        var dist_diff = GL.C_MoveTowards(_transform, _next_destination, _spd);
        if (dist_diff < 0.01f)
        {
            PT2.juicer.J_RotateSineWobble(_sprite.transform, 0.4f, 2f, 2, false);
            _GetNextMove();
        }
    }

    void _STATE_TargetExit()
    {
        // The target holds still for 1 s, then moves at 12 units/s (up for UP, down for any other
        // direction) until it is recycled at 3 s, about 24 units of travel.
        const float travel_wait_time = 1, recycle_wait_time = 3, exit_spd = 12;
        if (_wait_time < travel_wait_time) return;

        if (_exit_direction == DIRECTION.UP)
            _transform.position += exit_spd * Time.deltaTime * (Vector3.up);
        else
            _transform.position += -exit_spd * Time.deltaTime * (Vector3.up);

        if (_wait_time > recycle_wait_time)
            this.gameObject.Recycle();
    }

    void _GetNextMove()
    {
        // Trace for "A!1.5!B!0.5!C": index 0 places the target at A, 1 waits 1.5 s, 2 moves to B,
        // 3 waits 0.5 s, 4 moves to C, and 5 reaches the length and recycles.
        string[] instructions = _move_instruction_string.Split('!');

        // The start position is applied only on the first call, before the index advances.
        if (_move_index == 0)
        {
            _transform.position = PT2.GIS_ParseVec(instructions[0]);
        }

        _move_index++;

        if (_move_index >= instructions.Length)
        {
            this.gameObject.Recycle();
            return;
        }

        if (_move_index % 2 == 0) // Even idx - Destinations
        {
            _next_destination = PT2.GIS_ParseVec(instructions[_move_index]);
            _GoToState(TARGET_STATES.MOVING);
        }
        else // Odd _move_index - Wait times
        {
            _wait_time = -float.Parse(instructions[_move_index], System.Globalization.CultureInfo.InvariantCulture);
            _GoToState(TARGET_STATES.WAIT, _wait_time);
        }
    }

    public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
    {
        // Only a hit before exiting scores; later hits still replay the effects and restart the
        // exit timer.
        if (StateFn != _STATE_TargetExit)
        {
            PT2.item_gen.DisplaySymbol(_transform.position, DamageNumberLogic.SYMBOL.PLUS_1000, DamageNumberLogic.DISPLAY_STYLE.HOVER_AND_FLASH_GREEN);
            PT2.game_board.ScoreAdd(1000);
        }

        // With combo 7, pitch 1.6 is above 1.5 and the jingle plays; for lower combos the bells
        // play at pitch 1.5.
        float base_pitch = 0.9f + PT2.game_board.score_combo * 0.1f;
        if (base_pitch > 1.5f)
            PT2.sound_g.PlayGlobalUncommonSfx("target_jingle", 1, 1f, 1);
        else
        {
            base_pitch = 1.5f;
            DebugTexter.Inform("pitch: " + base_pitch);
            PT2.sound_g.PlayGlobalUncommonSfx("target_hit_bells", 1, base_pitch, 1);
        }

        _hurtbox.Activate(true, 0, 0.1f);

        PT2.sound_g.PlayGlobalUncommonSfx("target_hit", 1, 1f, 0);
        PT2.juicer.J_RotateSineWobble(_sprite.transform, 0.75f, 5, 2, false);
        PT2.juicer.J_ColorLerp(_sprite, false, Color.white, GL.C_HexToColor("898989"), 0.75f);

        // Entering EXITING sets _wait_time to 0, so each hit restarts the 1 s hold before the
        // target leaves.
        _GoToState(TARGET_STATES.EXITING);

        // Bomb hits, or knockback over 15, shatter the target: the sprite is removed and debris
        // flies along the knockback.
        if (attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.BOMB) || attack_result.knock_back.magnitude > 15)
        {
            _sprite.sprite = null;
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_WOOD_CHIPS, _transform.position, 4, attack_result.knock_back);

            // PERRO gets one cloud and no planks; other types get two clouds and planks.
            if (_target_type == TARGET_TYPE.PERRO)
            {
                PT2.sound_g.PlayCommonSfx(15, _transform.position, 1, 0.5f, GL.M_RandomPitch(1, 0.1f));
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 1, Vector2.one, DIRECTION.UP);
            }
            else
            {
                PT2.sound_g.PlayCommonSfx(15, _transform.position, 1, 0.5f, GL.M_RandomPitch(1, 0.1f));
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 2, Vector2.one, DIRECTION.UP);
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_WOOD_PLANKS, _transform.position, 4, attack_result.knock_back);
            }
        }

        return true;
    }
}
