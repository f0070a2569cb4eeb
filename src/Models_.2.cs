/*
 * Builds the visuals and colliders for a panic room and a standalone secret bookshelf door out of
 * boxes and primitives, all parented under roots from Models.NewRoot. Room and SecretShelf both
 * build their shelf door through Door, which hangs a Shelf under a hinge object so turning the
 * hinge swings the whole shelf. Shelf also lines the outside of the room's front wall. Each
 * shelf's books come from a seeded System.Random, so a given seed gives the same layout on every
 * build.
 */
using UnityEngine;
using WoodKit;

namespace PanicRoom;

internal static class Models_
{
    /// <summary>
    /// Each material property calls Models.Mat again on every access, with its own key, colour and
    /// two numeric settings; the Red, Screen and Led variants also pass an emission-style colour.
    /// </summary>
    private static Material Steel => Models.Mat("pr_steel", new Color(0.42f, 0.44f, 0.47f), 0.85f, 0.45f);
    private static Material SteelDark => Models.Mat("pr_steeldark", new Color(0.20f, 0.21f, 0.23f), 0.8f, 0.4f);
    private static Material Wood => Models.Mat("pr_wood", new Color(0.36f, 0.22f, 0.12f), 0f, 0.35f);
    private static Material WoodLight => Models.Mat("pr_woodlight", new Color(0.5f, 0.33f, 0.19f), 0f, 0.3f);
    private static Material Red => Models.Mat("pr_red", new Color(0.85f, 0.06f, 0.05f), 0.1f, 0.6f, new Color(1.2f, 0.05f, 0.05f));
    private static Material Screen => Models.Mat("pr_screen", new Color(0.05f, 0.18f, 0.12f), 0f, 0.9f, new Color(0.15f, 0.7f, 0.4f));
    private static Material Fabric => Models.Mat("pr_fabric", new Color(0.32f, 0.36f, 0.28f), 0f, 0.05f);
    private static Material White => Models.Mat("pr_white", new Color(0.88f, 0.88f, 0.86f), 0f, 0.2f);
    private static Material Led => Models.Mat("pr_led", new Color(0.9f, 0.95f, 1f), 0f, 0.5f, new Color(2.2f, 2.4f, 2.6f));

    /// <summary>
    /// Builds one cube through Models.Prim and renames it, so structural parts carry names like
    /// pr_wall_back instead of the default.
    /// </summary>
    private static GameObject Solid(Transform p, string name, Vector3 pos, Vector3 size, Material m)
    {
        var o = Models.Prim(PrimitiveType.Cube, p, pos, size, m, null, true);
        o.name = name;
        return o;
    }

    // ---- bookshelf mesh (local origin = bottom centre) ----
    internal static void Shelf(Transform p, float w, float h, int seed)
    {
        // Shelf depth. Side panels, boards and books are centred at z = d/2 + 0.15 = 0.31, so they
        // span about z 0.15 to 0.47, just in front of the back panel at z 0.16.
        const float d = 0.32f;
        Models.Box(p, new Vector3(0, h * 0.5f, d * 0.5f), new Vector3(w, h, 0.02f), Wood).name = "back";
        Models.Box(p, new Vector3(-w * 0.5f + 0.02f, h * 0.5f, d * 0.5f + 0.15f), new Vector3(0.04f, h, d), Wood);
        Models.Box(p, new Vector3(w * 0.5f - 0.02f, h * 0.5f, d * 0.5f + 0.15f), new Vector3(0.04f, h, d), Wood);
        int shelves = 5;
        var rng = new System.Random(seed);
        // Runs shelves + 1 times: six boards at y = 0.04 + i*(h - 0.08)/5. With h = 2.15 the step
        // is 0.414, which gives boards from 0.04 to 2.11. Only the five bands between boards get
        // books.
        for (int i = 0; i <= shelves; i++)
        {
            float shy = 0.04f + i * (h - 0.08f) / shelves;
            Models.Box(p, new Vector3(0, shy, d * 0.5f + 0.15f), new Vector3(w - 0.06f, 0.03f, d), WoodLight);
            // The top board closes the case and has no books above it.
            if (i == shelves) break;
            float x = -w * 0.5f + 0.07f;
            float bandH = (h - 0.08f) / shelves;
            // Books are packed left to right from 0.07 inside the left edge. The loop ends when
            // the start passes 0.10 from the right edge, or when the next book would cross 0.07
            // from it.
            while (x < w * 0.5f - 0.10f)
            {
                // Books are 0.03 to 0.065 thick and fill 60 to 90 % of the band height. The order
                // of the rng calls sets the layout, so adding or reordering calls changes every
                // seeded shelf.
                float thick = 0.03f + (float)rng.NextDouble() * 0.035f;
                float bookH = bandH * (0.6f + (float)rng.NextDouble() * 0.3f);
                if (x + thick > w * 0.5f - 0.07f) break;
                var mat = Models.Mat("pr_book" + rng.Next(8), BookCols[rng.Next(BookCols.Length)], 0f, 0.3f);
                Models.Box(p, new Vector3(x + thick * 0.5f, shy + 0.015f + bookH * 0.5f, d * 0.5f + 0.16f),
                    new Vector3(thick, bookH, d * 0.78f), mat);
                x += thick + 0.004f;
                // About one book in sixteen is followed by an extra 8 cm gap.
                if (rng.NextDouble() < 0.06) x += 0.08f; // gap between books
            }
        }
    }

    // hinged bookshelf door: pivot at the given corner, the shelf hangs off the pivot
    private static void Door(Transform room, Vector3 hingeAt, float w, float h, int seed)
    {
        // The hinge sits at hingeAt. The body is shifted w/2 along x, so the shelf's left edge
        // lies on the hinge and rotating the hinge swings the shelf around that edge.
        var hinge = new GameObject("pr_hinge");
        hinge.transform.SetParent(room, false);
        hinge.transform.localPosition = hingeAt;
        var body = new GameObject("pr_doorbody");
        body.transform.SetParent(hinge.transform, false);
        body.transform.localPosition = new Vector3(w * 0.5f, 0, 0);
        Shelf(body.transform, w, h, seed);
        Models.Box(body.transform, new Vector3(0, h * 0.5f, -0.01f), new Vector3(w - 0.02f, h - 0.02f, 0.02f), SteelDark); // back plate
        // The collider child is named pr_door, the same key PanicCore registers in
        // Placement.NetOps.
        var col = new GameObject("pr_door");
        col.transform.SetParent(body.transform, false);
        var bc = col.AddComponent<BoxCollider>();
        // Spans z -0.01 to 0.47, covering the back plate and the whole shelf depth.
        bc.center = new Vector3(0, h * 0.5f, 0.23f);
        bc.size = new Vector3(w, h, 0.48f);
    }

    // the secret shelf: press E to swing it open/shut
    internal static GameObject SecretShelf()
    {
        var root = Models.NewRoot("pr_secretshelf");
        // With the hinge at x = -0.55 and a width of 1.1 m, the closed door is centred on the
        // root's origin.
        Door(root.transform, new Vector3(-0.55f, 0, 0), 1.1f, 2.15f, 7);
        return root;
    }

    // the panic room: a 3.2 x 3.2 m steel box (2.6 m high). The front side has a doorway with the
    // bookshelf door in it, bookshelves around it, and the warning light / cot / screens / LOCKDOWN button inside.
    internal static GameObject Room()
    {
        var root = Models.NewRoot("pr_panicroom");
        var rt = root.transform;
        // S is the outer width and depth, H the height and t the wall thickness. The walls are
        // centred on the ±S/2 planes.
        const float S = 3.2f, H = 2.6f, t = 0.08f;
        // outer empty cube
        Solid(rt, "pr_floor", new Vector3(0, 0.02f, 0), new Vector3(S, 0.04f, S), SteelDark);
        Solid(rt, "pr_ceiling", new Vector3(0, H, 0), new Vector3(S, t, S), Steel);
        Solid(rt, "pr_wall_back", new Vector3(0, H * 0.5f, -S * 0.5f), new Vector3(S, H, t), Steel);
        Solid(rt, "pr_wall_l", new Vector3(-S * 0.5f, H * 0.5f, 0), new Vector3(t, H, S), Steel);
        Solid(rt, "pr_wall_r", new Vector3(S * 0.5f, H * 0.5f, 0), new Vector3(t, H, S), Steel);
        // front wall with a doorway: steel either side and above
        float dw = 1.3f, dh = 2.2f, cx = -0.6f; // doorway centre x
        // The widths left and right of the doorway. With cx = -0.6 and dw = 1.3: wl = -0.6 - 0.65
        // + 1.6 = 0.35 and wr = 1.6 - 0.05 = 1.55, so 0.35 + 1.3 + 1.55 fills the 3.2 m front.
        float wl = cx - dw * 0.5f - (-S * 0.5f);
        float wr = (S * 0.5f) - (cx + dw * 0.5f);
        Solid(rt, "pr_wall_fl", new Vector3(-S * 0.5f + wl * 0.5f, H * 0.5f, S * 0.5f), new Vector3(wl, H, t), Steel);
        Solid(rt, "pr_wall_fr", new Vector3(S * 0.5f - wr * 0.5f, H * 0.5f, S * 0.5f), new Vector3(wr, H, t), Steel);
        // The lintel fills the gap from the doorway top (2.2) to the ceiling (2.6): it is 0.4 high
        // and centred at 2.4.
        Solid(rt, "pr_wall_ft", new Vector3(cx, (H + dh) * 0.5f, S * 0.5f), new Vector3(dw, H - dh, t), Steel);
        // camouflage: the whole front wall reads as a library
        var outL = new GameObject("pr_out_l").transform; outL.SetParent(rt, false);
        // The outside shelves sit on the front face of the wall (z = S/2 + t/2). Each is as wide
        // as its wall section and as tall as the doorway.
        outL.localPosition = new Vector3(-S * 0.5f + wl * 0.5f, 0, S * 0.5f + t * 0.5f); Shelf(outL, wl, dh, 3);
        var outR = new GameObject("pr_out_r").transform; outR.SetParent(rt, false);
        outR.localPosition = new Vector3(S * 0.5f - wr * 0.5f, 0, S * 0.5f + t * 0.5f); Shelf(outR, wr, dh, 5);
        Models.Box(rt, new Vector3(0, (H + dh) * 0.5f, S * 0.5f + t * 0.5f + 0.16f), new Vector3(S, H - dh, 0.32f), Wood);
        // The door hinges at the doorway's left edge (x = -1.25), 2 cm further out than the side
        // shelves.
        Door(rt, new Vector3(cx - dw * 0.5f, 0, S * 0.5f + t * 0.5f + 0.02f), dw, dh, 11);

        // inside: cot with fabric and pillow, a little desk under the monitors, supply shelves,
        // LOCKDOWN button on the front wall, lights on the ceiling.
        Models.Box(rt, new Vector3(1.0f, 0.22f, -0.6f), new Vector3(0.85f, 0.08f, 1.9f), SteelDark);   // bed base
        Models.Box(rt, new Vector3(1.0f, 0.30f, -0.6f), new Vector3(0.8f, 0.1f, 1.85f), Fabric);       // mattress
        Models.Box(rt, new Vector3(1.0f, 0.38f, -1.35f), new Vector3(0.6f, 0.08f, 0.3f), White);       // pillow
        // i%2 picks the left or right side (±0.38) and i<2 picks the head or foot end (±0.9), so
        // the four legs land on the four corners.
        for (int i = 0; i < 4; i++)
            Models.Box(rt, new Vector3(1.0f + (i % 2 == 0 ? -0.38f : 0.38f), 0.1f, -0.6f + (i < 2 ? -0.9f : 0.9f)), new Vector3(0.04f, 0.2f, 0.04f), Steel); // cot legs
        for (int i = 0; i < 3; i++)
        {
            // Three boards at 0.4, 0.95 and 1.5 m. The lowest holds taller jugs and the others
            // hold boxes, with six items each spaced 0.27 m apart in z.
            float sh = 0.4f + i * 0.55f;
            Models.Box(rt, new Vector3(-1.35f, sh, -0.6f), new Vector3(0.4f, 0.03f, 1.6f), Steel);      // shelf board
            for (int j = 0; j < 6; j++)
            {
                bool jug = i == 0;
                Models.Box(rt, new Vector3(-1.35f, sh + (jug ? 0.16f : 0.08f), -1.3f + j * 0.27f),
                    jug ? new Vector3(0.2f, 0.3f, 0.2f) : new Vector3(0.18f, 0.14f, 0.22f),
                    jug ? Models.Mat("pr_jug", new Color(0.6f, 0.8f, 0.95f), 0f, 0.8f)
                        : Models.Mat("pr_box" + (j % 3), new Color(0.55f + 0.1f * (j % 3), 0.45f, 0.25f), 0f, 0.2f));
            }
        }
        // desk + monitor wall on the back wall
        Models.Box(rt, new Vector3(-0.35f, 0.75f, -1.3f), new Vector3(1.5f, 0.05f, 0.5f), SteelDark);     // desktop
        Models.Box(rt, new Vector3(-0.35f, 0.37f, -1.5f), new Vector3(1.4f, 0.72f, 0.04f), SteelDark);    // desk panel under it
        var mon = new GameObject("pr_screens"); mon.transform.SetParent(rt, false);
        for (int i = 0; i < 3; i++)
        {
            // Monitors at x = -0.95, -0.35 and 0.25. The screen face sits 2.5 cm in front of its
            // black bezel.
            float x = -0.95f + i * 0.6f;
            Models.Box(mon.transform, new Vector3(x, 1.25f, -1.52f), new Vector3(0.56f, 0.34f, 0.04f), Models.BlackPlastic);
            Models.Box(mon.transform, new Vector3(x, 1.25f, -1.495f), new Vector3(0.52f, 0.3f, 0.01f), Screen);
        }
        // One collider spans all three monitors, centred on the middle one at x = -0.35.
        var msc = mon.AddComponent<BoxCollider>(); msc.center = new Vector3(-0.35f, 1.25f, -1.5f); msc.size = new Vector3(1.9f, 0.4f, 0.1f);
        // LOCKDOWN button on the front wall
        Models.Box(rt, new Vector3(0.45f, 1.3f, S * 0.5f - 0.06f), new Vector3(0.22f, 0.22f, 0.04f), Models.Hazard);
        Models.Prim(PrimitiveType.Cylinder, rt, new Vector3(0.45f, 1.3f, S * 0.5f - 0.10f),
            new Vector3(0.13f, 0.03f, 0.13f), Red, new Vector3(90, 0, 0), false).name = "pr_buttonmesh";
        // The button's collider is on a separate empty object named pr_button rather than on the
        // cylinder mesh.
        var btn = new GameObject("pr_button"); btn.transform.SetParent(rt, false);
        var bc = btn.AddComponent<BoxCollider>(); bc.center = new Vector3(0.45f, 1.3f, S * 0.5f - 0.10f); bc.size = new Vector3(0.3f, 0.3f, 0.12f);
        // ceiling strip light
        Models.Box(rt, new Vector3(0, H - 0.06f, 0), new Vector3(2.6f, 0.03f, 0.06f), Led);
        Models.AddPointLight(rt, "pr_light", new Vector3(0, H - 0.3f, 0), 5.5f, 1.6f, new Color(0.92f, 0.96f, 1f));
        // red alarm light
        var al = Models.AddPointLight(rt, "pr_alarm", new Vector3(0, H - 0.25f, 0.8f), 5.0f, 3f, new Color(1f, 0.08f, 0.05f));
        // The red alarm light is built switched off.
        al.gameObject.SetActive(false);
        return root;
    }

    /// <summary>
    /// Eight book colours, chosen at random per book in Shelf.
    /// </summary>
    private static readonly Color[] BookCols = new[]
    {
        new Color(0.55f, 0.1f, 0.1f), new Color(0.1f, 0.25f, 0.5f), new Color(0.15f, 0.4f, 0.2f), new Color(0.75f, 0.6f, 0.2f),
        new Color(0.4f, 0.2f, 0.45f), new Color(0.85f, 0.85f, 0.8f), new Color(0.2f, 0.2f, 0.22f), new Color(0.65f, 0.35f, 0.15f),
    };
}
