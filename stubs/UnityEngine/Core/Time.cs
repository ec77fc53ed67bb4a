// Stand-in for UnityEngine.Time and UnityEngine.Input (Unity engine), for running the game's scripts headless.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.025f;
        public static float unscaledDeltaTime { get; internal set; }
    }

    public class Input
    {
        internal static HashSet<KeyCode> held = new HashSet<KeyCode>(), now = new HashSet<KeyCode>(), before = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static bool GetKey(KeyCode key) { return now.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return now.Contains(key) && !before.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return !now.Contains(key) && before.Contains(key); }
        public static float GetAxis(string axisName) { return axes.TryGetValue(axisName, out float v) ? v : 0f; }

        // Unity's default keyboard axes: arrow keys, sensitivity 3, gravity 3, snap.
        internal static void BeginFrame()
        {
            before = now;
            now = new HashSet<KeyCode>(held);
            Axis("Horizontal", KeyCode.LeftArrow, KeyCode.RightArrow);
            Axis("Vertical", KeyCode.DownArrow, KeyCode.UpArrow);
            // the project's D-pad axes (digital: -1/0/1 at once), on the same arrow keys
            axes["dpad_LR"] = (now.Contains(KeyCode.RightArrow) ? 1 : 0) - (now.Contains(KeyCode.LeftArrow) ? 1 : 0);
            axes["dpad_UD"] = (now.Contains(KeyCode.UpArrow) ? 1 : 0) - (now.Contains(KeyCode.DownArrow) ? 1 : 0);
            // the project's tool stick (the right stick) on the keypad; its up is negative, as a joystick's Y axis
            // reads and as the tool wheel's slots are laid out (slot 2 on top)
            Axis("ToolAxisLR", KeyCode.Keypad4, KeyCode.Keypad6);
            Axis("ToolAxisUD", KeyCode.Keypad8, KeyCode.Keypad2);
        }
        static void Axis(string name, KeyCode negative, KeyCode positive)
        {
            float target = (now.Contains(positive) ? 1 : 0) - (now.Contains(negative) ? 1 : 0);
            float v = GetAxis(name), step = 3f * Time.unscaledDeltaTime;
            if (target != 0 && v * target < 0) v = 0;
            v = target == 0 ? Mathf.MoveTowards(v, 0, step) : Mathf.MoveTowards(v, target, step);
            axes[name] = v;
        }
    }
}
