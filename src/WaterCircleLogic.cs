/*
 * Shows a sprite on a water surface under a target collider. Assign sets its colour, sorting and
 * size variant from the target's width, then starts a wobble. Each FixedUpdate keeps it at the
 * target's x on the water top. It shrinks while the target is fully submerged, grows back when the
 * target resurfaces, and exits when the target deactivates or leaves the water's span. _Exit
 * shrinks and then recycles it, and keeps the shared per-collider count in
 * WaterLogic.colliders_with_circles in step.
 */
using System.Collections.Generic;
using UnityEngine;

public class WaterCircleLogic : MonoBehaviour
{
	/// <summary>
	/// Serves both as the tolerance margin for leaving the water and as the duration of the shrink
	/// tweens.
	/// </summary>
	const float SKIN_WIDTH = 0.1f;

	Transform _transform;
	SpriteRenderer _sprite;
	Animator _anim;

	Collider2D _target;
	Collider2D _waters_collider;
	Bounds _waters_bounds;
	float _waters_surface_y;
	bool _water_can_move;

	bool _exiting;
	bool _hiding;

	void Awake()
	{
		_transform = transform;
		_sprite = GetComponent<SpriteRenderer>();
		_anim = GetComponent<Animator>();
	}

	public void Assign(Collider2D target, BoxCollider2D waters_collider, Color color, string sort_layer_name,
											int sort_number, bool water_can_move=false)
	{
		_exiting = false;
		_hiding = false;

		_target = target;
		_waters_collider = waters_collider;
		_waters_bounds = waters_collider.bounds;
		_waters_surface_y = _waters_bounds.max.y;
		_water_can_move = water_can_move;

		_sprite.color = color;
		_sprite.sortingLayerName = sort_layer_name;
		_sprite.sortingOrder = sort_number;

		float target_width = target.bounds.size.x;
		// Targets wider than 3 units are recycled; widths above 1.5 up to 3 use animation 1, and
		// narrower ones use 0.
		if(target_width > 3f)
		{
			gameObject.Recycle();
		}
		else if(target_width > 1.5f)
		{
			_anim.SetInteger(GL.anim, 1);
		}
		else
		{
			_anim.SetInteger(GL.anim, 0);
		}

		_transform.localScale = Vector3.one;
		PT2.juicer.J_ScaleSineWobbleAdvanced(_transform, Vector3.one, 0.5f, 0.4f,
								2, 1, true, LeanTweenType.linear);
	}

	void _Exit()
	{
		_exiting = true;
		LeanTween.cancel(gameObject);
		LeanTween.scale(gameObject, Vector3.zero, SKIN_WIDTH)
			.setOnComplete(_CleanUp);

		if(WaterLogic.colliders_with_circles.ContainsKey(_target))
		{
			// A count of one or less removes the entry, so no zero or negative counts are left
			// behind.
			if(WaterLogic.colliders_with_circles[_target] <= 1)
			{
				WaterLogic.colliders_with_circles.Remove(_target);
			}
			else
			{
				WaterLogic.colliders_with_circles[_target]--;
			}
		}
	}

	void _CleanUp()
	{
		gameObject.Recycle();
	}

	void FixedUpdate()
	{
		// Once exiting, later ticks are ignored, so _Exit cannot run twice and decrement the count
		// twice.
		if(_exiting) return;

		if(_water_can_move)
		{
			// Still water keeps the bounds cached at Assign; moving water rereads them every tick.
			_waters_bounds = _waters_collider.bounds;
			_waters_surface_y = _waters_bounds.max.y;
		}

		if(!_target.gameObject.activeInHierarchy)
		{
			_Exit();
			return;
		}

		Bounds target_bounds = _target.bounds;

		// With a surface at 5, a target bottom at 5.2 exits but one at 5.05 stays; the same 0.1
		// slack applies at either side of the water.
		if ((target_bounds.min.y > (_waters_surface_y + SKIN_WIDTH)) ||
				(target_bounds.min.x > (_waters_bounds.max.x + SKIN_WIDTH)) ||
				(target_bounds.max.x < (_waters_bounds.min.x - SKIN_WIDTH)) )
		{
			_Exit();
		}
		else if(target_bounds.max.y < _waters_surface_y)
		{
			if(!_hiding)
			{
				LeanTween.cancel(gameObject);
				LeanTween.scale(gameObject, Vector3.zero, SKIN_WIDTH);

				_hiding = true;
			}
		}
		else
		{
			_transform.position = new Vector3(_target.transform.position.x, _waters_surface_y, 0f);

			if(_hiding)
			{
				LeanTween.cancel(gameObject);
				LeanTween.scale(gameObject, Vector3.one, 0.25f);

				_hiding = false;
			}
		}
	}


}
