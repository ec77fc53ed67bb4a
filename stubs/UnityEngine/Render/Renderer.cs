// Stand-in for UnityEngine.Renderer, SpriteRenderer and MeshRenderer (Unity engine): nothing is drawn, the state is kept.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        // The project's sorting layers (names and ids as GL hard-codes them).
        static readonly Dictionary<string, int> _layers = new Dictionary<string, int>
        {
            { "Default", 0 }, { "back_parallax", 1379406655 }, { "bg_tiles", -1815171269 }, { "game_objects", 916650405 },
            { "fg_tiles", 429377345 }, { "fg_effects", 2110684477 }, { "front_parallax", 1791472923 },
            { "ui_elements", 707773119 }, { "text", 139553221 },
        };

        public bool enabled { get; set; } = true;
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }
        public Material material { get; set; }
        /// <summary>
        /// One field backs both here; Unity's material getter gives the renderer its own copy of
        /// the shared material.
        /// </summary>
        public Material sharedMaterial { get { return material; } set { material = value; } }
        public ShadowCastingMode shadowCastingMode { get; set; }
        public bool receiveShadows { get; set; } = true;
        public bool useLightProbes { get; set; } = true;
        public ReflectionProbeUsage reflectionProbeUsage { get; set; }

        public string sortingLayerName
        {
            get { foreach (KeyValuePair<string, int> l in _layers) if (l.Value == sortingLayerID) return l.Key; return "Default"; }
            set { int id; sortingLayerID = _layers.TryGetValue(value ?? "", out id) ? id : 0; }
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
        public Sprite sprite { get; set; }
    }

    public class MeshRenderer : Renderer
    {
    }
}
