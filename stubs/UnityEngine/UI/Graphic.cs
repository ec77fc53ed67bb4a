// Stand-in for UnityEngine.UI.Graphic, MaskableGraphic and Image (Unity UI): nothing is drawn, the state is kept.
namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;

        // As Unity's, the CanvasRenderer of the graphic's GameObject (added when missing).
        public CanvasRenderer canvasRenderer
        {
            get
            {
                CanvasRenderer r = GetComponent<CanvasRenderer>();
                if (r == null) r = gameObject.AddComponent<CanvasRenderer>();
                return r;
            }
        }
    }

    public class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public float fillAmount { get; set; } = 1f;
    }
}
