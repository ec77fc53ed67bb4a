/*
 * Drives three small enemies from one component: a cave bat, a bull bee and a wall slug, each
 * prepared by its own Initialize method, which sets stats, hitboxes and the first state.
 * FixedUpdate advances _wait_time and calls StateFn, and each state method assigns StateFn itself,
 * so there is no central transition switch. Several fields mean different things per type. hp is
 * the bee's waypoint index and anger particle counter and the slug's orientation code, and
 * _velocity holds the slug's second endpoint. Enemies signal each other through InformEvent ids: a
 * hit bat sends 911 to wake idle bats, and a hit bee sends 833 to anger bees.
 */
using System;
using UnityEngine;

public class VarmintLogic : MonoBehaviour, IOwnHurtbox, IMessageInterface
{
    private enum VARMINT_TYPE { CAVE_BAT, PHANTOM_PRAWN, BULL_BEE, SLUG }
    /// <summary>
    /// Set by the Initialize method and used by ReceiveAttackResult to pick the hit handler.
    /// </summary>
    private VARMINT_TYPE _type;

    private Transform _transform;
    private Action StateFn;
    private Animator _anim;
    private SpriteRenderer _sprite;
    private Hurtbox _hurtbox;
    private Hitbox _hitbox;

    /// <summary>
    /// Bat: 1. Bee: next waypoint index, also reused as the anger particle tick counter. Slug:
    /// orientation code, 0 down, 1 up, 2 left, 3 right.
    /// </summary>
    private int hp;
    private int max_hp;

    /// <summary>
    /// Current movement target for the bee and the slug.
    /// </summary>
    private Vector3 _destination;
    /// <summary>
    /// Velocity for the bat and the angry bee; the slug stores its other endpoint here instead and
    /// swaps it with _destination at each end.
    /// </summary>
    private Vector2 _velocity;

    private float _wait_time;
    private float _spd;
    private int _misc_state_counter;
    /// <summary>
    /// Comma-separated positions read by PT2.GIS_ParseVec: the bee's waypoints or the slug's two
    /// endpoints.
    /// </summary>
    private string _instruction;

    private string _object_code;
    private string _defeated_GIS;

    private void Awake()
    {
        tag = GL.tag_enemy_ghost;
        _transform = transform;
        _anim = GetComponentInChildren<Animator>();
        _sprite = _anim.GetComponent<SpriteRenderer>();
        _anim.GetComponent<SpriteEventScript>().client = this;
        _hurtbox = GetComponentInChildren<Hurtbox>();
        _hitbox = GetComponentInChildren<Hitbox>();
    }

    public void InitializeCaveBat(string object_code, bool face_right)
    {
        max_hp = hp = 1;
        _type = VARMINT_TYPE.CAVE_BAT;
        _object_code = object_code;

        _anim.SetInteger(GL.anim, 0);
        // Starts between -1 and -0.75, so the first 0.25 second poll comes after 1.0 to 1.25
        // seconds.
        _wait_time = -1f + 0.25f * UnityEngine.Random.value;
        _hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.HIDE;
        _hurtbox.SetColliderSize(new Vector2(0.5f, 0.5f), Vector2.zero);

        _hitbox.SetColliderSize(false, 0.5f, 0.5f, Vector2.zero);
        _hitbox.attack_stats = DB.AT_map["p1_cave_bat"];

        _sprite.transform.localScale = Vector3.one;
        _sprite.transform.localEulerAngles = Vector3.zero;

        GL.ResolveSpriteRenderOrder(_sprite, "fg_tiles,47");

        StateFn = _CaveBatIdle;
    }

    public void InitializeBee(string movement_instructions)
    {
        _instruction = movement_instructions;
        // hp = 0 makes the first instruction entry the first waypoint.
        hp = 0;
        _type = VARMINT_TYPE.BULL_BEE;
        _anim.SetInteger(GL.anim, 6);
        _wait_time = 0.25f * UnityEngine.Random.value;
        _hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.HIDE;
        _hurtbox.SetColliderSize(new Vector2(0.55f, 0.55f), Vector2.zero);
        _hitbox.SetColliderSize(false, 0.5f, 0.5f, Vector2.zero);
        _hitbox.attack_stats = DB.AT_map["p1_bull_bee"];

        // Reads the first waypoint, advances hp to 1, activates the hitbox and faces the bee
        // toward the target.
        _GetNextMovementDestination();
        _sprite.transform.localScale = Vector3.one;
        _sprite.transform.localEulerAngles = Vector3.zero;

        GL.ResolveSpriteRenderOrder(_sprite, "game_objects,47");

        StateFn = _Bee_Travel;
    }

    public void InitializeP1Slug(DIRECTION orientation, string movement_instructions, string speed_string)
    {
        _instruction = movement_instructions;

        _type = VARMINT_TYPE.SLUG;
        _anim.SetInteger(GL.anim, 8);

        _hurtbox.hurtbox_material = Hurtbox.HURTBOX_MATERIAL.METALLIC;
        _hurtbox.SetColliderSize(new Vector2(0.87f, 0.87f), Vector2.zero);
        _hitbox.SetColliderSize(false, 0.85f, 0.85f, Vector2.zero);
        _hitbox.attack_stats = DB.AT_map["p1_slug"];

        // Needs at least two comma-separated positions; only the first two are used.
        string[] slug_destinations = movement_instructions.Split(new char[] { ',' });
        Vector3 a = PT2.GIS_ParseVec(slug_destinations[0]);
        Vector3 b = PT2.GIS_ParseVec(slug_destinations[1]);

        // Each orientation moves the slug 0.5 units off its surface, shifts both endpoints the
        // same way, pulls them inward along the travel axis, and stores the orientation code in hp
        // for _FaceSlugDirection.
        if (orientation == DIRECTION.DOWN)
        {
            hp = 0;
            _sprite.transform.localScale = Vector3.one;
            _transform.position = new Vector3(_transform.position.x, _transform.position.y - 0.5f, _transform.position.z);
            // Example for DOWN with a.x = 0 and b.x = 5: a becomes x 0.4, and b compares against
            // the already shifted a (5 < 0.4 is false), so b becomes x 4.6, both at y - 0.5.
            a += new Vector3(a.x < b.x ? 0.4f : -0.4f, -0.5f);
            b += new Vector3(b.x < a.x ? 0.4f : -0.4f, -0.5f);
        }
        else if (orientation == DIRECTION.UP)
        {
            hp = 1;
            _sprite.transform.localScale = new Vector3(1f, -1f, 1f);
            _transform.position = new Vector3(_transform.position.x, _transform.position.y + 0.5f, _transform.position.z);
            a += new Vector3(a.x < b.x ? 0.4f : -0.4f, 0.5f);
            b += new Vector3(b.x < a.x ? 0.4f : -0.4f, 0.5f);
        }
        else if (orientation == DIRECTION.LEFT)
        {
            hp = 2;
            _sprite.transform.localScale = Vector3.one;
            _transform.position = new Vector3(_transform.position.x - 0.5f, _transform.position.y, _transform.position.z);
            // Vertical runs are pulled in by 0.5: with a.y = 0 and b.y = 4, a moves up to 0.5 and
            // b, being above the shifted a, moves down to 3.5.
            a += new Vector3(-0.5f, a.y > b.y ? -0.5f : 0.5f);
            b += new Vector3(-0.5f, b.y > a.y ? -0.5f : 0.5f);
        }
        else if (orientation == DIRECTION.RIGHT)
        {
            hp = 3;
            _sprite.transform.localScale = GL.flipped_x;
            _transform.position = new Vector3(_transform.position.x + 0.5f, _transform.position.y, _transform.position.z);
            a += new Vector3(0.5f, a.y > b.y ? -0.5f : 0.5f);
            b += new Vector3(0.5f, b.y > a.y ? -0.5f : 0.5f);
        }
        else { throw new Exception("Unuseable 'dir' assignment for P1 SLUG enemy type"); }

        // The slug heads to the first endpoint first; the second waits in _velocity for _Slug_Wait
        // to swap in.
        _destination = a;
        _velocity = b;

        if (speed_string != null)
        {
            // Parsed with the invariant culture so a string like 1.5 reads the same under any
            // system locale; null gives speed 1.
            _spd = float.Parse(speed_string, System.Globalization.CultureInfo.InvariantCulture);
        }
        else { _spd = 1f; }
        _FaceSlugDirection();

        _hitbox.Activate(500f, 0f);

        GL.ResolveSpriteRenderOrder(_sprite, "game_objects,47");

        StateFn = _Slug_Travel;
    }

    private void FixedUpdate()
    {
        _wait_time += Time.deltaTime;

        if (StateFn != null) { StateFn.Invoke(); }
    }

    private void _CaveBatIdle()
    {
        // Checks the player distance only every 0.25 seconds.
        if (_wait_time < 0.25f) { return; }

        _wait_time = 0f;

        float dist = Vector3.Distance(PT2.gale_script.GetTransform().position, _transform.position);

        if (dist < 5f)
        {
            _wait_time = 0f;
            _anim.SetInteger(GL.anim, 1);
            PT2.sound_g.PlayUncommonSfx("bat_wake", _transform.position);
            StateFn = _CaveBatWaking;
        }
    }

    private void _CaveBatWaking()
    {
        if (_wait_time > 1f)
        {
            _anim.SetInteger(GL.anim, 2);
            // The direction toward the player is fixed once here and scaled by 6; the flying state
            // never re-aims.
            _velocity = 6f * GL.M_Vector2MakeSum1(PT2.gale_script.GetTransform().position - _transform.position);
            // Flips the whole object to face right when flying right.
            _transform.localScale = _velocity.x > 0f ? GL.flipped_x : Vector3.one;
            _hitbox.Activate(50f, 0f);
            StateFn = _CaveBatFlying;
        }
    }

    private void _CaveBatFlying()
    {
        // Moves in a straight line each step; no state transition leaves flying.
        _transform.Translate(Time.deltaTime * _velocity);
    }

    private void _Bee_Travel()
    {
        // A C_MoveTowards result under 0.01 counts as arrival; the bee then wobbles and rests.
        float result = GL.C_MoveTowards(_transform, _destination, 4f);

        if (result < 0.01f)
        {
            _wait_time = 0f;
            PT2.juicer.J_RotateSineWobble(_sprite.transform, 1f, 15f, 2);
            StateFn = _Bee_Idle;
        }
    }

    private void _Slug_Travel()
    {
        float result = GL.C_MoveTowards(_transform, _destination, _spd);

        if (result < 0.01f)
        {
            _anim.SetInteger(GL.anim, 9);
            _wait_time = 0f;
            // The hitbox is reactivated at every stop, as it is at every turn.
            _hitbox.Activate(500f, 0f);
            PT2.sound_g.PlayUncommonSfx("p1_slug", _transform.position, 1f, 0.6f, 0.9f, 0f);
            StateFn = _Slug_Wait;
        }
    }

    private void _Slug_Wait() //can be interrupted at any time
    {
        if (_wait_time > 2f)
        {
            // Swapping the endpoints reverses the slug: after reaching a, _destination becomes b,
            // and a is kept for the next turn.
            Vector3 temp = _destination;
            _destination = _velocity;
            _velocity = temp;
            _FaceSlugDirection();
            _anim.SetInteger(GL.anim, 8);
            _hitbox.Activate(500f, 0f);
            StateFn = _Slug_Travel;
        }
    }

    private void _Bee_Idle()
    {
        if (_wait_time > 1.5f)
        {
            // After a 1.5 second rest the bee takes the next waypoint in its cycle.
            _GetNextMovementDestination();
            StateFn = _Bee_Travel;
        }
    }

    #region angry_bee

    private void _Bee_AngeredWait()
    {
        // The bee drifts upward at 1 unit per second while winding up.
        _transform.position += new Vector3(0f, 1f * Time.deltaTime, 0f);
        _Bee_EmitAngerParticles();

        if (_wait_time > 1f)
        {
            Vector3 dir = GL.M_Vector3MakeSum1(PT2.gale_script.GetTransform().position - _transform.position);
            // Scaled by 8 and by this step's time, so _velocity is a per-step offset that
            // _Bee_AngeredCharge adds raw, about 8 units per second.
            _velocity = 8f * Time.deltaTime * dir;
            // A random start of 0 to 0.5 makes the charge last 1.0 to 1.5 seconds; the charge does
            // the same for the wait, which then lasts 0.5 to 1 second.
            _wait_time = 0.5f * UnityEngine.Random.value;
            _transform.localScale = _velocity.x > 0f ? GL.flipped_x : Vector3.one;
            _anim.speed = 2f;
            PT2.sound_g.PlayUncommonSfx("bee_charge", _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.1f));
            _hitbox.Activate(10f, 0f);
            StateFn = _Bee_AngeredCharge;
        }
    }

    private void _Bee_AngeredCharge()
    {
        _transform.position += new Vector3(_velocity.x, _velocity.y, 0f);
        _Bee_EmitAngerParticles();

        // Wait and charge alternate with no timeout; only _BeeAttackResult puts the bee back on
        // its route.
        if (_wait_time > 1.5f)
        {
            _wait_time = 0.5f * UnityEngine.Random.value;
            _anim.speed = 1f;
            _hitbox.Activate(10f, 0f);
            StateFn = _Bee_AngeredWait;
        }
    }

    private void _Bee_EmitAngerParticles()
    {
        // Counts calls: going from 12 to 13 emits one red cloud and resets to 0, so bursts come
        // every 13 steps; a leftover waypoint index in hp brings the first burst sooner.
        hp += 1;
        if (hp > 12)
        {
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.P1_CLOUD, new Vector3(_transform.position.x, _transform.position.y + 0.6f), -1, 0.5f * Vector2.one, DIRECTION.UP, "ff0000");
            hp = 0;
        }
    }
    #endregion

    private void _GetNextMovementDestination()
    {
        _hitbox.Activate(50f, 0f);
        string[] destinations = _instruction.Split(new char[] { ',' });
        // With three waypoints, hp runs 0, 1, 2 and then wraps to 0, so the route loops.
        if (hp >= destinations.Length) { hp = 0; }

        _destination = PT2.GIS_ParseVec(destinations[hp]);
        ++hp;

        if (_type == VARMINT_TYPE.BULL_BEE)
        {
            _transform.localScale = _destination.x > _transform.position.x ? GL.flipped_x : Vector3.one;
        }
    }

    private void _FaceSlugDirection()
    {
        // Endpoints whose x values lie within 0.1 of each other mark a vertical run on a wall.
        bool vertical = Mathf.Abs(_destination.x - _velocity.x) < 0.1f;

        if (vertical)
        {
            // The right wall (hp 3) uses the mirrored rotations of the left wall.
            if (hp == 3) //right
            {
                if (_destination.y > _transform.position.y)
                {
                    _sprite.transform.localEulerAngles = new Vector3(0f, 0f, 270f);
                    _transform.localScale = GL.flipped_x;
                }
                else
                {
                    _sprite.transform.localEulerAngles = new Vector3(0f, 0f, 90f);
                    _transform.localScale = Vector3.one;
                }
            }
            else
            {
                if (_destination.y > _transform.position.y)
                {
                    _sprite.transform.localEulerAngles = new Vector3(0f, 0f, 90f);
                    _transform.localScale = GL.flipped_x;
                }
                else
                {
                    _sprite.transform.localEulerAngles = new Vector3(0f, 0f, 270f);
                    _transform.localScale = Vector3.one;
                }
            }
        }
        else
        {
            // On floor or ceiling runs there is no rotation, only a horizontal flip by travel
            // direction.
            _sprite.transform.localEulerAngles = Vector3.zero;

            if (_destination.x > _transform.position.x) { _transform.localScale = Vector3.one; }
            else { _transform.localScale = GL.flipped_x; }
        }
    }

    public void InformStringEvent(string message)
    {
    }

    public void InformEvent(int event_id)
    {
        switch (event_id)
        {
            case 833: //p1 bee has been provoked
                if (_type == VARMINT_TYPE.BULL_BEE)
                {
                    // Bees that are already angry ignore further provocation, so their charge
                    // timing isn't reset.
                    if (StateFn != _Bee_AngeredCharge && StateFn != _Bee_AngeredWait)
                    {
                        PT2.juicer.J_ShakeZero(_sprite.transform, 0.5f, 0.0625f);
                        _anim.SetInteger(GL.anim, 7);
                        _wait_time = 0.5f * UnityEngine.Random.value;
                        StateFn = _Bee_AngeredWait;
                    }
                }
                break;
            case 911: //ping for "Player is here!"
            case 912:
                // Only a bat still in _CaveBatIdle wakes, using the same steps as the proximity
                // wake.
                if (_type != VARMINT_TYPE.CAVE_BAT) { return; }
                if (StateFn != _CaveBatIdle) { return; }

                _wait_time = 0f;
                _anim.SetInteger(GL.anim, 1);
                PT2.sound_g.PlayUncommonSfx("bat_wake", _transform.position);
                StateFn = _CaveBatWaking;
                break;
        }
    }

    private void _Exit()
    {
        gameObject.Recycle();
    }

    public bool ReceiveAttackResult(Hurtbox.AttackResult attack_result)
    {
        // Types with no case here return true without doing anything.
        switch (_type)
        {
            case VARMINT_TYPE.CAVE_BAT:
                return _CaveBatAttackResult(attack_result);
            case VARMINT_TYPE.BULL_BEE:
                return _BeeAttackResult(attack_result);
            case VARMINT_TYPE.SLUG:
                return _SlugAttackResult(attack_result);
        }

        return true;
    }

    private bool _CaveBatAttackResult(Hurtbox.AttackResult attack_result)
    {
        // Only a bat hit while still asleep sends 911, waking idle bats within a 10 by 8 area.
        if (StateFn == _CaveBatIdle) { GL.E_AlertNearbyAllies(911, _transform.position, new Vector2(10f, 8f)); }

        // Records the defeat with no follow-up GIS command; any hit kills a bat regardless of
        // damage.
        PT2.save_file.OC_WriteAndDoGisCmd(_object_code, null, _transform.position);
        PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.POPUP_AND_FALL);
        PT2.sound_g.PlayUncommonSfx("bat_death", _transform.position);
        PT2.item_gen.CreateCarcass(-1, _transform.position, 1.5f * attack_result.knock_back, false, false, "P1_CAVE_BAT");

        gameObject.Recycle();
        return true;
    }

    private bool _BeeAttackResult(Hurtbox.AttackResult attack_result)
    {
        // Angers bees in a 25 by 22 area; the lines below then set this bee to _Bee_Travel, so it
        // does not stay angry whatever the alert did to it.
        GL.E_AlertNearbyAllies(833, _transform.position, new Vector2(25f, 22f));
        PT2.item_gen.DisplayNumber(_transform.position, attack_result.final_damage_transferred, DamageNumberLogic.DISPLAY_STYLE.POPUP_AND_FALL);
        PT2.item_gen.CreateCarcass(-2, _transform.position, 1.5f * attack_result.knock_back, false, false, "P1_BEE");

        for (int a = 0; a < 5; ++a)
            PT2.p_g.GenerateCustomParticles(ParticleGenerator.C_PART.LINGERING_PARTICLE, GL.M_GetLocationWithDevi(_transform.position, Vector2.one), 3, GL.M_GetRandomVec2(1f), DIRECTION.NONE, "fff799");

        PT2.sound_g.PlayUncommonSfx("bee_die", _transform.position, 1f, 0.4f, GL.M_RandomPitch(1f, 0.1f));
        _anim.SetInteger(GL.anim, 6);
        // hp was also the particle counter, so it is zeroed to restart the route at the first
        // waypoint.
        hp = 0;
        _GetNextMovementDestination();
        StateFn = _Bee_Travel;
        // Instead of being recycled, the bee is moved 50 units up and flies back to its first
        // waypoint at 4 units per second.
        _transform.position = new Vector3(_transform.position.x, _transform.position.y + 50f, _transform.position.z);

        // Returns true although the object stays alive and reused.
        return true;
    }

    private bool _SlugAttackResult(Hurtbox.AttackResult attack_result)
    {
        // The slug takes no damage, shows a gray 0 and keeps its hp orientation code untouched.
        PT2.item_gen.DisplayNumber(_transform.position, 0, DamageNumberLogic.DISPLAY_STYLE.POPUP_AND_FALL_GRAY);
        PT2.sound_g.PlayUncommonSfx("p1_slug", _transform.position, 1f, 0.4f, 1f, 0.75f);
        PT2.juicer.J_ShakeZero(_sprite.transform, 0.25f, 0.03125f);
        _anim.SetInteger(GL.anim, 9);
        _anim.ForceStateNormalizedTime(0f);
        _wait_time = 0f;
        _hitbox.Activate(500f, 0f);
        // After 2 seconds in _Slug_Wait the endpoints swap, so a hit in mid-route turns the slug
        // around before it reaches its target.
        StateFn = _Slug_Wait;

        return false;
    }
}
