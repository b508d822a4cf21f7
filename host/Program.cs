using UnityEngine;

/// <summary>
/// The start: registers the scenes, loads scene 0 and runs the game on typed lines from standard input
/// until it quits or the input ends.
/// </summary>
public static class Program
{
    public static void Main()
    {
        Game.Register();
        Engine.Start();
        Engine.RunRealtime(System.Console.In);
    }
}
