// The host program: does the Unity player's part. It builds the named scene in code, runs it for
// the given simulated seconds at 50 frames a second and feeds the input file's actions.
//   dotnet run --project example -- <scene> [--seconds N] [--input FILE] [--trace]
using System;
using System.Globalization;
using System.IO;

public static class Program
{
    public static int Main(string[] args)
    {
        string scene = null, inputFile = null;
        float seconds = 60;
        bool trace = false;
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--seconds": seconds = float.Parse(args[++i], CultureInfo.InvariantCulture); break;
                case "--input": inputFile = args[++i]; break;
                case "--trace": trace = true; break;
                default: scene = args[i]; break;
            }
        }
        Scenes.RegisterAll();
        if (scene == null || !UnityEngine.Host.HasScene(scene))
        {
            Console.Error.WriteLine("usage: <scene> [--seconds N] [--input FILE] [--trace]; scenes: " + string.Join(", ", Scenes.Names));
            return 2;
        }
        var actions = inputFile == null ? new InputAction[0] : InputAction.Parse(File.ReadAllText(inputFile));
        Runner.Run(scene, seconds, actions, trace);
        return 0;
    }
}
