/*
 * Runs the bookshelf doors and the panic room, with per-door state kept in each placed item's
 * Channel field as 0 for closed, 2 for open and 3 for locked down. Use turns the key press on a
 * looked-at part into a state change, and SetState either applies it on the host or sends it from
 * a guest to the host, where HostDoor applies it. Update swings each hinge toward its target angle
 * every frame. It also times how long the local player stays inside a locked-down panic room while
 * wanted, and makes the police lose the player once EvadeSeconds have passed. DrawGui shows that
 * countdown and short toasts, and the screens open a viewer from a camera assembly found by
 * reflection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using WoodKit;
using static WoodKit.Placement;
using FybCommon;
using Il2CppScheduleOne.PlayerScripts;

namespace PanicRoom;

/// <summary>
/// THE BOOKSHELF doors (hinged, state-synced) and THE SECRET ROOM. Staying inside it, locked down,
/// for the Evade seconds while the police are after you loses them.
/// </summary>
internal static class Rooms
{
    /// <summary>
    /// Closed is written as a bare 0 in the code below, so only these two states have names.
    /// </summary>
    const int Open = 2;
    const int Locked = 3;

    /// <summary>
    /// Holds the current hinge angle in degrees for each door, keyed by its GameObject pointer.
    /// Reset empties it, so every door then starts again from 0.
    /// </summary>
    static readonly Dictionary<IntPtr, float> Angle = new();
    static float _insideLocked;
    static string _toast = "";
    static float _toastUntil;

    public static void Reset() { Angle.Clear(); _insideLocked = 0; }

    public static void Created(Placed p) => Reparse(p);

    public static void Reparse(Placed p)
    {
        if (p?.Go == null) return;
        var alarm = Find(p.Go.transform, "pr_alarm");
        // The alarm child is shown only while the room is locked down, and Reparse reruns this
        // after every state change.
        if (alarm != null) alarm.gameObject.SetActive(p.Channel == Locked);
    }

    static Transform Find(Transform root, string name)
    {
        foreach (var t in root.GetComponentsInChildren<Transform>(true)) if (t.name == name) return t;
        return null;
    }

    static bool Inside(Placed p, Vector3 pos)
    {
        if (p?.Go == null || p.Spec.Id != "pr_panicroom") return false;
        Vector3 l = p.Go.transform.InverseTransformPoint(pos);
        // This is a box in the room's local space, 3.1 wide and 3.1 deep, from -0.5 to 2.6 in
        // height. For example, a local point of (1.0, 1.0, 0) is inside, while (1.6, 1.0, 0) is
        // not. The Id check means a secret shelf never counts.
        return Mathf.Abs(l.x) < 1.55f && l.z > -1.55f && l.z < 1.55f && l.y > -0.5f && l.y < 2.6f;
    }

    static void SetState(Placed p, int state)
    {
        // A guest sets the state locally straight away as well as sending it, so the door reacts
        // at once. Only the host saves the change with UpdateRecord.
        if (Placement.IsGuest)
        {
            Placement.NetSend("pr_door", Placement.UidOf(p), state.ToString());
            p.Channel = state; // optimistic
        }
        else { p.Channel = state; Placement.UpdateRecord(p); }
        Reparse(p);
    }

    public static void HostDoor(string session, string uid, string[] args)
    {
        Placed p = Placement.FindByUid(uid);
        if (p == null || args.Length < 1 || !int.TryParse(args[0], out int st)) return;
        // Values out of range are pulled into 0..3, so "7" locks the door and "-1" closes it.
        p.Channel = Mathf.Clamp(st, 0, 3);
        Placement.UpdateRecord(p);
        Reparse(p);
    }

    public static bool Use(Placed p, RaycastHit hit, out string hint)
    {
        hint = null;
        // The name prefix of the collider that was hit decides the action. When there is no
        // collider the name is "", no prefix matches, and Use returns false.
        string col = hit.collider != null ? hit.collider.gameObject.name : "";
        var me = Player.Local;
        bool inside = me != null && Inside(p, me.transform.position);
        KeyCode k = FortifyApi.UseKey;

        if (col.StartsWith("pr_button", StringComparison.Ordinal))
        {
            hint = p.Channel == Locked ? $"[{k}] Lift lockdown" : $"[{k}] LOCKDOWN (shut and lock the door)";
            if (FortifyApi.KeyDown(k))
            {
                // The button only switches between closed and locked, so lifting a lockdown leaves
                // the door shut.
                SetState(p, p.Channel == Locked ? 0 : Locked);
                Toast(p.Channel == Locked ? "LOCKDOWN. Door sealed." : "Lockdown lifted.");
            }
            return true;
        }
        if (col.StartsWith("pr_screens", StringComparison.Ordinal))
        {
            bool avail = CamerasAvailable();
            hint = avail ? $"[{k}] Watch your cameras" : "No security cameras (Security Cameras or Fortify Your Base adds them)";
            if (avail && FortifyApi.KeyDown(k)) OpenCameras();
            return true;
        }
        if (col.StartsWith("pr_door", StringComparison.Ordinal))
        {
            if (p.Channel == Locked)
            {
                // From outside a lockdown is sealed; from inside you can always get out.
                hint = inside ? $"Locked down    [{k}] Unlock and open" : "Locked from the inside";
                // Unlocking from inside sets the door straight to open, skipping closed.
                if (inside && FortifyApi.KeyDown(k)) SetState(p, Open);
            }
            else
            {
                hint = p.Channel == Open ? $"[{k}] Close the bookshelf" : $"[{k}] Pull the book (open)";
                if (FortifyApi.KeyDown(k)) SetState(p, p.Channel == Open ? 0 : Open);
            }
            return true;
        }
        return false;
    }

    public static void Update()
    {
        float dt = Time.deltaTime;
        var me = Player.Local;
        bool inGunshot = false;

        foreach (var p in Placement.Items)
        {
            if (p?.Go == null || p.Spec == null) continue;
            if (p.Spec.Id != "pr_panicroom" && p.Spec.Id != "pr_secretshelf") continue;

            // Hinge swing.
            var hinge = Find(p.Go.transform, "pr_hinge");
            if (hinge != null)
            {
                Angle.TryGetValue(p.Go.Pointer, out float a);
                // The hinge moves at 140 degrees per second, so a full swing of 105 degrees takes
                // 0.75 s.
                float target = p.Channel == Open ? -105f : 0f;
                float a2 = Mathf.MoveTowards(a, target, dt * 140f);
                // The first frame always writes an entry, even at an unchanged angle of 0, so the
                // rotation gets set and later frames write only when the angle moves.
                if (a2 != a || !Angle.ContainsKey(p.Go.Pointer))
                {
                    Angle[p.Go.Pointer] = a2;
                    hinge.localRotation = Quaternion.Euler(0, a2, 0);
                }
            }

            // Standing inside a locked-down room.
            if (me != null && p.Channel == Locked && Inside(p, me.transform.position))
                inGunshot = true;
        }

        // Leaving the room, losing the wanted level or lifting the lockdown sets the timer back to
        // 0, so the full time has to be served again.
        if (inGunshot && Wanted(me))
        {
            _insideLocked += dt;
            if (_insideLocked >= PanicCore.EvadeSeconds)
            {
                // Setting the timer to 0 first means it starts over even if SetEvaded throws.
                _insideLocked = 0;
                try
                {
                    me.CrimeData.SetEvaded();
                    FortifyApi.Notify("Panic Room", "The police lost your trail.");
                }
                catch (Exception ex) { Kit.Log?.Warning("Panic Room: losing the police (" + ex.Message + ")"); }
            }
        }
        else _insideLocked = 0;
    }

    static bool Wanted(Player me)
    {
        // Any exception while reading crime data is treated as not wanted.
        try { return me != null && me.CrimeData != null && me.CrimeData.CurrentPursuitLevel != PlayerCrimeData.EPursuitLevel.None; }
        catch { return false; }
    }

    /// <summary>
    /// The toast uses unscaled time, so it still lasts 2.5 s when the time scale changes.
    /// </summary>
    static void Toast(string s) { _toast = s; _toastUntil = Time.unscaledTime + 2.5f; }

    public static void DrawGui()
    {
        if (_insideLocked > 0f)
        {
            // The shown seconds round up. With EvadeSeconds at 10 and 8.2 s spent inside, 1.8 s is
            // left and the text reads "2s".
            float left = Mathf.Max(0, PanicCore.EvadeSeconds - _insideLocked);
            var r = new Rect(Screen.width * 0.5f - 220, Screen.height * 0.16f, 440, 36);
            Ui.Fill(r, new Color(0.35f, 0, 0, 0.6f));
            Ui.Text(r, $"HIDING IN THE PANIC ROOM   police lose you in {Mathf.CeilToInt(left)}s",
                18, Color.white, TextAnchor.MiddleCenter, bold: true, outline: true);
        }
        if (Time.unscaledTime < _toastUntil)
        {
            var r = new Rect(Screen.width * 0.5f - 220, Screen.height * 0.22f, 440, 36);
            Ui.Fill(r, new Color(0, 0, 0, 0.6f));
            Ui.Text(r, _toast, 18, new Color(1f, 0.35f, 0.30f), TextAnchor.MiddleCenter, bold: true, outline: true);
        }
    }

    // ----- The security cameras, when a camera mod is loaded -----

    static MethodInfo _open;
    /// <summary>
    /// Returns how many camera feeds the chosen assembly currently has.
    /// </summary>
    static Func<int> _count;
    static bool _looked;

    static void Look()
    {
        // The search runs once and its result is kept, even when nothing was found, so an assembly
        // loaded afterwards is not noticed.
        if (_looked) return;
        _looked = true;
        foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
        {
            string n = a.GetName().Name;
            if (n != "EldeLio.SecurityCameras" && n != "HoldTheFort") continue;
            try
            {
                var t = a.GetType(n == "HoldTheFort" ? "HoldTheFort.Cameras" : "SecurityCameras.Cameras");
                var m = t?.GetMethod("OpenViewer", BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);
                if (m == null) continue;
                Func<int> count = null;
                if (n == "EldeLio.SecurityCameras")
                {
                    var ft = a.GetType("SecurityCameras.Feeds");
                    var pr = ft?.GetProperty("All", BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);
                    // A value that is not an ICollection counts as 0 feeds.
                    if (pr != null) count = () => (pr.GetValue(null) as ICollection)?.Count ?? 0;
                }
                else
                {
                    var pt = a.GetType("HoldTheFort.Placement");
                    var f = pt?.GetField("Feeds", BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);
                    // The property is checked only when no Feeds field exists.
                    var pr = f == null ? pt?.GetProperty("Feeds", BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic) : null;
                    if (f != null || pr != null) count = () => ((f != null ? f.GetValue(null) : pr.GetValue(null)) as ICollection)?.Count ?? 0;
                }
                // A candidate without a feed count is skipped. The SecurityCameras assembly
                // replaces any earlier pick, while HoldTheFort only fills an empty slot.
                if (count != null && (_open == null || n == "EldeLio.SecurityCameras")) { _open = m; _count = count; }
            }
            catch { }
        }
    }

    /// <summary>
    /// Counts as available only when a viewer was found and there is at least one feed.
    /// </summary>
    static bool CamerasAvailable() { Look(); try { return _open != null && _count != null && _count() > 0; } catch { return false; } }

    static void OpenCameras()
    {
        try
        {
            var ps = _open.GetParameters();
            object[] args = new object[ps.Length];
            // The first argument is the camera index. Every other parameter gets its declared
            // default, or false for a bool, or null otherwise.
            args[0] = 0; // camera index 0
            for (int i = 1; i < ps.Length; i++) args[i] = ps[i].HasDefaultValue ? ps[i].DefaultValue : (ps[i].ParameterType == typeof(bool) ? (object)false : null);
            _open.Invoke(null, args);
        }
        catch (Exception ex) { Kit.Log?.Warning("Panic Room: cameras (" + ex.Message + ")"); }
    }
}
