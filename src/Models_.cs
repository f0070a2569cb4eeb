/*
 * Builds the meshes and colliders for the three placeable pieces: the steel safe room, the
 * swinging secret bookcase and the fixed bookcase wall. Every piece is made of primitives under
 * one root, and all three use Bookcase, which draws a seeded set of shelves and calls FillRow to
 * stock each bay with books. The two doors use the same hierarchy: a hinge object at one end, a
 * body offset by half the width, and a BoxCollider child named "pr_door". The safe room also names
 * its button, screens and alarm light so they can be found by name. Only BookWall lacks a hinge.
 */
using UnityEngine;
using WoodKit;
namespace PanicRoom
{
    // A safe room you can build: every wall is heavy steel at the item's size, floor at its feet
    internal static class Models_
    {
        /// <summary>
        /// Each material is an expression-bodied property, so every read calls Models.Mat again
        /// with the same name and values.
        /// </summary>
        static Material Steel => Models.Mat("pr_steel", new Color(0.42f, 0.44f, 0.47f), 0.85f, 0.45f);
        static Material SteelDark => Models.Mat("pr_steeldark", new Color(0.20f, 0.21f, 0.23f), 0.8f, 0.4f);
        static Material Wood => Models.Mat("pr_wood", new Color(0.36f, 0.22f, 0.12f), 0f, 0.35f);
        static Material WoodLight => Models.Mat("pr_woodlight", new Color(0.50f, 0.33f, 0.19f), 0f, 0.3f);
        static Material Red => Models.Mat("pr_red", new Color(0.85f, 0.06f, 0.05f), 0.1f, 0.6f, new Color(1.2f, 0.05f, 0.05f));
        static Material Screen => Models.Mat("pr_screen", new Color(0.05f, 0.18f, 0.12f), 0f, 0.9f, new Color(0.15f, 0.7f, 0.4f));
        static Material Fabric => Models.Mat("pr_fabric", new Color(0.32f, 0.36f, 0.28f), 0f, 0.05f);
        static Material White => Models.Mat("pr_white", new Color(0.88f, 0.88f, 0.86f), 0f, 0.2f);
        static Material Led => Models.Mat("pr_led", new Color(0.9f, 0.95f, 1f), 0f, 0.5f, new Color(2.2f, 2.4f, 2.6f));

        /// <summary>
        /// A cube primitive with a fixed object name. The room's floor, ceiling and wall panels go
        /// through here so each has its own name, unlike the anonymous pieces made with Models.Box.
        /// </summary>
        static GameObject Solid(Transform p, string name, Vector3 pos, Vector3 size, Material m)
        {
            var g = Models.Prim(PrimitiveType.Cube, p, pos, size, m);
            g.name = name; return g;
        }

        // More colours than the kit's book palette so a wall of shelves looks varied
        static readonly Color[] BookCols = {
            new Color(0.55f, 0.10f, 0.10f), new Color(0.10f, 0.25f, 0.50f), new Color(0.15f, 0.40f, 0.20f),
            new Color(0.75f, 0.60f, 0.20f), new Color(0.40f, 0.20f, 0.45f), new Color(0.85f, 0.85f, 0.80f),
            new Color(0.20f, 0.20f, 0.22f), new Color(0.65f, 0.35f, 0.15f) };

        // Real spine colours: reds, blues, greens, tans, creams and near black
        static readonly Color[] Spines = {
            new Color(0.42f, 0.09f, 0.08f), new Color(0.12f, 0.17f, 0.30f), new Color(0.13f, 0.25f, 0.16f),
            new Color(0.55f, 0.43f, 0.27f), new Color(0.27f, 0.16f, 0.10f), new Color(0.78f, 0.74f, 0.64f),
            new Color(0.10f, 0.10f, 0.11f), new Color(0.33f, 0.13f, 0.20f), new Color(0.36f, 0.36f, 0.24f),
            new Color(0.62f, 0.30f, 0.12f), new Color(0.20f, 0.30f, 0.36f), new Color(0.50f, 0.47f, 0.42f) };

        static Material Walnut => Models.Mat("paint_walnut", new Color(0.28f, 0.17f, 0.10f), 0f, 0.42f);
        static Material WalnutEdge => Models.Mat("paint_walnut_edge", new Color(0.33f, 0.2f, 0.12f), 0f, 0.45f);
        static Material WallBack => Models.Mat("paint_wallback", new Color(0.86f, 0.85f, 0.82f), 0f, 0.15f);
        static Material Brass => Models.Mat("paint_brass", new Color(0.72f, 0.56f, 0.28f), 0.85f, 0.55f);
        static Material Ceramic => Models.Mat("paint_ceramic", new Color(0.84f, 0.84f, 0.80f), 0f, 0.75f);

        // Spine palette skewed toward dark and secondhand, so a full shelf reads as a
        // real, crowded collection instead of a primary rainbow
        static Material Spine(int i, System.Random r)
        {
            // The index picks both the colour and the material name, so there are at most twelve
            // book materials. The last argument is 0.38 for indices 0, 4 and 6 and 0.18 for all
            // the others.
            return Models.Mat("paint_book" + i, Spines[i], 0f, i == 6 || i == 4 || i == 0 ? 0.38f : 0.18f);
        }

        // The bookcase built as one wall of shelving, so it has to be stepped over
        internal static void Bookcase(Transform p, float w, float h, int seed, float zBack, bool backFace)
        {
            // The seeded generator makes the books the same on every build with the same seed. Any
            // change to the order or number of draws here or in FillRow changes the layout of
            // every shelf.
            var r = new System.Random(seed);
            const float D = 0.36f;                  // shelf depth
            // zF is the front face and zMid the centre of the case's depth, both measured from
            // zBack.
            float zF = zBack + D, zMid = zBack + D * 0.5f;
            // Outer back plate only when the case stands as a wall of its own
            if (backFace) Models.Box(p, new Vector3(0, h * 0.5f, zBack + 0.02f), new Vector3(w, h, 0.04f), WallBack).name = "back";
            // The walnut back panel is always drawn. Only the painted outer plate behind it
            // depends on backFace.
            Models.Box(p, new Vector3(0, h * 0.5f, zBack + 0.045f), new Vector3(w - 0.04f, h - 0.02f, 0.012f), Walnut);
            // Sides, top, sub-top brace and floor
            Models.Box(p, new Vector3(-w * 0.5f + 0.02f, h * 0.5f, zMid), new Vector3(0.04f, h, D), Walnut);
            Models.Box(p, new Vector3(w * 0.5f - 0.02f, h * 0.5f, zMid), new Vector3(0.04f, h, D), Walnut);
            Models.Box(p, new Vector3(0, h - 0.06f, zMid), new Vector3(w, 0.12f, D), Walnut);
            Models.Box(p, new Vector3(0, h - 0.015f, zMid + 0.02f), new Vector3(w, 0.03f, D + 0.04f), WalnutEdge);
            Models.Box(p, new Vector3(0, h - 0.11f, zF + 0.008f), new Vector3(w, 0.03f, 0.016f), WalnutEdge);
            Models.Box(p, new Vector3(0, 0.05f, zF - 0.03f), new Vector3(w - 0.08f, 0.10f, 0.02f), Walnut);
            // Front edge trim on the side posts
            Models.Box(p, new Vector3(-w * 0.5f + 0.03f, h * 0.5f, zF + 0.005f), new Vector3(0.06f, h - 0.02f, 0.02f), WalnutEdge);
            Models.Box(p, new Vector3(w * 0.5f - 0.03f, h * 0.5f, zF + 0.005f), new Vector3(0.06f, h - 0.02f, 0.02f), WalnutEdge);
            // Upright dividers splitting the wall into bays, so each bay reads as its
            // own compartment instead of one endless run of books
            int bays = Mathf.Max(1, Mathf.RoundToInt((w - 0.08f) / 0.95f));
            float iw = w - 0.08f, bw = iw / bays;
            // A divider is drawn only between bays, at k = 1 … bays − 1, because the side posts
            // already close the outer ends.
            for (int k = 1; k < bays; k++)
            {
                float dx = -iw * 0.5f + k * bw;
                Models.Box(p, new Vector3(dx, h * 0.5f, zMid), new Vector3(0.03f, h - 0.2f, D - 0.01f), Walnut);
                Models.Box(p, new Vector3(dx, h * 0.5f, zF + 0.005f), new Vector3(0.045f, h - 0.2f, 0.02f), WalnutEdge);
            }
            // Interior shelves: a board with a banded front edge
            const float PLY = 0.025f, GAP = 0.03f;
            float innerTop = h - 0.12f, innerBot = 0.10f;
            // There are at least two rows, each about 0.40 m. For h = 3, (2.88 − 0.10) / 0.40 =
            // 6.95 rounds to 7 rows with a step of about 0.397 m.
            int rows = Mathf.Max(2, Mathf.RoundToInt((innerTop - innerBot) / 0.40f));
            float step = (innerTop - innerBot) / rows;
            // The loop reaches s == rows, but that pass draws nothing and breaks at once. Boards
            // are laid at the bottom of each row, and the top of the last row is closed by the
            // brace under the top.
            for (int s = 0; s <= rows; s++)
            {
                float y = innerBot + s * step;
                if (s < rows)
                {
                    Models.Box(p, new Vector3(0, y + PLY * 0.5f, zMid), new Vector3(iw, PLY, D - 0.02f), Walnut);
                    Models.Box(p, new Vector3(0, y + PLY * 0.5f, zF - 0.008f), new Vector3(iw, PLY + 0.007f, 0.016f), WalnutEdge);
                }
                if (s == rows) break;
                // The headroom left for books in a row is the row height less GAP. A step of 0.397
                // leaves 0.367.
                float clear = step - GAP;
                for (int k = 0; k < bays; k++)
                {
                    float x0 = -iw * 0.5f + k * bw + GAP, x1 = x0 + bw - 2 * GAP;
                    // Each bay is filled on its own, inset by GAP on both sides. Books start on
                    // top of the board (y + PLY) and are measured back from just behind the front
                    // edge.
                    FillRow(p, r, x0, x1, y + PLY, clear, zF - GAP);
                }
            }
            // This runs only once the frame, shelves and all books are parented under p.
            Models.Combine(p);
        }

        // One shelf filled like a lived-in room: standing books, a flat stack, a brass
        // bookend, a gap and now and then a ceramic vase, so no two shelves look the same
        static void FillRow(Transform p, System.Random r, float x0, float x1, float y, float clear, float front)
        {
            // Walks left to right with x as the next free position, starting at a small random
            // offset of up to 0.04 m.
            float x = x0 + (float)r.NextDouble() * 0.04f;
            // About one row in ten (vaseRoll == 0) gets a vase placed somewhere in the middle half of the
            // row.
            int vaseRoll = r.Next(10);
            // Occasional ceramic vase near the middle of the row
            float cx = 0;
            if (vaseRoll == 0)
            {
                cx = x0 + (x1 - x0) * (0.25f + 0.5f * (float)r.NextDouble());
                Models.Rod(p, new Vector3(cx, y + 0.11f, front - 0.12f), 0.055f, 0.22f, Ceramic);
                Models.Rod(p, new Vector3(cx, y + 0.235f, front - 0.12f), 0.030f, 0.03f, Ceramic);
            }
            while (x < x1 - 0.03f)
            {
                // In a vase row, any position within 0.12 m of the vase is skipped in 0.02 m
                // steps, so no books are placed there.
                if (vaseRoll == 0 && Mathf.Abs(x - cx) < 0.12f) { x += 0.02f; continue; }
                // One draw chooses the next item: below 0.07 a flat stack, 0.07 to 0.10 an empty
                // gap, 0.10 to 0.12 a bookend (only past the first 0.1 m), and anything else a
                // standing book, which is about 88% of draws.
                double t = r.NextDouble();
                if (t < 0.07)
                {
                    // A small stack of books lying flat, one on top of the other
                    int n = 2 + r.Next(3);
                    float gw = 0.16f + (float)r.NextDouble() * 0.08f;
                    // A stack that would overrun the bay ends the whole row, not only this item.
                    if (x + gw > x1) break;
                    float gy = y;
                    for (int k = 0; k < n; k++)
                    {
                        // Each flat book is 0.025 to 0.05 m thick and a little narrower than the
                        // stack, and gy climbs by each thickness, so the books rest on one
                        // another.
                        float gh = 0.025f + (float)r.NextDouble() * 0.025f;
                        float cw = gw - (float)r.NextDouble() * 0.03f;
                        Models.Box(p, new Vector3(x + gw * 0.5f, gy + gh * 0.5f, front - 0.1f),
                            new Vector3(cw, gh, 0.17f + (float)r.NextDouble() * 0.05f), Spine(r.Next(12), r));
                        gy += gh;
                    }
                    x += gw + 0.02f;
                }
                else if (t < 0.1)
                {
                    x += 0.04f + (float)r.NextDouble() * 0.08f; // blank end of a run
                }
                else if (t < 0.12 && x > x0 + 0.1f)
                {
                    // Brass bookend standing against the right-hand books
                    Models.Box(p, new Vector3(x + 0.006f, y + 0.07f, front - 0.08f), new Vector3(0.012f, 0.14f, 0.12f), Brass);
                    x += 0.03f;
                }
                else
                {
                    // Height is 0.19 to 0.32 m, capped 0.03 below the headroom. With 0.367
                    // headroom the cap is 0.337, so it is reached only in shorter rows.
                    float h = Mathf.Min(clear - 0.03f, 0.19f + (float)r.NextDouble() * 0.13f);
                    float w = 0.018f + (float)r.NextDouble() * 0.04f;
                    // The first standing book that won't fit ends the row. The loop also stops
                    // once fewer than 0.03 m remain.
                    if (x + w > x1) break;
                    // Depth scales with height and is capped at 0.26. A 0.30 m book with factor
                    // 0.7 would be 0.21 deep.
                    float d = Mathf.Min(0.26f, h * (0.62f + (float)r.NextDouble() * 0.15f));
                    int ci = r.Next(12);
                    // A small random inset of up to 0.015 m staggers the spines, so the fronts
                    // don't line up exactly.
                    Models.Box(p, new Vector3(x + w * 0.5f, y + h * 0.5f, front - d * 0.5f - (float)r.NextDouble() * 0.015f),
                        new Vector3(w, h, d), Spine(ci, r));
                    x += w + 0.002f;
                }
            }
        }

        internal static void Shelf(Transform p, float w, float h, int seed)
        {
            // Set 0.12 forward with no outer plate, so it covers the face of whatever stands
            // behind it.
            Bookcase(p, w, h, seed, zBack: 0.12f, backFace: false);
        }

        static void WallCase(Transform p, int seed)
        {
            // The full-wall size shared by the secret door and the bookshelf wall: 2 m wide, 3 m
            // tall, back at z = −0.1.
            Bookcase(p, 2f, 3f, seed, zBack: -0.1f, backFace: true);
        }

        // A door built like a free-standing bookcase: it hinges at its end, not its middle
        static void Door(Transform room, Vector3 hingeAt, float w, float h, int seed)
        {
            // The hinge sits at hingeAt, and the body is offset by half the width. Turning the
            // hinge swings the whole door about its left end.
            var hinge = new GameObject("pr_hinge");
            hinge.transform.SetParent(room, false);
            hinge.transform.localPosition = hingeAt;
            var body = new GameObject("pr_doorbody");
            body.transform.SetParent(hinge.transform, false);
            body.transform.localPosition = new Vector3(w * 0.5f, 0, 0);
            // Shelf combines its pieces first. The steel plate and the collider are added to the
            // body afterwards.
            Shelf(body.transform, w, h, seed);
            // A thin steel plate behind the shelves, so the door shows steel from inside the room.
            Models.Box(body.transform, new Vector3(0, h * 0.5f, -0.01f), new Vector3(w - 0.02f, h - 0.02f, 0.02f), SteelDark);
            // The collider object is named "pr_door", the key PanicCore registers in
            // Placement.NetOps.
            var col = new GameObject("pr_door");
            col.transform.SetParent(body.transform, false);
            var box = col.AddComponent<BoxCollider>();
            // The collider spans z -0.01 to 0.48, which covers the bookcase that Shelf sets from
            // 0.12 to 0.48, and the full width and height.
            box.center = new Vector3(0, h * 0.5f, 0.235f); box.size = new Vector3(w, h, 0.49f);
        }

        // Placed standalone: a full-wall bookcase hinged at its left end
        internal static GameObject SecretShelf()
        {
            var root = Models.NewRoot("pr_secretshelf");
            var hinge = new GameObject("pr_hinge"); hinge.transform.SetParent(root.transform, false);
            // The hinge at x = −1 and the body at +1 put the 2 m case between −1 and 1, with the
            // pivot on its left edge.
            hinge.transform.localPosition = new Vector3(-1f, 0, 0);
            var body = new GameObject("pr_doorbody"); body.transform.SetParent(hinge.transform, false);
            body.transform.localPosition = new Vector3(1f, 0, 0);
            // Uses seed 7, the same as BookWall, so the secret door and the fixed walls carry
            // identical books and look the same.
            WallCase(body.transform, 7);
            var col = new GameObject("pr_door"); col.transform.SetParent(body.transform, false);
            var box = col.AddComponent<BoxCollider>();
            // Covers z −0.1 to 0.26, exactly the case WallCase builds from zBack −0.1 with 0.36
            // depth.
            box.center = new Vector3(0, 1.5f, 0.08f); box.size = new Vector3(2f, 3f, 0.36f);
            return root;
        }

        // The same full-wall bookcase, but permanent, for snapping next to the secret one
        internal static GameObject BookWall()
        {
            var root = Models.NewRoot("pr_bookwall");
            // Same size, seed and collider as SecretShelf, but with no hinge and a collider named
            // "pr_shelfwall" instead of "pr_door", so it does not get the door handling.
            WallCase(root.transform, 7);
            // Collider the same size as the secret door's
            var col = new GameObject("pr_shelfwall");
            col.transform.SetParent(root.transform, false);
            var box = col.AddComponent<BoxCollider>();
            box.center = new Vector3(0, 1.5f, 0.08f); box.size = new Vector3(2f, 3f, 0.36f);
            return root;
        }

        // The bunker itself, origin on the floor at its middle, front wall open
        internal static GameObject Room()
        {
            var root = Models.NewRoot("pr_panicroom");
            var a = root.transform;
            // Width, depth, height and wall thickness in metres. The front wall stands at z = D /
            // 2 = 1.6.
            const float W = 3.2f, D = 3.2f, H = 2.6f, T = 0.08f;

            Solid(a, "pr_floor", new Vector3(0, 0.02f, 0), new Vector3(W, 0.04f, D), SteelDark);
            Solid(a, "pr_ceiling", new Vector3(0, H, 0), new Vector3(W, T, D), Steel);
            Solid(a, "pr_wall_back", new Vector3(0, H * 0.5f, -D * 0.5f), new Vector3(W, H, T), Steel);
            Solid(a, "pr_wall_l", new Vector3(-W * 0.5f, H * 0.5f, 0), new Vector3(T, H, D), Steel);
            Solid(a, "pr_wall_r", new Vector3(W * 0.5f, H * 0.5f, 0), new Vector3(T, H, D), Steel);
            // Front wall framed around the doorway: two pieces either side, one over it
            const float dwW = 1.3f, dwH = 2.2f;
            // The doorway is centred at x = −0.6 and 1.3 m wide, so it runs from −1.25 to 0.05.
            float dwx = -0.6f;
            float leftEdge = -W * 0.5f, rightEdge = W * 0.5f;
            // The widths of the wall either side of the doorway: lw = −1.25 − (−1.6) = 0.35 and rw
            // = 1.6 − 0.05 = 1.55.
            float lw = (dwx - dwW * 0.5f) - leftEdge;
            float rw = rightEdge - (dwx + dwW * 0.5f);
            Solid(a, "pr_wall_fl", new Vector3((leftEdge + (dwx - dwW * 0.5f)) * 0.5f, H * 0.5f, D * 0.5f),
                new Vector3(lw, H, T), Steel);
            Solid(a, "pr_wall_fr", new Vector3((rightEdge + (dwx + dwW * 0.5f)) * 0.5f, H * 0.5f, D * 0.5f),
                new Vector3(rw, H, T), Steel);
            // The lintel fills the 0.4 m between the doorway top (2.2) and the ceiling (2.6),
            // centred at 2.4.
            Solid(a, "pr_wall_ft", new Vector3(dwx, (H + dwH) * 0.5f, D * 0.5f), new Vector3(dwW, H - dwH, T), Steel);
            // Bookshelf outer faces either side of the doorway
            var outL = new GameObject("pr_out_l").transform;
            outL.SetParent(a, false);
            // The outer bookcases stand on the outside face of the front wall (z = 1.64), each
            // centred on its wall piece. Seeds 3 and 5 keep their books from matching each other
            // or the door.
            outL.localPosition = new Vector3(leftEdge + lw * 0.5f, 0, D * 0.5f + T * 0.5f);
            Shelf(outL, lw, dwH, 3);
            var outR = new GameObject("pr_out_r").transform;
            outR.SetParent(a, false);
            outR.localPosition = new Vector3(rightEdge - rw * 0.5f, 0, D * 0.5f + T * 0.5f);
            Shelf(outR, rw, dwH, 5);
            // A 0.32 m deep wooden header across the full width above the doorway, flush with the
            // depth of the bookcases below it.
            Models.Box(a, new Vector3(0, (H + dwH) * 0.5f, D * 0.5f + T * 0.5f + 0.16f),
                new Vector3(W, H - dwH, 0.32f), Wood);
            // The door hinges at the left doorway edge (x = −1.25) and spans the 1.3 m opening to
            // 0.05, sitting just in front of the wall.
            Door(a, new Vector3(dwx - dwW * 0.5f, 0, D * 0.5f + T * 0.5f + 0.02f), dwW, dwH, 11);

            // Bed along the back wall
            Models.Box(a, new Vector3(1f, 0.22f, -0.6f), new Vector3(0.85f, 0.08f, 1.9f), SteelDark);
            Models.Box(a, new Vector3(1f, 0.30f, -0.6f), new Vector3(0.8f, 0.1f, 1.85f), Fabric);
            Models.Box(a, new Vector3(1f, 0.38f, -1.35f), new Vector3(0.6f, 0.08f, 0.3f), White);
            // i % 2 picks the left or right side and i < 2 picks the head or foot end, giving one
            // leg at each corner.
            for (int i = 0; i < 4; i++)
                Models.Box(a, new Vector3(1f + (i % 2 == 0 ? -0.38f : 0.38f), 0.1f, -0.6f + (i < 2 ? -0.9f : 0.9f)),
                    new Vector3(0.04f, 0.2f, 0.04f), Steel);

            // Supply rack: shelves of water and tinned food along the side
            for (int s = 0; s < 3; s++)
            {
                // Shelves at heights 0.4, 0.95 and 1.5. Six items run along each, from z −1.3 to
                // 0.05.
                float y = 0.4f + s * 0.55f;
                Models.Box(a, new Vector3(-1.35f, y, -0.6f), new Vector3(0.4f, 0.03f, 1.6f), Steel);
                for (int i = 0; i < 6; i++)
                {
                    // The bottom shelf holds water jugs and the others boxes. i % 3 cycles through
                    // three box materials, which differ only in red.
                    bool jug = s == 0;
                    Models.Box(a, new Vector3(-1.35f, y + (jug ? 0.16f : 0.08f), -1.3f + i * 0.27f),
                        jug ? new Vector3(0.2f, 0.3f, 0.2f) : new Vector3(0.18f, 0.14f, 0.22f),
                        jug ? Models.Mat("pr_jug", new Color(0.6f, 0.8f, 0.95f), 0f, 0.8f)
                            : Models.Mat("pr_box" + (i % 3), new Color(0.55f + 0.1f * (i % 3), 0.45f, 0.25f), 0f, 0.2f));
                }
            }

            // Monitor wall above a desk
            Models.Box(a, new Vector3(-0.35f, 0.75f, -1.3f), new Vector3(1.5f, 0.05f, 0.5f), SteelDark); // desk
            Models.Box(a, new Vector3(-0.35f, 0.37f, -1.5f), new Vector3(1.4f, 0.72f, 0.04f), SteelDark); // panel
            var screens = new GameObject("pr_screens");
            screens.transform.SetParent(a, false);
            // Three monitors at x −0.95, −0.35 and 0.25, each a black bezel with a glowing screen
            // just in front of it.
            for (int i = 0; i < 3; i++)
            {
                float x = -0.95f + i * 0.6f;
                Models.Box(screens.transform, new Vector3(x, 1.25f, -1.52f), new Vector3(0.56f, 0.34f, 0.04f), Models.BlackPlastic);
                Models.Box(screens.transform, new Vector3(x, 1.25f, -1.495f), new Vector3(0.52f, 0.3f, 0.01f), Screen);
            }
            // One collider on the parent covers all three monitors, centred on the middle one and
            // 1.9 m wide.
            var scol = screens.AddComponent<BoxCollider>();
            scol.center = new Vector3(-0.35f, 1.25f, -1.5f); scol.size = new Vector3(1.9f, 0.4f, 0.1f);

            // The lockdown button on a hazard plate, inside the front wall
            Models.Box(a, new Vector3(0.45f, 1.3f, D * 0.5f - 0.06f), new Vector3(0.22f, 0.22f, 0.04f), Models.Hazard);
            // The cylinder is turned 90° about x so its face points out from the inside of the
            // front wall.
            var btn = Models.Prim(PrimitiveType.Cylinder, a, new Vector3(0.45f, 1.3f, D * 0.5f - 0.10f),
                new Vector3(0.13f, 0.03f, 0.13f), Red, new Vector3(90, 0, 0), false);
            btn.name = "pr_buttonmesh";
            // A separate object named "pr_button" holds the collider, which is 0.3 m square and
            // larger than the 0.13 m mesh.
            var hit = new GameObject("pr_button");
            hit.transform.SetParent(a, false);
            var bc = hit.AddComponent<BoxCollider>();
            bc.center = new Vector3(0.45f, 1.3f, D * 0.5f - 0.1f); bc.size = new Vector3(0.3f, 0.3f, 0.12f);

            // Lights: bright strip inside, red alarm light that starts switched off
            Models.Box(a, new Vector3(0, H - 0.06f, 0), new Vector3(2.6f, 0.03f, 0.06f), Led);
            Models.AddPointLight(a, "pr_light", new Vector3(0, H - 0.30f, 0), 5.5f, 1.6f, new Color(0.92f, 0.96f, 1f));
            var warn = Models.AddPointLight(a, "pr_alarm", new Vector3(0, H - 0.25f, 0.8f), 5f, 3f, new Color(1f, 0.08f, 0.05f));
            // The red alarm light is created switched off. Only the white light is on when the
            // room is first built.
            warn.gameObject.SetActive(false);

            return root;
        }
    }
}
