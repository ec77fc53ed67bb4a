// A defeated enemy's tumbling remains, spawned by ItemGenerator.CreateCarcass.
using UnityEngine;

/// <summary>
/// SetCarcass turns this object into falling remains: it sets sprite, tint and facing, hands the
/// body to physics with the given velocity and strong gravity, and picks an optional spin. Awake
/// must run first, because SetCarcass uses the sprite it finds. Each FixedUpdate spins the sprite
/// until it has lain still for four physics steps in a row. _Rest then freezes the body, moves it
/// to the rested layer, cuts its remaining life to at most three seconds and drops any loot. In the
/// last second the sprite fades out, and at zero the object is handed to Recycle.
/// </summary>
public class CarcassLogic : MonoBehaviour
{
    public SpriteRenderer _sprite;

    private const float CARCASS_MAX_TIME = 8f;  // leaves even if it never comes to rest (e.g. fell into a pit)
    private const float CARCASS_REST_TIME = 2f; // lies on the ground this long before fading
    private const float CARCASS_FADE_TIME = 1f;

    private Transform _transform;
    private Transform _sprite_transform;
    private Rigidbody2D _rb;
    private string _loot_name;
    private float _spin_per_sec;
    private float _time_left;
    private int _still_frames;
    private bool _rested;

    void Awake()
    {
        _transform = transform;
        _rb = GetComponent<Rigidbody2D>();
        _sprite = GetComponentInChildren<SpriteRenderer>();
        _sprite_transform = _sprite.transform;
    }

    public void SetCarcass(Sprite sprite, Vector2 velocity, bool spin, bool flip_x, string loot_name, string hex_color)
    {
        gameObject.layer = GL.num_layer_DEAD;
        _sprite.sprite = sprite;
        _sprite.color = (hex_color == null) ? Color.white : GL.C_HexToColor(hex_color);
        _sprite_transform.localScale = flip_x ? GL.flipped_x : Vector3.one;
        _sprite_transform.eulerAngles = Vector3.zero;

        // tumble away from the hit
        _spin_per_sec = spin ? (velocity.x > 0f ? -1f : 1f) * (360f + 360f * Random.value) : 0f;

        _rb.isKinematic = false;
        _rb.gravityScale = 4f;
        _rb.velocity = velocity;

        _loot_name = loot_name;
        _time_left = CARCASS_MAX_TIME;
        _still_frames = 0;
        _rested = false;
    }

    void FixedUpdate()
    {
        _time_left -= Time.deltaTime;

        if (!_rested)
        {
            if (_spin_per_sec != 0f)
            {
                _sprite_transform.eulerAngles = new Vector3(0f, 0f, _sprite_transform.eulerAngles.z + _spin_per_sec * Time.deltaTime);
            }

            // stopped by the ground for a few steps in a row: it has landed
            _still_frames = (_rb.velocity.sqrMagnitude < 0.01f) ? _still_frames + 1 : 0;
            // sqrMagnitude under 0.01 means a speed under 0.1 units per second, so a carcass that
            // is only slowing at the top of an arc resets the count on the next faster step.
            if (_still_frames >= 4)
            {
                _Rest();
            }
        }

        if (_time_left < CARCASS_FADE_TIME)
        {
            if (_time_left <= 0f)
            {
                GL.C_DisownStickies(_sprite_transform);
                gameObject.Recycle();
                return;
            }
            // Alpha follows the remaining time directly: with 0.4 s left the sprite is at 40%
            // opacity, keeping its tint's colour.
            _sprite.color = new Color(_sprite.color.r, _sprite.color.g, _sprite.color.b, _time_left / CARCASS_FADE_TIME);
        }
    }

    void _Rest()
    {
        _rested = true;
        gameObject.layer = GL.num_layer_DEADRESTED;
        _rb.velocity = Vector2.zero;
        _rb.isKinematic = true;

        // This only ever shortens the timer. Landing 1.5 s after spawning leaves 6.5 s, which
        // drops to 3 s (2 s resting, 1 s fading). Landing with 1.5 s left keeps 1.5 s.
        if (_time_left > CARCASS_REST_TIME + CARCASS_FADE_TIME)
        {
            _time_left = CARCASS_REST_TIME + CARCASS_FADE_TIME;
        }

        // what the remains leave behind once they settle
        if (_loot_name != null)
        {
            // _rested blocks any second call to _Rest, so loot drops at most once, where the
            // remains stopped.
            PT2.item_gen.DropLoot(_transform.position, _loot_name);
        }
    }
}
