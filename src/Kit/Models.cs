/*
 * Building blocks for item models: cached materials, boxes and primitives under a parent, rods,
 * point lights and a root object, plus static batching of a finished piece.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WoodKit;

public static class Models
{
    static readonly Dictionary<string, Material> Mats = new Dictionary<string, Material>();

    public static Material BlackPlastic => Mat("wk_blackplastic", new Color(0.04f, 0.04f, 0.045f), 0f, 0.55f);
    public static Material Hazard => Mat("wk_hazard", new Color(0.95f, 0.75f, 0.05f), 0f, 0.4f);

    /// <summary>One material per name: the first call's values make it, later calls reuse it.</summary>
    public static Material Mat(string name, Color color, float metallic, float smooth, Color? emission = null)
    {
        if (Mats.TryGetValue(name, out var m)) return m;
        m = new Material(name) { color = color };
        m.SetFloat("_Metallic", metallic);
        m.SetFloat("_Glossiness", smooth);
        if (emission is Color e) { m.EnableKeyword("_EMISSION"); m.SetColor("_EmissionColor", e); }
        return Mats[name] = m;
    }

    public static GameObject NewRoot(string name) => new GameObject(name);

    /// <summary>A primitive scaled to size at a local position; its collider is kept unless asked not to.</summary>
    public static GameObject Prim(PrimitiveType type, Transform parent, Vector3 pos, Vector3 size, Material mat,
                                  Vector3? euler = null, bool collider = true)
    {
        var g = GameObject.CreatePrimitive(type);
        g.transform.SetParent(parent, false);
        g.transform.localPosition = pos;
        g.transform.localScale = size;
        if (euler is Vector3 e) g.transform.localRotation = Quaternion.Euler(e);
        g.GetComponent<Renderer>().sharedMaterial = mat;
        if (!collider) Object.Destroy(g.GetComponent<Collider>());
        return g;
    }

    /// <summary>A plain piece of a model, with no collider.</summary>
    public static GameObject Box(Transform parent, Vector3 pos, Vector3 size, Material mat) =>
        Prim(PrimitiveType.Cube, parent, pos, size, mat, null, false);

    /// <summary>An upright cylinder standing centred on pos; Unity's cylinder is two units tall.</summary>
    public static void Rod(Transform parent, Vector3 pos, float radius, float height, Material mat) =>
        Prim(PrimitiveType.Cylinder, parent, pos, new Vector3(radius * 2f, height * 0.5f, radius * 2f), mat, null, false);

    public static void Combine(Transform root) => StaticBatchingUtility.Combine(root.gameObject);

    public static Light AddPointLight(Transform parent, string name, Vector3 pos, float range, float intensity, Color color)
    {
        var g = new GameObject(name);
        g.transform.SetParent(parent, false);
        g.transform.localPosition = pos;
        var light = g.AddComponent<Light>();
        light.type = LightType.Point;
        light.range = range;
        light.intensity = intensity;
        light.color = color;
        return light;
    }
}
