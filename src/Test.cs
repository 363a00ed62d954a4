/*
 * Each frame, draws a box from min to max and the segment P1–P2, choosing the line's colour name
 * by whether Collision.segmInBox returns true. The previous frame's objects are destroyed first,
 * so only the latest box and line exist.
 */
using System.Collections.Generic;
using packing3D;
using UnityEngine;

public class Test : MonoBehaviour
{
    public Vector3 min;
    public Vector3 max;

    public Vector3 P1;
    public Vector3 P2;


    List<GameObject> currentGo;
    void Update()
    {
        if (currentGo != null)
        {
            for (int i = 0; i < currentGo.Count; i++)
            {
                Destroy(currentGo[i]);
            }
            currentGo.Clear();
        }

        currentGo = new List<GameObject>();

        currentGo.Add(Drawer.create_box(new Box(min, max), Vector3.zero, "bleu", "box", 0.5f));


        Collision c = new Collision();
        if (c.segmInBox(min, max, P1, P2))
        {
            currentGo.Add(Drawer.create_ligne(new Vector3[] { P1, P2 }, "rouge", "line", 1f, false));
        }
        else
        {
            currentGo.Add(Drawer.create_ligne(new Vector3[] { P1, P2 }, "vert", "line", 1f, false));
        }



    }
}
