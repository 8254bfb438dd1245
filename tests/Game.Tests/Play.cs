using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Plays the game through the start as a player would, on prefs of its own.
public abstract class Play : IDisposable
{
    protected readonly List<string> log = new List<string>();
    private readonly string prefs = Path.GetTempFileName();
    protected Game game;

    protected Play()
    {
        File.Delete(prefs);
        PlayerPrefs.Open(prefs);
        Host.Log = log.Add;
        Host.Quitting = false;
        Time.timeScale = 1;
        UnityEngine.Random.InitState(7);
    }

    public void Dispose()
    {
        File.Delete(prefs);
        Assert.DoesNotContain(log, l => l.StartsWith("[exception]"));
    }

    protected void Start(params string[] args)
    {
        Options o = Options.Parse(args);
        o.Prefs = prefs;
        game = new Game(o);
    }

    protected void Do(params string[] commands)
    {
        foreach (string c in commands)
            game.Do(c);
    }

    protected static void Set(params (string key, int value)[] keys)
    {
        foreach ((string key, int value) in keys)
            PlayerPrefs.SetInt(key, value);
    }

    // Scores of the first n states at their max, so the next groups unlock.
    protected static void Finished(int n)
    {
        for (int i = 0; i < n; i++)
            PlayerPrefs.SetInt("EN" + i, 10 + 2 * (i / 5));
    }

    protected static GameObject Find(string name) { return GameObject.Find(name); }
    protected static string Text(string name) { return Find(name).GetComponent<Text>().text; }
    protected static Color Colour(string name) { return (Find(name).GetComponent<Renderer>()?.material ?? new Material(null)).color; }
    protected static Color Image(string name) { return Find(name).GetComponent<Image>().color; }
    protected static string Item(string tag) { return Host.Objects.FirstOrDefault(o => o.CompareTag(tag))?.name; }
    protected static MapController Map { get { return Find("mapController").GetComponent<MapController>(); } }
    protected bool Saw(string start) { return log.Any(l => l.StartsWith(start)); }

    // The map with no tutorials, a state selected and only the given items placed.
    protected void Select(string state, float quiz = 0, float coin = 0, float hour = 0, float bonus = 0)
    {
        Set(("TutStop", 1));
        Start();
        Do("press startButt", "tap " + state);
        Map.qFrq = quiz;
        Map.coinFrq = coin;
        Map.hourFrq = hour;
        Map.gFrq = bonus;
    }

    // Waits, a tenth of a second at a time, until an item with the tag is on the map.
    protected string WaitFor(string tag)
    {
        for (int i = 0; i < 100 && Item(tag) == null; i++)
            game.Wait(0.1f);
        return Item(tag);
    }

    // The quiz for a state (null for a bonus quiz), as the map opens it, until its answers show.
    protected void Quiz(string state, int coins = 0, int hours = 0)
    {
        Set(("Refbonus", state == null ? 1 : 0), ("Coins", coins), ("Hours", hours), ("TutStop", 1));
        PlayerPrefs.SetString("Refname", state ?? "Delaware");
        Start();
        Host.LoadScene(2);
        game.Wait(2.5f);
    }

    // The slot of the shown question's right answer, by Lang/Questions-EN.
    protected static string Right()
    {
        string[] q = (Resources.Load("Lang/Questions-EN") as TextAsset).text.Split('\n').Select(l => l.Split(';'))
            .First(f => f[1].Split(']').Last() == Text("question"));
        return new[] { "v1", "v2", "v3" }.First(v => Text("var" + v[1]) == q[2]);
    }
}
