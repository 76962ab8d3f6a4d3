using System;
using System.Threading;
using ObvaNex;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Does the engine's part for one scene object holding an ObvaNexBehaviour: its fields come from
    /// the command line, then Awake, about 60 frames a second for five seconds, and the quit.
    /// </summary>
    static class Program
    {
        const int Frames = 300;

        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: example <serverUrl> <appName> [differentPlatforms: true|false] [cacheHoursInterval]");
                return 1;
            }

            GameObject gameObject = new GameObject("ObvaNex");
            ObvaNexBehaviour behaviour = gameObject.AddComponent<ObvaNexBehaviour>();
            behaviour.serverUrl = args[0];
            behaviour.appName = args[1];
            behaviour.differentPlatforms = args.Length > 2 && bool.Parse(args[2]);
            behaviour.cacheHoursInterval = args.Length > 3 ? int.Parse(args[3]) : 0;
            behaviour.debugMode = true;

            gameObject.SendMessage("Awake");
            for (int frame = 0; frame < Frames; ++frame)
            {
                gameObject.SendMessage("Update");
                behaviour.StepCoroutines();
                Thread.Sleep(16);
            }
            gameObject.SendMessage("OnApplicationQuit");
            return 0;
        }
    }
}
