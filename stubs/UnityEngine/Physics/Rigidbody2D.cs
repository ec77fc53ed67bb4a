// Stand-in for UnityEngine.Rigidbody2D, PhysicsMaterial2D, Joint2D, AnchoredJoint2D and DistanceJoint2D (Unity engine), for running the game's scripts headless.
using System;

namespace UnityEngine
{
    // Moved by Physics2D.EngineStep: dynamic bodies by gravity, drag and velocity; kinematic ones only by MovePosition/position.
    public sealed class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public bool isKinematic { get; set; }
        public float gravityScale { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public float angularVelocity { get; set; }   // degrees per second
        public float mass { get; set; } = 1f;
        public bool fixedAngle { get; set; }
        public Vector2 position { get { return transform.position; } }

        [NonSerialized] internal bool _moving;
        [NonSerialized] internal Vector2 _move_to;
        [NonSerialized] internal float _torque;

        public void MovePosition(Vector2 position) { _moving = true; _move_to = position; }
        public void AddTorque(float torque) { _torque += torque; }
    }

    public sealed class PhysicsMaterial2D : Object { }

    public class Joint2D : Behaviour { }

    public class AnchoredJoint2D : Joint2D
    {
        public Vector2 connectedAnchor { get; set; }   // world point (the game's joints have no connected body)
    }

    public sealed class DistanceJoint2D : AnchoredJoint2D
    {
        public float distance { get; set; } = 1f;
        public bool maxDistanceOnly { get; set; }
    }
}
