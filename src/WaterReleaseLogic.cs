/*
 * Casts a water stream 30 units straight down from its own position and hands the poured amount to
 * the recognised object the line cast hits first. Initialize picks the state, sets the end point
 * and takes an animated tile for the splash. Owners such as the leaf and the bamboo switch then
 * call ReleaseWater themselves and switch the stream on and off with _Enable. Each FixedUpdate
 * eases the stream's y scale toward the height found by the last hit. Type 0 also pours 5 units on
 * its own every five calls.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class WaterReleaseLogic : MonoBehaviour
{
    // Private/ Protected Access //
    private Vector3 _water_range;
    private float previous_distance;
    private float water_ideal_height;

    /// <summary>
    /// Frame counter used only by the self-pouring type 0 state.
    /// </summary>
    private int _wait_frames;
    private bool _make_splash;

    private System.Action StateFn;

    private Transform _transform;
    private Animator animated_tile;
    private SpriteRenderer _sprite;
    private SpriteRenderer animated_tile_sprite;

    private void Awake()
    {
        _transform = this.transform;
        _sprite = this.GetComponent<SpriteRenderer>();
        _sprite.sortingLayerID = GL.sort_layer_game_objects;
        // The stream draws at order 61, just above the splash tile at 60.
        _sprite.sortingOrder = 61;
    }

    #region Initialization
    public void Initialize(int water_release_type, bool make_splash = true)
    {
        _make_splash = make_splash;
        switch (water_release_type)
        {
            case 0:
                // Both types aim 30 units below the position held at this moment, so a caller that
                // moves the object afterwards must call UpdateWaterEndPoint.
                _water_range = _transform.position + new Vector3(0f, -30f, 0f);
                StateFn = this._SmallIndependentStream;
                break;
            
            case 1:
                _water_range = _transform.position + new Vector3(0f, -30f, 0f);
                StateFn = this._WaterLeafStream;
                break;
        }
        
        // A splash tile is taken at the origin and moved to the impact point on each hit; animator
        // value 4 plays its animation.
        var tile = PT2.level_builder.GetAnimatedTile(Vector3.zero);
        animated_tile = tile.anim;
        animated_tile.SetInteger(GL.anim, 4);
        animated_tile_sprite = animated_tile.GetComponent<SpriteRenderer>();
        animated_tile_sprite.sortingLayerID = GL.sort_layer_game_objects;
        animated_tile_sprite.sortingOrder = 60;
    }

    public void _Enable(bool val)
    {
        // Disabling the component stops FixedUpdate, so the stream stops easing and type 0 stops
        // pouring. The height reset lets the stream grow again when it is re-enabled.
        this.enabled = val;
        // The splash shows only when the stream is enabled and make_splash is set.
        animated_tile_sprite.enabled = val && _make_splash;
        _sprite.enabled = val;
        _sprite.transform.localScale = new Vector3(1f, 0f, 1f);
    }
    #endregion

    public void UpdateWaterEndPoint()
    {
        _water_range = _transform.position + new Vector3(0f, -30f, 0f);
    }

    public void ReleaseWater(int water_amt)
    {
        // Line cast from here to the end point against the layers in
        // GL.mask_GRO_LIF_OWP_INTERACTIVE. When nothing is hit, the splash and the ideal height
        // keep their last values.
        RaycastHit2D hit = Physics2D.Linecast(base.transform.position, _water_range, GL.mask_GRO_LIF_OWP_INTERACTIVE);
        if (hit)
        {
            animated_tile.transform.position = new Vector3(hit.point.x, hit.point.y + (1f / 2f), 0f);     // The "+ (1f/2f)" is because the 
            // The fraction is the share of the 30-unit line before the hit. A hit 7.5 units down
            // gives 0.25, and so an ideal height of 7.5.
            water_ideal_height = 30f * hit.fraction;                                                    // tile is lifted by half a block.

            // The collider's tag picks the receiver, whose component is taken from the hit object;
            // other tags get no water.
            if (hit.collider.tag == GL.tag_special_bucket)
            {
                hit.collider.gameObject.GetComponent<SpecialLiftableLogic>().AddWaterToBucket(water_amt);
            }
            else if (hit.collider.tag == GL.tag_seed)
            {
                hit.collider.gameObject.GetComponent<SproutSeedLogic>().AddWaterToSeed(water_amt);
            }
            else if (hit.collider.tag == GL.tag_wheel)
            {
                hit.collider.gameObject.GetComponent<WaterWheelLogic>().AddWaterToWheel(water_amt);
            }
            else if (hit.collider.tag == "bamboo_switch")
            {
                hit.collider.gameObject.GetComponent<BambooSwitchLogic>().AddWater(water_amt);
            }
        }
    }

    private void FixedUpdate()
    {
        if (StateFn != null) StateFn();
    }

    // STATE FUNCTIONS
    // ===============

    private void _SmallIndependentStream()
    {
        // Eases the stream like type 1, then pours 5 units every five FixedUpdate calls.
        _WaterLeafStream();

        _wait_frames++;
        if (_wait_frames < 5) return;
        _wait_frames = 0;
        ReleaseWater(5);
    }

    void _WaterLeafStream()
    {
        if (this.transform.localScale.y != water_ideal_height)
        {
            // Smooth out slightly in case of pivoting.
            float tween = (water_ideal_height - _transform.localScale.y) * (3f / 10f);
            // Each call closes 30% of the gap; from 0 toward 10 the height goes 3, then 5.1, then
            // 6.57. Once a step would fall under 0.01, meaning a gap under about 0.033, the height
            // snaps to the target.
            if (Mathf.Abs(tween) < 0.01f)
            {
                _transform.localScale = new Vector3(1f, water_ideal_height, 1f);
            }
            else
            {
                _transform.localScale = new Vector3(1f, _transform.localScale.y + tween, 1f);
            }
        }
    }
}
