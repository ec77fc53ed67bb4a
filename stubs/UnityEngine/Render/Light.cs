// Stand-in for UnityEngine.Light and RenderSettings (Unity engine): nothing is drawn, the state is kept.
namespace UnityEngine
{
    public sealed class Light : Behaviour
    {
        public float range { get; set; } = 10f;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public LightType type { get; set; } = LightType.Point;
        public float spotAngle { get; set; } = 30f;
        public int cullingMask { get; set; } = -1;
    }

    public sealed class RenderSettings : Object
    {
        public static Color ambientLight { get; set; } = new Color(0.212f, 0.227f, 0.259f, 1f);
    }
}
