using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Plays the example's scenes with the example's input lines.</summary>
static class Game
{
    /// <summary>The menu, as the game starts.</summary>
    public static void Menu() => Play.Start();

    /// <summary>The maze, after its first frame has run every Start.</summary>
    public static void Maze()
    {
        Play.Start();
        Host.LoadScene(1);
        Run("");
    }

    public static void Run(string line) => Play.Line(line, _ => { });

    public static string Show()
    {
        string screen = null;
        Play.Line("show", s => screen = s);
        return screen;
    }

    public static GameObject Obj(string name) => Host.Find(name);
    public static T Get<T>(string name) => Host.Find(name).GetComponent<T>();
    public static Vector3 Pos(string name) => Host.Find(name).transform.position;
    public static PlayerHealth Health => Get<PlayerHealth>("Player");

    /// <summary>Runs the line and returns what the game logged meanwhile.</summary>
    public static string Log(string line)
    {
        var old = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try { Run(line); }
        finally { Console.SetOut(old); }
        return log.ToString();
    }

    /// <summary>Runs frames until the condition holds, at most max frames.</summary>
    public static bool Until(Func<bool> condition, int max = 1200)
    {
        for (int i = 0; i < max; i++)
        {
            if (condition()) return true;
            Run("");
        }
        return condition();
    }

    /// <summary>Walks with the keys until the condition holds.</summary>
    public static bool WalkUntil(string keys, Func<bool> condition, int max = 600)
    {
        for (int i = 0; i < max; i++)
        {
            if (condition()) return true;
            Run(keys);
        }
        return condition();
    }
}
