/*
 * Tests whether two trees of boxes overlap once each tree is shifted by its own translation. Nodes
 * are addressed in heap layout, with children of node i at 2i+1 and 2i+2. The traversal uses an
 * explicit stack of node-index pairs and continues after the first hit. It merges every
 * overlapping leaf box of each tree into the two static fields, which Intersects resets before
 * each traversal and then returns through out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using packing3D;


public class TreeIntersection
{
    /// <summary>
    /// Merged leaf boxes of the current call, one per tree, kept without translation.
    /// </summary>
    static packing3D.Box _intersection1 = null;
    static packing3D.Box _intersection2 = null;

    public static bool Intersects(packing3D.Tree a, packing3D.Tree b, 
                                    Vector3 t1, Vector3 t2,
                                    out packing3D.Box b1, out packing3D.Box b2)
    {
        // Reset so boxes from a previous call are not carried into this one.
        _intersection1 = new packing3D.Box();
        _intersection2 = new packing3D.Box();

        bool res = IntersectsV2(a, b, t1, t2);

        b1 = _intersection1;
        b2 = _intersection2;

        return res;
    }

    public static bool IntersectsV2(packing3D.Tree a, packing3D.Tree b, Vector3 t1, Vector3 t2)
    {
        // Stack of A BoxID, B BoxID
        Stack< Tuple<int,int> > actions = new Stack< Tuple<int,int> >();
        //Depart racine A, racine B
        actions.Push( new Tuple<int,int>(0, 0) );
        // Check if we find intersection
        bool foundIntersection = false;
        while(actions.Count > 0)
        {
            Tuple<int,int> actual = actions.Pop();
            // Get A BoxID, B BoxID locally
            int idBoxInA = actual.Item1;
            int idBoxInB = actual.Item2;

            if(boxesIntersect(a[idBoxInA], b[idBoxInB], t1, t2))
            {
                // Children are only pushed when the parent boxes overlap, so any subtree whose box
                // misses the other side is skipped entirely.
                int idALeft = idBoxInA*2+1;
                int idARight = idBoxInA*2+2;


                int idBLeft = idBoxInB*2+1;
                int idBRight = idBoxInB*2+2;

                // Check if we are a leaf
                if (idALeft >= a.tree.Count && idBLeft >= b.tree.Count)
                {
                    _intersection1 = _intersection1.ExtendForce(a[idBoxInA]);
                    _intersection2 = _intersection2.ExtendForce(b[idBoxInB]);

                    foundIntersection = true;
                }
                else if (idALeft >= a.tree.Count)
                {
                    // Only B is split when A is already a leaf; the branch below does the reverse.
                    actions.Push( new Tuple<int,int>(idBoxInA, idBLeft) );
                    actions.Push( new Tuple<int,int>(idBoxInA, idBRight) );
                }
                else if (idBLeft >= b.tree.Count)
                {
                    actions.Push( new Tuple<int,int>(idALeft, idBoxInB) );
                    actions.Push( new Tuple<int,int>(idARight, idBoxInB) );
                }
                else
                {
                    //push child others stuff
                    actions.Push( new Tuple<int,int>(idALeft, idBLeft) );
                    actions.Push( new Tuple<int,int>(idALeft, idBRight) );
                    actions.Push( new Tuple<int,int>(idARight, idBLeft) );
                    actions.Push( new Tuple<int,int>(idARight, idBRight) );
                }
            }  
        }

        return foundIntersection;
    }

    static bool boxesIntersect(packing3D.Box b1, packing3D.Box b2, Vector3 t1, Vector3 t2)
    {
        Vector3 maxB1 = b1.Max + t1;
        Vector3 minB1 = b1.Min + t1;

        Vector3 maxB2 = b2.Max + t2;
        Vector3 minB2 = b2.Min + t2;

        // Touching boxes count as overlapping because the comparisons are strict. Example: x
        // ranges 0..1 and 1..2 do not fail this test.
        if (minB1.x > maxB2.x || maxB1.x < minB2.x)
            return false;
        if (minB1.y > maxB2.y || maxB1.y < minB2.y)
            return false;
        if (minB1.z > maxB2.z || maxB1.z < minB2.z)
            return false;

        return true;
    }
}
