// The start, standing in for the Unity player: it loads the scenes through the engine stand-in,
// runs the frame loop at a fixed step and turns typed commands into the player's taps and clicks.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class Game
{
    /// <summary>
    /// Every frame lasts exactly this long, unlike the Unity player, whose frame time follows the
    /// real clock.
    /// </summary>
    public const float Step = 1 / 30f;
    private static readonly string[] Shown = { "Region", "Coin", "Hour", "Question", "General" };

    public Game(Options options)
    {
        PlayerPrefs.Open(options.Prefs);
        Host.SceneBuilder = i => Scenes.Build(i, options);
        Host.LoadScene(0);
        Host.Frame(Step);
    }

    public static int Main(string[] args)
    {
        Game game;
        try
        {
            game = new Game(Options.Parse(args));
        }
        catch (ArgumentException e)
        {
            Console.Error.WriteLine(e.Message);
            Console.Error.WriteLine("usage: Player [--wip] [--demo N] [--oug] [--prefs FILE]");
            return 2;
        }
        for (string line; !Host.Quitting && (line = Console.ReadLine()) != null;)
        {
            if (Console.IsInputRedirected)
                Console.WriteLine("> " + line);
            if (!game.Do(line))
                break;
        }
        return 0;
    }

    // Runs one typed command; false once the player quits.
    public bool Do(string line)
    {
        string[] words = line.Trim().Split(' ', 2);
        string rest = words.Length > 1 ? words[1].Trim() : "";
        switch (words[0])
        {
            case "press":
                Press(rest);
                break;
            case "set":
                int cut = rest.LastIndexOf(' ');
                if (cut < 0)
                    return Say("set NAME VALUE");
                Set(rest.Substring(0, cut), rest.Substring(cut + 1));
                break;
            case "tap":
                GameObject o = Find(rest);
                if (o == null)
                    return true;
                Host.Tap(Camera.main.WorldToScreenPoint(o.transform.position));
                Frame();
                break;
            case "key":
                if (!Enum.TryParse(rest, out KeyCode key))
                    return Say("no key " + rest);
                Host.Key(key);
                break;
            case "wait":
                if (!float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds))
                    return Say("wait SECONDS");
                Wait(seconds);
                return !Host.Quitting;
            case "show":
                Show();
                return true;
            case "quit":
                return false;
            case "":
                return true;
            default:
                return Say("commands: press NAME, set NAME VALUE, tap NAME, key NAME, wait SECONDS, show, quit");
        }
        Frame();
        return !Host.Quitting;
    }

    // A frame that loads a scene is followed by the new scene's first frame, so it is on the screen.
    private static void Frame()
    {
        int scene = Host.Scene;
        Host.Frame(Step);
        if (Host.Scene != scene)
            Host.Frame(Step);
    }

    public void Wait(float seconds)
    {
        for (int i = 0; i < Math.Ceiling(seconds / Step - 0.001) && !Host.Quitting; i++)
            Host.Frame(Step);
    }

    private static bool Say(string text)
    {
        Host.Log(text);
        return true;
    }

    private static GameObject Find(string name)
    {
        GameObject o = Host.Objects.FirstOrDefault(g => g.name == name);
        if (o == null)
            Say("nothing named " + name + " on the screen");
        return o;
    }

    // A label presses the button or toggle it sits on.
    private static void Press(string name)
    {
        for (Transform t = Find(name)?.transform; t != null; t = t.parent)
        {
            if (t.GetComponent<Button>() != null)
            {
                t.GetComponent<Button>().onClick.Invoke();
                return;
            }
            if (t.GetComponent<Toggle>() != null)
            {
                t.GetComponent<Toggle>().isOn = !t.GetComponent<Toggle>().isOn;
                return;
            }
        }
    }

    private static void Set(string name, string value)
    {
        GameObject o = Find(name);
        if (o?.GetComponent<Slider>() != null && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float v))
            o.GetComponent<Slider>().value = v;
        else if (o?.GetComponent<InputField>() != null)
        {
            o.GetComponent<InputField>().text = value;
            o.GetComponent<InputField>().onEndEdit.Invoke(value);
        }
        else if (o != null)
            Say(name + " takes no value " + value);
    }

    // Prints the screen: texts, controls, and the map's and quiz's objects where the camera shows them.
    private static void Show()
    {
        Say("scene " + Host.Scene + (Time.timeScale == 0 ? " (paused)" : ""));
        foreach (GameObject o in Host.Objects.ToList())
        {
            if (o.GetComponent<Text>() != null)
                Say("text " + o.name + ": " + o.GetComponent<Text>().text.Replace("\n", " | "));
            if (o.GetComponent<Button>() != null)
                Say("button " + o.name + " " + o.GetComponent<Image>()?.color);
            else if (o.GetComponent<Image>() != null)
                Say("image " + o.name + " " + o.GetComponent<Image>().sprite?.name);
            if (o.GetComponent<Toggle>() != null)
                Say("toggle " + o.name + (o.GetComponent<Toggle>().isOn ? " on" : " off"));
            if (o.GetComponent<Slider>() != null)
                Say("slider " + o.name + " " + o.GetComponent<Slider>().value.ToString("0.##", CultureInfo.InvariantCulture));
            if (o.GetComponent<InputField>() != null)
                Say("field " + o.name + " \"" + o.GetComponent<InputField>().text + "\"");
            if (Shown.Contains(o.tag) && Camera.main != null)
            {
                Vector3 p = Camera.main.WorldToScreenPoint(o.transform.position);
                bool seen = p.z > 0 && p.x >= 0 && p.y >= 0 && p.x <= Camera.main.pixelWidth && p.y <= Camera.main.pixelHeight;
                Say(o.tag + " " + o.name + (seen ? string.Format(" at ({0:0}, {1:0}) ", p.x, p.y) : " off the screen ")
                    + o.GetComponent<Renderer>()?.material.color);
            }
        }
    }
}

public class Options
{
    public bool Wip, Oug;
    public int Demo;
    public string Prefs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "states-quiz", "prefs.txt");

    public static Options Parse(string[] args)
    {
        Options o = new Options();
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--wip")
                o.Wip = true;
            else if (args[i] == "--oug")
                o.Oug = true;
            else if (args[i] == "--demo" && i + 1 < args.Length && int.TryParse(args[i + 1], out o.Demo))
                i++;
            else if (args[i] == "--prefs" && i + 1 < args.Length)
                o.Prefs = args[++i];
            else
                throw new ArgumentException("unknown option " + args[i]);
        }
        return o;
    }
}
