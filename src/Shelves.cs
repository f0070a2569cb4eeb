/*
 * Finds a wall-slot Snap method by reflection on first use and, while a shelf is being placed,
 * asks it for the slot under the camera. When a slot comes back, Place turns the shelf to face the
 * camera, applies a half turn the player can toggle, and passes the pose to WoodKit's snapped
 * placement. Otherwise it falls back to WoodKit's normal placement and its hint.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace PanicRoom;

/// <summary>
/// Snapping a shelf to a House Builder wall.
///
/// House Builder hands back a position and a rotation for the wall slot in view;
/// the shelf is turned to face the camera, and the rotate key turns it round.
/// Without House Builder the shelf is placed like any other item.
/// </summary>
internal static class Shelves
{
    static MethodInfo _snap;
    static bool _looked;
    /// <summary>
    /// The rotate key toggles this flag, and it is kept between frames and placements, so a turned
    /// shelf stays turned.
    /// </summary>
    static bool _flip;

    static bool Snap(Camera cam, out Vector3 pos, out Quaternion rot, out string problem)
    {
        pos = Vector3.zero; rot = Quaternion.identity; problem = null;
        // The assembly scan and its log message happen once; if no type is found, later calls
        // return false at once.
        if (!_looked)
        {
            _looked = true;
            try
            {
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    var t = asm.GetType("HouseBuilder.WallSlots");
                    if (t != null) { _snap = t.GetMethod("Snap", BindingFlags.Public | BindingFlags.Static); break; }
                }
                WoodKit.Kit.Log?.Msg(_snap != null
                    ? "Bookshelves snap into House Builder walls."
                    : "House Builder isn't installed (or is older than 1.3.1): bookshelves stand on the floor.");
            }
            catch { }
        }
        if (_snap == null) return false;
        try
        {
            // Reflection writes the three out parameters into args[1] to args[3]; any exception,
            // including a failed cast, counts as no slot.
            var args = new object[] { cam, null, null, null };
            if (!(bool)_snap.Invoke(null, args)) return false;
            pos = (Vector3)args[1];
            rot = (Quaternion)args[2];
            problem = (string)args[3];
            return true;
        }
        catch { return false; }
    }

    /// <summary>
    /// Places a shelf in the wall slot being looked at, facing the camera; the
    /// rotate key turns it the other way. Without a slot it places normally.
    /// </summary>
    public static bool Place(WoodKit.ItemSpec spec, Camera cam,
                             Il2CppScheduleOne.PlayerScripts.Player player, out string hint)
    {
        if (Snap(cam, out Vector3 pos, out Quaternion slotRot, out string problem))
        {
            if (FybCommon.FortifyApi.KeyDown(WoodKit.Kit.RotateKey)) _flip = !_flip;
            // Faces out from the wall, toward the camera.
            Vector3 away = cam.transform.position - pos; away.y = 0f;
            if (Vector3.Dot(slotRot * Vector3.forward, away) < 0)
                slotRot *= Quaternion.Euler(0f, 180f, 0f);
            // The flip is applied after the face-the-camera correction, so toggling it puts the
            // shelf's back toward the camera.
            if (_flip) slotRot *= Quaternion.Euler(0f, 180f, 0f);
            WoodKit.Placement.PlaceSnapped(spec, pos, slotRot, problem,
                $"    [{WoodKit.Kit.RotateKey}] Turn the books the other way", out hint);
            return true;
        }
        // Both branches return true, so the caller treats the shelf as handled either way.
        WoodKit.Placement.UpdatePlacing(spec, cam, player);
        hint = WoodKit.Placement.Hint;
        return true;
    }
}
