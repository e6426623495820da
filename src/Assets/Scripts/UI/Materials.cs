/*
 * Caches one material per MaterialType, so every caller of Get shares the same instance. The first
 * request for a type loads or creates it.
 */
using System.Collections.Generic;
using UnityEngine;

public enum MaterialType
{
    Grayscale,
    Sprite,
    UIPostDraw
}

// shared materials: Resources/Materials/<type>, or one made on its shader
public static class Materials
{
    private static readonly Dictionary<MaterialType, Material> loaded = new Dictionary<MaterialType, Material>();

    public static Material Get(MaterialType _type)
    {
        Material _material;
        if (!loaded.TryGetValue(_type, out _material))
        {
            _material = Resources.Load<Material>("Materials/" + _type);
            // If loading fails, a new material is made on the matching Mimenia shader, and that
            // result is cached as well.
            loaded[_type] = _material = _material != null ? _material : new Material(Shader.Find("Mimenia/" + _type));
        }
        return _material;
    }
}
