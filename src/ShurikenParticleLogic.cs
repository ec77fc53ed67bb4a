/*
 * Puts a particle system on the foreground-effects sort layer at order 2 on wake, and recycles its
 * object in Update as soon as the system stops being alive.
 */
using UnityEngine;
using UnityEngine.Events;

public class ShurikenParticleLogic : MonoBehaviour
{
	ParticleSystem _p_system;
	Renderer _p_renderer;

	void Awake()
	{
		_p_system = GetComponent<ParticleSystem>();
		_p_renderer = GetComponent<Renderer>();
		_p_renderer.sortingLayerID = GL.sort_layer_fg_effects;
		_p_renderer.sortingOrder = 2;
	}

	public void SetSortLayer(int sort_layer=7, int sort_order=2)
	{
		_p_renderer.sortingLayerID = GL.sort_layer_fg_effects;
		_p_renderer.sortingOrder = 2;
	}

	void Update()
	{
		if(!_p_system.IsAlive())
		{
			gameObject.Recycle();
		}
	}
}
