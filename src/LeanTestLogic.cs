/*
 * Test helper: on each damage alert it flips between two tween targets on its GameObject, using
 * whichever LeanTween kinds are switched on in the inspector, and pushes its Rigidbody2D away from
 * the hit point.
 */
using UnityEngine;



////////////////
// Use of the Lean API to tween (move, scale, rotate, or color) a GameObject.
////
public class LeanTestLogic : MonoBehaviour {


//------------
// Inspector public properties
//
	public bool orientation;

	public Color color1, color2;
	
	public int repeat=1;

	public float to_value=1f, from_value=1f;

	public float time_value=1f;

	public LeanTweenType lean_tween_type;

	/// <summary>
	/// Several kinds can be enabled together, and each one starts its own tween.
	/// </summary>
	public bool SCALE_LEANTWEEN,ALPHA_LEANTWEEN,COLOR_LEANTWEEN,MOVE_LEANTWEEN,ROTATE_LEANTWEEN,ROTATEAROUND_LEANTWEEN,ROTATEZ_LEANTWEEN;
	public bool SET_LOOP_PINGPONG,SET_LOOP_CLAMP,SET_LOOP_ONCE;


//------------
// Private methods
//
	// Do the lean tween actions.
	private void _DoLeanTweenEffects(){
		// toggle orientation
		orientation = ! orientation;
		// Holds only the tween from the last enabled kind, in the order scale, alpha, color, move,
		// rotate, rotateAround, rotateZ; the repeat and loop settings below apply to that one
		// tween.
		LTDescr leanTween=null;

		// Only the scale branch cancels tweens already running on the object.
		if(SCALE_LEANTWEEN){
			// Cancel any current actions on this gameObject.
		    LeanTween.cancel(this.gameObject);

			if (orientation){
				leanTween = LeanTween.scale (this.gameObject, new Vector3(to_value,to_value,to_value), time_value).setEase (lean_tween_type);
			} else {
				leanTween = LeanTween.scale (this.gameObject, new Vector3(from_value,from_value,from_value), time_value).setEase (lean_tween_type);
			}
		}

		if(ALPHA_LEANTWEEN){
			if (orientation){
				leanTween = LeanTween.alpha (this.gameObject,to_value, time_value).setEase (lean_tween_type);
			} else {
				leanTween = LeanTween.alpha (this.gameObject, from_value, time_value).setEase (lean_tween_type);
			}
		}

		if(COLOR_LEANTWEEN){
			if (orientation){
				leanTween = LeanTween.color (this.gameObject, color1, time_value).setEase (lean_tween_type);
			} else {
				leanTween = LeanTween.color (this.gameObject, color2, time_value).setEase (lean_tween_type);
			}
		}

		if(MOVE_LEANTWEEN){
			// Moves 2 units right and 2 up from the current position, so repeated alerts keep
			// drifting the object.
			leanTween = LeanTween.move(this.gameObject, new Vector2(this.transform.position.x, this.transform.position.y) +new Vector2(2f,2f), time_value).setEase (lean_tween_type);
		}

		if(ROTATE_LEANTWEEN){
			leanTween = LeanTween.rotate(this.gameObject, this.transform.eulerAngles+new Vector3(0f,0f,180f), time_value).setEase (lean_tween_type);
		}

		if(ROTATEAROUND_LEANTWEEN){
			leanTween = LeanTween.rotateAround(this.gameObject, Vector3.back, 90f, time_value).setEase (lean_tween_type);
		}

		if(ROTATEZ_LEANTWEEN){
			leanTween = LeanTween.rotateZ(this.gameObject, 90f, time_value).setEase (lean_tween_type);
		}

		if(leanTween!=null){
			// Repeat is applied first, then the loop settings in the order ping-pong, clamp, once.
			leanTween.setRepeat(repeat);
			if(SET_LOOP_PINGPONG){
				leanTween.setLoopPingPong();
			}
			if(SET_LOOP_CLAMP){
				leanTween.setLoopClamp();
			}
			if(SET_LOOP_ONCE){
				leanTween.setLoopOnce();
			}
		}
	}




//------------
// Public methods
//

	public void ReceiveDamageAlert_DEPREC(bool still_alive, Vector2 suggested_knockback, Vector2 hitbox_center){
		print ("I, a box, was damaged!"+orientation);

		this._DoLeanTweenEffects();

		// Knockback strength is the plain sum of the components, so (3, -1) gives 2; a negative
		// sum pushes toward the hit center instead of away.
		float knockback_val=suggested_knockback.x+suggested_knockback.y;

		Vector2 pos_diff= new Vector2 (this.transform.position.x-hitbox_center.x, this.transform.position.y-hitbox_center.y);

		// The direction is the offset from the hit center to this object, passed through
		// GL.M_Vector2MakeSum1.
		this.GetComponent<Rigidbody2D>().velocity = knockback_val * GL.M_Vector2MakeSum1(pos_diff);
	}

}
