/*
 * Moves its Rigidbody2D right by vx units per second each frame, and destroys its own GameObject
 * on the first trigger it enters after logging its name.
 */
using UnityEngine;

public class TestScript : MonoBehaviour
{
    //comp refs
    private Animator _animator;
    private SpriteRenderer _sprite;
    private Rigidbody2D _rb;


    private int _wait_frames = 0;

    public string name;
    public float vx = 2;

    void Start()
    {
        this._animator = this.GetComponent<Animator>();
        this._sprite = this.GetComponent<SpriteRenderer>();
        this._rb = this.GetComponent<Rigidbody2D>();
    }


    // Update is called once per frame
    void Update()
    {
        this._wait_frames++;
        // MovePosition is given a per-frame step scaled by deltaTime. For example, a vx of 2 at
        // 0.5 s per frame moves 1 unit.
        this._rb.MovePosition(this._rb.position + new Vector2(this.vx * Time.deltaTime, 0));
    }

    public void OnTriggerEnter2D(Collider2D other)
    {
       print("I've collided!" + name );
        Destroy(this.gameObject);
    }
}
