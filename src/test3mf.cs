/*
 * At start, loads the 3MF file at dir through ImportShape.open3mf and logs each progress value. In
 * the second callback it creates one mesh per returned vertex array, paired with the triangle
 * array at the same index.
 */
using System.Collections.Generic;
using ToolBox.Serialization;
using UnityEngine;

public class test3mf : MonoBehaviour
{
    public string dir = "/Users/alsavia/Desktop/covid.3mf";
    void Start()
    {



        Vector3[] vertices = new Vector3[] { };
        int[] triangles = new int[] { };

        ImportShape.open3mf(dir, (float progression) =>
        {
            Debug.Log($"{progression}%");
        }, (List<Vector3[]> v, List<int[]> t) =>
        {
            for (int i = 0; i < v.Count; i++)
            {
                Drawer.create_mesh(v[i], t[i], null);
            }
        });

    }
}
