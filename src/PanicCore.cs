/*
 * A MelonLoader mod entry point that sets the mod up once and then drives it every frame. At start
 * it registers with Host, creates two preferences, installs the price multiplier and adds three
 * shop items whose models come from Models_. It then connects placement, use, creation and door
 * handlers from Rooms and Shelves. Each frame, Rooms.Update runs only when Host.Update returns
 * true, and every GUI pass draws Host's hint and then Rooms' interface.
 */
using MelonLoader;
using UnityEngine;
using WoodKit;

namespace PanicRoom
{
    public sealed class PanicCore : MelonMod
    {
        /// <summary>
        /// Matches the root object name that Models_.Room gives the safe room.
        /// </summary>
        internal const string RoomId = "pr_panicroom";
        internal const string ShelfId = "pr_secretshelf";
        static MelonPreferences_Entry<float> _price, _evade;

        /// <summary>
        /// Before the entry exists this falls back to 12 s. Values are clamped to 3–120, so a
        /// setting of 200 gives 120 and 1 gives 3.
        /// </summary>
        internal static float EvadeSeconds => Mathf.Clamp(_evade?.Value ?? 12f, 3f, 120f);

        public override void OnInitializeMelon()
        {
            try
            {
                Host.Init(this, "PanicRoom", "Panic Room", "prm_", null, null, Rooms.Reset);
                // Reuses the category if it is already registered, otherwise creates it.
                var cat = MelonPreferences.GetCategory("PanicRoom")
                          ?? MelonPreferences.CreateCategory("PanicRoom", "Panic Room");
                _evade = cat.CreateEntry("SecondsToLoseThePolice", 12f, "Seconds to lose the police",
                    "How long you need to stay locked inside before the police lose your trail (3 to 120).");
                _price = cat.CreateEntry("PriceMultiplier", 1f, "Price multiplier",
                    "Multiplies the shop prices (1 = normal, 0 = free). Applies after a game restart.");
                // The delegate reads the entry each time Kit calls it. Negative settings become 0,
                // which the description calls free.
                Kit.PriceMultiplier = () => Mathf.Max(0f, _price?.Value ?? 1f);
                FybCommon.FortifyApi.SetNotifyIcon("safe");
                // StackLimit is 1 for the room, 4 for secret doors and 8 for bookshelf walls.
                Catalog.Add(new ItemSpec
                {
                    Id = RoomId, Name = "Panic Room", Price = 9500,
                    Kind = PlaceKind.Ground, StackLimit = 1, RotateStep = 90f,
                    IconColor = new Color(0.35f, 0.37f, 0.40f),
                    Description = "A 3 x 3 m steel safe room you can drop into any house, shed or warehouse. " +
                                  "From outside it's a wall of bookshelves; pull the right one and it swings open. " +
                                  "Inside: a cot, supplies, a camera monitor wall and a big red LOCKDOWN button. " +
                                  "Lock yourself in while the police are after you and they lose your trail.",
                    BuildModel = Models_.Room
                });
                Catalog.Add(new ItemSpec
                {
                    Id = ShelfId, Name = "Secret Bookshelf Door", Price = 1800,
                    Kind = PlaceKind.Ground, StackLimit = 4, RotateStep = 90f,
                    IconColor = new Color(0.45f, 0.3f, 0.18f),
                    Description = "A floor-to-ceiling bookcase the size of a full wall (2 m wide, one storey tall) " +
                                  "that swings open like a door. In a House Builder house it snaps into a wall " +
                                  "line like a wall, so the hidden room behind it looks like any other wall. " +
                                  "Line it up with Bookshelf Walls and nobody can tell which one opens. " +
                                  "Press E to open or close it.",
                    BuildModel = Models_.SecretShelf
                });
                Catalog.Add(new ItemSpec
                {
                    Id = "pr_bookwall", Name = "Bookshelf Wall", Price = 900,
                    Kind = PlaceKind.Ground, StackLimit = 8, RotateStep = 90f,
                    IconColor = new Color(0.4f, 0.26f, 0.16f),
                    Description = "The same floor-to-ceiling bookcase as the Secret Bookshelf Door, but it doesn't " +
                                  "open. A full wall wide and a storey tall; in a House Builder house it snaps into " +
                                  "a wall line like a wall. Put them next to the secret door so nobody knows which " +
                                  "one is the way in.",
                    BuildModel = Models_.BookWall
                });
                // Both bookcases share Shelves.Place, but only the room and the secret door get a
                // Use handler, so the bookshelf wall stays static.
                Kit.CustomPlace[ShelfId] = Shelves.Place;
                Kit.CustomPlace["pr_bookwall"] = Shelves.Place;
                Kit.Use[RoomId] = Rooms.Use;
                Kit.Use[ShelfId] = Rooms.Use;
                Kit.Created += Rooms.Created;
                Kit.Reparse = Rooms.Reparse;
                // The key matches the name of the door collider built in Models_.Door and
                // Models_.SecretShelf.
                Placement.NetOps["pr_door"] = Rooms.HostDoor;
                // Set only after every registration above has run. An exception anywhere earlier
                // leaves it unset and goes to the catch.
                Host.Ok = true;
                LoggerInstance.Msg("Panic Room loaded. The Panic Room, the Secret Bookshelf Door and the Bookshelf Wall are at Dan's Hardware and Handy Hank's Hardware.");
            }
            catch (System.Exception ex) { LoggerInstance.Error("Panic Room couldn't start: " + ex.Message + ". It needs MelonLoader 0.7 and S1API (Bars fork) 3.2.3 or newer."); }
        }

        public override void OnUpdate()
        {
            if (!Host.Update()) return;
            // A failing Rooms.Update is caught on every frame but logged only on frames divisible
            // by 600, so a repeating error doesn't flood the log.
            try { Rooms.Update(); } catch (System.Exception ex)
            { if (Time.frameCount % 600 == 0) LoggerInstance.Warning("Panic Room: " + ex.Message); }
        }

        public override void OnGUI()
        {
            Host.DrawHint();
            // Errors while drawing Rooms' GUI are swallowed without logging. The hint above is
            // drawn first either way.
            try { Rooms.DrawGui(); } catch { }
        }
    }
}
