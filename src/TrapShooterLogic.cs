/*
 * Runs one puzzle trap that shoots projectiles when a puzzle signal turns it on: an arrow or laser
 * plate rotated to face any of four directions, or a snake or face statue that faces left or right
 * and can be destroyed. InitializeShooterLogic must run after Awake, because it picks the profile
 * and sets the animator and hurtbox that Awake looked up. Activate stores each puzzle message and
 * calls _Fire on ON or FLIP_ON. _Fire applies a one-second cooldown and schedules the shot routine
 * for the profile through LeanTween delayed calls. Statues take hits through ReceiveAttackResult
 * until their hp runs out, then record their object code in the save file, drop loot and recycle.
 */
using UnityEngine;

public class TrapShooterLogic : MonoBehaviour, IPuzzleElement, IOwnHurtbox
{
    private enum PROFILE
    {
        P1_PLATE_ARROW,
        P1_PLATE_LASER,
        P1_SNAKE_STATUE,
        P1_FACE_STATUE
    }
    /// <summary>
    /// Set from the integer profile in InitializeShooterLogic: 0 arrow plate, 1 laser plate, 2
    /// snake statue, 3 face statue; any other value leaves the type and visuals as they were.
    /// </summary>
    private PROFILE _type;

    private Transform _transform;
    private BoxCollider2D _platbox;
    private Hurtbox _hurtbox;
    private SpriteRenderer _sprite;
    private Animator _anim;

    /// <summary>
    /// Used only by the statue profiles, which start at 20.
    /// </summary>
    private int hp;
    /// <summary>
    /// Index of the next dart in a statue burst; _Fire resets it to 0 before each burst.
    /// </summary>
    private int _shot_num;
    /// <summary>
    /// Start time of the last volley, compared against Time.time for the one-second cooldown in
    /// _Fire.
    /// </summary>
    private float _last_time_fired;
    /// <summary>
    /// True while a delayed _FirePlateLaser call is queued, so at most one laser repeat chain runs.
    /// </summary>
    private bool _laser_pending;
    /// <summary>
    /// The laser chain reads this on each step, so an OFF message stops it at the next step.
    /// </summary>
    private PUZZLE_MSG _prev_puzzle_msg;
    private DIRECTION _direction;
    private string _object_code;

    void Awake()
    {
        _transform = base.transform;
        _platbox = base.GetComponent<BoxCollider2D>();
        _sprite = base.GetComponentInChildren<SpriteRenderer>();
        _anim = _sprite.GetComponent<Animator>();
        _hurtbox = base.GetComponentInChildren<Hurtbox>();
    }

    /// <summary>
    /// Plates get a hurtbox that is switched off and a rotation; statues get hp, defense, a
    /// collider size and a mirror scale.
    /// </summary>
    public void InitializeShooterLogic(int profile, DIRECTION dir, int puzzle_id, string object_code)
    {
        _prev_puzzle_msg = PUZZLE_MSG.NONE;
        _object_code = object_code;
        _direction = dir;

        switch (profile)
        {
            case (0):
            case (1):
            {
                if (profile == 0)
                {
                    _type = PROFILE.P1_PLATE_ARROW;
                    _anim.SetInteger(GL.anim, 0);
                }
                else
                {
                    _type = PROFILE.P1_PLATE_LASER;
                    _anim.SetInteger(GL.anim, 1);
                }
                _hurtbox.Activate(false, 0f, 0f);

                // RIGHT is the unrotated pose; LEFT, UP and DOWN rotate about z by 180, 90 and 270
                // degrees.
                if (_direction == DIRECTION.RIGHT) { _transform.localEulerAngles = new Vector3(0f, 0f, 0f); }
                else if (_direction == DIRECTION.LEFT) { _transform.localEulerAngles = new Vector3(0f, 0f, 180f); }
                else if (_direction == DIRECTION.DOWN) { _transform.localEulerAngles = new Vector3(0f, 0f, 270f); }
                else if (_direction == DIRECTION.UP) { _transform.localEulerAngles = new Vector3(0f, 0f, 90f); }

            break;
            }
            case (2):
            case (3):
            {
                if (profile == 2)
                {
                    _type = PROFILE.P1_SNAKE_STATUE;
                    _anim.SetInteger(GL.anim, 2);
                    _hurtbox.SetColliderSize(new Vector2(0.75f, 2f), Vector2.zero);
                }
                else
                {
                    _type = PROFILE.P1_FACE_STATUE;
                    _anim.SetInteger(GL.anim, 3);
                    _hurtbox.SetColliderSize(new Vector2(0.5f, 2f), Vector2.zero);
                }
                hp = 20;
                _hurtbox.defense = 4;
                _hurtbox.Activate(true, 0f, 0f);

                // Statues turn by mirroring on x, not by rotating, so only LEFT and RIGHT are
                // accepted and any other direction throws.
                if (dir == DIRECTION.LEFT) { _transform.localScale = GL.flipped_x; }
                else if (dir == DIRECTION.RIGHT) { _transform.localScale = Vector3.one; }
                else { throw new System.Exception("P1 Face/Snake Statues can only face in the LEFT or RIGHT directions!"); }
                
            break;
            }
        }
    }

    /// <summary>
    /// Starts a volley for the current profile, gated by a one-second cooldown measured from
    /// _last_time_fired.
    /// </summary>
    private void _Fire()
    {
        if (_type == PROFILE.P1_PLATE_LASER && _laser_pending) { return; }
        // For example, an ON at t=3.0 after a volley at t=2.5 is inside the cooldown; arrows and
        // darts are dropped, while a laser plate retries at t=3.5.
        if (Time.time - _last_time_fired < 1f)
        {
            if (_type == PROFILE.P1_PLATE_LASER)
            {
                _laser_pending = true;
                LeanTween.delayedCall(0.5f, _FirePlateLaser);
            }
            return;
        }
        _last_time_fired = Time.time;

        // Resets the burst index so the dart routines begin at their first spawn point.
        _shot_num = 0;
        switch (_type)
        {
            case PROFILE.P1_PLATE_ARROW: { LeanTween.delayedCall(0.1f, _FirePlateArrow); break; }
            // The laser fires at once with no 0.1 s delay and then keeps rescheduling itself.
            case PROFILE.P1_PLATE_LASER: { _FirePlateLaser(); break;}
            case PROFILE.P1_SNAKE_STATUE: { LeanTween.delayedCall(0.1f, _FireSnakeDarts); break; }
            case PROFILE.P1_FACE_STATUE: { LeanTween.delayedCall(0.1f, _FireFaceDarts); break; }
        }
    }

    private void _FirePlateArrow()
    {
        PT2.sound_g.PlayUncommonSfx("p1_blow_dart", _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.1f));
        PT2.sound_g.PlayUncommonSfx("p1_trap_arrow_reload", _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.1f), 0.35f);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, -1, 0.5f * Vector2.one, _direction);

        ProjectileLogic temp_pr = PT2.item_gen.SummonProjectile(_transform.position);
        temp_pr.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_PLATE_ARROW);
        if (_direction == DIRECTION.RIGHT) { temp_pr.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, new Vector2(20f, 0f), 45f, 0f, 0f, true, 0f, 0f); }
        else if (_direction == DIRECTION.LEFT) { temp_pr.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, new Vector2(-20f, 0f), 135f, 180f, 0f, true, 0f, 0f); }
        else if (_direction == DIRECTION.DOWN) { temp_pr.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, new Vector2(0f, -20f), 270f, 270f, 0f, true, 0f, 0f); }
        else { temp_pr.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, new Vector2(0f, 20f), 90f, 90f, 0f, true, 0f,0f); }
    }

    /// <summary>
    /// Fires one laser shot and queues the next one 0.5 s later for as long as the last puzzle
    /// message is ON or FLIP_ON. An ON at t=0 fires at 0, 0.5, 1.0 and so on; after an OFF arrives,
    /// the next queued call clears the pending flag and stops.
    /// </summary>
    private void _FirePlateLaser()
    {
        _laser_pending = false;
        // The pending flag is cleared before this check, so a stopped chain lets _Fire start a new
        // one later.
        if (_prev_puzzle_msg != PUZZLE_MSG.FLIP_ON && _prev_puzzle_msg != PUZZLE_MSG.ON) { return; }

        _laser_pending = true;
        LeanTween.delayedCall(0.5f, _FirePlateLaser);

        _last_time_fired = Time.time;
        PT2.sound_g.PlayUncommonSfx("p1_kobold_shoot", _transform.position, 1f, 0.4f, 1.1f);
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, -1, 0.5f * Vector2.one, _direction, "ffffff");

        ProjectileLogic new_pr;
        // The laser spawns 0.2 units ahead of the plate, toward the way it faces.
        if (_direction == DIRECTION.RIGHT) { new_pr = PT2.item_gen.SummonProjectile(new Vector3(_transform.position.x + 0.2f, _transform.position.y, 0f)); }
        else if (_direction == DIRECTION.LEFT) { new_pr = PT2.item_gen.SummonProjectile(new Vector3(_transform.position.x - 0.2f, _transform.position.y, 0f)); }
        else if (_direction == DIRECTION.DOWN) { new_pr = PT2.item_gen.SummonProjectile(new Vector3(_transform.position.x, _transform.position.y - 0.2f, 0f)); }
        else { new_pr = PT2.item_gen.SummonProjectile(new Vector3(_transform.position.x, _transform.position.y + 0.2f, 0f)); }

        new_pr.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_PLATE_LASER);
        if (_direction == DIRECTION.RIGHT) { new_pr.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, new Vector2(20f, 0f), 45f, 0f, 0f, true, 0f,0f); }
        else if (_direction == DIRECTION.LEFT) { new_pr.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, new Vector2(-20f, 0f), 135f, 180f, 0f, true, 0f,0f); }
        else if (_direction == DIRECTION.DOWN) { new_pr.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, new Vector2(0f, -20f), 270f, 270f, 0f, true, 0f, 0f); }
        else { new_pr.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, new Vector2(0f, 20f), 90f, 90f, 0f, true, 0f,0f); }
    }

    /// <summary>
    /// Fires three darts 0.15 s apart, from offsets mirrored by facing, and plays the reload sound
    /// after the third.
    /// </summary>
    private void _FireSnakeDarts()
    {
        Vector3 spawn_position;
        if (_shot_num == 0) { spawn_position = new Vector3(_transform.position.x + ((_direction == DIRECTION.LEFT)? 0.125f : -0.125f), _transform.position.y - 0.125f, 0f); }
        else if (_shot_num == 1) { spawn_position = new Vector3(_transform.position.x + ((_direction == DIRECTION.LEFT)? -0.5f : 0.5f), _transform.position.y + 0.25f, 0f); }
        else { spawn_position = new Vector3(_transform.position.x, _transform.position.y + 0.8125f, 0f); }
        _shot_num++;
        // The next shot is queued before this one fires, and the index has already moved past the
        // spawn point chosen above.
        if (_shot_num < 3) { LeanTween.delayedCall(0.15f, _FireSnakeDarts); }
        else { PT2.sound_g.PlayUncommonSfx("p1_trap_arrow_reload", _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.1f), 0.35f); }
        _Helper_FireDart(spawn_position);
    }

    /// <summary>
    /// Same pattern as the snake burst with two darts: the first 0.65625 below the centre, the
    /// second 0.15625 above it.
    /// </summary>
    private void _FireFaceDarts()
    {
        Vector3 spawn_position;
        if (_shot_num == 0) { spawn_position = new Vector3(_transform.position.x, _transform.position.y - 0.65625f, 0f); }
        else { spawn_position = new Vector3(_transform.position.x, _transform.position.y + 0.15625f, 0f); }
        _shot_num++;
        if (_shot_num < 2) { LeanTween.delayedCall(0.15f, _FireFaceDarts); }
        else { PT2.sound_g.PlayUncommonSfx("p1_trap_arrow_reload", _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.1f), 0.35f); }
        _Helper_FireDart(spawn_position);
    }

    /// <summary>
    /// Any direction other than LEFT fires to the right, which matches statues being limited to
    /// LEFT or RIGHT.
    /// </summary>
    private void _Helper_FireDart(Vector3 spawn_position)
    {
        PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, spawn_position, -1, 0.5f * Vector2.one, _direction);
        PT2.sound_g.PlayUncommonSfx("p1_blow_dart", _transform.position, 1f, 0.4f, GL.M_RandomPitch(1.4f, 0.1f));
        ProjectileLogic temp_pr = PT2.item_gen.SummonProjectile(spawn_position);
        temp_pr.SetProjectileType(ProjectileLogic.PROJECTILE_TYPE.P1_BLOW_DART);
        if (_direction == DIRECTION.LEFT) { temp_pr.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, new Vector2(-20f, 0f), 135f, 0f, 0f, false, 0f,0f); }
        else { temp_pr.SetMovement(ProjectileLogic.PROJECTILE_MOVE.STRAIGHT, new Vector2(20f, 0f), 45f, 0f, 0f, true, 0f,0f); }
    }

    /// <summary>
    /// Messages are ignored while the object is inactive or disabled, so an inactive trap keeps its
    /// previous message.
    /// </summary>
    public void Activate(PUZZLE_MSG new_message)
    {
        if (!this.isActiveAndEnabled) { return; }
        // Stored before the ON check, so any other message stops a running laser chain.
        _prev_puzzle_msg = new_message;

        if (new_message == PUZZLE_MSG.ON || new_message == PUZZLE_MSG.FLIP_ON)
        {
            _Fire();
        }
    }

    /// <summary>
    /// Both statue types share the damage routine; plates always return true without taking damage.
    /// </summary>
    public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
    {
        if (_type == PROFILE.P1_SNAKE_STATUE)
        {
            return _P1Statue_AttackResult(attack_result);
        }
        else if (_type == PROFILE.P1_FACE_STATUE)
        {
            return _P1Statue_AttackResult(attack_result);
        }
        else { return true; }
    }

    /// <summary>
    /// Returns true when the statue is destroyed and false while it still has hp.
    /// </summary>
    private bool _P1Statue_AttackResult(Hurtbox.AttackResult attack_result)
    {
        // Bomb hits deal double. From 20 hp, a bomb with final damage 6 removes 12 and leaves 8; a
        // normal hit of 8 then reaches 0 and destroys the statue.
        if (attack_result.HasAttackEffect(Hitbox.ATK_EFFECT.BOMB)) 
        { 
            hp -= (2 * attack_result.final_damage_transferred); 
            PT2.item_gen.DisplayNumber(_transform.position, 2 * attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.POPUP_AND_FALL_AND_FLASH_RED); 
        }
        else 
        { 
            hp -= attack_result.final_damage_transferred; 
            PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.POPUP_AND_FALL); 
        }

        if (hp > 0)
        {
            PT2.juicer.J_ShakeZero(_sprite.transform, 0.125f, 0.03125f);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS_XSMALL, _transform.position, 3, Vector2.one, DIRECTION.NONE, "a09565");
        }
        else
        {
            // The object code is written to the save file before the object recycles.
            PT2.save_file.OC_WriteAndDoGisCmd(_object_code, null, _transform.position);
            PT2.camera_control.ActionShake(0.1f, 0.0625f, 2);
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.COLOR_BITS, _transform.position, 6, Vector2.one, DIRECTION.NONE, "a09565");
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, _transform.position, 2, Vector2.one, DIRECTION.NONE, "ffffff");
            if (_type == PROFILE.P1_SNAKE_STATUE)
            {
                PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_DEBRIS_SNAKE_STATUE, _transform.position, 3, attack_result.knock_back);
            }
            PT2.sound_g.PlayUncommonSfx("p1_rock_break", _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.1f));
            PT2.item_gen.DropLoot(_transform.position, "P1_DART_STATUE");
            base.gameObject.Recycle();
            return true;
        }
        return false;
    }
}
