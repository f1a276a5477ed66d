// The start: builds both scenes with the engine stand-in and runs the game at real-time pace,
// reading the phone's part (taps, typing, the back key, tilt, contacts) as one command a line.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Phone
{
    /// <summary>Frames run at real-time pace (the program) or as fast as they can (the tests).</summary>
    public static bool RealTime;
    static readonly Stopwatch clock = Stopwatch.StartNew();
    static double nextFrame;

    public static void Start()
    {
        Player.RegisterScene("Landing Scene", LandingScene.Create);
        Player.RegisterScene("Game Scene", GameScene.Create);
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            if (scene.name == "Landing Scene") GameObject.Find("garageCanvas").SetActive(false);
        };
        Player.LoadScene("Landing Scene");
    }

    public static void Frame()
    {
        Player.Frame();
        if (!RealTime) return;
        nextFrame += Player.Step * 1000;
        double wait = nextFrame - clock.Elapsed.TotalMilliseconds;
        if (wait > 0) Thread.Sleep((int)wait);
        else nextFrame = clock.Elapsed.TotalMilliseconds;
    }

    /// <summary>Runs one command, then a frame; gives what it prints.</summary>
    public static string Do(string line)
    {
        string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return "";
        string verb = words[0], arg = words.Length > 1 ? words[1] : "", rest = words.Length > 2 ? words[2] : "";
        switch (verb)
        {
            case "back":
                Player.PressKey(KeyCode.Escape);
                break;
            case "tilt":
                Player.Acceleration = new Vector3(float.Parse(arg, CultureInfo.InvariantCulture), 0, 0);
                break;
            case "wait":
                float seconds = float.Parse(arg, CultureInfo.InvariantCulture);
                for (float t = 0; t < seconds - 1e-4f && !Player.QuitRequested; t += Player.Step) Frame();
                return "";
            case "show":
                return Screen();
            case "quit":
                Player.QuitRequested = true;
                return "";
            case "tap":
            case "hold":
            case "release":
            case "drag":
            case "type":
            case "hit":
                GameObject target = Find(arg);
                if (target == null) return "nothing named " + arg + " on screen";
                if (!Use(verb, target, rest)) return "no contact";
                break;
            default:
                return "unknown command: " + verb;
        }
        Frame();
        return "";
    }

    static bool Use(string verb, GameObject target, string rest)
    {
        var data = new PointerEventData();
        if (verb == "tap")
        {
            if (target.GetComponent<Button>() != null) target.GetComponent<Button>().OnPointerClick(data);
            else if (target.GetComponent<Toggle>() != null) target.GetComponent<Toggle>().OnPointerClick(data);
            else
            {
                Use("hold", target, rest);
                Use("release", target, rest);
            }
        }
        else if (verb == "hold")
        {
            Player.TouchCount++;
            foreach (IPointerDownHandler h in target.GetComponents<IPointerDownHandler>()) h.OnPointerDown(data);
        }
        else if (verb == "release")
        {
            Player.TouchCount = Math.Max(0, Player.TouchCount - 1);
            foreach (IPointerUpHandler h in target.GetComponents<IPointerUpHandler>()) h.OnPointerUp(data);
        }
        else if (verb == "drag")
        {
            data.delta = new Vector2(float.Parse(rest, CultureInfo.InvariantCulture), 0);
            foreach (IDragHandler h in target.GetComponents<IDragHandler>()) h.OnDrag(data);
        }
        else if (verb == "type") target.GetComponent<InputField>().text = rest;
        else return Player.Contact(rest == "" ? GameObject.FindWithTag("Player") : Find(rest), target);
        return true;
    }

    /// <summary>An active object by name or path; of several, the one nearest the bike.</summary>
    public static GameObject Find(string name)
    {
        var matches = Player.Objects.Where(go => go.activeInHierarchy && (PathOf(go) == name || PathOf(go).EndsWith("/" + name))).ToList();
        GameObject bike = GameObject.FindWithTag("Player");
        if (matches.Count == 0 || bike == null) return matches.FirstOrDefault();
        return matches.OrderBy(go => Vector3.Distance(go.transform.position, bike.transform.position)).First();
    }

    static string PathOf(GameObject go) { return go.transform.parent == null ? go.name : PathOf(go.transform.parent.gameObject) + "/" + go.name; }

    /// <summary>The screen: the active scene, then each visible panel, text, input field, toggle and button.</summary>
    public static string Screen()
    {
        var sb = new StringBuilder("scene: " + SceneManager.GetActiveScene().name + "\n");
        foreach (GameObject root in Player.Objects.Where(go => go.transform.parent == null).ToList()) Print(root, 0, sb);
        // The 3D world, as names: the road's pieces, the traffic on it and the pickups lying about.
        var road = Player.Objects.Where(go => go.activeInHierarchy && go.GetComponent<LevelPiece>() != null).Select(go => go.name + " (" + go.GetComponent<LevelPiece>().areaType + ")");
        var traffic = Player.Objects.Where(go => go.activeInHierarchy && go.GetComponent<AICar>() != null).Select(go => go.name);
        var pickups = Player.Objects.Where(go => go.activeInHierarchy && (go.tag == "Magnet" || go.tag == "Shield" || go.tag == "Fuel")).Select(go => go.name);
        foreach (var line in new[] { Tuple.Create("road", road), Tuple.Create("traffic", traffic), Tuple.Create("pickups", pickups) })
            if (line.Item2.Any()) sb.Append(line.Item1 + ": " + string.Join(", ", line.Item2.Distinct()) + "\n");
        return sb.ToString().TrimEnd();
    }

    static void Print(GameObject go, int depth, StringBuilder sb)
    {
        if (!go.activeInHierarchy) return;
        string own = Describe(go);
        var inner = new StringBuilder();
        foreach (Transform child in go.transform) Print(child.gameObject, depth + 1, inner);
        if (own == null && inner.Length == 0) return;
        sb.Append(' ', depth * 2).Append(own ?? go.name + "/").Append('\n').Append(inner);
    }

    static string Describe(GameObject go)
    {
        if (go.GetComponent<Button>() != null) return "[" + go.name + "]" + (go.GetComponent<Button>().interactable ? "" : " (disabled)");
        if (go.GetComponent<Toggle>() != null) return (go.GetComponent<Toggle>().isOn ? "(x) " : "( ) ") + go.name;
        if (go.GetComponent<InputField>() != null) return go.name + ": \"" + go.GetComponent<InputField>().text + "\"";
        BikeModifier bike = go.GetComponent<BikeModifier>();
        if (bike != null)
        {
            BikeReferences parts = go.GetComponent<BikeReferences>();
            Transform rider = parts.riderSeat.childCount > 0 ? parts.riderSeat.GetChild(parts.riderSeat.childCount - 1) : null;
            Transform body = rider == null ? null : rider.Cast<Transform>().FirstOrDefault(b => b.gameObject.activeSelf);
            return go.name + " (paint " + bike.bodyMaterial.color + ", decal " + bike.decals.Where(d => d.activeSelf).Select(d => d.name).FirstOrDefault()
                + ", rider " + (rider == null ? "none" : rider.name + (body == null ? "" : " " + body.name)) + ", swingarm " + (0 - parts.swingarm.localPosition.z).ToString("F2") + ")";
        }
        Text text = go.GetComponent<Text>();
        return text == null || text.text == "" ? null : go.name + ": " + text.text;
    }
}

static class Program
{
    static void Main()
    {
        Phone.RealTime = true;
        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        Phone.Start();
        while (!Player.QuitRequested && !lines.IsCompleted)
        {
            string line;
            if (!lines.TryTake(out line))
            {
                Phone.Frame();
                continue;
            }
            string output = Phone.Do(line);
            if (output != "") Console.WriteLine(output);
        }
    }
}
