// Stand-in for UnityEngine.ParticleSystem (Unity engine): no particles are drawn, the state is kept.
namespace UnityEngine
{
    // A one-shot system: it plays when its object becomes active and stays alive for its duration (a fixed placeholder
    // of 1 s) plus the lifetime of its last particles.
    public sealed class ParticleSystem : Component
    {
        const float duration = 1f;
        float _age;
        int _last_frame;

        public float emissionRate { get; set; } = 10f;
        public float startLifetime { get; set; } = 5f;
        public float startSpeed { get; set; } = 5f;
        public float startSize { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public float gravityModifier { get; set; }
        public float playbackSpeed { get; set; } = 1f;

        public bool IsAlive() { Awaken(); return _age < duration + startLifetime; }

        // A system that missed a frame was inactive: it starts again, as Unity's plays again on activation.
        void Awaken()
        {
            if (_last_frame < Engine.FrameCount - 1) _age = 0f;
            _last_frame = Engine.FrameCount;
        }

        internal override void EngineUpdate() { Awaken(); _age += Time.deltaTime * playbackSpeed; }
    }
}
