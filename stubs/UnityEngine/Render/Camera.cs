// Stand-in for UnityEngine.Camera (Unity engine): orthographic, around its transform's position, on the fixed Screen size.
namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            // Ignores the camera's rotation, unlike Unity.
            float pixels_per_unit = Screen.height / (2f * orthographicSize);
            return new Vector3((position.x - c.x) * pixels_per_unit + Screen.width * 0.5f,
                               (position.y - c.y) * pixels_per_unit + Screen.height * 0.5f, position.z - c.z);
        }
    }
}
