// Stand-in for UnityEngine.LayerMask (Unity engine), for running the game's scripts headless.
namespace UnityEngine
{
    public struct LayerMask
    {
        // Unity's built-in layers keep their numbers; the game's own layers get fixed numbers from 8 up.
        static readonly string[] _names = {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "Ground", "OneWayPlatform", "Player", "Enemy", "Liftable", "Interactive", "Hurtbox", "Hitbox",
            "Pickup", "NPC", "Loot", "Dead", "DeadRested", "AI_Zone", "SeparateGui", "LitObject",
            "Ladder", "Interacter", "", "", "", "", "", "" };

        int m_Mask;

        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            return System.Array.IndexOf(_names, layerName);
        }

        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? _names[layer] : "";

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
            return mask;
        }
    }
}
