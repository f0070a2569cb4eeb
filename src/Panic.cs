/*
 * Drives panic-room and secret-shelf pieces placed through WoodKit. Each frame, Update eases every
 * hinge toward the angle its Channel asks for. It also runs a timer that clears a wanted player's
 * pursuit once they have stayed inside a locked-down room for PanicCore.EvadeSeconds. Use turns
 * the part in view into a hint and, on the use key, a state change through SetState; on a guest
 * that sends a pr_door message, which HostDoor applies and records on the host. Reparse keeps the
 * alarm in step with the state, and DrawGui draws the countdown and toasts.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Il2Cpp = Il2CppScheduleOne.PlayerScripts;

namespace PanicRoom;

/// <summary>Developer helpers.</summary>
public static class PanicDev
{
    /// <summary>
    /// Snaps a shelf to the nearest House Builder wall seen from a point, toward a
    /// target, and stands it there facing the point.
    /// </summary>
    public static string DevShelf(string id, float cx, float cy, float cz,
                                  float tx, float ty, float tz)
    {
        // The scan keeps the last catalog entry whose Id matches, so an unknown id leaves spec
        // null and ends the command before any object is made.
        WoodKit.ItemSpec spec = null;
        foreach (var s in WoodKit.Catalog.Items)
            if (s.Id == id) spec = s;
        if (spec == null) return "no item " + id;

        // A disabled camera posed at c and aimed at t gives the reflected Snap method the
        // viewpoint it reads; because it is disabled, it renders nothing.
        var go = new GameObject("pr_devcam");
        // The finally block destroys the temporary camera on every return path, including the
        // early error returns.
        try
        {
            var cam = go.AddComponent<Camera>();
            cam.enabled = false;
            go.transform.position = new Vector3(cx, cy, cz);
            go.transform.rotation = Quaternion.LookRotation(
                new Vector3(tx, ty, tz) - go.transform.position);

            // The type is resolved by assembly-qualified name, so it is null whenever that
            // assembly is not loaded.
            var slots = Type.GetType("HouseBuilder.WallSlots, EldeLio.HouseBuilder");
            if (slots == null) return "no WallSlots";
            // Snap's three out parameters come back through this array: after the call, reflection
            // has written the slot position, rotation and any problem text into indexes 1 to 3.
            var args = new object[] { cam, null, null, null };
            if (!(bool)slots.GetMethod("Snap").Invoke(null, args))
                return "no slot";
            var pos = (Vector3)args[1];
            var rot = (Quaternion)args[2];
            if (args[3] != null)
                return "problem: " + args[3] + " @" + pos.ToString("F2");

            // This is the flattened vector from the slot to the viewpoint. If the slot's forward
            // points away from it (negative dot), a 180 degree yaw turns the shelf to face the
            // viewpoint, the same rule Shelves.Place uses.
            var away = go.transform.position - pos; away.y = 0f;
            if (Vector3.Dot(rot * Vector3.forward, away) < 0) rot *= Quaternion.Euler(0f, 180f, 0f);

            // PlaceFree is tried only when PlaceNow returns null.
            var p = WoodKit.Placement.PlaceNow(spec, pos, rot, null)
                 ?? WoodKit.Placement.PlaceFree(spec, pos, rot);
            return (p != null ? "placed " : "place failed ") + id
                 + " @" + pos.ToString("F2") + " yaw " + rot.eulerAngles.y.ToString("F0");
        }
        finally { UnityEngine.Object.Destroy(go); }
    }

    /// <summary>Opens or shuts the first secret shelf door within two metres.</summary>
    public static string DevDoor(float x, float y, float z, bool open)
    {
        foreach (var p in WoodKit.Placement.Items)
        {
            // Only secret shelves count. Comparing the squared distance with 4 skips anything
            // farther than 2 m, and the first match ends the loop whatever the result.
            if (p?.Go == null || p.Spec.Id != PanicCore.ShelfId) continue;
            if ((p.Go.transform.position - new Vector3(x, y, z)).sqrMagnitude > 4f) continue;
            // A direct child lookup comes first, then a depth-first search of the whole hierarchy.
            var hinge = p.Go.transform.Find("pr_hinge") ?? FindDeep(p.Go.transform, "pr_hinge");
            if (hinge == null) return "no hinge";
            // Rooms.Update only rewrites a hinge when its tracked angle moves or is first tracked,
            // so once the door has settled, this pose holds until its Channel next changes.
            hinge.localRotation = Quaternion.Euler(0f, open ? -95f : 0f, 0f);
            return "door " + (open ? "open" : "shut");
        }
        return "no shelf near";
    }

    /// <summary>
    /// The search is depth-first, checking the node itself before its children in order, and
    /// returns null when nothing in the subtree has the name.
    /// </summary>
    static Transform FindDeep(Transform t, string n)
    {
        if (t.name == n) return t;
        for (int i = 0; i < t.childCount; i++)
        { var f = FindDeep(t.GetChild(i), n); if (f != null) return f; }
        return null;
    }
}

/// <summary>
/// Panic rooms and secret bookshelves: swinging hinged doors, lockdown, hiding
/// from the police inside a locked-down room, and the room's camera screens.
/// </summary>
internal static class Rooms
{
    /// <summary>
    /// These are the Channel values stored on placed items; HostDoor clamps incoming values to 0
    /// through 3.
    /// </summary>
    const int Closed = 0, Open = 2, Lockdown = 3;

    /// <summary>
    /// Holds the seconds spent continuously inside a locked-down room while wanted. It is zero
    /// whenever that streak breaks, and DrawGui reads it for the countdown.
    /// </summary>
    static float _insideLocked;
    static float _toastUntil;
    /// <summary>
    /// Look chooses the camera viewer method and feed counter; both stay null when no viewer
    /// assembly qualifies.
    /// </summary>
    static MethodInfo _open;
    static Func<int> _count;
    static bool _looked;
    /// <summary>
    /// Holds the current hinge angle per placed object, keyed by the object's native pointer.
    /// </summary>
    static readonly Dictionary<nint, float> Angle = new Dictionary<nint, float>();
    static string _toast = "";

    /// <summary>
    /// Clearing the tracked angles makes every hinge get rewritten on the next Update; the evasion
    /// timer also restarts.
    /// </summary>
    public static void Reset()
    {
        Angle.Clear();
        _insideLocked = 0f;
    }

    /// <summary>
    /// Swings the hinged doors toward their state and makes the police lose a wanted
    /// player who stays inside a locked-down room long enough.
    /// </summary>
    public static void Update()
    {
        float dt = Time.deltaTime;
        var me = Il2Cpp.Player.Local;
        bool inside = false;
        foreach (var p in WoodKit.Placement.Items)
        {
            if (p?.Go == null || p.Spec == null) continue;
            if (p.Spec.Id != PanicCore.RoomId && p.Spec.Id != PanicCore.ShelfId) continue;
            var hinge = Find(p.Go.transform, "pr_hinge");
            if (hinge != null)
            {
                float cur;
                // A door that is not yet tracked reads 0, the shut angle.
                Angle.TryGetValue(p.Go.Pointer, out cur);
                float want = p.Channel == Open ? -105f : 0f;
                // Doors move at 140 degrees per second, so a full swing from 0 to -105 takes 0.75
                // s, about 2.3 degrees per frame at 60 fps. Any Channel other than Open, Lockdown
                // included, swings the door shut.
                float now = Mathf.MoveTowards(cur, want, dt * 140f);
                // The ContainsKey test forces a write the first time a door is seen, even when it
                // already rests at its target, so its transform matches the tracked angle.
                if (now != cur || !Angle.ContainsKey(p.Go.Pointer))
                {
                    Angle[p.Go.Pointer] = now;
                    hinge.localRotation = Quaternion.Euler(0f, now, 0f);
                }
            }
            // Only panic rooms have a volume (see Inside); any single locked-down room containing
            // the player is enough.
            if (me != null && p.Channel == Lockdown && Inside(p, me.transform.position))
                inside = true;
        }

        // The timer grows only on frames where both conditions hold. Leaving the room, lifting
        // lockdown or losing wanted status resets it to zero.
        if (inside && Wanted(me))
        {
            _insideLocked += dt;
            if (_insideLocked >= PanicCore.EvadeSeconds)
            {
                // The timer resets before the call, so a player who is still wanted after evading
                // starts a new full countdown rather than triggering every frame.
                _insideLocked = 0f;
                try
                {
                    me.CrimeData.SetEvaded();
                    FybCommon.FortifyApi.Notify("Panic Room", "The police lost your trail.");
                }
                catch (Exception e) { WoodKit.Kit.Log?.Warning("Panic Room: losing the police (" + e.Message + ")"); }
            }
        }
        else _insideLocked = 0f;
    }

    public static void Created(WoodKit.Placement.Placed p) => Reparse(p);

    /// <summary>Shows the alarm only while the room is locked down.</summary>
    public static void Reparse(WoodKit.Placement.Placed p)
    {
        // This is called from Created, SetState and HostDoor, so the alarm child follows every
        // state change.
        if (p?.Go == null) return;
        var child = Find(p.Go.transform, "pr_alarm");
        if (child != null) child.gameObject.SetActive(p.Channel == Lockdown);
    }

    static Transform Find(Transform root, string name)
    {
        // Passing true includes inactive children; without it, a hidden pr_alarm could never be
        // found again to be shown.
        foreach (var t in root.GetComponentsInChildren<Transform>(true))
            if (t.name == name) return t;
        return null;
    }

    static bool Inside(WoodKit.Placement.Placed p, Vector3 pos)
    {
        // The box is tested in the room's local space, so it follows the room's position and
        // rotation. For example, local (1.0, 1.0, -1.2) is inside, while (1.6, 1.0, 0) fails on x.
        // Secret shelves never count.
        if (p?.Go == null || p.Spec.Id != PanicCore.RoomId) return false;
        var local = p.Go.transform.InverseTransformPoint(pos);
        return Mathf.Abs(local.x) < 1.55f && local.z > -1.55f && local.z < 1.55f
            && local.y > -0.5f && local.y < 2.6f;
    }

    static void SetState(WoodKit.Placement.Placed p, int state)
    {
        // A guest asks the host over the network but also sets Channel locally, so the door starts
        // to swing and the hint changes at once. The host instead stores the new state straight
        // into its record.
        if (WoodKit.Placement.IsGuest)
        {
            WoodKit.Placement.NetSend("pr_door", new[] { WoodKit.Placement.UidOf(p), state.ToString() });
            p.Channel = state;
        }
        else
        {
            p.Channel = state;
            WoodKit.Placement.UpdateRecord(p);
        }
        Reparse(p);
    }

    /// <summary>
    /// This is the host-side handler for pr_door. It looks the item up by uid, then parses and
    /// clamps the first argument, so "7" becomes 3 (Lockdown). An unknown uid, a missing argument
    /// or non-numeric text changes nothing.
    /// </summary>
    public static void HostDoor(string session, string uid, string[] args)
    {
        var p = WoodKit.Placement.FindByUid(uid);
        if (p != null && args.Length >= 1 && int.TryParse(args[0], out int state))
        {
            p.Channel = Mathf.Clamp(state, Closed, Lockdown);
            WoodKit.Placement.UpdateRecord(p);
            Reparse(p);
        }
    }

    static bool Wanted(Il2Cpp.Player me)
    {
        // Any nonzero pursuit level counts as wanted; an exception from the game objects is
        // treated as not wanted.
        try { return me != null && me.CrimeData != null && (int)me.CrimeData.CurrentPursuitLevel != 0; }
        catch { return false; }
    }

    // --- Cameras ----------------------------------------------------------
    //
    // The screens open whichever camera viewer is loaded, found by reflection so
    // neither Security Cameras nor Fortify Your Base is referenced at compile time.
    // Security Cameras wins when both are installed.

    const string ViewerMethod = "OpenViewer";

    /// <summary>
    /// A toast stays up for 2.5 s of unscaled time, so it expires on schedule whatever the game's
    /// time scale is.
    /// </summary>
    static void Toast(string s) { _toast = s; _toastUntil = Time.unscaledTime + 2.5f; }

    /// <summary>
    /// The name of the collider hit decides which room part is in view. The method returns true
    /// with hint set when the name matches a part, and false otherwise so the caller can handle the
    /// hit.
    /// </summary>
    public static bool Use(WoodKit.Placement.Placed p, RaycastHit hit, out string hint)
    {
        hint = null;
        // The checks below are ordinal prefix tests, so any child whose name begins with a part's
        // prefix counts as that part.
        string name = hit.collider != null ? hit.collider.gameObject.name : "";
        var me = Il2Cpp.Player.Local;
        bool inside = me != null && Inside(p, me.transform.position);
        var key = FybCommon.FortifyApi.UseKey;

        if (name.StartsWith("pr_button", StringComparison.Ordinal))
        {
            hint = p.Channel == Lockdown ? "[" + key + "] Lift lockdown"
                                         : "[" + key + "] LOCKDOWN (shut and lock the door)";
            // The button toggles only between Lockdown and Closed, so lifting lockdown leaves the
            // door shut; the toast reads the state SetState has just written.
            if (FybCommon.FortifyApi.KeyDown(key))
            { SetState(p, p.Channel == Lockdown ? Closed : Lockdown);
              Toast(p.Channel == Lockdown ? "LOCKDOWN. Door sealed." : "Lockdown lifted."); }
            return true;
        }
        if (name.StartsWith("pr_screens", StringComparison.Ordinal))
        {
            bool available = CamerasAvailable();
            hint = available ? "[" + key + "] Watch your cameras"
                             : "No security cameras (Security Cameras or Fortify Your Base adds them)";
            if (available && FybCommon.FortifyApi.KeyDown(key)) OpenCameras();
            return true;
        }
        if (name.StartsWith("pr_door", StringComparison.Ordinal))
        {
            // In lockdown, only someone inside the room volume may open the door. Doing so moves
            // straight to Open, which also ends lockdown.
            if (p.Channel == Lockdown)
            {
                hint = inside ? "Locked down    [" + key + "] Unlock and open" : "Locked from the inside";
                if (inside && FybCommon.FortifyApi.KeyDown(key)) SetState(p, Open);
            }
            else
            {
                hint = p.Channel == Open ? "[" + key + "] Close the bookshelf"
                                         : "[" + key + "] Pull the book (open)";
                if (FybCommon.FortifyApi.KeyDown(key))
                    SetState(p, p.Channel == Open ? Closed : Open);
            }
            return true;
        }
        return false;
    }

    public static void DrawGui()
    {
        float now = Time.unscaledTime;
        // The countdown shows only while a streak is running. For example, with EvadeSeconds of 10
        // and 7.3 s spent, left is 2.7 and CeilToInt shows 3s.
        if (_insideLocked > 0f)
        {
            float left = Mathf.Max(0f, PanicCore.EvadeSeconds - _insideLocked);
            var r = new Rect(Screen.width * 0.5f - 220f, Screen.height * 0.16f, 440f, 36f);
            WoodKit.Ui.Fill(r, new Color(0.35f, 0f, 0f, 0.6f));
            WoodKit.Ui.Text(r, $"HIDING IN THE PANIC ROOM   police lose you in {Mathf.CeilToInt(left)}s",
                            18, Color.white, TextAnchor.MiddleCenter, true, true);
        }
        if (now < _toastUntil)
        {
            var r = new Rect(Screen.width * 0.5f - 220f, Screen.height * 0.22f, 440f, 36f);
            WoodKit.Ui.Fill(r, new Color(0f, 0f, 0f, 0.6f));
            WoodKit.Ui.Text(r, _toast, 18, new Color(1f, 0.35f, 0.3f), TextAnchor.MiddleCenter, true, true);
        }
    }

    /// <summary>
    /// Loaded assemblies are scanned only on the first call; the flag is set first, so a failure is
    /// not retried every frame.
    /// </summary>
    static void Look()
    {
        if (_looked) return;
        _looked = true;
        foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
        {
            string n = asm.GetName().Name;
            // Only two assembly names are considered, each with its own viewer type and its own
            // feed collection.
            if (n != "EldeLio.SecurityCameras" && n != "HoldTheFort") continue;
            try
            {
                var type = asm.GetType(n == "HoldTheFort" ? "HoldTheFort.Cameras" : "SecurityCameras.Cameras");
                var open = type?.GetMethod(ViewerMethod, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (open == null) continue;
                Func<int> count = null;
                if (n == "EldeLio.SecurityCameras")
                {
                    var feeds = asm.GetType("SecurityCameras.Feeds");
                    var all = feeds?.GetProperty("All", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                    if (all != null) count = () => (all.GetValue(null) as System.Collections.ICollection)?.Count ?? 0;
                }
                else
                {
                    var placement = asm.GetType("HoldTheFort.Placement");
                    var fld = placement?.GetField("Feeds", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                    // Feeds is read from a field if one exists, otherwise from a property. The
                    // counter reads its ICollection Count at call time, giving 0 when the value is
                    // not a collection.
                    var prop = fld == null ? placement?.GetProperty("Feeds", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic) : null;
                    if (fld != null || prop != null)
                        count = () => ((fld != null ? fld.GetValue(null) : prop.GetValue(null)) as System.Collections.ICollection)?.Count ?? 0;
                }
                if (count == null) continue;
                // A candidate needs both a viewer method and a counter. The first qualifying one
                // is kept, except that a match from the assembly named on this line replaces any
                // earlier pick.
                if (_open == null || n == "EldeLio.SecurityCameras") { _open = open; _count = count; }
            }
            catch { }
        }
    }

    /// <summary>
    /// Cameras count as available only when a viewer was found and its feed collection is
    /// non-empty; a counter that throws reads as none.
    /// </summary>
    static bool CamerasAvailable()
    {
        Look();
        try { return _open != null && _count != null && _count() > 0; }
        catch { return false; }
    }

    static void OpenCameras()
    {
        try
        {
            // An argument list is built for whatever signature the viewer has: the first argument
            // is 0, and later ones take their declared default, else false for a bool, else null.
            var ps = _open.GetParameters();
            var args = new object[ps.Length];
            args[0] = 0;
            for (int i = 1; i < ps.Length; i++)
                args[i] = ps[i].HasDefaultValue ? ps[i].DefaultValue
                        : ps[i].ParameterType == typeof(bool) ? (object)false : null;
            _open.Invoke(null, args);
        }
        catch (Exception e) { WoodKit.Kit.Log?.Warning("Panic Room: cameras (" + e.Message + ")"); }
    }
}
