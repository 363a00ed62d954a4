/*
 * Provides helpers that cut floats to a decimal count and helpers for meshes stored as a Unity
 * vertex array plus a flat triangle index array. toConnectedList turns the triangles into a vertex
 * adjacency map. ParcoursLargeur floods that map breadth-first, using a visited table it shares
 * with its caller. getLoops chains them: it finds edges used by a single triangle, builds
 * adjacency among their vertices, floods each connected group, and walks it into an edge list.
 * calculateNormals sums face normals weighted by area onto each vertex and normalizes the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace zennerel
{
    /// <summary>
    /// Every member is static, so none of them needs an instance of this component.
    /// </summary>
    public class Utils : MonoBehaviour
    {
        #region Clean float
        /// <summary>
        /// Scales by 10^nbDecimals, drops the fraction toward zero, and scales back, all in double.
        /// Example: 12.3456789f has 5 decimals by countDecimals, so 1234567.93 truncates to 1234567
        /// and 12.34567 is returned. int.MinValue marks the argument as not given.
        /// </summary>
        public static float cleanTruncFloat (float value, int nbDecimals = int.MinValue)
        {
            if (nbDecimals == int.MinValue)
            {
                nbDecimals = countDecimals(value);
            }
            return System.Convert.ToSingle(System.Math.Truncate(value * System.Math.Pow(10, nbDecimals)) / System.Math.Pow(10, nbDecimals));
        }

        /// <summary>
        /// Same steps as cleanTruncFloat, but Math.Round uses its default midpoint rule, which
        /// rounds to even. So cleanRoundFloat(2.5f, 0) gives 2, not 3.
        /// </summary>
        public static float cleanRoundFloat (float value, int nbDecimals = int.MinValue)
        {
            if (nbDecimals == int.MinValue) {
                nbDecimals = countDecimals(value);
            }
            return System.Convert.ToSingle(System.Math.Round(value * System.Math.Pow(10, nbDecimals)) / System.Math.Pow(10, nbDecimals));
        }

        /// <summary>
        /// Formats |value| with one decimal in invariant culture, counts the digits before the
        /// point, and returns 7 minus that count. Example: 12.3 gives two digits and so 5, and 0.5
        /// gives 6. Formatting rounds first, so 9.96 becomes "10.0" and gives 5. Eight or more
        /// integer digits give zero or less, so the callers above then round to units, tens or
        /// higher.
        /// </summary>
        public static int countDecimals(float value)
        {
            return 7 - System.Math.Abs(value).ToString("0.0", System.Globalization.CultureInfo.InvariantCulture).Split('.')[0].Length;
        }

        /// <summary>
        /// One unit in the last decimal that countDecimals keeps: 12.3 keeps 5 decimals, so this
        /// returns 0.00001.
        /// </summary>
        public static float getEpsilon(float value)
        {
            return 1f / (float)System.Math.Pow(10, countDecimals(value));
        }

        /// <summary>
        /// Compares magnitudes, not signed values: abDiff(-3, 2) is 1, not 5.
        /// </summary>
        public static float abDiff(float v1, float v2)
        {
            return (System.Math.Abs(System.Math.Abs(v1) - System.Math.Abs(v2)));
        }
        #endregion


        /// <summary>
        /// Dictionnaire des sommets connectés
        /// </summary>
        /// <param name="triangleArray"> liste des triangles </param>
        /// <param name="Vertices"> liste des vertices</param>
        public static Dictionary<int, HashSet<int>> toConnectedList(int[] triangleArray, Vector3[] Vertices, int[] _fineSelection = null)
        {
            // The selected indices go into a set so that each corner test below is a hash lookup.
            HashSet<int> _verticesIndex = new HashSet<int>();
            if(_fineSelection!=null)
            {
                for (int i = 0; i < _fineSelection.Length; i++)
                {
                    _verticesIndex.Add(_fineSelection[i]);
                }
            }
            // Every vertex index gets a key, even one outside the selection or in no triangle, so
            // later lookups by index find an entry. Vertices is read only for its length.
            Dictionary<int, HashSet<int>> dict_vertvoisins = new Dictionary<int, HashSet<int>>(Vertices.Length);
            for (int i = 0; i < Vertices.Length; i++)
            {
                dict_vertvoisins.Add(i, new HashSet<int>());
            }
            // Reads the index array three at a time, one triangle per step, so its length must be
            // a multiple of 3. With a selection, a corner outside it stays undefined and none of
            // its edges are added, so only edges with both ends selected remain.
            for (int i = 0; i < triangleArray.Length; i += 3)
            {
                bool define1 = false, define2 = false, define3 = false;
                int t1 = -1, t2 = -1, t3 = -1;
                if (_fineSelection != null)
                {
                    if (_verticesIndex.Contains(triangleArray[i]))
                    {
                        t1 = triangleArray[i];
                        define1 = true;
                    }
                    if (_verticesIndex.Contains(triangleArray[i + 1]))
                    {
                        t2 = triangleArray[i + 1];
                        define2 = true;
                    }
                    if (_verticesIndex.Contains(triangleArray[i + 2]))
                    {
                        t3 = triangleArray[i + 2];
                        define3 = true;
                    }
                }
                else
                {
                    t1 = triangleArray[i];
                    t2 = triangleArray[i + 1];
                    t3 = triangleArray[i + 2];
                    define1 = true; define2 = true; define3 = true;
                }
                // Each pair of kept corners is linked both ways.
                if ((define1 && define2))
                {
                    // The sets drop the repeat when an edge shared by two triangles comes up a
                    // second time.
                    dict_vertvoisins[t1].Add(t2);
                }
                if ((define1 && define3))
                {
                    dict_vertvoisins[t1].Add(t3);
                }
                if ((define2 && define1))
                {
                    dict_vertvoisins[t2].Add(t1);
                }
                if ((define3 && define1))
                {
                    dict_vertvoisins[t3].Add(t1);
                }
                if ((define3 && define2))
                {
                    dict_vertvoisins[t3].Add(t2);
                }
                if ((define2 && define3))
                {
                    dict_vertvoisins[t2].Add(t3);
                }
            }
            return dict_vertvoisins;
        }

        /// <summary>
        /// Breadth-first flood from id_graine. voisinVisite is shared and changed: vertices already
        /// marked true are returned in the result, and each vertex reached is marked. It must
        /// therefore hold a key for every neighbour that gets looked up.
        /// </summary>
        public static HashSet<int> ParcoursLargeur(int id_graine, float maxDistance, Dictionary<int, HashSet<int>> dict_vertvoisins, Dictionary<int, bool> voisinVisite, Vector3[] vertices)
        {
            HashSet<int> fineSelection = new HashSet<int>();
            //reprise des sommets déjà visités
            foreach (KeyValuePair<int, bool> item in voisinVisite)
            {
                if (item.Value == true)
                {
                    fineSelection.Add(item.Key);
                }
            }
            Queue<int> sfile = new Queue<int>();

            sfile.Enqueue(id_graine);
            // Marking a vertex when it is enqueued, not when it is dequeued, keeps it from
            // entering the queue twice.
            voisinVisite[id_graine] = true;

            while (sfile.Count > 0)
            {
                int v = sfile.Dequeue();
                fineSelection.Add(v);
                foreach (int item in dict_vertvoisins[v])
                {
                    if (!voisinVisite[item])
                    {
                        // The limit is the strict straight-line distance from the seed, not the
                        // path length. A vertex beyond it is not enqueued, so its neighbours can
                        // be reached only through other vertices.
                        if (Vector3.Distance(vertices[id_graine], vertices[item]) < maxDistance)
                        {
                            sfile.Enqueue(item);
                            voisinVisite[item] = true;
                        }
                    }
                }
            }
            return fineSelection;
        }

        /// <summary>
        /// Returns each open border loop as a list of edges, with a flag telling whether it has no
        /// loose end.
        /// </summary>
        public static List<Tuple<List<Edge>, bool>> getLoops(Vector3[] v, int[] t)
        {
            List<Tuple<List<Edge>, bool>> loops = new List<Tuple<List<Edge>, bool>>();
            // toConnectedTriangle maps each edge to the triangles that use it. An edge with
            // exactly one triangle lies on an open border, and both of its ends are collected.
            Dictionary<Edge, HashSet<Triangle>> cTri = Triangle.toConnectedTriangle(t, v);
            HashSet<int> unfilled = new HashSet<int>();
            foreach (var item in cTri)
            {
                if (item.Value.Count == 1)
                {
                    unfilled.Add(item.Key.P1);
                    unfilled.Add(item.Key.P2);
                }
            }

            // The adjacency keeps every triangle edge whose two ends are both border vertices,
            // including edges not on the border.
            Dictionary<int, HashSet<int>> dict_vertvoisins = toConnectedList(t, v, unfilled.ToArray());

            bool goon = unfilled.Count > 0;
            while (goon)
            {
                //init tab visite
                Dictionary<int, bool> isVisited = new Dictionary<int, bool>();
                // The flags are reset on each pass, so the flood returns only the group found now.
                // With int.MaxValue as the distance, it covers the whole connected group of border
                // vertices.
                foreach (int item in dict_vertvoisins.Keys.ToList())
                {
                    isVisited[item] = false;
                }
                HashSet<int> fineSelect = ParcoursLargeur(unfilled.First(), int.MaxValue, dict_vertvoisins, isVisited, v);
                List<Edge> path = new List<Edge>();
                foreach (int item in fineSelect)
                {
                    // The seed is always in the flood result, so unfilled loses at least one
                    // vertex per pass and the outer loop ends.
                    unfilled.Remove(item);
                }
                bool isFilled = false;
                // If every vertex reached links to two others, no walk ends at a loose end and the
                // loop counts as closed.
                if (fineSelect.All(n => dict_vertvoisins[n].Count >= 2))
                {
                    isFilled = true;
                }
                bool isFinished = false;
                bool hasGoBack = false;
                // first marks where the walk starts. It is the vertex preferred for closing the
                // loop and the point the walk returns to below.
                int first = fineSelect.First();
                int V = fineSelect.First();
                while (!isFinished)
                {
                    // The walk follows a neighbour of each vertex and removes it from fineSelect
                    // until none are left or it comes back to a walked vertex.
                    if (fineSelect.Count > 0)
                    {
                        int From_V = V;
                        int Next_V = -1;
                        if (dict_vertvoisins[From_V].Count > 0)
                        {
                            // A neighbour not walked yet comes first, then the first vertex, which
                            // closes the loop.
                            Next_V = dict_vertvoisins[From_V].OrderBy(n => !fineSelect.Contains(n)).ThenBy(n => n != first).First();
                            path.Add(new Edge(From_V, Next_V, v[From_V], v[Next_V]));
                            fineSelect.Remove(From_V);
                            V = Next_V;
                            // Stepping back onto a walked vertex ends the walk.
                            isFinished = fineSelect.Count() <= 0 || !fineSelect.Contains(V);
                        }
                        else
                        {
                            // Reached only from a vertex with no neighbour. The first time, the
                            // walk restarts from first, which is put back into fineSelect; a
                            // second dead end stops it.
                            if (!hasGoBack)
                            {
                                V = first;
                                fineSelect.Add(first);
                                hasGoBack = true;
                            }
                            else
                            {
                                isFinished = true;
                            }
                        }
                    }
                    else
                    {
                        isFinished = true;
                    }
                }

                //Boucle trouvé
                loops.Add(new Tuple<List<Edge>, bool>(path.ToList(), isFilled));
                // Passes go on until each border vertex has been taken by some flood.
                if (unfilled.Count <= 0)
                {
                    goon = false;
                }
            }

            // Each loop's edges are passed to Edge.draw in loop order, with the loop's index in
            // the label.
            int l = 0;
            foreach (Tuple<List<Edge>, bool> item in loops)
            {
                foreach (Edge edge in item.Item1)
                {
                    edge.draw("vert", 0.1f, "loop : " + l);
                }
                l++;
            }

            return loops;
        }

        /// <summary>
        /// Each vertex normal is the sum of the face normals of its triangles, normalized
        /// afterwards.
        /// </summary>
        public static Vector3[] calculateNormals(Vector3[] verts, int[] tris)
        {
            Vector3[] normals = new Vector3[verts.Length];

            for (int i = 0; i < tris.Length; i += 3)
            {
                int index1 = tris[i];
                int index2 = tris[i + 1];
                int index3 = tris[i + 2];

                Vector3 v1 = verts[index1];
                Vector3 v2 = verts[index2];
                Vector3 v3 = verts[index3];

                // Expanded cross product (v2 - v1) x (v3 - v1). Its length is twice the triangle's
                // area, so larger faces count more in the sum. Example: (0,0,0), (1,0,0), (0,1,0)
                // gives (0, 0, 1).
                Vector3 normal = new Vector3
                {
                    x = v1.y * v2.z - v1.y * v3.z - v2.y * v1.z + v2.y * v3.z + v3.y * v1.z - v3.y * v2.z,
                    y = -v1.x * v2.z + v1.x * v3.z + v2.x * v1.z - v2.x * v3.z - v3.x * v1.z + v3.x * v2.z,
                    z = v1.x * v2.y - v1.x * v3.y - v2.x * v1.y + v2.x * v3.y + v3.x * v1.y - v3.x * v2.y
                };

                // A new Vector3 array starts at zero, so each vertex sums only the faces that
                // touch it.
                normals[index1] += normal;
                normals[index2] += normal;
                normals[index3] += normal;
            }

            for (int i = 0; i < normals.Length; i++)
            {
                Vector3 normal = normals[i];

                // Multiplying by 1/length gives a unit vector. For example, (3, 0, 4) becomes
                // (0.6, 0, 0.8). A vertex with no face area keeps a zero normal.
                float length = (float)System.Math.Sqrt(normal.x * normal.x + normal.y * normal.y + normal.z * normal.z);
                float divisor = length > 0 ? 1f / length : 0f;

                normals[i].x = normal.x * divisor;
                normals[i].y = normal.y * divisor;
                normals[i].z = normal.z * divisor;
            }
            return normals;
        }
    }
}
