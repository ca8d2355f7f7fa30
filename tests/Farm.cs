using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The example's farm scene, started as the start program does, with its screen lines kept.
/// </summary>
public sealed class Farm : IDisposable {
    readonly StringWriter screen = new StringWriter();
    public readonly string DataPath;

    public Farm(string dataPath = null, string twitchUrl = "http://127.0.0.1:9", int ircPort = 9) {
        DataPath = dataPath ?? Directory.CreateTempSubdirectory("farm").FullName;
        Engine.Out = screen;
        Application.persistentDataPath = DataPath;
        UnityEngine.Random.InitState(7);
        FarmScene.Build(twitchUrl, "127.0.0.1", ircPort);
        Engine.Frame();
    }

    public string Screen => screen.ToString();

    /// <summary>Types lines into the start program; returns what they printed.</summary>
    public string Type(params string[] lines) {
        var from = screen.GetStringBuilder().Length;
        foreach (var line in lines) Program.Run(line);
        return Screen.Substring(from);
    }

    public static T Get<T>(string name) => Engine.Find(name).GetComponent<T>();
    public static Vector3 At(string name) => Engine.Find(name).transform.position;

    /// <summary>Turns the fly camera, by typed mouse moves, to look at a point.</summary>
    public void AimAt(Vector3 target) {
        var camera = Engine.Find("FlyCam").transform;
        var (now, way) = (camera.forward, target - camera.position);
        float Yaw(Vector3 v) => MathF.Atan2(v.x, v.z) * Mathf.Rad2Deg;
        float Pitch(Vector3 v) => MathF.Asin(v.y / v.magnitude) * Mathf.Rad2Deg;
        Type(FormattableString.Invariant($"mouse {(Yaw(way) - Yaw(now)) / 1.8f} {(Pitch(way) - Pitch(now)) / 1.8f}"));
    }

    /// <summary>Starts play, aims at a point and clicks it, then waits.</summary>
    public string ClickAt(Vector3 target, float seconds) {
        if (!GameController.Instance.isStarted) Type("press Escape");
        AimAt(target);
        return Type("click", FormattableString.Invariant($"wait {seconds}"));
    }

    public static int FreePort() {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint) listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Dispose() => Engine.Quit();
}
