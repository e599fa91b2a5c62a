// The start, doing Unity's part: player folders and language from the settings, the build's scene list and the
// boot scene (one GameObject holding GameLoader), then the frame loop in real time until Application.Quit or
// --seconds N. Options: --seconds N, --data PATH (persistent folder), --language NAME (a SystemLanguage).
// The SG stand-ins: the Android SDK answers the game's Java calls; the game servers listen on 127.0.0.1 at port
// SG_SERVER_PORT (default: a free one) and the WWW host map sends the game's server hosts there (unless
// UNITY_WWW_HOST_MAP already sends them elsewhere).
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using SGSdk;
using SGServer;

static class Program
{
    /// <summary>The build settings' scene list: 0 the boot scene, 1 the intro, then the scenes the code loads.</summary>
    public static readonly string[] Scenes = { "Boot", "Intro", "MiffysDay", "Dreaming", "ActivityBaking", "PaintingActivity", "FreemiumUnlock" };

    static int Main(string[] args)
    {
        float seconds = float.PositiveInfinity;
        string data = System.Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH") ?? Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "Miffy");
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--seconds": seconds = float.Parse(args[i + 1], System.Globalization.CultureInfo.InvariantCulture); break;
                case "--data": data = args[i + 1]; break;
                case "--language": Application.systemLanguage = Enum.Parse<SystemLanguage>(args[i + 1]); break;
                default: Console.Error.WriteLine("usage: Player [--seconds N] [--data PATH] [--language NAME]"); return 2;
            }
        }

        Engine.Reset(data);
        new AndroidSdk().Install();
        int.TryParse(System.Environment.GetEnvironmentVariable("SG_SERVER_PORT"), out int port);
        var server = new GameServer(port);
        foreach (string host in GameServer.Hosts)
        {
            WWW.HostMap.TryAdd(host, server.Address);
        }
        SceneManager.SetBuildScenes(Scenes);
        SceneManager.RegisterSceneBuilder(Scenes[0], () => new GameObject("GameLoader").AddComponent<GameLoader>());
        SceneManager.LoadScene(0);

        var clock = Stopwatch.StartNew();
        double last = 0;
        while (!Engine.QuitRequested && clock.Elapsed.TotalSeconds < seconds)
        {
            double now = clock.Elapsed.TotalSeconds;
            Engine.Step((float)(now - last));
            last = now;
            Thread.Sleep(15);
        }
        Application.Quit();
        server.Dispose();
        Console.WriteLine("Player: quit after " + Time.frameCount + " frames; PlayerPrefs in " + PlayerPrefs.FilePath);
        return 0;
    }
}
