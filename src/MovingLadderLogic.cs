/*
 * Moves a ladder at a fixed velocity that reverses periodically, carrying one attached transform
 * by the same offset.
 */
using UnityEngine;

public class MovingLadderLogic : MonoBehaviour {
    public float vx = 4f;
    public float vy;
	
	private int wait_frames;
	
	// attached entity
	private Transform _attached_entity;
	
    void Start() {
        
    }
    public void AttachToLadder(Transform attaching_entity) {
        _attached_entity = attaching_entity;
    }
    public void DetachFromLadder(Transform detaching_entity) {
        _attached_entity = null;
    }
	
    /// <summary>
    /// Velocity flips every 101 steps. Both Translate calls use the default local space, so a
    /// rotated object moves along its own axes.
    /// </summary>
    void FixedUpdate() {
        wait_frames++;
        if (wait_frames > 100) {
            wait_frames = 0;
			vx = -vx;
			vy = -vy;
        }
		transform.Translate(new Vector3(vx * Time.deltaTime, vy * Time.deltaTime, 0));
		if (_attached_entity != null) {
			_attached_entity.Translate(new Vector3(vx * Time.deltaTime, vy * Time.deltaTime, 0));
		}
    }
}
