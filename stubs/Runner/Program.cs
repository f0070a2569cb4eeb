// Stand-in for MelonLoader's and the game's part in running the mod: it makes the local player,
// starts the real PanicCore, runs frames of 1/60 s through OnUpdate and OnGUI, and reads the
// player's and the game's actions from standard input, one command a line.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Il2CppScheduleOne;
using Il2CppScheduleOne.PlayerScripts;
using PanicRoom;
using UnityEngine;
using WoodKit;

static class Program
{
    static readonly PanicCore Mod = new PanicCore();
    static string _gui = "";

    static void Main()
    {
        // As MelonLoader does, a loaded mod is found again when asked for by name.
        AppDomain.CurrentDomain.AssemblyResolve += (_, e) => AppDomain.CurrentDomain.GetAssemblies()
            .FirstOrDefault(x => x.GetName().Name == new AssemblyName(e.Name).Name);
        // The local player exists before OnInitializeMelon runs, whereas MelonLoader initializes a
        // mod before the game has loaded a scene or a player.
        Player.Local = new Player();
        Mod.OnInitializeMelon();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            var a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (a.Length == 0 || a[0].StartsWith('#')) continue;
            Console.WriteLine("> " + line.Trim());
            try { Run(a); }
            catch (Exception e) { Console.WriteLine("error: " + e.Message); }
        }
    }

    static float F(string s) => float.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
    static Vector3 V(string[] a, int i) => new Vector3(F(a[i]), F(a[i + 1]), F(a[i + 2]));

    static void Run(string[] a)
    {
        var me = Player.Local;
        switch (a[0])
        {
            case "frames": Frames(int.Parse(a[1])); break;
            case "at": me.transform.position = V(a, 1); break;
            case "look":
                var eye = me.camera.transform;
                eye.rotation = Quaternion.LookRotation(V(a, 1) - eye.position);
                break;
            case "key": Input.Press(Enum.Parse<KeyCode>(a[1], true)); break;
            case "wanted":
                me.CrimeData.CurrentPursuitLevel = a[1] == "on"
                    ? PlayerCrimeData.EPursuitLevel.Arresting : PlayerCrimeData.EPursuitLevel.None;
                break;
            case "guest": Lobby.IsGuest = a[1] == "on"; break;
            case "shop":
                foreach (var s in Shop.All)
                    foreach (var l in s.Listings) Console.WriteLine($"{s.Name}: {l.Id} {l.Name} ${l.Price}");
                break;
            case "buy": Console.WriteLine(Shop.All[0].Buy(a[1]) + $" (cash ${Inventory.Cash})"); break;
            case "hold":
                Inventory.Held = a[1];
                Console.WriteLine($"holding {a[1]} ({Inventory.Count(a[1])})");
                break;
            case "save": SaveManager.Save(); Console.WriteLine("saved"); break;
            case "load": SaveManager.Load(); Console.WriteLine("loaded"); break;
            case "items":
                foreach (var p in Placement.Items) Console.WriteLine(Describe(p));
                break;
            case "devshelf":
                Console.WriteLine(PanicDev.DevShelf(a[1], F(a[2]), F(a[3]), F(a[4]), F(a[5]), F(a[6]), F(a[7])));
                break;
            case "devdoor": Console.WriteLine(PanicDev.DevDoor(F(a[1]), F(a[2]), F(a[3]), a[4] == "open")); break;
            case "mods":
                var name = a[1] == "cameras" ? "EldeLio.SecurityCameras" : "EldeLio.HouseBuilder";
                Console.WriteLine("loaded mod " + Assembly.LoadFrom(ModPath(name + ".dll")).GetName().Name);
                break;
            case "net": Placement.NetSend(a[1], a.Skip(2).ToArray()); break;
            default: Console.WriteLine("unknown command " + a[0]); break;
        }
    }

    /// <summary>The Mods/ folder the other mods' stand-ins are built into, above this program.</summary>
    static string ModPath(string file)
    {
        for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
            if (File.Exists(Path.Combine(d.FullName, "Mods", file))) return Path.Combine(d.FullName, "Mods", file);
        throw new FileNotFoundException("no Mods/" + file);
    }

    static void Frames(int n)
    {
        for (int i = 0; i < n; i++)
        {
            // Every frame here lasts exactly 1/60 s, while a running game's frame time varies.
            Time.Tick(1f / 60f);
            Lobby.Deliver();
            Mod.OnUpdate();
            GUI.Drawn.Clear();
            // OnGUI runs once per frame here, whereas Unity calls it several times a frame, once
            // for each GUI event such as layout and repaint.
            Mod.OnGUI();
            var gui = string.Join(" | ", GUI.Drawn);
            if (gui != _gui) Console.WriteLine("GUI: " + (gui == "" ? "(nothing)" : gui));
            _gui = gui;
        }
    }

    static string Describe(Placement.Placed p)
    {
        var parts = p.Go.transform.GetComponentsInChildren<Transform>(true);
        var hinge = parts.FirstOrDefault(t => t.name == "pr_hinge");
        var alarm = parts.FirstOrDefault(t => t.name == "pr_alarm");
        float y = hinge == null ? 0f : hinge.localRotation.eulerAngles.y;
        return $"{p.Spec.Id} {Placement.UidOf(p)} at {p.Go.transform.position.ToString("F2")} yaw {p.Go.transform.rotation.eulerAngles.y:F0}"
             + $" channel {p.Channel} hinge {(hinge == null ? "-" : (y > 180f ? y - 360f : y).ToString("F1"))}"
             + $" alarm {(alarm == null ? "-" : alarm.gameObject.activeSelf ? "on" : "off")}";
    }
}
