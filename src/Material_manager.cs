/*
 * Caches materials loaded from the Resources folder "Material/" by name, falling back to the one
 * named "default" when a name cannot be loaded.
 */
using System.Collections.Generic;
using UnityEngine;

public class Material_manager
{
    private static Material _default;
    private static Dictionary<string, Material> _materials;

    public static Material get(string name)
    {
        // Set up lazily on the first call; the cache then lasts for the rest of the process.
        if (_default == null || _materials == null)
        {
            init();
        }
        if (_materials != null && _materials.ContainsKey(name))
        {
            return _materials[name];
        }
        return load(name);
    }

    public static Material getDefault()
    {
        return get("default");
    }

    private static void init()
    {
        _default = Resources.Load("Material/default", typeof(Material)) as Material;
        _materials = new Dictionary<string, Material>();
    }

    private static Material load(string name)
    {
        Material material = Resources.Load("Material/" + name, typeof(Material)) as Material;
        // Only successful loads are cached, so a missing name goes back to Resources on every
        // call.
        if (material != null)
        {
            _materials.Add(name, material);
        }
        else
        {
            material = getDefault();
        }
        return material;
    }
}
