/* Description: Pt2 doesn't use multiple tile map layers for parallax.
 * Description: Instead, it will dynamically control each compound tile map's sorting layer # to exist in front of a parallax layer.
 *
 * Note: There isn't a main thread attached to this class.
 */

using UnityEngine;

public class TileLayerManager
{
	private Transform _tile_layer_transform;
	private MeshRenderer[] _chunk_renderers = new MeshRenderer[16];		// max 16 chunks on a layer.
	private int _chunk_count;				// also the Count of _chunk_renderers

	private int _sort_layer;				// the global, unity provided 'Sorting Layer' property (settable only in play mode)
	private int _sort_number;				// the sub-ordering in the 'Sorting Layer'
	private bool _top_tile_layer;			// tiles_0 -> top layer changes sortLayer to 0 (y-sort creation) and sortNumber to -1 (ignores y-sorting)

	/// <summary>
	/// Tile layer chunks are collected internally from the children of the given transform.
	/// </summary>

	public TileLayerManager(Transform tile_layer_transform, bool top_tile_layer=false)
	{
		_tile_layer_transform = tile_layer_transform;
		_top_tile_layer = top_tile_layer;
	}



	/// <summary>
	/// Stores the sort layer and number; they are applied by CommitSortLayerAndNumber.
	/// </summary>
	public void SetSortLayerAndNumber(int sort_layer, int sort_number)
	{
		_sort_layer = sort_layer;
		_sort_number = sort_number;
	}



	/// <summary>
	/// Pushes the stored sort layer and number onto every chunk renderer, re-gathering the
	/// renderers first when the child count has changed.
	/// </summary>
	public void CommitSortLayerAndNumber()
	{
		// The top layer is always refreshed
		if ((_tile_layer_transform.childCount != _chunk_count) || _top_tile_layer)
		{
			// Renderers are stored in child order, and the array holds 16 entries.
			int i = 0;
			foreach (Transform chunk in _tile_layer_transform)
			{
				MeshRenderer chunk_mesh_renderer = chunk.GetComponent<MeshRenderer>();
				_chunk_renderers[i] = chunk_mesh_renderer;				

				// The top layer uses its own material
				if (_top_tile_layer)
				{
					_chunk_renderers[i].material = PT2.light_eng.top_tile_layer;
				}
				++i;

				// Disable shadows and probes on the chunk
				if (chunk_mesh_renderer.shadowCastingMode != UnityEngine.Rendering.ShadowCastingMode.Off)
				{
					chunk_mesh_renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
					chunk_mesh_renderer.receiveShadows = false;
					chunk_mesh_renderer.useLightProbes = false;
					chunk_mesh_renderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
				}
			}

			// Set/Update the count
			_chunk_count = _tile_layer_transform.childCount;
		}

		// Set sort layer and number for each compound tile map
		for (int i = 0; i < _chunk_count; ++i)
		{
			// Runs on every commit, so a new sort setting applies even when no chunk was
			// re-gathered.
			_chunk_renderers[i].sortingLayerID = _sort_layer;
			_chunk_renderers[i].sortingOrder = _sort_number;
		}
	}

}
