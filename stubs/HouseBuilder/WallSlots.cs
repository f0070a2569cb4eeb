// Stand-in for the House Builder mod, which another author makes and no registry serves: a small
// house of box-collider walls (x 10 to 18, z 0 to 6, 3 m tall), cut into 2 m wall slots, with a
// window in the middle slot of the east wall.
using UnityEngine;

namespace HouseBuilder
{
    public static class WallSlots
    {
        const float Reach = 8f, Slot = 2f;
        static readonly Transform[] Walls;

        /// <summary>The house stands as soon as the mod is first called.</summary>
        static WallSlots() => Walls = new[]
        {
            Wall("south", new Vector3(14, 0, 0), 0f, 8f), Wall("north", new Vector3(14, 0, 6), 180f, 8f),
            Wall("west", new Vector3(10, 0, 3), 90f, 6f), Wall("east", new Vector3(18, 0, 3), -90f, 6f),
        };

        static Transform Wall(string name, Vector3 pos, float yaw, float length)
        {
            var g = new GameObject("hb_wall_" + name);
            g.transform.position = pos;
            g.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
            var box = g.AddComponent<BoxCollider>();
            box.center = new Vector3(0f, 1.5f, 0f);
            box.size = new Vector3(length, 3f, 0.2f);
            return g.transform;
        }

        /// <summary>
        /// The wall slot the camera aims at: its centre on the floor line and the wall's rotation.
        /// A slot that can't take a piece still answers, with the reason in problem.
        /// </summary>
        public static bool Snap(Camera cam, out Vector3 pos, out Quaternion rot, out string problem)
        {
            pos = Vector3.zero; rot = Quaternion.identity; problem = null;
            var eye = cam.transform;
            if (!Physics.Raycast(eye.position, eye.forward, out RaycastHit hit, Reach)) return false;
            var wall = System.Array.IndexOf(Walls, hit.collider.transform);
            if (wall < 0) return false;
            var t = Walls[wall];
            float length = ((BoxCollider)hit.collider).size.x;
            int slots = Mathf.RoundToInt(length / Slot);
            int k = Mathf.Clamp((int)((t.InverseTransformPoint(hit.point).x + length * 0.5f) / Slot), 0, slots - 1);
            pos = t.TransformPoint(new Vector3(-length * 0.5f + Slot * (k + 0.5f), 0f, 0f));
            rot = t.rotation;
            if (t.name == "hb_wall_east" && k == 1) problem = "A window stands in this wall slot";
            return true;
        }
    }
}
