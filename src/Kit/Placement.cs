/*
 * Placed items: placing the held item on the ground or at a given pose, the record of each placed
 * item that the save keeps (with its Channel), rebuilding them on load, and the messages a guest
 * sends to the host about an item.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using FybCommon;
using Il2CppScheduleOne;
using Il2CppScheduleOne.PlayerScripts;
using UnityEngine;

namespace WoodKit;

public static class Placement
{
    public sealed class Placed
    {
        public GameObject Go;
        public ItemSpec Spec;
        /// <summary>The item's own state number, kept in its save record.</summary>
        public int Channel;
        internal string Uid;
    }

    /// <summary>What the save keeps of a placed item.</summary>
    sealed class Record
    {
        public string Uid, Id;
        public Vector3 Pos;
        public float Yaw;
        public int Channel;
    }

    const float Reach = 8f, Clearance = 1f;
    static readonly Dictionary<string, Record> Records = new Dictionary<string, Record>();
    static int _next;
    static float _yaw;
    internal static string Prefix = "wk_", SaveName = "WoodKit";

    public static readonly List<Placed> Items = new List<Placed>();
    public static string Hint;
    public static bool IsGuest => Lobby.IsGuest;

    /// <summary>Guest to host: what to do (op) to which item (parts[0], its uid) with the rest as arguments.</summary>
    public static readonly Dictionary<string, Action<string, string, string[]>> NetOps =
        new Dictionary<string, Action<string, string, string[]>>();

    public static void NetSend(string op, params string[] parts) =>
        Lobby.SendToHost(string.Join("\n", new[] { op }.Concat(parts)));

    internal static void Receive(string session, string text)
    {
        var parts = text.Split('\n');
        if (NetOps.TryGetValue(parts[0], out var op))
            op(session, parts.Length > 1 ? parts[1] : null, parts.Skip(2).ToArray());
    }

    public static string UidOf(Placed p) => p?.Uid;

    public static Placed FindByUid(string uid) => Items.Find(p => p.Uid == uid);

    /// <summary>The placed item the transform belongs to, or null.</summary>
    internal static Placed Owner(Transform t)
    {
        for (; t != null; t = t.parent)
            foreach (var p in Items)
                if (p.Go != null && p.Go.transform == t) return p;
        return null;
    }

    public static void UpdateRecord(Placed p)
    {
        if (p?.Uid != null && Records.TryGetValue(p.Uid, out var r)) r.Channel = p.Channel;
    }

    /// <summary>Places the held item on the floor where the camera aims; the rotate key turns it.</summary>
    public static void UpdatePlacing(ItemSpec spec, Camera cam, Player player)
    {
        if (FortifyApi.KeyDown(Kit.RotateKey)) _yaw = (_yaw + spec.RotateStep) % 360f;
        var from = cam.transform.position;
        var dir = cam.transform.forward;
        float t = dir.y < -0.01f ? -from.y / dir.y : float.MaxValue;
        if (t * dir.magnitude > Reach) { Hint = "Aim at the floor to place the " + spec.Name; return; }
        PlaceSnapped(spec, from + dir * t, Quaternion.Euler(0f, _yaw, 0f), null,
            $"    [{Kit.RotateKey}] Turn", out Hint);
    }

    /// <summary>Shows where the item would go and places it on the use key; a problem blocks it.</summary>
    public static void PlaceSnapped(ItemSpec spec, Vector3 pos, Quaternion rot, string problem,
                                    string extraHint, out string hint)
    {
        if (problem != null) { hint = problem; return; }
        hint = $"[{FortifyApi.UseKey}] Place the {spec.Name}{extraHint}";
        if (FortifyApi.KeyDown(FortifyApi.UseKey) && PlaceNow(spec, pos, rot, null) == null)
            hint = "Something is in the way";
    }

    /// <summary>Places the item unless another placed item stands within a metre; null when blocked.</summary>
    public static Placed PlaceNow(ItemSpec spec, Vector3 pos, Quaternion rot, Transform parent)
    {
        foreach (var p in Items)
        {
            var d = p.Go.transform.position - pos; d.y = 0f;
            if (d.sqrMagnitude < Clearance * Clearance) return null;
        }
        var placed = PlaceFree(spec, pos, rot);
        if (parent != null) placed.Go.transform.SetParent(parent, true);
        return placed;
    }

    /// <summary>Places the item without checks, taking one from the inventory if it is held.</summary>
    public static Placed PlaceFree(ItemSpec spec, Vector3 pos, Quaternion rot)
    {
        var r = new Record { Uid = Prefix + (++_next), Id = spec.Id, Pos = pos, Yaw = rot.eulerAngles.y };
        Records[r.Uid] = r;
        var p = Build(spec, r);
        if (Inventory.Held == spec.Id && Inventory.Count(spec.Id) > 0)
        {
            Inventory.Add(spec.Id, -1);
            if (Inventory.Count(spec.Id) == 0) Inventory.Held = null;
        }
        Kit.RaiseCreated(p);
        return p;
    }

    static Placed Build(ItemSpec spec, Record r)
    {
        var go = spec.BuildModel();
        go.transform.position = r.Pos;
        go.transform.rotation = Quaternion.Euler(0f, r.Yaw, 0f);
        var p = new Placed { Go = go, Spec = spec, Channel = r.Channel, Uid = r.Uid };
        Items.Add(p);
        return p;
    }

    static string SavePath => Path.Combine(SaveManager.Folder, SaveName + ".txt");

    internal static void Save()
    {
        Directory.CreateDirectory(SaveManager.Folder);
        var c = CultureInfo.InvariantCulture;
        File.WriteAllLines(SavePath, Records.Values.Select(r => string.Join(" ", r.Uid, r.Id,
            r.Pos.x.ToString("R", c), r.Pos.y.ToString("R", c), r.Pos.z.ToString("R", c), r.Yaw.ToString("R", c), r.Channel)));
    }

    /// <summary>Replaces the placed items with the saved ones and hands each to Kit.Reparse.</summary>
    internal static void Load()
    {
        foreach (var p in Items) UnityEngine.Object.Destroy(p.Go);
        Items.Clear();
        Records.Clear();
        if (!File.Exists(SavePath)) return;
        var c = CultureInfo.InvariantCulture;
        foreach (var line in File.ReadAllLines(SavePath))
        {
            var f = line.Split(' ');
            var spec = Catalog.Items.Find(s => s.Id == f[1]);
            if (spec == null) { Kit.Log?.Warning("No item " + f[1] + " for saved " + f[0]); continue; }
            var r = new Record { Uid = f[0], Id = f[1], Yaw = float.Parse(f[5], c), Channel = int.Parse(f[6], c),
                Pos = new Vector3(float.Parse(f[2], c), float.Parse(f[3], c), float.Parse(f[4], c)) };
            Records[r.Uid] = r;
            if (int.TryParse(r.Uid.Substring(Prefix.Length), out int n)) _next = Math.Max(_next, n);
            Kit.Reparse?.Invoke(Build(spec, r));
        }
    }
}
