// Stand-in for the enums of the Unity engine (KeyCode, LightType, FilterMode, AudioRolloffMode, TextureFormat,
// Rendering.ShadowCastingMode, Rendering.ReflectionProbeUsage), for running the game's scripts headless. Unity's numbers.
namespace UnityEngine
{
    /// <summary>
    /// Only a subset of Unity's key codes is named here, each at Unity's value.
    /// </summary>
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad2 = 258, Keypad4 = 260, Keypad6 = 262, Keypad8 = 264,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        Mouse0 = 323, Mouse1, Mouse2,
        JoystickButton0 = 330,
        // the game's ControlAdapter reads these as (KeyCode)350..357
        Joystick1Button0 = 350, Joystick1Button1, Joystick1Button2, Joystick1Button3,
        Joystick1Button4, Joystick1Button5, Joystick1Button6, Joystick1Button7,
    }

    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }

    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, BGRA32 = 14 }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }

    public enum ReflectionProbeUsage { Off = 0, BlendProbes = 1, BlendProbesAndSkybox = 2, Simple = 3 }
}
