/**【 FruitLogic 】
 */
using System;
using UnityEngine;

/// <summary>
/// A fruit that hangs or falls, bounces with sound, slows down in water and takes hits through its
/// hurtbox. Awake caches the components, Initialize must run before use, and FixedUpdate runs the
/// optional StateFn on each physics step.
/// </summary>
public class FruitLogic : MonoBehaviour, IOwnHurtbox, IOwnHitbox, IGaleJumpable
{
  /********************
   * class variables
  ********************/
  private enum FRUIT_TYPE
  {
    /// <summary>
    /// These values match the fruit_profile ints passed to Initialize: 0 selects DURI and 1 selects
    /// ORANGE.
    /// </summary>
    DURI, 
    ORANGE
  }

  private enum FruitPhysicsType
  {
    REGULAR, 
    BOUNCY
  }

  /// <summary>
  /// Static, so the material is loaded once and shared by every fruit instance.
  /// </summary>
  private static PhysicsMaterial2D pm2d_fruit_regular;



  /********************
   * data structures
  ********************/
  private FRUIT_TYPE _fruit_type;

  // author components
  private SpriteRenderer _sprite;
  private Animator _anim;
  private Transform _transform;

  // state function
  private Action StateFn;

  // physics components
  private Rigidbody2D _rb;
  private CircleCollider2D _platbox;
  private Hitbox _hitbox;
  private Hurtbox _hurtbox;

  // custom state fields
  private int hp;
  private float _wait_time;
  /// <summary>
  /// Counts the remaining collisions that play an impact sound. It is set to 2 when the fruit
  /// starts falling and goes down by one per collision until it reaches 0.
  /// </summary>
  private int _allowed_bounces;
  /// <summary>
  /// Captured at init. The hanging state releases the fruit once it is pushed more than 0.2 units
  /// from this point.
  /// </summary>
  private Vector3 _hang_location;

  // misc
  private bool _splashed_already;



  /********************
   * supporting fields
  ********************/
  // puzzle events
  private string _instruction;
  private string _object_code;
  private string _GIS;



  /******************************
   *** MONOBEHAVIOUR FUNCTIONS ***
  ******************************/
  void Awake()
  {
    _transform = transform;
    _sprite    = GetComponentInChildren<SpriteRenderer>();
    _anim      = _sprite.GetComponent<Animator>();
    _rb        = GetComponent<Rigidbody2D>();
    _platbox   = GetComponent<CircleCollider2D>();
    _hitbox    = GetComponentInChildren<Hitbox>();
    _hurtbox   = GetComponentInChildren<Hurtbox>();

    // Because of the null check, only the first Awake across all instances performs the load.
    if (pm2d_fruit_regular == null)
    {
      pm2d_fruit_regular = Resources.Load<PhysicsMaterial2D>("Materials/Fruit_Regular");
    }
  }


  public void Initialize(int fruit_profile, string instruction, string object_code = null, string destroyed_GIS = null)
  {
    // Stored so that later hit handling can test for the boss fruit and can pass the object code
    // and the destroyed command to the save file.
    _instruction = instruction;
    _object_code = object_code;
    _GIS         = destroyed_GIS;
    // These are reset on every Initialize. The orange path sets none of them itself, so it relies
    // on these defaults.
    _transform.localScale = Vector3.one;
    _sprite.color         = Color.white;
    _hurtbox.immune_tag   = null;

    // The cast does not validate the int, so any profile other than 0 or 1 reaches the default
    // case and throws.
    switch ((FRUIT_TYPE)fruit_profile)
    {
    case FRUIT_TYPE.DURI:
      _InitDuriFruit(fruit_profile, instruction, object_code, destroyed_GIS);
      break;
    case FRUIT_TYPE.ORANGE:
      _fruit_type = FRUIT_TYPE.ORANGE;
      break;
    default:
      throw new System.Exception("Unrecognized FRUIT type id: " + fruit_profile);
    }
  }

  private void _InitDuriFruit(int fruit_profile, string instruction, string object_code, string destroyed_GIS)
  {
    tag = GL.tag_enemy_wall;

    bool is_hanging     = true;
    bool is_boss_fruit  = false;
    // With a null instruction the fruit hangs and is not a boss fruit. "drop" anywhere in the
    // string makes it fall, and "boss_fruit" anywhere marks it as the boss fruit.
    if (instruction != null)
    {
      is_hanging    = !instruction.Contains("drop");
      is_boss_fruit = instruction.Contains("boss_fruit");
    }
    // The int overload of Random.Range excludes its maximum, so hp lands in 20..38.
    hp = 20 + UnityEngine.Random.Range(0, 19);
    _fruit_type = FRUIT_TYPE.DURI;
    _anim.SetInteger(GL.anim, 0);

    if (is_hanging)
    {
      _rb.gravityScale               = 0f;
      _allowed_bounces               = 0;
      _hang_location                 = _transform.position;
      if (is_boss_fruit)
      {
        // A hanging boss fruit gets no state function, so being pushed never releases it. Only a
        // hit handled by _DuriFruitAtkResult gives it gravity.
        StateFn = null;
      }
      else
      {
        StateFn = _STATE_DuriFruitHanging;
      }
    }
    else
    {
      // A dropped fruit falls at once and gets two sounding bounces.
      _rb.gravityScale               = 4f;
      _allowed_bounces               = 2;
      StateFn = null;
    }
    _SetPhysicsAttributes(FruitPhysicsType.REGULAR);
    _hurtbox.hurtbox_material      = Hurtbox.HURTBOX_MATERIAL.TOUGH_HIDE;
    _hurtbox.defense               = 2;

    _hurtbox.immune_tag            = "duri";
    _hurtbox.team_orientation      = Hitbox.TEAM_ORIENTATION.NEUTRAL;
    if (is_boss_fruit)
    {
      _hitbox.attack_stats           = DB.AT_map["p1_duri_fruit_boss"];
    }
    else
    {
      _hitbox.attack_stats           = DB.AT_map["p1_duri_fruit"];
    }
    _hitbox.team_orientation       = Hitbox.TEAM_ORIENTATION.NEUTRAL;
    _hitbox.Activate(float.MaxValue, 0f);
    _hitbox.DoNotHarmLayer(GL.num_layer_LIFTABLE);
  }

  private void _SetPhysicsAttributes(FruitPhysicsType physics_type, float linear_drag=1f, float angular_drag=1f)
  {
    switch (physics_type)
    {
    case FruitPhysicsType.REGULAR:
      _platbox.sharedMaterial = pm2d_fruit_regular;
      break;

    case FruitPhysicsType.BOUNCY:
      break;
    }
    // Disabling and re-enabling the collider makes the physics engine rebuild it, so the newly
    // assigned shared material takes effect.
    _platbox.enabled = false;
    _platbox.enabled = true;
    _rb.drag         = linear_drag;
    _rb.angularDrag  = angular_drag;
    // Resetting this flag here lets each Initialize allow one new water splash.
    _splashed_already = false;
  }



  /************************
   * ACTION STATE LOGIC
  ************************/
  private void _STATE_DuriFruitHanging()
  {
    // Runs on each FixedUpdate while the fruit hangs. A push of more than 0.2 units plays the
    // crack sound and hands the fruit to gravity with two bounces. After that StateFn is null and
    // FixedUpdate does nothing.
    if (Vector2.Distance(_transform.position, _hang_location) > 0.2f)
    {
      PT2.sound_g.PlayUncommonSfx("p1_duri_crack", _transform.position, 
                                  1f, 0.2f, GL.M_RandomPitch(1f, 0.05f), 0f
                                 );
      _rb.gravityScale = 4f;
      _allowed_bounces = 2;
      StateFn          = null;
    }
  }


  /************************
   * COLLISIONS
  ************************/
  void OnCollisionEnter2D(Collision2D collision)
  {
    // Once bounces reach 0, further collisions are silent and the counter stops going down.
    if (_allowed_bounces < 1)
    {
      return;
    }

    // Earlier bounces are louder: with 2 bounces left the volume is 0.8, and with 1 left it is
    // 0.6.
    float vol = 0.4f + 0.2f * _allowed_bounces;
    // After a water splash the impact sound is skipped, but the bounce is still used up.
    if (!_splashed_already)
    {
      PT2.sound_g.PlayUncommonSfx("p1_duri_impact", _transform.position,
                                  vol, 0.5f, GL.M_RandomPitch(1f, 0.1f), 0f
      );
    }
    _allowed_bounces--;
  }


  void OnTriggerStay2D(Collider2D other)
  {
    // OnTriggerStay2D fires on every physics step while the fruit overlaps water. This flag makes
    // the water response happen only once.
    if (!_splashed_already && other.gameObject.layer == GL.num_layer_WATER)
    {
      float submerged_percent = GL.C_GetWaterSubmersionPercent(
        _platbox.bounds, other.bounds
      );

      /*
       * actually, this kind of "just don't interact with water enemies/objects/ 
       * hazards unless at least 70% submerged feels A-OK.
       */
      if (submerged_percent > 0.7f)
      {
        /*
         * splash, slow down fall by 50%
         */
        GL.E_GenerateWaterSplashViaBounds(_transform.position, _platbox.bounds, false, 141, 1f, 0.4f);
        _splashed_already = true;

        // density change
        _rb.velocity     *= 0.5f;
        // Example: a falling fruit with gravityScale 4 and drag 1 ends with gravityScale 2 and
        // drag 2, and its current velocity is halved.
        _rb.gravityScale *= 0.5f;
        _rb.angularDrag  *= 2f;
        _rb.drag         *= 2f;
      }
    }
  }


  /************************
   * INTERFACE FUNCTIONS
  ************************/
  public GALE_JUMP_RXN ReceiveGalesJump(Transform bouncer_transform, 
                                        ref Vector3 velocity)
  {
    return GALE_JUMP_RXN.NOTHING;
  }

  /// <summary>
  /// Only a fruit whose instruction is exactly "boss_fruit" reacts here. It plays the smash sound
  /// and particles, then is recycled without loot or save writes.
  /// </summary>
  public void InformAttackResult(Hurtbox.AttackResult attack_result)
  {
    if (_fruit_type == FRUIT_TYPE.DURI && _instruction == "boss_fruit")
    {
      // squash + pow squish
      PT2.sound_g.PlayUncommonSfx("p1_duri_smash", _transform.position, 
                                  1f, 0.5f, GL.M_RandomPitch(1f, 0.05f), 0f
      );
      PT2.p_g.GenerateCustomParticles(
        ParticleGenerator.C_PART.LIQUID_BIG, _transform.position, 
        4, 0.5f*Vector2.one, DIRECTION.NONE, "f9ad81", false
      );
      PT2.p_g.GenerateCustomParticles(
        ParticleGenerator.C_PART.COLOR_BITS_XSMALL, 
        _transform.position + new Vector3(0f+0.4f, -0.5f, 0f), 5, Vector2.zero, 
        DIRECTION.UP, "b9cd5e", false
      );
      PT2.p_g.GenerateCustomParticles(
        ParticleGenerator.C_PART.POW_BURST, _transform.position, 
        1, Vector2.zero, DIRECTION.NONE, null, false
      );
      gameObject.Recycle();
    }
  }

  private bool _OrangeFruitAtkResult(Hurtbox.AttackResult attack_result)
  {
    return false;
  }

  private bool _DuriFruitAtkResult(Hurtbox.AttackResult attack_result)
  {
    // A box-destroyer effect takes 100 hp on top of the normal damage subtracted below. With
    // non-negative damage this reaches the smash branch from any starting hp.
    if (attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.BOX_DESTROYER))
    {
      hp -= 100;
    }
    else if (attack_result.final_damage_transferred == 0)
    {
      // Zero damage shows a gray number and positive damage shows a normal one. The amount is
      // subtracted either way.
      PT2.item_gen.DisplayNumber(_transform.position, 
                                 attack_result.final_damage_transferred, 
                                 DamageNumberLogic.DISPLAY_STYLE.POPUP_AND_FALL_GRAY, 
                                 null);
    }
    else
    {
      PT2.item_gen.DisplayNumber(_transform.position, 
                                 attack_result.final_damage_transferred, 
                                 DamageNumberLogic.DISPLAY_STYLE.POPUP_AND_FALL, 
                                 null);
    }
    hp -= attack_result.final_damage_transferred;

    // Death splits on overkill. An hp of 0, -1 or -2 cracks the fruit, drops loot and calls
    // POC_Write, while anything lower smashes it with no loot. Example: at hp 25, a hit for 26
    // ends at -1 and cracks the fruit, and a hit for 40 ends at -15 and smashes it.
    if (hp <= 0)
    {
      // super high bursting hp? means you killed it I guess, so the fruit is 
      // smashed instead of cracked open and drops no loot.
      if (hp > -3)
      {
        PT2.sound_g.PlayUncommonSfx("p1_duri_crack", _transform.position, 
                                    1f, 0.2f, GL.M_RandomPitch(1f, 0.05f), 0f);
        PT2.item_gen.DropLoot(_transform.position, "P1_DURI_FRUIT", true);
        PT2.save_file.POC_Write(_object_code);
      }
      else 
      {
        // squash + pow squish
        PT2.sound_g.PlayUncommonSfx("p1_duri_smash", _transform.position, 
                                    1f, 0.5f, GL.M_RandomPitch(1f, 0.05f), 0f);
        PT2.p_g.GenerateCustomParticles(
          ParticleGenerator.C_PART.LIQUID_BIG, _transform.position, 
          4, 0.5f*Vector2.one, DIRECTION.NONE, "f9ad81", false
        );
        PT2.p_g.GenerateCustomParticles(
          ParticleGenerator.C_PART.COLOR_BITS_XSMALL, 
          _transform.position + new Vector3(0f+0.4f, -0.5f, 0f), 5, Vector2.zero, 
          DIRECTION.UP, "b9cd5e", false
        );
      }
      // Both death paths then spray small liquid, run OC_WriteAndDoGisCmd with the object code and
      // the stored command, recycle the object and return true.
      PT2.p_g.GenerateCustomParticles(
        ParticleGenerator.C_PART.LIQUID_SMALL, _transform.position, 4, 0.5f*Vector2.one, 
        DIRECTION.NONE, "f9ad81", false
      );
      PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _GIS, _transform.position);
      gameObject.Recycle();
      return true;
    }

    // A hit the fruit survives releases it: gravity becomes 4, it gets two sounding bounces, and
    // its velocity is replaced by the knockback.
    _allowed_bounces = 2;
    _rb.gravityScale = 4f;

    if (_instruction == "boss_fruit")
    {
      _rb.velocity     = attack_result.knock_back;
    }
    else
    {
      _rb.velocity     = attack_result.knock_back;
    }

    // The spin follows the knockback. When M_InRange(0, 0.25, x) holds, the torque is random in
    // -50..50. A positive x gives -150..-50, and otherwise the torque is 50..150.
    if (GL.M_InRange(0f, 0.25f, _rb.velocity.x))
    {
      _rb.AddTorque(-50f + 100f*UnityEngine.Random.value);
    }
    else if (_rb.velocity.x > 0f)
    {
      _rb.AddTorque(-50f - 100f*UnityEngine.Random.value);
    }
    else 
    {
      _rb.AddTorque(50f + 100f*UnityEngine.Random.value);
    }

    // At 10 hp or less the animator switches to state 1.
    if (hp <= 10) 
    {
      _anim.SetInteger(GL.anim, 1);
    }
    return false;
  }

  /// <summary>
  /// Returns true only when a duri fruit is destroyed by this hit. Oranges and all other cases
  /// return false.
  /// </summary>
  public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
  {
    switch (_fruit_type)
    {
      case FRUIT_TYPE.DURI:
        return _DuriFruitAtkResult(attack_result);
      case FRUIT_TYPE.ORANGE:
        return _OrangeFruitAtkResult(attack_result);
      default:
        return false;
    }
  }

  /// <summary>
  /// Sends a BOX_DESTROYER hit with 100 damage, so hp drops by 200 and the smash branch is always
  /// taken. For example, a fruit at 38 hp ends at -162.
  /// </summary>
  public void KilledByBoss()
  {
    Hurtbox.AttackResult ar = new Hurtbox.AttackResult();
    ar.atk_effect1          = Hitbox.ATK_EFFECT.BOX_DESTROYER;
    ar.atk_effect2          = Hitbox.ATK_EFFECT.BOMB;
    ar.final_damage_transferred = 100;

    ReceiveAttackResult(ar);
  }



  /************************
   * update loop
  ************************/
  void FixedUpdate()
  {
    // StateFn is set only by a hanging non-boss duri and is cleared when that fruit drops.
    if (StateFn != null)
    {
      StateFn();
    }
  }
}
