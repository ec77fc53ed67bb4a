// Stand-in for UnityEngine.CanvasGroup and CanvasRenderer (Unity UI): nothing is drawn, the alpha is kept.
namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }

    public sealed class CanvasRenderer : Component
    {
        float _alpha = 1f;

        public void SetAlpha(float alpha) { _alpha = alpha; }
        public float GetAlpha() { return _alpha; }
    }
}
