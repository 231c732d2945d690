// Runs the game as the engine would: the boot scene, frames in real time, and typed lines as taps on
// buttons: `Object Method [args]` (a GameObject by name, a Vector3 as x,y,z), `show`, `quit`.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

// Optional positional arguments replace, in order, the player name, the web server address and the
// match server address. They must be set before Scenes.Boot reads them.
if (args.Length > 0) Scenes.UserName = args[0];
if (args.Length > 1) Scenes.ServerUrl = args[1];
if (args.Length > 2) Scenes.MatchUrl = args[2];
var taps = new BlockingCollection<string>();
// Console.ReadLine blocks, so a background thread feeds typed lines into the queue. When input
// ends it queues "quit", and as a background thread it never keeps the process alive.
new Thread(() => { string line; while ((line = Console.ReadLine()) != null) taps.Add(line); taps.Add("quit"); }) { IsBackground = true }.Start();

Scenes.Boot();
var clock = Stopwatch.StartNew();
while (true)
{
    // Taps run between frames on the main loop, so scripts never see one in the middle of a frame.
    while (taps.TryTake(out string line))
    {
        if (line == "quit") return;
        try { Tap(line.Split(' ', StringSplitOptions.RemoveEmptyEntries)); }
        catch (Exception e) { Console.WriteLine("error: " + (e.InnerException ?? e).Message); }
    }
    // The step is the real time since the last one: a 16 ms sleep plus 4 ms of taps gives about
    // 0.02 s.
    Thread.Sleep(16);
    Engine.Step((float)clock.Elapsed.TotalSeconds);
    clock.Restart();
}

static void Tap(string[] words)
{
    if (words.Length == 0) return;
    if (words[0] == "show")
    {
        foreach (GameObject o in Engine.Objects.Where(o => o.activeInHierarchy))
            Console.WriteLine($"  {o.name} at {o.transform.position} scale {o.transform.localScale} {o.GetComponent<Text>()?.text} {o.GetComponent<Image>()?.sprite?.name}");
        return;
    }
    // An unknown or inactive name gives null here, and the next line then fails into the printed
    // error.
    GameObject target = GameObject.Find(words[0]);
    foreach (MonoBehaviour b in target.GetComponents<MonoBehaviour>())
    {
        // Takes the first component with a public method of that name and argument count. Among
        // overloads with the same count, the first one reflection returns wins.
        MethodInfo m = b.GetType().GetMethods().FirstOrDefault(m => m.Name == words[1] && m.GetParameters().Length == words.Length - 2);
        if (m == null) continue;
        m.Invoke(b, m.GetParameters().Select((p, i) => Parse(words[i + 2], p.ParameterType)).ToArray());
        return;
    }
    Console.WriteLine($"no {words[1]} on {words[0]}");
}

static object Parse(string word, Type type)
{
    if (type == typeof(GameObject)) return GameObject.Find(word);
    if (type.IsEnum) return Enum.Parse(type, word);
    // Numbers always use a dot, whatever the machine's culture. A Vector3 word such as "0,0.5,1"
    // becomes (0, 0.5, 1).
    if (type != typeof(Vector3)) return Convert.ChangeType(word, type, CultureInfo.InvariantCulture);
    float[] v = word.Split(',').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
    return new Vector3(v[0], v[1], v[2]);
}
