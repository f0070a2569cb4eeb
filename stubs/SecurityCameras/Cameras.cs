// Stand-in for the Security Cameras mod, which another author makes and no registry serves: two
// placed cameras and a viewer that says which feed it opened.
using System;
using System.Collections.Generic;

namespace SecurityCameras
{
    public static class Feeds
    {
        public static List<string> All { get; } = new List<string> { "Front door", "Back yard" };
    }

    public static class Cameras
    {
        public static void OpenViewer(int index, bool fullscreen = true) =>
            Console.WriteLine("Security Cameras: viewer opened on feed " + index + " (" + Feeds.All[index] + ")");
    }
}
