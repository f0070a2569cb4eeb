/*
 * The shared keys and notifications of the mod's kit: the use key, a key test for this frame and
 * game notifications carrying the icon the mod set.
 */
using Il2CppScheduleOne;
using UnityEngine;

namespace FybCommon;

public static class FortifyApi
{
    static string _icon;

    public static KeyCode UseKey => KeyCode.E;

    public static bool KeyDown(KeyCode key) => Input.GetKeyDown(key);

    public static void SetNotifyIcon(string name) => _icon = name;

    public static void Notify(string title, string text) => Notifications.Show(title, text, _icon);
}
