/*
 * Runs a bamboo water switch that banks water through AddWater and, on a ten-frame beat driven by
 * FixedUpdate, pours it out through one or two WaterReleaseLogic outlets. Awake finds the child
 * objects, and Initialize then places the outlets for the chosen type. The StateFn delegate holds
 * one of two states. _DefaultState meters the water. _TurningState, which
 * ReceiveDamageAlert_DEPREC starts, flips a type 0 bamboo around. Both states read the
 * _wait_frames counter that FixedUpdate advances.
 */
using UnityEngine;

public class BambooSwitchLogic : MonoBehaviour
{
    private int _bamboo_type;  // 0 = button, 1 = water detector.
    private bool _water_on;
    /// <summary>
    /// Counts FixedUpdate calls; FixedUpdate increments it before every state call, and each state
    /// zeroes it when it acts.
    /// </summary>
    private int _wait_frames;
    /// <summary>
    /// Water banked for release. AddWater caps it at 30, and _DefaultState spends it ten at a time.
    /// It goes negative, to -20, as a debt after a shut-off.
    /// </summary>
    private int _water_amt;

    private SpriteRenderer _bamboo_sprite;
    private Animator _bamboo_anim;
    private Transform _bamboo_transform;

    private SpriteRenderer _water_sprite;
    private Animator _water_animator;
    private Transform _water_release_transform;
    private WaterReleaseLogic _water_release_logic;

    /// <summary>
    /// Second outlet, only set for type 2 and null otherwise; each use checks for null.
    /// </summary>
    private WaterReleaseLogic _second_water_outlet;
    private Transform _second_water_transform;

    private System.Action StateFn;

    private void Awake()
    {
        // Collect references in the awake so the build logic doesn't have to deal with it.
        foreach (Transform child in this.transform)
        {
            if (child.name == "Graphic")
            {
                _bamboo_transform = child;
                _bamboo_sprite = child.GetComponent<SpriteRenderer>();
                _bamboo_anim = child.GetComponent<Animator>();
            }
            else if (child.name == "WaterReleaser")
            {
                _water_release_transform = child;
                _water_release_logic = child.GetComponent<WaterReleaseLogic>();
                _water_sprite = _water_release_logic.GetComponent<SpriteRenderer>();
                _water_animator = _water_release_logic.GetComponent<Animator>();
            }
        }

        // Setting the default state here gives FixedUpdate a delegate to call even before
        // Initialize runs.
        this.StateFn = this._DefaultState;
    }

    public void Initialize(int bamboo_type, bool face_right, float out_x, float out_y, float out_x2, float out_y2, bool make_splash1, bool make_splash2)
    {
        _bamboo_type = bamboo_type;
        this.StateFn = this._DefaultState;

        // The outlet works out its end point from where it sits now, before the steps below move
        // it, so that end point is refreshed at the end of this method.
        _water_release_logic.Initialize(1, make_splash1);

        _second_water_outlet = null;
        _second_water_transform = null;

        if (bamboo_type == 0)
        {
            this.gameObject.layer = GL.num_layer_INTERACTIVE;
            _bamboo_anim.enabled = _bamboo_sprite.enabled = true;
            // Type 0 puts the outlet at a fixed offset from the visible bamboo and sets its facing
            // through the x scale, which also mirrors the outlet's side.
            _water_release_transform.localPosition = new Vector3(81f / 48f, -0.5624008f, 0f);
            _AnimateWater(false);
            if (face_right)
            {
                this.transform.localScale = Vector3.one;
            }
            else
            {
                this.transform.localScale = GL.flipped_x;
            }
        }
        else
        {
            this.gameObject.layer = GL.num_layer_INTERACTIVE;
            _bamboo_anim.enabled = _bamboo_sprite.enabled = false;
            // Other types hide the bamboo and place the outlet from the given coordinates.
            // Subtracting this object's position turns them into a local offset, and the half-unit
            // shifts move it right and down: out (4, 7) with this object at (1, 2) gives local
            // (3.5, 4.5).
            _water_release_transform.localPosition = new Vector3(out_x - this.transform.position.x + (1f / 2f), out_y - this.transform.position.y - (1f / 2f), 0f);
            _AnimateWater(false);
            this.transform.localScale = Vector3.one;

            if (bamboo_type == 2)
            {
                // Type 2 spawns a separate releaser at the second coordinates, with the same
                // half-unit shifts.
                var dupe_object = PT2.level_builder.water_releaser_prefab.Spawn(new Vector3(out_x2 + (1f / 2f), out_y2 - (1f / 2f), 0f));
                _second_water_transform = dupe_object.transform;
                _second_water_outlet = dupe_object.GetComponent<WaterReleaseLogic>();
                _second_water_outlet.Initialize(1, make_splash2);
            }
        }

        _water_release_logic.UpdateWaterEndPoint();
        if (_second_water_outlet != null) _second_water_outlet.UpdateWaterEndPoint();
    }

    private void _AnimateWater(bool water_on)
    {
        // Records the on/off state that _DefaultState reads to decide whether to start the stream
        // or to splash on shut-off.
        _water_on = water_on;

        if (water_on)
        {
            _water_animator.enabled = true;
            _water_animator.SetInteger(GL.anim, 1);
            // Only type 0 has a visible bamboo whose animator is switched; other types keep it
            // disabled.
            if (_bamboo_type == 0) _bamboo_anim.SetInteger(GL.anim, 1);

            _water_release_logic._Enable(true);
            if (_second_water_outlet != null) _second_water_outlet._Enable(true);
        }
        else
        {
            _water_animator.enabled = false;
            if (_bamboo_type == 0) _bamboo_anim.SetInteger(GL.anim, 0);

            _water_release_logic._Enable(false);
            if (_second_water_outlet != null) _second_water_outlet._Enable(false);
        }
    }

    private void _DefaultState()
    {
        // Acts once every ten FixedUpdate calls.
        if (_wait_frames < 10) return;
        _wait_frames = 0;

        // Needs a full 10 units to pour. Each pour sends 10 to every outlet, so a type 2 switch
        // pushes out 20 from 10 banked.
        if (_water_amt >= 10)
        {
            _water_amt -= 10;

            _water_release_logic.ReleaseWater(10);
            if (_second_water_outlet != null) _second_water_outlet.ReleaseWater(10);

            if (_water_on == false)
            {
                this._AnimateWater(true);

                // Make a splash where the second water outlet is.
                if (_second_water_transform != null)
                    PT2.p_g.GenerateCustomParticles(
                        ParticleGenerator.C_PART.LIQUID_BIG,
                        _second_water_transform.position, 4, Vector2.zero, DIRECTION.NONE, "24c9f6");
            }
        }
        else
        {
            // In case the water ends up falling short, irregardless if the Animator got
            // turned off or is just waiting, turn off the water on this frame.
            if (_water_on)
            {
                // Setting -20 makes the switch wait for 30 more units before the next pour; for
                // example, three AddWater(10) calls bring it from -20 to 10.
                _water_amt = -20;
                _AnimateWater(false);

                // Make a splash where the second water outlet is.
                if (_second_water_transform != null)
                    PT2.p_g.GenerateCustomParticles(
                        ParticleGenerator.C_PART.LIQUID_BIG,
                        _second_water_transform.position, 4, Vector2.zero, DIRECTION.NONE, "24c9f6");
            }
        }
    }

    public void AddWater(int water_amt)
    {
        _water_amt += water_amt;
        // With the cap of 30, a full switch pours at most three more times after its supply stops.
        _water_amt = _water_amt > 30 ? 30 : _water_amt;
    }

    private void _TurningState()
    {
        // Waits 26 FixedUpdate calls after the hit, because ReceiveDamageAlert_DEPREC zeroes the
        // counter before turning starts.
        if (_wait_frames > 25)
        {
            // Turning toggles the x scale between normal and mirrored, which moves the outlet
            // child to the other side.
            if (this.transform.localScale.x > 0f)
            {
                this.transform.localScale = GL.flipped_x;
            }
            else
            {
                this.transform.localScale = Vector3.one;
            }

            _bamboo_anim.SetInteger(GL.anim, 0);
            // The outlet moved with the flip, so its line-cast end point is recomputed. The second
            // outlet exists only for type 2, which never turns.
            _water_release_logic.UpdateWaterEndPoint();
            StateFn = this._DefaultState;
        }
    }


    public void ReceiveDamageAlert_DEPREC(bool still_alive, Vector2 suggested_knockback, Vector2 hitbox_center)
    {
        // Can't break these ones.
        if (_bamboo_type == 1 || _bamboo_type == 2) return;

        // Ignore if we're already turning around.
        if (StateFn == _TurningState) return;

        // A hit drains the bank, so the switch restarts empty after turning.
        _water_amt = 0;
        if (_water_on)
        {
            PT2.p_g.GenerateCustomParticles(
                ParticleGenerator.C_PART.LIQUID_BIG,
                this.transform.position, 4, Vector2.zero, DIRECTION.NONE, "24c9f6");

            _AnimateWater(false);
        }

        _wait_frames = 0;
        // Plays the turning animation while _TurningState counts frames from zero.
        _bamboo_anim.SetInteger(GL.anim, 2);
        PT2.juicer.J_ShakeZero(_bamboo_sprite.transform, 0.25f, 1f / 16f, LeanTweenType.linear);

        StateFn = this._TurningState;
    }

    private void FixedUpdate()
    {
        // The counter advances before the state runs and is shared by both states.
        _wait_frames++;
        StateFn();
    }
}
