/*
 * What a mod built on WoodKit registers: its logger, price multiplier, custom placers, use
 * handlers and the hooks for created and re-read items; Catalog lists its items in the hardware
 * shops, and Host drives it all each frame once the mod is set up.
 */
using System;
using System.Collections.Generic;
using Il2CppScheduleOne;
using Il2CppScheduleOne.PlayerScripts;
using MelonLoader;
using UnityEngine;

namespace WoodKit;

public enum PlaceKind { Ground }

public sealed class ItemSpec
{
    public string Id, Name, Description;
    public int Price, StackLimit;
    public PlaceKind Kind;
    public float RotateStep;
    public Color IconColor;
    public Func<GameObject> BuildModel;
}

public static class Kit
{
    /// <summary>Places a held item in a way of its own; the hint is shown to the player.</summary>
    public delegate bool Placer(ItemSpec spec, Camera cam, Player player, out string hint);
    /// <summary>Handles the player looking at a placed item; true when the hit part is its own.</summary>
    public delegate bool User(Placement.Placed p, RaycastHit hit, out string hint);

    public static MelonLogger.Instance Log;
    public static Func<float> PriceMultiplier = () => 1f;
    public static readonly Dictionary<string, Placer> CustomPlace = new Dictionary<string, Placer>();
    public static readonly Dictionary<string, User> Use = new Dictionary<string, User>();
    public static event Action<Placement.Placed> Created;
    /// <summary>Called when an item's state arrives from elsewhere, such as a loaded save.</summary>
    public static Action<Placement.Placed> Reparse;
    public static KeyCode RotateKey = KeyCode.R;

    internal static void RaiseCreated(Placement.Placed p) => Created?.Invoke(p);
}

public static class Catalog
{
    public static readonly List<ItemSpec> Items = new List<ItemSpec>();

    /// <summary>Lists the item in both hardware shops at its price times the multiplier.</summary>
    public static void Add(ItemSpec spec)
    {
        Items.Add(spec);
        int price = Mathf.RoundToInt(spec.Price * Kit.PriceMultiplier());
        foreach (var shop in Shop.All)
            shop.Listings.Add(new ShopListing { Id = spec.Id, Name = spec.Name, Price = price });
    }
}

public static class Host
{
    const float Reach = 3f;
    static Action _beforeSave, _afterLoad, _reset;
    public static bool Ok;

    /// <summary>
    /// Ties the mod to the game: its logger, the uid prefix and save name of its items, the save and
    /// load hooks (reset runs before a loaded save's items are rebuilt) and the host's messages.
    /// </summary>
    public static void Init(MelonMod mod, string id, string name, string prefix,
                            Action beforeSave, Action afterLoad, Action reset)
    {
        Kit.Log = mod.LoggerInstance;
        Placement.Prefix = prefix;
        Placement.SaveName = id;
        _beforeSave = beforeSave; _afterLoad = afterLoad; _reset = reset;
        SaveManager.Saving += () => { _beforeSave?.Invoke(); Placement.Save(); };
        SaveManager.Loaded += () => { _reset?.Invoke(); Placement.Load(); _afterLoad?.Invoke(); };
        Lobby.HostReceived += Placement.Receive;
    }

    /// <summary>
    /// False until the mod is set up and a local player exists. Otherwise places the held item, or
    /// hands what the player looks at to its Use handler, and returns true.
    /// </summary>
    public static bool Update()
    {
        var me = Player.Local;
        if (!Ok || me == null) return false;
        string held = Inventory.Held, hint = null;
        var spec = held != null && Inventory.Count(held) > 0 ? Catalog.Items.Find(s => s.Id == held) : null;
        if (spec != null && Kit.CustomPlace.TryGetValue(spec.Id, out var place))
            place(spec, me.camera, me, out hint);
        else if (spec != null)
        {
            Placement.UpdatePlacing(spec, me.camera, me);
            hint = Placement.Hint;
        }
        else if (Physics.Raycast(me.camera.transform.position, me.camera.transform.forward, out RaycastHit hit, Reach))
        {
            var p = Placement.Owner(hit.collider.transform);
            if (p != null && Kit.Use.TryGetValue(p.Spec.Id, out var use)) use(p, hit, out hint);
        }
        Placement.Hint = hint;
        return true;
    }

    public static void DrawHint()
    {
        if (string.IsNullOrEmpty(Placement.Hint)) return;
        Ui.Text(new Rect(Screen.width * 0.5f - 300f, Screen.height * 0.62f, 600f, 30f), Placement.Hint,
                16, Color.white, TextAnchor.MiddleCenter, false, true);
    }
}

public static class Ui
{
    public static void Fill(Rect r, Color c)
    {
        var old = GUI.color;
        GUI.color = c;
        GUI.DrawTexture(r, Texture2D.whiteTexture);
        GUI.color = old;
    }

    public static void Text(Rect r, string text, int size, Color color, TextAnchor anchor, bool bold, bool shadow)
    {
        var style = new GUIStyle { fontSize = size, alignment = anchor, fontStyle = bold ? FontStyle.Bold : FontStyle.Normal };
        var old = GUI.color;
        if (shadow)
        {
            GUI.color = new Color(0f, 0f, 0f, 0.8f);
            GUI.Label(new Rect(r.x + 1f, r.y + 1f, r.width, r.height), text, style);
        }
        GUI.color = color;
        GUI.Label(r, text, style);
        GUI.color = old;
    }
}
