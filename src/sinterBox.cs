/*
 * Builds a double-shelled container mesh whose walls are perforated with square holes, sized
 * around a set of points. generateAround takes the points' bounds, picks the box size and cell
 * size, and centres the result. generate builds six walls with generateWall, places them with
 * rotateWall and translateWall, and joins them with mergeWall. It then welds coincident vertices
 * in Close_cracks and stitches a scaled second shell to the first in joinShell. generateWall reads
 * its dimensions from fields, so generate assigns those fields before each call. draw is a
 * separate debug path that shows one wall as spheres, lines or a Unity mesh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class sinterBox : MonoBehaviour
{
    bool _SHOW_MESH = true;

    /// <summary>
    /// Dimension du conteneur de poudre en mm
    /// </summary>
    float width;
    float height;
    float depth;
    float thickness;

    /// <summary>
    /// Dimension d'une brique en mm
    /// </summary>
    int nbLines, nbCols;
    /// <summary>
    /// generate writes these fields, together with nbLines and nbCols, before each generateWall
    /// call. generateWall and getBorderIndex read them instead of taking parameters, so the fields
    /// hold whatever the last wall set up.
    /// </summary>
    float widthCells;
    float heightCells;

    List<List<Vector3>> vertices;
    List<int[]> triangles;

    bool _SHOWvertices;
    bool _SHOWtriangles;

    // Use this for initialization
    void Start()
    {
    }

    /// <summary>
    /// Créé un conteneur autour des points passé
    /// </summary>
    /// <param name="v">Points autour desquels construire le conteneur</param>
    /// <param name="relativePosition">Vecteur de translation du conteneur</param>
    /// <param name="tck">Epaisseur du conteneur</param>
    /// <param name="out_w">Largeur du conteneur</param>
    /// <param name="out_h">Hauteur du conteneur</param>
    /// <param name="out_d">Profondeur du conteneur</param>
    /// <param name="out_wc">Width "Cells" du conteneur</param>
    /// <param name="out_hc">Height "Cells" du conteneur</param>
    /// <returns>Maillage généré</returns>
    public Tuple<Vector3[], int[]> generateAround(Vector3[] v, Vector3 relativePosition, float tck, out float out_w, out float out_h, out float out_d, out float out_wc, out float out_hc)
    {
        // This margin is added on every side, so each container dimension is the point extent plus
        // 5.
        float offset = 2.5f;

        // find min and max on each axis
        Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
        for (int i = 0; i < v.Length; i++)
        {
            min.x = v[i].x < min.x ? v[i].x : min.x;
            min.y = v[i].y < min.y ? v[i].y : min.y;
            min.z = v[i].z < min.z ? v[i].z : min.z;
            max.x = v[i].x > max.x ? v[i].x : max.x;
            max.y = v[i].y > max.y ? v[i].y : max.y;
            max.z = v[i].z > max.z ? v[i].z : max.z;
        }

        // find middle mesh position
        Vector3 middlePoint = Vector3.zero;
        middlePoint += min;
        middlePoint += max;
        middlePoint /= 2;

        // Translat middlePoint to area center
        middlePoint += relativePosition;

        // set container dimension
        float containerWidth = max.x - min.x + offset * 2;
        float containerHeight = max.y - min.y + offset * 2;
        float containerDepth = max.z - min.z + offset * 2;
        // The cell size is a fifth of the smallest container dimension, capped at 10. Bounds of 40
        // × 20 × 30 become 45 × 25 × 35, giving cells of 25 / 5 = 5. A smallest dimension of 105
        // would give 21, which is capped to 10.
        float WidthCells = Mathf.Min(Mathf.Min(containerWidth, containerDepth), containerHeight) / 5;
        WidthCells = WidthCells > 10 ? 10 : WidthCells;
        // Cells are square, so both directions use the same size.
        float HeightCells = WidthCells;

        Tuple<Vector3[], int[]> box = generate(containerWidth, containerHeight, containerDepth, tck, WidthCells, HeightCells);

        Vector3[] boxVertices = box.Item1;

        // Every vertex is shifted so that the box point (w/2, h/2, -d/2) lands on middlePoint. The
        // negative z matches generate moving its walls toward -depth. The array from generate is
        // shifted in place.
        Vector3 translat = middlePoint - new Vector3(containerWidth / 2, containerHeight / 2, -(containerDepth / 2));
        for (int i = 0; i < boxVertices.Length; i++)
        {
            boxVertices[i] += translat;
        }

        out_w = containerWidth;
        out_d = containerDepth;
        out_h = containerHeight;
        out_wc = WidthCells;
        out_hc = HeightCells;
        return new Tuple<Vector3[], int[]>(boxVertices, box.Item2);
    }


    /// <summary>
    /// Génère un conteneur
    /// </summary>
    /// <param name="w">Largeur du conteneur</param>
    /// <param name="h">Hauteur</param>
    /// <param name="d">Profondeur</param>
    /// <param name="tck">Epaisseur</param>
    /// <param name="wc">Largeur d'une brique</param>
    /// <param name="hc">Hauteur par brique</param>
    /// <returns></returns>
    public Tuple<Vector3[], int[]> generate(float w, float h, float d, float tck, float wc, float hc)
    {
        // generateWall reads these fields, so each wall's size is chosen by assigning them before
        // the call.
        width = w;
        height = h;
        depth = d;
        thickness = tck;

        float oldWidth = width;
        float oldHeight = height;
        float oldDepth = depth;
        widthCells = wc;
        heightCells = hc;
        float oldCellsWidth = widthCells;
        float oldCellsHeight = heightCells;

        // These are the hole rows and columns, floor(0.99 · size / 2 / cell). Width 45 with cells
        // of 5 gives floor(4.455) = 4. The 0.99 factor guarantees that generateWall's border
        // offset is at least (cell + 0.01 · size) / 2, so it stays positive.
        nbLines = (int)((height * 0.99) / 2d / heightCells);
        nbCols = (int)((width * 0.99) / 2d / widthCells);
        // wall and wall1 measure width × height. wall2 and wall3 keep the height but take the
        // depth as their width.
        Tuple<List<List<Vector3>>, List<int[]>> wall = generateWall();
        Tuple<List<List<Vector3>>, List<int[]>> wall1 = generateWall();


        width = depth;

        nbLines = (int)((height * 0.99) / 2d / heightCells);
        nbCols = (int)((width * 0.99) / 2d / widthCells);
        Tuple<List<List<Vector3>>, List<int[]>> wall2 = generateWall();
        Tuple<List<List<Vector3>>, List<int[]>> wall3 = generateWall();


        // The last pair measures width × depth, so the depth goes into height. Both cell fields
        // take the width cell size, which equals the height cell size when generateAround passes
        // equal values. After generate returns, the height field still holds the depth.
        width = oldWidth;
        height = oldDepth;
        widthCells = oldCellsWidth;
        heightCells = oldCellsWidth;
        nbLines = (int)((height * 0.99) / 2d / heightCells);
        nbCols = (int)((width * 0.99) / 2d / widthCells);
        Tuple<List<List<Vector3>>, List<int[]>> wall4 = generateWall();
        Tuple<List<List<Vector3>>, List<int[]>> wall5 = generateWall();


        // Each wall is built flat at the origin. The angles go to MeshOp.rotateTo, and offsets
        // taken from the original width, height and depth move the wall onto its side of the box.
        wall2 = rotateWall(wall2.Item1, wall2.Item2, 0f, 0f, -90f);
        wall2 = translateWall(wall2.Item1, wall2.Item2, oldWidth, 0f, 0f);

        wall1 = rotateWall(wall1.Item1, wall1.Item2, 0f, 0f, 180f);
        wall1 = translateWall(wall1.Item1, wall1.Item2, oldWidth, 0f, -oldDepth);

        wall3 = rotateWall(wall3.Item1, wall3.Item2, 0f, 0f, 90f);
        wall3 = translateWall(wall3.Item1, wall3.Item2, 0f, 0f, -oldDepth);

        wall4 = rotateWall(wall4.Item1, wall4.Item2, 0f, 90f, 0f);
        wall4 = translateWall(wall4.Item1, wall4.Item2, 0f, 0f, -oldDepth);

        wall5 = rotateWall(wall5.Item1, wall5.Item2, 0f, -90f, 0f);
        wall5 = translateWall(wall5.Item1, wall5.Item2, 0f, oldHeight, 0f);


        // Ferme la boite sur 5 côtés
        Tuple<Vector3[], int[], int> w1 = mergeWall(wall.Item1, wall.Item2, wall2.Item1, wall2.Item2);
        // Each step adds one wall and shifts that wall's indices. mergeWall puts the new wall
        // first when it has at least as many vertices, so a vertex's position in the array can
        // change from step to step; only w5 is used.
        Tuple<Vector3[], int[], int> w2 = mergeWall(w1.Item1, w1.Item2, wall1.Item1, wall1.Item2);
        Tuple<Vector3[], int[], int> w3 = mergeWall(w2.Item1, w2.Item2, wall3.Item1, wall3.Item2);
        Tuple<Vector3[], int[], int> w4 = mergeWall(w3.Item1, w3.Item2, wall4.Item1, wall4.Item2);
        Tuple<Vector3[], int[], int> w5 = mergeWall(w4.Item1, w4.Item2, wall5.Item1, wall5.Item2);
         
        // This welds vertices that round to the same quarter-millimetre point, so walls meeting
        // along an edge can share vertices instead of leaving seams.
        Tuple<Vector3[], int[]> COMPLETE_BOX = Close_cracks(w5.Item1, w5.Item2);


        // Back face File
        Tuple<Vector3[], int[]> BackSurface = new Tuple<Vector3[], int[]>(MeshOp.scaleMesh(COMPLETE_BOX.Item1, COMPLETE_BOX.Item2, thickness), COMPLETE_BOX.Item2);

        //Frontt Face file
        int[] reversed = MeshOp.reverseNormals(COMPLETE_BOX.Item2);
        // BackSurface was built from the indices before this call, so any reversal here applies to
        // the first shell only.
        COMPLETE_BOX = new Tuple<Vector3[], int[]>(COMPLETE_BOX.Item1, reversed);


        // Both shells use the same index array, so joinShell can address a vertex of the second
        // shell as its index plus the first shell's vertex count when it stitches the first
        // shell's open borders.
        return joinShell(COMPLETE_BOX.Item1, COMPLETE_BOX.Item2, BackSurface.Item1, BackSurface.Item2);

    }


    /// <summary>
    /// Lays out one flat wall in the z = 0 plane, as rows of vertices growing along +x and +y from
    /// the origin, with two triangles per quad except where holes are left.
    /// </summary>
    private Tuple<List<List<Vector3>>, List<int[]>> generateWall()
    {
        List<List<Vector3>> wallsVertices = new List<List<Vector3>>();
        List<int[]> triangles = new List<int[]>();

        // Each row has two border vertices plus two per hole, so nbCols = 4 gives 10 vertices per
        // row.
        int NB_VERTICES_LINES = 2 + 2 * nbLines;
        int NB_VERTICES_COLS = 2 + 2 * nbCols;

        // This is the width left after 2·nbCols − 1 cells (the holes and the bars between them),
        // split between the two border strips. Width 30 with cells of 5 gives nbCols 2 and an
        // offset of (30 − 15) / 2 = 7.5, so x runs 0, 7.5, 12.5, 17.5, 22.5, 30.
        float heightOffset = (height - (((nbLines * 2) - 1) * heightCells)) / 2;
        float widthOffset = (width - (((nbCols * 2) - 1) * widthCells)) / 2;

        float translationHCell = heightCells;
        float translationWCell = widthCells;
        float translationX = 0f;
        float translationY = 0f;

        // initLineEmpty flips on every row, so only odd rows alternate isEmpty after each vertex.
        bool initLineEmpty = false;
        bool isEmpty = false;
        for (int i = 0; i < NB_VERTICES_LINES; i++)
        {
            List<Vector3> currentLine = new List<Vector3>();
            for (int j = 0; j < NB_VERTICES_COLS; j++)
            {
                currentLine.Add(new Vector3(translationX, translationY, 0f));
                // On odd rows the quads at odd j are skipped, which leaves nbLines × nbCols
                // cell-sized holes. With nbLines 1 and nbCols 2, row 1 drops the quads at j 1 and
                // 3.
                if (!isEmpty)
                {
                    if ((i < (NB_VERTICES_LINES - 1)) && (j < (NB_VERTICES_COLS - 1)))
                    {
                        // Vertices are stored row-major, so vertex (i, j) has index i ·
                        // NB_VERTICES_COLS + j. These two triangles cover the quad to its right
                        // and above it.
                        triangles.Add(new int[] { i * NB_VERTICES_COLS + j, i * NB_VERTICES_COLS + (j + 1), (i + 1) * NB_VERTICES_COLS + j });
                        triangles.Add(new int[] { i * NB_VERTICES_COLS + (j + 1), (i + 1) * NB_VERTICES_COLS + (j + 1), (i + 1) * NB_VERTICES_COLS + j });
                    }
                }

                //Offset
                if (j == 0 || j == (NB_VERTICES_COLS - 2))
                {
                    // The first and second-to-last steps use the border offset and the others use
                    // the cell size, so the row ends exactly at width.
                    translationX += widthOffset;
                }
                else
                {
                    translationX += translationWCell;
                }

                // isEmpty only toggles on odd rows, and each row has an even vertex count, so
                // every row ends with it false.
                if (initLineEmpty)
                {
                    isEmpty = !isEmpty;
                }
                else
                {
                    isEmpty = false;
                }

            }
            wallsVertices.Add(currentLine);

            // Offset
            if (i == 0 || i == (NB_VERTICES_LINES - 2))
            {
                translationY += heightOffset;
            }
            else
            {
                translationY += translationHCell;
            }


            translationX = 0f;
            // Go back to the row start and flip the hole pattern for the next row.
            initLineEmpty = !initLineEmpty;
        }


        return new Tuple<List<List<Vector3>>, List<int[]>>(wallsVertices, triangles);
    }

    /// <summary>
    /// Returns new vertex rows shifted by the given amounts. The triangle list is returned as the
    /// same object, unchanged.
    /// </summary>
    private Tuple<List<List<Vector3>>, List<int[]>> translateWall(List<List<Vector3>> vertices, List<int[]> triangles, float transX, float transY, float transZ)
    {
        List<List<Vector3>> resVertices = new List<List<Vector3>>();
        for (var i = 0; i < vertices.Count; i++)
        {
            resVertices.Add(new List<Vector3>());
            for (var j = 0; j < vertices[i].Count; j++)
            {
                resVertices[i].Add(vertices[i][j] + new Vector3(transX, transY, transZ));
            }
        }
        return new Tuple<List<List<Vector3>>, List<int[]>>(resVertices, triangles);
    }

    private Tuple<List<List<Vector3>>, List<int[]>> rotateWall(List<List<Vector3>> vertices, List<int[]> triangles, float rotX, float rotY, float rotZ)
    {
        List<List<Vector3>> resVertices = new List<List<Vector3>>();
        List<Vector3> flattenVertices = new List<Vector3>();
        for (var i = 0; i < vertices.Count; i++)
        {
            for (var j = 0; j < vertices[i].Count; j++)
            {
                flattenVertices.Add(vertices[i][j]);
            }
        }
        // Flattening row-major gives rotateTo the vertices in index order. Refilling rows of the
        // original lengths from its result keeps every triangle index pointing at the same vertex.
        Vector3[] rotated = MeshOp.rotateTo(flattenVertices.ToArray(), rotX, rotY, rotZ);

        int index = 0;
        for (var i = 0; i < vertices.Count; i++)
        {
            resVertices.Add(new List<Vector3>());
            for (var j = 0; j < vertices[i].Count; j++)
            {
                resVertices[i].Add(rotated[index]);
                index++;
            }
        }
        return new Tuple<List<List<Vector3>>, List<int[]>>(resVertices, triangles);
    }

    /// <summary>
    /// Lists the indices of one border of a wall in generateWall's layout, each plus offset, using
    /// the current nbLines and nbCols. "TOP" is the last row, "BOTTOM" the first row, "LEFT" the
    /// last column and "RIGHT" the first column. Any other string gives an empty list.
    /// </summary>
    private List<int> getBorderIndex(string border, int offset = 0)
    {
        List<int> bordersIndex = new List<int>();
        int countIndex = 0;
        int NB_V_L = 2 + 2 * nbLines;
        int NB_V_C = 2 + 2 * nbCols;
        for (int i = 0; i < NB_V_L; i++)
        {
            for (int j = 0; j < NB_V_C; j++)
            {
                if (border == "TOP" && i == NB_V_L - 1)
                {
                    bordersIndex.Add(countIndex + offset);
                }
                if (border == "BOTTOM" && i == 0)
                {
                    bordersIndex.Add(countIndex + offset);
                }
                if (border == "LEFT" && j == NB_V_C - 1)
                {
                    bordersIndex.Add(countIndex + offset);
                }
                if (border == "RIGHT" && j == 0)
                {
                    bordersIndex.Add(countIndex + offset);
                }
                countIndex += 1;
            }
        }
        return bordersIndex;
    }

    /// <summary>
    /// Fusionne deux murs donnés en ajoutant un offset aux points et indices de w2
    /// </summary>
    /// <param name="w1"></param>
    /// <param name="w2"></param>
    /// <returns>[total_vertices, total_indices, offet]</returns>
    private Tuple<Vector3[], int[], int> mergeWall(List<List<Vector3>> w1_v, List<int[]> w1_t, List<List<Vector3>> w2_v, List<int[]> w2_t)
    {

        List<int> total_indices = new List<int>();
        List<Vector3> total_vertices = new List<Vector3>();

        List<Vector3> v_1 = new List<Vector3>();
        List<int> t_1 = new List<int>();

        // w1 is flattened row-major to match generateWall's indices, and w2 is handled by the next
        // overload.
        for (var i = 0; i < w1_v.Count; i++)
        {
            for (var j = 0; j < w1_v[i].Count; j++)
            {
                v_1.Add(w1_v[i][j]);
            }
        }
        for (var i = 0; i < w1_t.Count; i++)
        {
            t_1.AddRange(new int[] { w1_t[i][0], w1_t[i][1], w1_t[i][2] });
        }

        return mergeWall(v_1.ToArray(), t_1.ToArray(), w2_v, w2_t);
    }

    private Tuple<Vector3[], int[], int> mergeWall(Vector3[] v1, int[] t1, List<List<Vector3>> w2_v, List<int[]> w2_t)
    {
        List<Vector3> v_2 = new List<Vector3>();
        List<int> t_2 = new List<int>();

        for (var i = 0; i < w2_v.Count; i++)
        {
            for (var j = 0; j < w2_v[i].Count; j++)
            {
                v_2.Add(w2_v[i][j]);
            }
        }
        for (var i = 0; i < w2_t.Count; i++)
        {
            t_2.AddRange(new int[] { w2_t[i][0], w2_t[i][1], w2_t[i][2] });
        }

        return mergeWall(v1, t1, v_2.ToArray(), t_2.ToArray());
    }

    private Tuple<Vector3[], int[], int> mergeWall(Vector3[] v1, int[] t1, Vector3[] v2, int[] t2)
    {

        List<int> total_indices = new List<int>();
        List<Vector3> total_vertices = new List<Vector3>();
        int offset;

        // The longer vertex array goes first, and on a tie v2 does. The other array's indices are
        // shifted by the first array's count, which is also returned. With 100 vertices in v1 and
        // 60 in v2, v2's index 0 becomes 100 and the offset is 100.
        if (v2.Length < v1.Length)
        {
            total_vertices.AddRange(v1);
            total_indices.AddRange(t1);
            offset = total_vertices.Count;
            var other_vertices = v2.ToList();
            var other_indices = t2.ToList();
            for (var i = 0; i < other_indices.Count; i++)
            {
                other_indices[i] += offset;
            }
            total_vertices.AddRange(other_vertices);
            total_indices.AddRange(other_indices);
        }
        else
        {
            total_vertices.AddRange(v2);
            total_indices.AddRange(t2);
            offset = total_vertices.Count;
            var other_vertices = v1.ToList();
            var other_indices = t1.ToList();
            for (var i = 0; i < other_indices.Count; i++)
            {
                other_indices[i] += offset;
            }
            total_vertices.AddRange(other_vertices);
            total_indices.AddRange(other_indices);
        }
        return new Tuple<Vector3[], int[], int>(total_vertices.ToArray(),
                                                total_indices.ToArray(),
                                                offset);
    }

    /// <summary>
    /// Welds vertices that coincide after rounding each coordinate to a step of 1 /
    /// chiffres_significatifs. The default 4 gives quarter-millimetre steps: 1.13 rounds to 1.25. -1
    /// compares exact positions. Both vertices and faces are rewritten in place, and faces must
    /// hold whole triangles.
    /// </summary>
    static Tuple<Vector3[], int[]> Close_cracks(Vector3[] vertices, int[] faces, float chiffres_significatifs = 4)
    {
        // Maps each distinct position to its new index, in order of first appearance.
        Dictionary<Vector3, int> map = new Dictionary<Vector3, int>(vertices.Length);

        // start_index marks the first duplicate. Before it, each vertex received a new index equal
        // to its old one, so face indices below it need no lookup. With no duplicates it stays
        // int.MinValue and every index is looked up.
        int start_index = int.MinValue;
        bool started = false;
        Vector3[] new_vertices = new Vector3[vertices.Length];
        int count = 0;

        if (chiffres_significatifs == -1)
        {
            for (int i = 0; i < vertices.Length; i++)
            {
                var v = vertices[i];

                if (map.ContainsKey(v))
                {
                    if (!started)
                    {
                        start_index = i;
                        started = true;
                    }
                }
                else
                {
                    map[v] = count;
                    new_vertices[count] = v;
                    count += 1;
                }

            }
        }
        else
        {

            for (int i = 0; i < vertices.Length; i++)
            {
                var old_v = vertices[i];
                // Rounding happens in place, so the caller's array changes and the later lookup
                // through vertices[faces[i]] finds the rounded key.
                vertices[i] = new Vector3(Mathf.Round(vertices[i].x * chiffres_significatifs) / chiffres_significatifs, Mathf.Round(vertices[i].y * chiffres_significatifs) / chiffres_significatifs, Mathf.Round(vertices[i].z * chiffres_significatifs) / chiffres_significatifs);
                var v = vertices[i];

                if (map.ContainsKey(v))
                {
                    if (!started)
                    {
                        start_index = i;
                        started = true;
                    }

                    // A repeated position overwrites the stored vertex with the rounded one.
                    // Welded vertices therefore end on the grid, while vertices seen only once
                    // keep their unrounded position.
                    new_vertices[map[v]] = vertices[i];

                }
                else
                {
                    map[v] = count;
                    new_vertices[count] = old_v;
                    count += 1;
                }

            }
        }
        Array.Resize(ref new_vertices, count);


        for (int i = 0; i < faces.Length; i++)
        {
            if (faces[i] >= start_index)
            {
                faces[i] = map[vertices[faces[i]]];
            }
        }




        List<int> no_doubles = new List<int>();

        for (int i = 0; i < faces.Length; i += 3)
        {
            int j = i + 1;
            int k = i + 2;
            // Welding can collapse a triangle onto fewer points, so any triangle with a repeated
            // index is dropped.
            if ((faces[i] != faces[j]) && (faces[i] != faces[k]) && (faces[j] != faces[k]))
            {
                no_doubles.AddRange(new List<int> { faces[i], faces[j], faces[k] });
            }
        }

        return new Tuple<Vector3[], int[]>(new_vertices, no_doubles.ToArray());
    }
    
    /// <summary>
    /// Returns the sorted, distinct endpoints of every edge that exactly one triangle uses, which
    /// is where the mesh is open.
    /// </summary>
    private List<int> getHolePoints(Vector3[] vertices, int[] triangles)
    {
        HashSet<int> pointsInHole = new HashSet<int>();
        Dictionary<zennerel.Edge, HashSet<zennerel.Triangle>> triMap = zennerel.Triangle.toConnectedTriangle(triangles, vertices);

        foreach (KeyValuePair<zennerel.Edge, HashSet<zennerel.Triangle>> entry in triMap)
        {
            if (entry.Value.Count == 1)
            {
                pointsInHole.Add(entry.Key.P1);
                pointsInHole.Add(entry.Key.P2);
            }
        }

        List<int> res = pointsInHole.ToList<int>();
        res.Sort();
        return res;
    }
    
    private Tuple<Vector3[], int[]> joinShell(Vector3[] v1, int[] t1, Vector3[] v2, int[] t2)
    {
        // Get Borders of a shell
        int[] HolePoints = getHolePoints(v1, t1).ToArray();

        // Find adjacent points for each border points
        HashSet<int> hSetHole = new HashSet<int>(HolePoints);
        // This is the border-point adjacency, limited to hSetHole. The sets belong to the
        // dictionary, so the ExceptWith calls below shrink them for later lookups as well.
        Dictionary<int, HashSet<int>> borderToBorder = MeshOp.toConnectedList(t1, v1, hSetHole);
        List<int[]> TrianglesForBorder = new List<int[]>();


        HashSet<int> doneConnections = new HashSet<int>();
        // Border points are taken two at a time in sorted order, so the loop expects an even
        // count: HolePoints[i + 1] is read for every even i.
        for (var i = 0; i < HolePoints.Length; i += 2)
        {
            if (!doneConnections.Contains(HolePoints[i]) && !doneConnections.Contains(HolePoints[i + 1]))
            {
                doneConnections.Add(HolePoints[i]);
                doneConnections.Add(HolePoints[i + 1]);

                // lastPortal is true when HolePoints[i + 2] is absent or not yet done. In that
                // case it is marked done only while the neighbour sets are filtered, then
                // unmarked, so it stays free for the next pair.
                bool lastPortal = !((HolePoints.Length - 1 >= i + 2) && doneConnections.Contains(HolePoints[i + 2]));
                if (i < HolePoints.Length - 2)
                {
                    doneConnections.Add(HolePoints[i + 2]);
                }
                // Get potentials 'portal' border points for the next border points
                HashSet<int> link1 = borderToBorder[HolePoints[i]];
                link1.ExceptWith(doneConnections);
                HashSet<int> link2 = borderToBorder[HolePoints[i + 1]];
                link2.ExceptWith(doneConnections);

                // They should only be a few cases to find the borders points which are situated between those 2 point
                if (link1.Count > 0 && link2.Count > 0)
                {
                    doneConnections.Add(link1.First());
                    doneConnections.Add(link2.First());
                    // This records a quad of the two border points and one remaining neighbour of
                    // each. All four are marked done so no later pair reuses them.
                    TrianglesForBorder.Add(new int[] { HolePoints[i], HolePoints[i + 1], link1.First(), link2.First() });
                }
                if ((i < HolePoints.Length - 2) & lastPortal)
                {
                    doneConnections.Remove(HolePoints[i + 2]);
                }
            }

        }

        // In merged, indices k and k + v1.Length address the same index in the two halves.
        // mergeWall puts v2 in the first half when the arrays have equal length.
        Tuple<Vector3[], int[], int> merged = mergeWall(v1, t1, v2, t2);
        List<int> resIndices = merged.Item2.ToList<int>();

        for (var i = 0; i < TrianglesForBorder.Count; i++)
        {
            // For a quad [a, b, c, d], with a' = a + v1.Length, eight triangles form four strips
            // between the shells, joining a-b, d-c, c-a and b-d to their primed copies. With
            // v1.Length 500, a = 3 and b = 7, the first triangle is (3, 7, 503).
            int ind0 = TrianglesForBorder[i][0];
            int ind1 = TrianglesForBorder[i][1];
            int ind2 = TrianglesForBorder[i][0] + v1.Length;
            resIndices.AddRange(new int[] { ind0, ind1, ind2 });
            ind0 = TrianglesForBorder[i][1] + v1.Length;
            ind1 = TrianglesForBorder[i][0] + v1.Length;
            ind2 = TrianglesForBorder[i][1];
            resIndices.AddRange(new int[] { ind0, ind1, ind2 });

            ind0 = TrianglesForBorder[i][3];
            ind1 = TrianglesForBorder[i][2];
            ind2 = TrianglesForBorder[i][2] + v1.Length;
            resIndices.AddRange(new int[] { ind0, ind1, ind2 });
            ind0 = TrianglesForBorder[i][2] + v1.Length;
            ind1 = TrianglesForBorder[i][3] + v1.Length;
            ind2 = TrianglesForBorder[i][3];
            resIndices.AddRange(new int[] { ind0, ind1, ind2 });

            // Inverser les vecteurs affilié aux faces pour les backfaces

            ind0 = TrianglesForBorder[i][2];
            ind1 = TrianglesForBorder[i][0];
            ind2 = TrianglesForBorder[i][0] + v1.Length;
            resIndices.AddRange(new int[] { ind0, ind1, ind2 });
            ind0 = TrianglesForBorder[i][2];
            ind1 = TrianglesForBorder[i][0] + v1.Length;
            ind2 = TrianglesForBorder[i][2] + v1.Length;
            resIndices.AddRange(new int[] { ind0, ind1, ind2 });

            ind0 = TrianglesForBorder[i][1];
            ind1 = TrianglesForBorder[i][3];
            ind2 = TrianglesForBorder[i][1] + v1.Length;
            resIndices.AddRange(new int[] { ind0, ind1, ind2 });
            ind0 = TrianglesForBorder[i][3];
            ind1 = TrianglesForBorder[i][3] + v1.Length;
            ind2 = TrianglesForBorder[i][1] + v1.Length;
            resIndices.AddRange(new int[] { ind0, ind1, ind2 });
        }

        return new Tuple<Vector3[], int[]>(merged.Item1, resIndices.ToArray());
    }




    /// <summary>
    /// Debug view of one wall in generateWall's row layout. With _SHOWvertices, border vertices
    /// become red spheres and inner ones blue. With _SHOWtriangles, each triangle is outlined. With
    /// _SHOW_MESH, a new GameObject receives the mesh.
    /// </summary>
    void draw(List<List<Vector3>> vertices, List<int[]> triangles)
    {

        List<Vector3> total_vertices = new List<Vector3>();
        List<int> total_indices = new List<int>();


        for (var i = 0; i < vertices.Count; i++)
        {
            for (var j = 0; j < vertices[i].Count; j++)
            {
                // A vertex is on the border when it is in the first or last row or column.
                if ((j == 0) || (j == vertices[i].Count - 1) || (i == 0) || (i == vertices.Count - 1))
                {
                    if (_SHOWvertices)
                    {
                        Drawer.create_sphere(vertices[i][j], "rouge", "p " + i + " : " + j, 1);
                    }
                }
                else
                {
                    if (_SHOWvertices)
                    {
                        Drawer.create_sphere(vertices[i][j], "bleu", "p " + i + " : " + j, 1);
                    }
                }
                total_vertices.Add(vertices[i][j]);
            }
        }

        for (var i = 0; i < triangles.Count; i++)
        {
            Vector3[] tri = new Vector3[] { total_vertices[triangles[i][0]], total_vertices[triangles[i][1]], total_vertices[triangles[i][2]] };
            if (_SHOWtriangles)
            {
                Drawer.create_ligne(tri, "vert", "l", 0.5f, true);
            }
            total_indices.AddRange(new int[] { triangles[i][0], triangles[i][1], triangles[i][2] });
        }

        if (_SHOW_MESH)
        {
            var chambreMesh = new GameObject();
            chambreMesh.AddComponent<MeshRenderer>().material = Material_manager.getDefault();
            MeshFilter chambreMeshfilter = chambreMesh.AddComponent<MeshFilter>();

            Mesh meshBase = new Mesh();
            meshBase.vertices = total_vertices.ToArray();
            meshBase.triangles = total_indices.ToArray();
            // Normals are recalculated before BeautifyMesh.beautify receives the mesh, and the
            // filter shows its result rather than meshBase.
            meshBase.RecalculateNormals();
            chambreMeshfilter.mesh = BeautifyMesh.beautify(meshBase, true);
        }

    }
}
