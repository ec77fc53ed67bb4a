using UnityEngine;

public class HitSwitchLogic : MonoBehaviour, IPuzzleElement, IOwnHurtbox
{
  /***********************
   * data structures
  ***********************/
  private int _profile; // 0 - invincible hit switch that can drive bgm
  private int _puzzle_id;
  private PUZZLE_MSG[] _on_activate_messages = new PUZZLE_MSG[4];
  private int _message_index;
  private int _message_array_size = 1;

  // author components
  private Animator _anim;
  public SpriteRenderer _sprite;
  public SpriteRenderer _highlight;
  private Transform _transform;
  private Transform _graphic_transform;

  // physics components
  private BoxCollider2D    _platbox_bc;
  private CircleCollider2D _platbox_cc;
  private Hurtbox _hurtbox;

  // custom state fields
  private string _gis_puzzle_map;
  private float _current_time;
  private float _timed_switch_duration;
  private int tick_tock_sfx_counter;
  private bool _play_tick;
  private float _last_struck_time;
  private bool _triggers_once;
  private bool _triggered_already;



  /******************************
   *** MONOBEHAVIOUR FUNCTIONS ***
  ******************************/
  void Awake()
  {
    _transform  = transform;
    _hurtbox    = GetComponentInChildren<Hurtbox>();
    // _sprite must be assigned before Awake and must carry an Animator, or this throws.
    _anim       = _sprite.GetComponent<Animator>();
    _graphic_transform = _anim.transform;
    _platbox_bc = GetComponent<BoxCollider2D>();
    _platbox_cc = GetComponent<CircleCollider2D>();
  }


  public bool InitializeHitSwitch(int profile, int puzzle_id, int initial_state,
                                  float angle, float spd, 
                                  string gis_instruction, string sort_format_string, 
                                  bool trigger_once
  )
  {
    // The switch is unparented so that destroying or moving the old parent no longer affects it.
    _transform.parent       = null;

    // author components
    _sprite.color           = Color.white;

    // data structures
    _profile                = profile;
    _puzzle_id              = puzzle_id;
    _timed_switch_duration  = spd;
    // -1 marks the countdown as stopped.
    _current_time           = -1f;
    _gis_puzzle_map         = gis_instruction;
    _triggers_once          = trigger_once;
    _triggered_already      = false;

    // things
    _graphic_transform.eulerAngles = new Vector3(0f, 0f, angle);
    if (sort_format_string == null)
    {
      _sprite.sortingLayerID    = GL.sort_layer_game_objects;
      _sprite.sortingOrder      = 52;
    }
    else 
    {
      GL.ResolveSpriteRenderOrder(_sprite, sort_format_string);
    }

    // Returns true only for the two-state profiles -2 and 1. Profile 2 and unknown profiles change
    // no collider, message or sprite state.
    switch (profile)
    {
      case -3: // stopwatch
        __UseBoxCollider(
          width: 1f, 
          height: 1f
        );
        _on_activate_messages[0] = PUZZLE_MSG.FLIP_OFF;
        _on_activate_messages[1] = PUZZLE_MSG.FLIP_ON;
        _message_array_size      = 2;
        // The stopwatch always starts at FLIP_OFF whatever initial_state is, so the first hit
        // starts the countdown.
        _message_index           = 0;
        _anim.enabled            = false;
        _sprite.sprite           = PT2.sprite_lib.puzzle_sprites[27];
        _hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.CRYSTAL;
        return false;
      case -2: // multistate switch like -1
        __UseBoxCollider(
          width: 1f, 
          height: 1f
        );
        _on_activate_messages[0] = PUZZLE_MSG.FLIP_ON;
        _on_activate_messages[1] = PUZZLE_MSG.FLIP_OFF;
        _message_array_size      = 2;
        _anim.enabled            = false;
        if (initial_state == 0)
        {
          _message_index           = 0;
          _sprite.sprite           = PT2.sprite_lib.puzzle_sprites[25];
          _highlight.color         = GL.C_HexToColor("33ff67", 70);
        }
        else 
        {
          _message_index           = 1;
          _sprite.sprite           = PT2.sprite_lib.puzzle_sprites[26];
          _highlight.color         = GL.C_HexToColor("b21bf4", 70);
        }
        _hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.CRYSTAL;
        return true;
      case -1: // cool boss room switch thing
        __UseBoxCollider(
          width:1f, 
          height:1f
        );
        _on_activate_messages[0] = PUZZLE_MSG.ACTIVATE;
        _message_array_size      = 1;
        _message_index           = 0;
        _anim.enabled            = false;
        _sprite.sprite           = PT2.sprite_lib.puzzle_sprites[24];
        _highlight.color         = GL.C_HexToColor("00b5ff", 70);
        // The switch starts already triggered and greyed, so hits and Activate calls do nothing
        // from then on.
        if (trigger_once && initial_state != 0) // switch's starting sprite gets overwritten if you return to the room after you've killed the boss
        {
          _triggered_already     = true;
          _sprite.color          = GL.C_HexToColor("898989", 255);
        }
        _hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.CRYSTAL;
        return false;
      case 0: // certain level in the meadow
        __UseBoxCollider(
          width: 1f,
          height: 1f
        );
        _on_activate_messages[0] = PUZZLE_MSG.ACTIVATE;
        _message_array_size      = 1;
        _message_index           = 0;
        _anim.enabled            = false;
        _sprite.sprite           = PT2.sprite_lib.puzzle_sprites[12];
        return false;
      case 1: // the generic toggle switch
        __UseBoxCollider(
          width: 1f, 
          height: 1f
        );
        _on_activate_messages[0] = PUZZLE_MSG.FLIP_ON;
        _on_activate_messages[1] = PUZZLE_MSG.FLIP_OFF;
        _message_array_size      = 2;
        _anim.enabled            = false;
        if (initial_state == 0)
        {
          _message_index           = 0;
          _sprite.sprite           = PT2.sprite_lib.puzzle_sprites[10];
        }
        else 
        {
          _message_index           = 1;
          _sprite.sprite           = PT2.sprite_lib.puzzle_sprites[11];
        }
        return true;
      case 2: // working on a signal block, but may use it earlier for board game tiles? Being both signal block and board game tile could result in an interesting version of this...
        break;
      default:
        break;
    }
    return false;
  }



  private void __UseBoxCollider(float width, float height, float offset_x=0f, float offset_y=0f)
  {
    _platbox_bc.size = new Vector2(width, height);
    _platbox_bc.offset = new Vector2(offset_x, offset_y);
    // The hurtbox is 10% larger than the platform box, so a 1x1 box gets a 1.1x1.1 hurtbox.
    _hurtbox.SetColliderSize(1.1f * _platbox_bc.size, _platbox_bc.offset);
    // Only one platform collider is enabled at a time.
    _platbox_cc.enabled = false;
    _platbox_bc.enabled = true;
  }
  private void __UseCircleCollider(float radius)
  {
    _platbox_cc.radius = radius;
    // The diameter 2r is scaled by 1.1, matching the box version. A radius of 0.5 gives 1.1x1.1.
    _hurtbox.SetColliderSize(2.2f * radius * Vector2.one, Vector2.zero);
    _platbox_bc.enabled = false;
    _platbox_cc.enabled = true;
  }



  /************************
   * public functions
  ************************/
  // used by hit switch.cs meant for puzzles that don't have an Awake/Init, 
  // so we must script the triggering of the switches instead... also used 
  // by multiswitches and all that.
  public void Activate(PUZZLE_MSG new_message)
  {
    PUZZLE_MSG message = _on_activate_messages[_message_index];

    // for multistate switch of 2:
    // - if profile 1 state 0: you can't be reactivated by the new message.
    // - if profile 2 state 1: you can't be reactivated by the new message.
    if (message == new_message)
    {
      return;
    }

    if (_triggers_once)
    {
      if (_triggered_already)
      {
        return;
      }
      else 
      {
        // Activate and ReceiveAttackResult share this flag, so once either one fires, a
        // trigger-once switch ignores both.
        _triggered_already = true;
      }
    }

    _MoveToNextState();

    // no need to do anything else, because this is not a puzzle switch; some 
    // other structure triggered this puzzle switch, it can handle the 
    // broadcasting itself
  }

  // used by HitSwitch.cs v2 to inform the its _highlight childobject 
  // Highlights in the "hit marker" sense, only time this is used to my 
  // knowledge
  public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
  {
    // if we are only hit by a light projectile, return false ... until 
    // we get the UpdatedProjectileAttackResults update(s), then return 
    // from here and handle it in the Projectile, by leaving the 
    // function here.
    if (attack_result.IsExclusivelyThisAtkEffect(Hitbox.ATK_EFFECT.LIGHT))
    {
      // Light-only hits leave before the timestamp is written, so they never open the 0.1 s
      // window.
      return false;
    }

    // prevent several projectiles from triggering the switch at once
    if (Time.time - _last_struck_time < 0.1f)
    {
      return false;
    }
    else 
    {
      // The window runs from the last hit that got through. Hits rejected inside it do not extend
      // it.
      _last_struck_time = Time.time;
    }

    if (_triggers_once)
    {
      if (_triggered_already)
      {
        return false;
      }
      else 
      {
        _triggered_already = true;
      }
    }

    // now communicate with any other receiver (it's only LevelBuildLogic atm)
    PUZZLE_MSG msg = _MoveToNextState();

    // communicate with other level events if necessary
    if (_gis_puzzle_map == null)
    {
      // Exactly one receiver gets the message. With no GIS map it goes to LevelBuildLogic by
      // puzzle id, otherwise only the map runs.
      LevelBuildLogic.BroadcastPuzzleMsg(_puzzle_id, msg);
    }
    else
    {
      PT2.GIS_Execute_GisPuzzleMap(_gis_puzzle_map, msg);
    }

    // Always returns false, whether or not the switch changed state.
    return false;
  }



  /************************
   * custom functions
  ************************/
  private PUZZLE_MSG _MoveToNextState()
  {
    // Advances the state in a cycle of _message_array_size entries and returns the message for the
    // new state. With size 2, index 1 gives (1+1)%2 = 0. With size 1 the index stays 0, so
    // ACTIVATE is returned every time.
    _message_index = (_message_index + 1) % _message_array_size;
    PUZZLE_MSG msg = _on_activate_messages[_message_index];

    switch (_profile)
    {
      // flip switch as stopwatch
      case -3:
        PT2.sound_g.PlayCommonSfx(5, _transform.position, 1f, 0.5f, 1f, 0f);
        PT2.juicer.J_ScaleSineWobbleAdvanced(
          _graphic_transform, Vector3.one, 0.25f, 0.15f, 2, 2, true,
          LeanTweenType.linear, null);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, 
                                        _transform.position, 
                                        -1, Vector2.one, DIRECTION.UP, "ffffff");
        if (msg == PUZZLE_MSG.FLIP_ON)
        {
          // A zero duration expires on the next fixed step. A negative one leaves the switch at
          // FLIP_ON with no countdown.
          _current_time      = _timed_switch_duration;
          // While the animator is enabled it drives the sprite. When it is turned off, the idle
          // sprite has to be set by hand.
          _anim.enabled      = true;
          _anim.SetInteger(GL.anim, 0);
        }
        else // FLIP_OFF
        {
          _current_time      = -1f;
          _anim.enabled      = false;
          _sprite.sprite     = PT2.sprite_lib.puzzle_sprites[27];
        }
        break;
      // multistate flip switch
      case -2:
        PT2.sound_g.PlayCommonSfx(5, _transform.position, 1f, 0.5f, 1f, 0.05f);
        PT2.juicer.J_ScaleSineWobbleAdvanced(
          _graphic_transform, Vector3.one, 0.25f, 0.15f, 2, 2, true,
          LeanTweenType.linear, null);
        if (msg == PUZZLE_MSG.FLIP_ON)
        {
          _sprite.sprite = PT2.sprite_lib.puzzle_sprites[25];
          PT2.juicer.J_ColorLerp(
            _highlight, false, _highlight.color, GL.C_HexToColor("33ff67", 70), 0.25f,
            0f, LeanTweenType.linear, null, false, 1f);
        }
        else // FLIP_OFF
        {
          _sprite.sprite = PT2.sprite_lib.puzzle_sprites[26];
          PT2.juicer.J_ColorLerp(
            _highlight, false, _highlight.color, GL.C_HexToColor("b21bf4", 70), 0.25f,
            0f, LeanTweenType.linear, null, false, 1f);
        }
        break;
      case -1: // cool boss room switch thing
        PT2.sound_g.PlayCommonSfx(5, _transform.position, 1f, 0.5f, 1f, 0.05f);
        PT2.juicer.J_ScaleSineWobbleAdvanced(
          _graphic_transform, Vector3.one, 0.25f, 0.15f, 2, 2, true,
          LeanTweenType.linear, null);
        DebugTexter.Inform("Boink", "ffffff", false, false, -1f, 0);
        // A trigger-once switch greys out and its highlight shrinks to nothing. Otherwise it only
        // flashes back to white.
        if (_triggers_once)
        {
          PT2.juicer.J_ColorLerp(
            _sprite, false, Color.white, GL.C_HexToColor("898989",255), 0.5f,
            0f, LeanTweenType.easeInQuad, null, false, 1f);
          PT2.juicer.J_ScaleShift(
            _highlight.transform, Vector3.zero, 0.25f, 0f, LeanTweenType.linear, null);
        }
        else 
        {
          PT2.juicer.J_ColorLerp(
            _sprite, false, GL.C_HexToColor("954bff",255), Color.white, 0.5f,
            0f, LeanTweenType.easeInQuad, null, false, 1f);
        }
        break;
      // meadow switch thing
      case 0:
        PT2.juicer.J_ScaleSineWobbleAdvanced(
          _graphic_transform, Vector3.one, 0.25f, 0.15f, 2, 2, true,
          LeanTweenType.linear, null);
        PT2.juicer.J_ColorLerp(
          _sprite, false, GL.C_HexToColor("954bff",255), Color.white, 0.5f,
          0f, LeanTweenType.easeInQuad, null, false, 1f);
        break;
      // toggle switch
      case 1: // the basic toggle?
        PT2.juicer.J_ScaleSineWobbleAdvanced(
          _graphic_transform, Vector3.one, 0.25f, 0.15f, 2, 2, true,
          LeanTweenType.linear, null);
        _sprite.sprite = PT2.sprite_lib.puzzle_sprites[msg == PUZZLE_MSG.FLIP_ON ? 10 : 11];
        break;
      case 2: // working on a signal block, but may use this switch for board game tiles
        break;
      default:
        break;
    }
    return msg;
  }



  /******************************
   ***        LOOP            ***
  ******************************/
  void FixedUpdate()
  {
    // A negative time means no countdown is running. Only the stopwatch's FLIP_ON sets it
    // non-negative, so other profiles stay idle here.
    if (_current_time >= 0f)
    {
      tick_tock_sfx_counter += 1;
      // Sounds play on every 15th fixed step, alternating tick and tock. The counter is never
      // reset, so the first sound of a new countdown can come early.
      if (tick_tock_sfx_counter % 15 == 0)
      {
        // normal pitch above 3 seconds, then the pitch rises as time runs out
        float max_gameplay_pitch = 1f;
        if (_current_time < 3f)
        {
          // At 1.5 s left the pitch is 1 + 1.5/3*0.75 = 1.375. Below 0.6 s it would pass 1.6 and
          // is clamped.
          max_gameplay_pitch += (3f-_current_time) / 3f * 0.75f;
        }
        if (max_gameplay_pitch > 1.6f)
        {
          max_gameplay_pitch = 1.6f;
        }

        if (_play_tick)
        {
          PT2.sound_g.PlayGlobalUncommonSfx("p1_tick", 1f, max_gameplay_pitch, 1);
        }
        else 
        {
          PT2.sound_g.PlayGlobalUncommonSfx("p1_tock", 1f, max_gameplay_pitch, 1);
        }
        _play_tick = !_play_tick;
      }

      // Inside FixedUpdate, Time.deltaTime returns the fixed timestep.
      _current_time -= Time.deltaTime;
      // When a stopwatch expires, its state moves from FLIP_ON (index 1) to FLIP_OFF (index 0).
      // That sets _current_time back to -1, which stops this countdown.
      if (_current_time < 0f && _profile == -3)
      {
        PUZZLE_MSG msg = _MoveToNextState();
        if (_gis_puzzle_map == null)
        {
          LevelBuildLogic.BroadcastPuzzleMsg(_puzzle_id, msg);
        }
        else
        {
          PT2.GIS_Execute_GisPuzzleMap(_gis_puzzle_map, msg);
        }
      }
    }
  }
} 
