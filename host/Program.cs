// The start: does Unity's part for the game's scripts (builds the scene and prefabs, runs the frame loop, feeds input).
using System;
using System.Globalization;

public static class Program
{
    public static void Main(string[] args)
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        throw new NotImplementedException("step 10");
    }
}
