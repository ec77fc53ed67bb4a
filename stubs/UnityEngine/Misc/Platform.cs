// Stand-in for UnityEngine.Screen and Application (Unity engine), for running the game's scripts headless.
using System;
using System.IO;

namespace UnityEngine
{
    public sealed class Screen
    {
        public static int width { get { return 1280; } }
        public static int height { get { return 720; } }
    }

    public class Application
    {
        // The "Assets" folder beside the running assembly (it holds Resources/ and StreamingAssets/).
        public static string dataPath { get { return Path.Combine(AppContext.BaseDirectory, "Assets").Replace('\\', '/'); } }
    }
}
