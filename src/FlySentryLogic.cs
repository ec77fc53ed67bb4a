/*
 * Drives a flying enemy that hovers above the player, charges, fires volt balls, and reacts to
 * hits. Initialize sets its 40 HP and starts a looping flight sound. FixedUpdate runs the current
 * state, whose function is chosen by _GoToState, and then moves the object by _velocity.
 * TrackPlayer and ChargeShot re-aim only every 0.2 s. Animation events arrive through InformEvent,
 * which flips the facing, fires the projectile, or ends a stun. ReceiveAttackResult applies damage
 * and either destroys the enemy or sends it into the Hurt or Shocked state, and ReceiveGalesJump
 * chooses its response from that state.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class FlySentryLogic : MonoBehaviour, IOwnHurtbox, IGaleJumpable, IMessageInterface
{
    #region COMPONENTS_AND_ATTRIBUTES
    private Transform _transform;
    private Mover2 _mover2;
    private System.Action StateFn;
    private Animator _anim;
    private SpriteRenderer _sprite;
    /// <summary>
    /// Taken from the sound pool in Initialize and released on defeat; state changes call Play and
    /// Stop on it, so Initialize must run before any state change.
    /// </summary>
    private LoopingAudioLogic _my_looping_audio;

    private int hp;
    private int max_hp;
    #endregion

    #region STATE_VARIABLES
    private Vector2 _velocity;
    private float _wait_time;
    private int _misc_state_counter;
    private string _object_code;
    private string _defeated_GIS;
    /// <summary>
    /// Cycles 1 → 2 → 3 → 1 with each hit, so the first hit plays metal_hit_2.
    /// </summary>
    private int _hit_snd = 1;
    #endregion
    
    #region INIT
    void Awake()
    {
        tag = GL.tag_enemy_pass;

        _transform = transform;
        _anim = GetComponentInChildren<Animator>();
        _sprite = _anim.GetComponent<SpriteRenderer>();
        _mover2 = GetComponent<Mover2>();

        // Routes animation events from the sprite object to InformEvent and InformStringEvent.
        _anim.GetComponent<SpriteEventScript>().client = this;
        StateFn = _STATE_TrackPlayer;
    } // Awake()

    public void Initialize(string object_code, string defeated_GIS, bool face_right)
    {
        _object_code = object_code;
        _defeated_GIS = defeated_GIS;
        max_hp = hp = 40;

        _my_looping_audio = PT2.sound_g.RequestLoopingAudioObj();
        _my_looping_audio.Follow(_transform);
        _my_looping_audio.SetUp(false, 0,
            "flysentry_fly", true, 1f, 0.95f, 1f, 40f, true);
        _my_looping_audio.Play();

        _mover2.ModifyCollisionRule(GL.mask_OWP, false);
    } // Initialize()
    #endregion

    #region UPDATE_DRAW
    void FixedUpdate()
    {
        _wait_time += Time.deltaTime;

        if (StateFn != null)
            StateFn();

        // _velocity is in units per second; states change it and this step applies it after the
        // state has run.
        _mover2.Move(_velocity * Time.deltaTime);
    } // FixedUpdate()
    #endregion

    #region STATES
    private void _GoToState(int new_state)
    { // activates a new state in the state machine
        // Every transition restarts the state timer and tick counter; each state relies on both
        // starting at zero.
        _wait_time = 0;
        _misc_state_counter = 0;
        switch (new_state)
        {
            case -2: // SHOCKED
                // Shocked and Hurt turn the GL.mask_OWP collision rule on, and the flying states
                // turn it off.
                _mover2.ModifyCollisionRule(GL.mask_OWP, true);
                _anim.SetInteger(GL.anim, 6);
                _anim.ForceStateNormalizedTime(0f);
                _my_looping_audio.Stop();
                StateFn = _STATE_Shocked;
                break;
            case -1: // HURT
                _mover2.ModifyCollisionRule(GL.mask_OWP, true);
                _my_looping_audio.Stop();
                _anim.SetInteger(GL.anim, 5);
                StateFn = _STATE_Hurt;
                break;
            case 0: // TRACK PLAYER
                _mover2.ModifyCollisionRule(GL.mask_OWP, false);
                _my_looping_audio.Play();
                _HandleMovementAnimation();
                _mover2.ModifyCollisionRule(GL.mask_OWP, false);
                StateFn = _STATE_TrackPlayer;
                break;
            case 1: // CHARGE SHOT
                _mover2.ModifyCollisionRule(GL.mask_OWP, false);
                _anim.SetInteger(GL.anim, 3);
                StateFn = _STATE_ChargeShot;
                break;
        } // switch(new state)
    } // _GoToState()

    private void _STATE_Shocked()
    {
        // Gravity of 45 units/s² while stunned.
        _velocity.y -= (25.0f * 1.8f)*Time.deltaTime;

        if (_mover2.collision_info.below)
        { // get knocked around on the ground
            // The first three grounded steps bounce, reversing y at 55% and keeping 65% of x.
            // After that the enemy slides, losing 15% of x per step with no vertical motion.
            _misc_state_counter++;
            if (_misc_state_counter > 3)
            {
                _velocity.x *= 0.85f;
                _velocity.y = 0;
            }
            else
            {
                _velocity.x *= 0.65f;
                _velocity.y *= -0.55f;
            }
        }

        if (_wait_time > 3)
        { // wait until electricity is dissipated
            _GoToState(0);
        } // if (_wait_time > 3)
    } // _STATE_Shocked()

    private void _STATE_Hurt()
    {
        // Both axes are scaled by 47·Δt each step, which is 0.94 at a 0.02 s fixed step, plus a 15
        // units/s² downward pull.
        _velocity.y *= 47.0f*Time.deltaTime;
        _velocity.y -= 15.0f*Time.deltaTime;
        _velocity.x *= 47.0f*Time.deltaTime;

        if (_wait_time > 1)
        { // wait until recovered from the hit
            _GoToState(0);
        } // if (_wait_time > 1)
    } // _STATE_Hurt()
    
    private void _STATE_ChargeShot()
    {
        // Aiming runs in 0.2 s ticks, because the timer is reset on each tick.
        if (_wait_time < 0.2f)
            return;
        _wait_time = 0;
        _misc_state_counter++;
        
        // Re-aims with a 3-unit speed cap and faces the player. After 20 ticks (about 4 s), it
        // returns to tracking.
        _UpdateSpeedAndDirection(3);
        _transform.localScale = (PT2.gale_script.GetTransform().position.x > _transform.position.x ? 
            Vector3.one : GL.flipped_x);

        if (_misc_state_counter >= 20)
        { // wait until charge is done
            _GoToState(0);
        } // if (_misc_state_counter >= 20)
    } // _STATE_ChargeShot()

    private void _STATE_TrackPlayer()
    {
        if (_wait_time < 0.2f)
            return;
        _wait_time = 0;
        _misc_state_counter++;

        _UpdateSpeedAndDirection();

        // The animation is refreshed on every second tick, about every 0.4 s.
        if (_misc_state_counter % 2 == 0)
        { // update animation
            _HandleMovementAnimation();
        }

        // After 15 ticks (about 3 s), a charge starts only if the player is within 6 units.
        // Otherwise the check repeats on each later tick.
        if (_misc_state_counter >= 15)
        { // start charging a shot when the player is close
            float dist_from_gale = Vector2.Distance(PT2.gale_script.GetTransform().position, _transform.position);
            if (dist_from_gale < 6)
            {
                _GoToState(1);
            }
        }
    } // _STATE_TrackPlayer()
    #endregion

    #region FUNCTIONS
    private void _UpdateSpeedAndDirection(float max_spd = 8f)
    { // target point is above the player
        // Velocity equals the offset to a point 4 units above the player, capped at max_spd.
        // Example: with the player at (0,0) and the enemy at (6,0), the offset is (-6,4) with
        // magnitude ≈7.21. This is under 8, so it is kept; with a cap of 3, it scales to
        // ≈(-2.50,1.66).
        float cx = PT2.gale_script.GetTransform().position.x, cy = PT2.gale_script.GetTransform().position.y+4.0f;
        _velocity.x = (cx - _transform.position.x);
        _velocity.y = (cy - _transform.position.y);

        if (_velocity.magnitude > max_spd)
        {
            _velocity *= (max_spd / _velocity.magnitude);
        }
    } // _UpdateSpeedAndDirection()

    private void _HandleMovementAnimation()
    {            
        // When moving against the current facing (scale sign), animation 4 plays. Otherwise,
        // animation 2 plays if the player is more than 4 units away horizontally, and animation 0
        // if not.
        if (_velocity.x > 0f)
        {
            if (_transform.localScale.x < 0)
            {
                _anim.SetInteger(GL.anim, 4);
            }
            else
            {
                var is_it_faster = (Mathf.Abs(PT2.gale_script.GetTransform().position.x - _transform.position.x) > 4f);
                _anim.SetInteger(GL.anim, (is_it_faster) ? 2 : 0);
            }
        }
        else
        {
            if (_transform.localScale.x > 0)
            {
                _anim.SetInteger(GL.anim, 4);
            }
            else
            {
                var is_it_faster = (Mathf.Abs(PT2.gale_script.GetTransform().position.x - _transform.position.x) > 4f);
                _anim.SetInteger(GL.anim, (is_it_faster) ? 2 : 0);
            }
        }
    } // _HandleMovementAnimation()

    private void _ShootVoltBall()
    {
        // The offset to the player is passed through GL.M_Vector2MakeSum1, and the result times 25
        // becomes the projectile velocity. The same vector gives its angle.
        Vector2 vec = (PT2.gale_script.GetTransform().position - _transform.position);
        vec = GL.M_Vector2MakeSum1(vec);
        var projectile = PT2.item_gen.SummonProjectile(_transform.position);
        
        PT2.sound_g.PlayCommonSfx(1, _transform.position,
            1f, 0.95f, GL.M_RandomPitch(GL.M_RandomPitch(1f, 0.1f), 0.1f), 0f);

        projectile.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.VOLT_BALL);
        projectile.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, 
            25.0f*vec, GL.M_Vector2ToAngle(vec), 0, 0, true);
        projectile.SimulateForward(0, true, 1.7f);
    } // _ShootVoltBall()


    #region COMMUNICATIONS

    public void InformStringEvent(string message)
    { // Animation event(s)

    }

    public void InformEvent(int event_id)
    { // Animation event(s)
        switch (event_id)
        {
            case 0: // DIR CHECK

                // Toggles the facing sign, then picks animation 2 or 0 by horizontal distance, as
                // in _HandleMovementAnimation.
                _transform.localScale = (_transform.localScale.x > 0 ? GL.flipped_x : Vector3.one);

                var is_it_faster = (Mathf.Abs(PT2.gale_script.GetTransform().position.x - _transform.position.x) > 4f);
                _anim.SetInteger(GL.anim, (is_it_faster) ? 2 : 0);
                break;
            case 1: // SHOOT VOLT -- Shoot projectile!
                _ShootVoltBall();
                break;
            case 2: // recovered from stun
                _GoToState(0);
                break;
            default:
                break;
        } // switch()
    } // InformEvent()
    #endregion

    #region INTERFACE_CALLS

    public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
    {
        // A hit whose only effect is LIGHT is ignored entirely: no sound, particles or damage.
        if (attack_result.IsExclusivelyThisAtkEffect(Hitbox.ATK_EFFECT.LIGHT))
            return false;
        
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LIQUID_SMALL, 
            _transform.position, 4, Vector2.one, DIRECTION.NONE, "4dd260");

        _hit_snd = _hit_snd % 3 + 1;
        PT2.sound_g.PlayUncommonSfx("metal_hit_"+_hit_snd, _transform.position, 1f, 0.7f, GL.M_RandomPitch(), 0f);

        hp -= attack_result.final_damage_transferred;
        if (hp <= 0)
        {
            // Defeat order: record the defeat, detach stickies, release the looping audio, then
            // spawn scrap and carcasses. A BOMB hit produces two carcasses flung in opposite
            // knock-back directions. Returning true reports the defeat.
            PT2.save_file.OC_WriteAndDoGisCmd(_object_code, _defeated_GIS, _transform.position);

            GL.C_DisownStickies(_transform, 2, attack_result.knock_back);

            _my_looping_audio.Release();
            _my_looping_audio = null;

            if (attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.BOMB))
            {
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.ROBO_SCRAP, _transform.position,
                    1, Vector2.zero, DIRECTION.RIGHT);
                PT2.item_gen.CreateCarcass(2, _transform.position, 1.5f*attack_result.knock_back);
                PT2.item_gen.CreateCarcass(2, _transform.position, -1.5f*attack_result.knock_back);
            }
            else
            {
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.ROBO_SCRAP, _transform.position,
                    0, Vector2.zero, DIRECTION.RIGHT);
                PT2.item_gen.CreateCarcass(1, _transform.position, 1.5f*attack_result.knock_back);
            }

            PT2.sound_g.PlayUncommonSfx("metal_sweetener_1", _transform.position, 1f, 0.7f, GL.M_RandomPitch(), 0f);

            gameObject.Recycle();
            return true; // defeated!
        } // if (hp <= 0)

        // A surviving hit launches the enemy with the attack's knock-back. The chosen state then
        // decays this velocity.
        _velocity = attack_result.knock_back;

        // ELECTRIC takes precedence over BOMB. Plain hits set the timer to 0.3 after the
        // transition, so Hurt ends after 0.7 s instead of 1 s.
        if (attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.ELECTRIC))
        { // Send into electrified state
            PT2.juicer.J_RotateSineWobble(_sprite.transform, 1f, 40f, 2, false);
            PT2.juicer.J_ShakeZero(_sprite.transform, 1f, 0.0625f, LeanTweenType.linear);
            _GoToState(-2); // Shocked!
        }
        else if (attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.BOMB))
        {
            PT2.juicer.J_RotateTween(_sprite.transform, 720f, Vector3.zero, 0.8f);
            _GoToState(-1); // Send into hurt state
        }
        else
        {
            PT2.juicer.J_RotateSineWobble(_sprite.transform, 1f, 20f, 2, false);
            _GoToState(-1); // Send into hurt state
            _wait_time = 0.3f;
        }

        return false;
    } // ReceiveAttackResult()

    public GALE_JUMP_RXN ReceiveGalesJump(Transform bouncer_transform, ref Vector3 velocity)
    {
        // The delegate comparisons match because each stored StateFn comes from this instance's
        // own methods. Both branches push the jumper 2 units/s away horizontally and 7 upward;
        // only the returned reaction differs, and it is BOUNCE_REPELLED while the enemy is stunned
        // or hurt.
        if (StateFn == _STATE_Shocked || StateFn == _STATE_Hurt)
        {
            velocity.x = (bouncer_transform.position.x > _transform.position.x ? 2f : -2f);
            velocity.y = 7.0f;
            return GALE_JUMP_RXN.BOUNCE_REPELLED;
        }
        else
        {
            velocity.x = (bouncer_transform.position.x > _transform.position.x ? 2f : -2f);
            velocity.y = 7.0f;
            return GALE_JUMP_RXN.RECEIVE_INJURY;
        }
    } // ReceiveGalesJump()
    #endregion
    #endregion
}
