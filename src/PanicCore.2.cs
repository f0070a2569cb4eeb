/*
 * A MelonLoader mod entry point that registers the panic room and the secret bookshelf door as
 * shop items, with the Models_ builders as their models and Rooms as their behaviour. It also sets
 * up two preferences, for the evasion time and the price multiplier. Each frame it forwards update
 * and GUI calls to Rooms once Host allows it.
 */
using FybCommon;
using MelonLoader;
using UnityEngine;
using WoodKit;

namespace PanicRoom;

public sealed class PanicCore : MelonMod
{
    internal const string RoomId = "pr_panicroom";
    internal const string ShelfId = "pr_secretshelf";
    private static MelonPreferences_Entry<float> _price;
    private static MelonPreferences_Entry<float> _evade;
    /// <summary>
    /// Falls back to 12 s before the entry exists and clamps to 3–120, so a setting of 200 gives
    /// 120.
    /// </summary>
    internal static float EvadeSeconds => Mathf.Clamp(_evade?.Value ?? 12f, 3f, 120f);

    public override void OnInitializeMelon()
    {
        try
        {
            Host.Init(this, "PanicRoom", "Panic Room", "prm_", null, null, Rooms.Reset);
            // Reuses an existing PanicRoom category if there is one.
            var cat = MelonPreferences.GetCategory("PanicRoom") ?? MelonPreferences.CreateCategory("PanicRoom", "Panic Room");
            _evade = cat.CreateEntry("SecondsToLoseThePolice", 12f, "Seconds to lose the police",
                "How long you need to stay locked inside before the police lose your trail (3 to 120).");
            _price = cat.CreateEntry("PriceMultiplier", 1f, "Price multiplier",
                "Multiplies the shop prices (1 = normal, 0 = free). Applies after a game restart.");
            // Read lazily on each call, and negative values become 0.
            Kit.PriceMultiplier = () => Mathf.Max(0f, _price?.Value ?? 1f);
            FortifyApi.SetNotifyIcon("safe");

            Catalog.Add(new ItemSpec
            {
                Id = RoomId,
                Name = "Panic Room",
                Price = 9500f,
                Kind = PlaceKind.Ground,
                StackLimit = 1,
                RotateStep = 90f,
                IconColor = new Color(0.35f, 0.37f, 0.40f),
                Description = "A 3 x 3 m steel safe room you can drop into any house, shed or warehouse. From outside it's a wall of "
                              + "bookshelves; pull the right one and it swings open. Inside: a cot, supplies, a camera monitor wall and a big "
                              + "red LOCKDOWN button. Lock yourself in while the police are after you and they lose your trail.",
                BuildModel = Models_.Room,
            });
            Catalog.Add(new ItemSpec
            {
                Id = ShelfId,
                Name = "Secret Bookshelf Door",
                Price = 1800f,
                Kind = PlaceKind.Ground,
                StackLimit = 4,
                RotateStep = 90f,
                IconColor = new Color(0.45f, 0.30f, 0.18f),
                Description = "A full bookshelf that swings open like a door. Put it in front of a doorway, a closet or your stash room. Press E to open or close it.",
                BuildModel = Models_.SecretShelf,
            });
            Kit.Use[RoomId] = Rooms.Use;
            Kit.Use[ShelfId] = Rooms.Use;
            Kit.Created += Rooms.Created;
            Kit.Reparse = Rooms.Reparse;
            Placement.NetOps["pr_door"] = Rooms.HostDoor;
            // Set only after every registration above has succeeded. Any exception skips it and is
            // logged instead.
            Host.Ok = true;
            LoggerInstance.Msg("Panic Room loaded. The Panic Room and the Secret Bookshelf Door are at Dan's Hardware and Handy Hank's Hardware.");
        }
        catch (System.Exception ex) { LoggerInstance.Error("Panic Room couldn't start: " + ex.Message + ". It needs MelonLoader 0.7 and S1API (Bars fork) 3.2.3 or newer."); }
    }

    public override void OnUpdate()
    {
        if (!Host.Update()) return;
        try { Rooms.Update(); }
        catch (System.Exception ex) { if (Time.frameCount % 600 == 0) LoggerInstance.Warning("Panic Room: " + ex.Message); }
    }

    public override void OnGUI()
    {
        Host.DrawHint();
        try { Rooms.DrawGui(); } catch { }
    }
}
