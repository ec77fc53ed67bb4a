/*
 * Drives a seed that grows into a flower or a dandelion once enough water reaches it through
 * AddWaterToSeed. Update calls the StateFn delegate every frame, and a null delegate means the
 * seed is idle. The timed states for sprouting, fluff release and shrink preparation each set the
 * delegate back to null when done. Initialize either leaves the seed unsprouted with its box
 * collider on, or builds the grown result at once. It does so by calling the finishing methods
 * with already_sprouted set to 1; a value of 0 adds the wobble and particle effects.
 * _AnimEvent_DandyShrunk makes the seed waterable again.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class SproutSeedLogic : MonoBehaviour
{
    /// <summary>
    /// Filled in Awake from children named OWP, in child order, starting at the first slot. The
    /// flower case turns these edges on; the unsprouted and dandelion cases turn them off.
    /// </summary>
    public EdgeCollider2D[] edges = new EdgeCollider2D[5];

    #region Private Vars
    private Transform _transform;
    private Animator _anim;
    private SpriteRenderer _sprite;
    private BoxCollider2D _bc;
    private GameObject _my_dandy_puff;

    private float _wait_time;
    private float _wait_count;

    /// <summary>
    /// Running total of water received. Passing 50 starts sprouting, and only
    /// _AnimEvent_DandyShrunk resets it.
    /// </summary>
    private int _water_in_seed;
    private int _sprout_type;
    private bool _flipped;
    private string _object_code;
    private bool _regrowing_type;

    private System.Action StateFn;
    #endregion

    private void Awake()
    {
        _transform = this.transform;
        _anim = this.GetComponent<Animator>();
        _sprite = this.GetComponent<SpriteRenderer>();
        _bc = this.GetComponent<BoxCollider2D>();

        // Null until a state is chosen, so Update does nothing.
        StateFn = null;

        int edge_count_load = 0;
        foreach (Transform child in _transform)
        {
            if (child.name == "OWP")
            {
                edges[edge_count_load] = child.GetComponent<EdgeCollider2D>();
                edge_count_load++;
            }
        }
    }

    public void Initialize(int sprout_type, bool flipped = false, string object_code = null, bool not_sprouted = false, bool regrowing_type = true)
    {
        _sprout_type = sprout_type;
        _flipped = flipped;
        _object_code = object_code;
        // Facing is mirrored through the x scale. The flipped flag also picks the side of the
        // offsets used for the flower tile, the fluff and the dandelion.
        _transform.localScale = _flipped ? GL.flipped_x : Vector3.one;
        _regrowing_type = regrowing_type;
        _my_dandy_puff = null;

        _wait_time = 0f;
        _wait_count = 0f;

        // An unsprouted seed keeps its box collider on, and both sprout types set it up the same
        // way.
        if (not_sprouted)
        {
            #region Not Sprouted//
            switch (sprout_type)
            {
                case 0:
                    _bc.enabled = true;
                    StateFn = null;

                    foreach(EdgeCollider2D collider in edges)
                        collider.enabled = false;
                    break;
                case 1:
                    _bc.enabled = true;
                    StateFn = null;

                    foreach (EdgeCollider2D collider in edges)
                        collider.enabled = false;
                    break;
            }
            #endregion//
        }
        else
        {
            #region Sprouted//
            // A sprouted seed turns its box collider off and goes straight to the finished look,
            // passing 1 so the finishing methods skip their effects.
            _bc.enabled = false;
            switch (sprout_type)
            {
                case 0:
                    _anim.SetInteger(GL.anim, 3);
                    foreach (EdgeCollider2D collider in edges)
                        collider.enabled = true;

                    // The flower's finishing step runs right away with already_sprouted as 1,
                    // which freezes its tile on a static sprite.
                    _AnimEvent_FlowerFinished(1);
                    StateFn = null;
                    break;
                case 1:
                    _anim.SetInteger(GL.anim, 4);
                    foreach (EdgeCollider2D collider in edges)
                        collider.enabled = false;

                    // Creates the attached dandelion object at once, without the wobble and puff
                    // particles.
                    _AnimEvent_DandyFinished(1);
                    StateFn = null;
                    break;
            }
            #endregion
        }
    }

    public void AddWaterToSeed(int water_amt)
    {
        _water_in_seed += water_amt;
        // Sprouts once the total passes 50. Six deliveries of 10 do it, since five reach exactly
        // 50.
        if (_water_in_seed > 50)
        {
            // Turning off the box collider takes it out of physics queries and collisions for the
            // rest of the growth.
            _bc.enabled = false;
            PT2.juicer.J_ShakeAdvanced(_sprite.transform, _transform.position, 0.25f, 1f / 16f);
            _wait_time = 0f;
            StateFn = this._SproutingState;
        }
    }

    private void Update()
    {
        if (StateFn != null) StateFn();
    }

    private void _AnimEvent_FlowerFinished(int already_sprouted)
    {
        foreach (EdgeCollider2D collider in edges)
            collider.enabled = true;

        // The flower tile sits 9.31 units up, with a small x offset that switches side when
        // flipped. The tile found there is sorted among game objects.
        var flower_pos = (_flipped) ? _transform.position + new Vector3(-0.05f, 9.31f, 0f)
                                    : _transform.position + new Vector3(0.0628f, 9.31f, 0f);
        var tile = PT2.level_builder.GetAnimatedTile(flower_pos);
        var tile_anim = tile.anim;
        var tile_sprite = tile_anim.GetComponent<SpriteRenderer>();
        tile_sprite.sortingLayerID = GL.sort_layer_game_objects;
        tile_sprite.sortingOrder = 41;

        // Passing 0 plays the grow effects and then waits to release pollen. Any other value
        // freezes the tile on a fixed sprite with its animator off.
        if (already_sprouted == 0)
        {
            PT2.juicer.J_ScaleSineWobble(tile_sprite.transform, 0.55f, 0.2f, 2);
            PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, _transform.localScale, 0.55f, 0.1f, 2, 1, true);
            tile_anim.SetInteger(GL.anim, 6);

            // Release the pollen puff.
            _wait_time = 0f;
            StateFn = this._WaitToReleaseFluff;
        }
        else
        {
            tile_anim.enabled = false;
            tile_sprite.sprite = PT2.sprite_lib.puzzle_sprites[7];
        }
    }

    private void _WaitToReleaseFluff()
    {
        // Counts frame time, so the puff comes out just after 0.3 seconds.
        _wait_time += Time.deltaTime;
        if (_wait_time > 0.3f)
        {
           

            var fluff_pos = (_flipped) ? _transform.position + new Vector3(-0.05f, 11f, 0f) : _transform.position + new Vector3(0.0628f, 11f, 0f);
            PT2.p_g.GenerateCustomParticles(
                ParticleGenerator.C_PART.DANDY_PUFF,
                fluff_pos,
                10, Vector2.zero, DIRECTION.RIGHT);

            StateFn = null;
        }
    }

    private void _AnimEvent_DandyFinished(int already_sprouted)
    {
        // The dandelion is placed 5 units up and 0.2375 toward the facing side, and its object is
        // kept in _my_dandy_puff.
        var dandy_pos = new Vector3(this.transform.position.x + (_flipped ? -0.2375f : 0.2375f), _transform.position.y + 5f, 0f);
        _my_dandy_puff = PT2.level_builder.CreateObjectAtRuntime(
            LevelBuildLogic.RUNTIME_OBJ.P2_DANDY_ATTACHED,
            dandy_pos, DIRECTION.NONE
        );

        if (already_sprouted == 0)
        {
            PT2.juicer.J_ScaleSineWobble(_my_dandy_puff.GetComponentInChildren<SpriteRenderer>().transform, 0.75f, 0.3f, 3);

            // Create dandy puffs to fly away.
            PT2.p_g.GenerateCustomParticles(
                ParticleGenerator.C_PART.DANDY_PUFF,
                dandy_pos,
                10, Vector2.zero, DIRECTION.RIGHT);

            PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, _transform.localScale, 0.5f, 0.1f, 3, 2);
        }
    }

    private void _AnimEvent_DandyShrunk()
    {
        // Makes the seed waterable again: the collider comes back on, and the water total and
        // sprouting tick count both go to zero. A new cycle therefore again needs more than 50
        // water and two ticks.
        PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, _transform.localScale, 0.25f, 0.15f, 2, 0);
        _bc.enabled = true;
        _wait_count = _water_in_seed = 0;
    }

    public void InformDandyToShrink()
    {
        // If everyone else is gone, tell the seed to shrink down.
        PT2.juicer.J_ScaleSineWobbleAdvanced(_sprite.transform, _transform.localScale, 0.5f, 0.1f, 3, 2);

        // Shrinking starts only after a two-second pause in _DandyPuffPrepareToShrink.
        _wait_time = 0f;
        StateFn = this._DandyPuffPrepareToShrink;
    }

    private void _DandyPuffPrepareToShrink()
    {
        _wait_time += Time.deltaTime;
        if (_wait_time > 2f)
        {
            _anim.SetInteger(GL.anim, 5);
            StateFn = null;
        }
    }


    private void _SproutingState()
    {
        // Ticks every two seconds and shakes on each tick. The sprout appears on the tick where
        // the count exceeds 1, about four seconds after watering when starting from a count of
        // zero.
        _wait_time += Time.deltaTime;
        if (_wait_time > 2f)
        {
            _wait_time = 0f;
            _wait_count++;

            PT2.juicer.J_ShakeAdvanced(_sprite.transform, _transform.position, 0.25f, 1f / 16f);
            if (_wait_count > 1f)
            {
                // Create dust particles at a suggested position
                PT2.p_g.GenerateShurikenParticles(ParticleGenerator.S_PART.GROW_SMOKE, _transform.position + new Vector3(0f, 1f, 0f));

                // Type 0 plays animator value 1, and any other type plays value 2.
                if (_sprout_type == 0)
                    _anim.SetInteger(GL.anim, 1);
                else
                    _anim.SetInteger(GL.anim, 2);

                StateFn = null;
            }
        }
    }
}
