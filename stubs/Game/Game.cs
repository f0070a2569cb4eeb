// Stand-in for the game the mod is loaded into: the local player with the police pursuit, the two
// hardware shops, the player's inventory and cash, notifications, saving and the lobby. The game
// is a host program no registry serves, so only what the mod's kit calls is here. One process
// stands in for both ends of the lobby: a guest's message is handed to the host's handlers in
// this same process on the next frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Il2CppScheduleOne.PlayerScripts
{
    public sealed class Player
    {
        public static Player Local { get; set; }
        public Transform transform { get; }
        public Camera camera { get; }
        public PlayerCrimeData CrimeData { get; } = new PlayerCrimeData();

        /// <summary>The player stands at its feet; the camera is at eye height.</summary>
        public Player()
        {
            transform = new GameObject("Player").transform;
            var eye = new GameObject("PlayerCamera");
            eye.transform.SetParent(transform, false);
            eye.transform.localPosition = new Vector3(0, 1.6f, 0);
            camera = eye.AddComponent<Camera>();
        }
    }

    public sealed class PlayerCrimeData
    {
        public enum EPursuitLevel { None, Investigating, Arresting, NonLethal, Lethal }
        public EPursuitLevel CurrentPursuitLevel { get; set; }
        /// <summary>The police give up the chase.</summary>
        public void SetEvaded() => CurrentPursuitLevel = EPursuitLevel.None;
    }
}

namespace Il2CppScheduleOne
{
    public sealed class ShopListing
    {
        public string Id, Name;
        public int Price;
    }

    public sealed class Shop
    {
        public static readonly List<Shop> All = new List<Shop> { new Shop("Dan's Hardware"), new Shop("Handy Hank's Hardware") };
        public string Name { get; }
        public List<ShopListing> Listings { get; } = new List<ShopListing>();
        Shop(string name) { Name = name; }

        public string Buy(string id)
        {
            var l = Listings.Find(x => x.Id == id);
            if (l == null) return Name + " doesn't sell " + id;
            if (Inventory.Cash < l.Price) return "Not enough cash for " + l.Name;
            Inventory.Cash -= l.Price;
            Inventory.Add(id, 1);
            return "Bought " + l.Name + " for $" + l.Price;
        }
    }

    public static class Inventory
    {
        public static float Cash = 50000f;
        public static readonly Dictionary<string, int> Items = new Dictionary<string, int>();
        /// <summary>The item id in the player's hand, or null.</summary>
        public static string Held;
        public static int Count(string id) => Items.TryGetValue(id, out int n) ? n : 0;
        public static void Add(string id, int n) => Items[id] = Count(id) + n;
    }

    public static class Notifications
    {
        public static void Show(string title, string text, string icon) =>
            Console.WriteLine("(notification, " + (icon ?? "no icon") + ") " + title + ": " + text);
    }

    public static class SaveManager
    {
        public const string Folder = "Saves";
        public static event Action Saving, Loaded;
        public static void Save() => Saving?.Invoke();
        public static void Load() => Loaded?.Invoke();
    }

    public static class Lobby
    {
        static readonly List<string> _sent = new List<string>();
        public static bool IsGuest { get; set; }
        /// <summary>Host side: (sender, text) for each message a guest sent.</summary>
        public static event Action<string, string> HostReceived;
        public static void SendToHost(string text) => _sent.Add(text);

        /// <summary>The game's part each frame: hands the last frame's messages to the host.</summary>
        public static void Deliver()
        {
            var batch = _sent.ToArray();
            _sent.Clear();
            foreach (var m in batch) HostReceived?.Invoke("guest", m);
        }
    }
}
