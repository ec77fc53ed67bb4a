// Stand-in for UnityEngine.Material and Shader (Unity engine): a material keeps its shader and properties.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<string, object> _props = new Dictionary<string, object>();

        public Material(Shader shader) { this.shader = shader; }

        public Shader shader { get; set; }

        public Color color
        {
            get { object c; return _props.TryGetValue("_Color", out c) ? (Color)c : Color.white; }
            set { _props["_Color"] = value; }
        }

        /// <summary>
        /// Unity's can also be set.
        /// </summary>
        public Texture mainTexture { get { object t; _props.TryGetValue("_MainTex", out t); return t as Texture; } }

        public void SetTexture(string name, Texture value) { _props[name] = value; }
        public void SetTextureOffset(string name, Vector2 value) { _props[name + "_Offset"] = value; }
        public void SetTextureScale(string name, Vector2 value) { _props[name + "_Scale"] = value; }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();

        /// <summary>
        /// Any name yields a shader here, cached per name; Unity's returns null for an unknown one.
        /// </summary>
        public static Shader Find(string name)
        {
            Shader s;
            if (!_shaders.TryGetValue(name, out s)) { s = new Shader(); s.name = name; _shaders[name] = s; }
            return s;
        }
    }
}
