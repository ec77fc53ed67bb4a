/*
 * Runs a leaf that stores water from AddWater and releases it through a child WaterReleaseLogic,
 * using the same ten-frame pour and shut-off rules as the bamboo switch. FixedUpdate calls StateFn
 * on every call. It starts in _DefaultState and moves to _ShriveledState when
 * ReceiveDamageAlert_DEPREC withers the leaf. It then sits in the empty _InTransitionState while
 * LeanTween restores the leaf, and returns to _DefaultState through _LeafRevive. Awake must find
 * the AnimObject and AnimObjectB children and the releaser before Initialize uses them.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class WaterLeafLogic : MonoBehaviour {

    /// <summary>
    /// Counts FixedUpdate calls only while _DefaultState runs, since that state increments the
    /// counter itself.
    /// </summary>
    private int _wait_frames;
    /// <summary>
    /// Seconds spent shriveled; reset when the leaf is hit.
    /// </summary>
    private float _wait_time;
    private int _water_amt;
    private bool _water_on;
    /// <summary>
    /// Chooses between two pairs of back-leaf sprites, one for the healthy look and one for the
    /// withered look.
    /// </summary>
    private bool _use_two_buds_graphic;

    private System.Action StateFn;

    private PolygonCollider2D _poly;
    private GameObject _leaf_object;
    private SpriteRenderer _back_leaf;
    private SpriteRenderer _leaf_sprite;
    private Animator _leaf_animator;

    private WaterReleaseLogic _water_logic;
    private SpriteRenderer _water_sprite;
    private Animator _water_animator;

    #region Initialization Logic//
    private void Awake()
    {
        _poly = this.GetComponent<PolygonCollider2D>();

        foreach (Transform child in this.transform)
        {
            if (child.name == "AnimObject")
            {
                _leaf_object = child.gameObject;
                _leaf_sprite = _leaf_object.GetComponent<SpriteRenderer>();
                _leaf_animator = _leaf_object.GetComponent<Animator>();
            }
            else if (child.name == "AnimObjectB")
            {
                _back_leaf = child.GetComponent<SpriteRenderer>();
            }
        }

        _water_logic = this.GetComponentInChildren<WaterReleaseLogic>();
        _water_sprite = _water_logic.GetComponent<SpriteRenderer>();
        _water_animator = _water_logic.GetComponent<Animator>();

        StateFn = this._DefaultState;
    }
    public void Initialize(bool face_right, bool use_two_buds_graphic)
    {
        _use_two_buds_graphic = use_two_buds_graphic;
        _back_leaf.sprite = _use_two_buds_graphic ? PT2.sprite_lib.puzzle_sprites[3] : PT2.sprite_lib.puzzle_sprites[4];
        // A negative x scale mirrors the leaf together with its child outlet.
        this.transform.localScale = new Vector3(face_right ? 1f : -1f, 1f, 1f);
        this.gameObject.layer = GL.num_layer_GROUND;

        // Release type 1 means the outlet only pours when this leaf calls ReleaseWater; its splash
        // tile is shown.
        _water_logic.Initialize(1, true);
        _AnimateWater(false);

        StateFn = this._DefaultState;
    }
    

    private void _AnimateWater(bool water_on, bool shriveling = false)
    {
        _water_on = water_on;

        if (water_on)
        {
            _water_sprite.enabled = true;
            _water_animator.enabled = true;

            _leaf_animator.SetInteger(GL.anim, 1);
            _water_animator.SetInteger(GL.anim, 1);
            _water_logic._Enable(true);
        }
        else
        {
            if (shriveling)
                _leaf_animator.SetInteger(GL.anim, 2);
            else
                _leaf_animator.SetInteger(GL.anim, 0);

            _water_sprite.enabled = false;
            _water_animator.enabled = false;
            // Collapsing the stream's height makes it grow back from nothing, through the
            // releaser's easing, when water resumes.
            _water_sprite.transform.localScale = new Vector3(1f, 0f, 1f);
            _water_logic._Enable(false);
        }
    }
    #endregion//

    public void AddWater(int water_amt)
    {
        // Same cap of 30 as the bamboo switch, so a full leaf pours at most three more times after
        // its supply stops.
        _water_amt += water_amt;
        _water_amt = _water_amt > 30 ? 30 : _water_amt;
    }

    public void Wobble()
    {
        // Both axis tweens end by snapping the leaf back to scale 1.
        LeanTween.scaleX(_leaf_object, 1.1f, 0.175f).setEase(LeanTweenType.once).setOnComplete(_TweenReset);
        LeanTween.scaleY(_leaf_object, 1.1f, 0.175f).setEase(LeanTweenType.clamp).setOnComplete(_TweenReset);
    }
    private void _TweenReset()
    {
        _leaf_object.transform.localScale = new Vector3(1f, 1f, 1f);
    }

    private void FixedUpdate()
    {
        // There is no null check, so every state, including the empty transition one, must stay
        // assigned.
        StateFn();
    }

    private void _DefaultState()
    {
        _wait_frames++;
        if (_wait_frames < 10) return;
        _wait_frames = 0;

        // Pours 10 per ten-frame beat while at least 10 is stored.
        if (_water_amt >= 10)
        {
            _water_amt -= 10;

            _water_logic.ReleaseWater(10);

            // If we're turning the water on, set it on.
            if (_water_on == false)
                _AnimateWater(true);          
        }
            
        // In case the water ends up falling short, irregardless if the Animator got
        // turned off or is just waiting, turn off the water on this frame.
        else if (_water_on)
        {
            _AnimateWater(false);
            // The -20 debt means 30 more units must arrive before the next pour starts.
            _water_amt = -20;
        }
    }

    private void _ShriveledState()
    {
        _wait_time += Time.deltaTime;

        // Revive the leaf in 4 seconds.
        if (_wait_time > 4f)
        {
            // Switching to the transition state first makes this branch run only once. The tweens
            // then bring scale, angle and tint back over 0.9 and 0.75 seconds.
            StateFn = this._InTransitionState;
            // The scale tween and the rotation tween both call _LeafRevive when they finish; its
            // assignments leave the same result when run twice.
            LeanTween.scale(_leaf_object, new Vector3(1f, 1f, 1f), 0.9f).setEase(LeanTweenType.easeInQuad).setOnComplete(_LeafRevive);
            LeanTween.rotateZ(_leaf_object, 0f, 0.9f).setEase(LeanTweenType.easeInQuad).setOnComplete(_LeafRevive);
            LeanTween.color(_leaf_object, Color.white, 0.75f);
        }
    }
    
    /// <summary>
    /// We should never have to call this, but it must be in the
    /// other states.
    /// </summary>
    private void _InTransitionState()
    {

    }

    public void ReceiveDamageAlert_DEPREC(bool still_alive, Vector2 suggested_knockback, Vector2 hitbox_center)
    {
        // The leaf leaves the ground layer and its polygon collider goes off, until _LeafRevive
        // restores both.
        this.gameObject.layer = GL.num_layer_IGNORE;
        _water_amt = 0;
        _wait_time = 0f;
        _poly.enabled = false;
        if (_water_on)
        {
            PT2.p_g.GenerateCustomParticles(
                ParticleGenerator.C_PART.LIQUID_BIG,
                this.transform.position, 4, Vector2.zero, DIRECTION.NONE, "24c9f6");
            
        }
        // Passing true shows the shriveling leaf animation instead of the idle one.
        _AnimateWater(false, true);

        _back_leaf.sprite = _use_two_buds_graphic ? PT2.sprite_lib.puzzle_sprites[5] : PT2.sprite_lib.puzzle_sprites[6];
        // Sorting drops from 62 to 41 while withered; _LeafRevive sets it back to 62.
        _leaf_sprite.sortingOrder = 41;
        // After the wobble, _ShrivelTween2ndPart shrinks the leaf to half size. Meanwhile the leaf
        // turns to -62 degrees and fades to a dull tint.
        PT2.juicer.J_ScaleSineWobble(
            _leaf_sprite.transform, 0.25f, 0.15f, 3, 
            LeanTweenType.linear, this._ShrivelTween2ndPart
        );

        LeanTween.rotateZ(_leaf_object, -62f, 0.75f).setEase(LeanTweenType.easeInOutQuad);
        LeanTween.color(_leaf_object, GL.C_HexToColor("c1be65"), 0.75f);

        StateFn = this._ShriveledState;
    }

    private void _ShrivelTween2ndPart()
    {
        LeanTween.scale(_leaf_object, new Vector3(0.5f, 0.5f, 1f), 0.5f).setEase(LeanTweenType.easeOutQuad);
    }
    private void _LeafRevive()
    {
        _back_leaf.sprite = _use_two_buds_graphic ? PT2.sprite_lib.puzzle_sprites[3] : PT2.sprite_lib.puzzle_sprites[4];
        _leaf_animator.SetInteger(GL.anim, 0);
        this.gameObject.layer = GL.num_layer_GROUND;
        _leaf_sprite.sortingOrder = 62;
        _poly.enabled = true;
        // Starting at -10 delays the first pour check to 20 FixedUpdate calls after revival
        // instead of 10.
        _wait_frames = -10;

        StateFn = this._DefaultState;
    }
}
