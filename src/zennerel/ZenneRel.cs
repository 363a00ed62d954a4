/*
 * Cuts a triangle mesh with a horizontal plane at a chosen height (y) and keeps the part above or
 * below it, optionally closing the opening with a flat cap. getTop and getBottom give the vertex
 * and triangle arrays to MeshSpliter.Spliter with a plane at that height, facing down or up. They
 * read back the kept mesh, its border loops and a position-to-index map, and, when flatFill is
 * set, pass them to refillCuttedTrianglesAndFlatFillV2. That method subdivides long rim edges,
 * triangulates the loops with Poly2Mesh and stitches the cap to the rim. getSlice chains a top cut
 * and a bottom cut on a second instance. getCutLines uses splitInHalf and sortCuttedEdges instead,
 * walking the edge-to-triangle map built by init in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using UnityEngine;

namespace zennerel
{
    /// <summary>
    /// Holds one mesh as shared arrays plus an edge-to-triangle map; every cut reads these arrays
    /// and returns new arrays rather than changing them.
    /// </summary>
    public class ZenneRel
    {
        /// <summary>
        /// Selects the half splitInHalf keeps: TOP keeps vertices with y &gt;= height, BOTTOM keeps
        /// y &lt;= height, so a vertex lying exactly on the plane is kept by both.
        /// </summary>
        public enum MESH_PART { TOP, BOTTOM}
        /// <summary>
        /// Vertex positions; every index in _t and every key built by splitInHalf refers to this
        /// array.
        /// </summary>
        private Vector3[] _v;
        /// <summary>
        /// Flat triangle list, three vertex indices per triangle; its length is expected to be a
        /// multiple of three, since splitInHalf reads t, t+1 and t+2 on each step.
        /// </summary>
        private int[] _t;
        /// <summary>
        /// Per-vertex normals read with the same indices as _v; only splitInHalf uses them, to copy
        /// them onto the crossed edges it records.
        /// </summary>
        private Vector3[] _n;

        /// <summary>
        ///  key = Index d'un vertices
        ///  Value = Liste des voisins possible;
        /// </summary>
        private Dictionary<int, HashSet<int>> vertices_voisin;
        /// <summary>
        /// key = Edge de la forme coord1 - coord2
        /// Value = Ensemble des edges voisines possibles à celle donnée;
        /// </summary>
        private Dictionary<Edge, HashSet<Edge>> edge_voisin;
        /// <summary>
        /// key = Edge de la forme coord1 - coord2
        /// Value = Ensemble des triangles contenant l'edge;
        /// </summary>
        private Dictionary<Edge, HashSet<Triangle>> triangle_voisin;


        /// <summary>
        /// The arrays are stored by reference, as C# assigns arrays, so later changes made by the
        /// caller to them are seen here; init then derives the edge map from them.
        /// </summary>
        public ZenneRel(Vector3[] vertices, int[] triangles, Vector3[] normals)
        {
            this._v = vertices;
            this._t = triangles;
            this._n = normals;
            // init has to run before getCutLines, because sortCuttedEdges indexes triangle_voisin
            // by every crossed edge and would throw on a missing key.
            this.init();
        }

        /// <summary>
        /// Initialisation du mesh:
        /// - Liste des triangles voisins d'une edge
        /// </summary>
        public void init()
        {
            // Triangle.toConnectedTriangle builds, for each edge, the set of triangles that
            // contain it; sortCuttedEdges uses the size of a set (one triangle means an open mesh
            // border) and its members to find neighbouring crossed edges.
            triangle_voisin = Triangle.toConnectedTriangle(_t, _v);
        }


        /// <summary>
        /// Get unlinked Cut Lines
        /// </summary>
        /// <param name="height"></param>
        /// <returns></returns>
        public List<List<Edge>> getCutLines(float height)
        {

            // Only the rings produced by splitInHalf are used here; the kept vertices, triangles
            // and position map it returns are left unused.
            Dictionary<Vector3, int> m_split;
            // On recupère les arêtes decollées
            List<Tuple<List<Edge>, bool>> cutLines = new List<Tuple<List<Edge>, bool>>();
            splitInHalf(height, MESH_PART.TOP, out m_split, out cutLines);

            // On enlève l'arêtes d'origine afin de faire connecter les edge entre elles
            List<List<Edge>> linkedCutLines = new List<List<Edge>>();
            for (int cut = 0; cut < cutLines.Count; cut++)
            {
                List<Edge> line = new List<Edge>();
                // A ring whose flag is true (the walk in sortCuttedEdges never stopped on an edge
                // with a single triangle) yields Count segments, the last joining back to the
                // first; otherwise Count - 1. Example: four crossed edges give four segments when
                // the flag is true, three when it is false.
                int limit = cutLines[cut].Item2 == true ? cutLines[cut].Item1.Count : cutLines[cut].Item1.Count - 1;
                for (int e = 0; e < limit; e++)
                {
                    Edge currentEdge = cutLines[cut].Item1[e];
                    // For e equal to the last position this wraps to element 0; that case is
                    // reached only when limit equals Count.
                    Edge nextEdge = e != cutLines[cut].Item1.Count - 1 ? cutLines[cut].Item1[e + 1] : cutLines[cut].Item1[0];
                    // Each output segment joins the plane intersection points of two consecutive
                    // crossed mesh edges; the -1 indices mark that these points are not vertices
                    // of any mesh.
                    line.Add(new Edge(-1, -1, currentEdge.Intersection, nextEdge.Intersection));
                }
                linkedCutLines.Add(line);
            }
            return linkedCutLines;
        }

        /// <summary>
        /// Get only the top of a mesh cutted by a plan normal to Y axe
        /// </summary>
        /// <param name="height"></param>
        /// <param name="flatFill">Refill the mesh with flat surface</param>
        public Tuple<Vector3[], int[]> getTop(float height, out List<int[]> out_OpenPolygons, bool flatFill = false)
        {
            // A new Spliter is built on every call, so no state from earlier cuts carries over;
            // the plane passes through (0, height, 0) with normal Vector3.down, the reverse of
            // getBottom.
            MeshSpliter.Spliter spl = new MeshSpliter.Spliter(this._v, this._t);
            MeshSpliter.Plane plane = new MeshSpliter.Plane(new Vector3(0, height, 0), Vector3.down);
            spl.UpdatePlane(plane);
            // Split runs before the mesh, the sorted border loops and the position-to-index map
            // are read back from the splitter.
            spl.Split();
            var mesh = spl.getMesh();
            var borders = spl.sortBorders();
            var dico_m = spl.getMeshAsVector3Reference();

            // Both branches below overwrite this value; the empty arrays are only an initial
            // assignment.
            Tuple<Vector3[], int[]> res = new Tuple<Vector3[], int[]>(new Vector3[0], new int[0]);
            if (flatFill)
            {
               // zNormal -1 gives the cap the normal (0, -1, 0) in alignTriangle, so the cap under
               // the kept top part faces down. The vertices are wrapped in a HashSet, so equal
               // positions collapse into one entry.
               res = refillCuttedTrianglesAndFlatFillV2(new HashSet<Vector3>(mesh.Item1), mesh.Item2.ToList(), -1, height, ref dico_m, borders, out out_OpenPolygons);
          
             
            }
            else
            {
                // Without flatFill the splitter's loops and mesh are returned unchanged and the
                // cut opening stays open.
                out_OpenPolygons = borders;
                res = new Tuple<Vector3[], int[]>(mesh.Item1, mesh.Item2);
            }

            return res;

        }


        /// <summary>
        /// Get only the bottom of a mesh cutted by a plan normal to Y axe
        /// </summary>
        /// <param name="height"></param>
        /// <param name="flatFill">Refill the mesh with flat surface</param>
        public Tuple<Vector3[], int[]> getBottom(float height, out List<int[]> out_OpenPolygons, bool flatFill = false)
        {
            MeshSpliter.Spliter spl = new MeshSpliter.Spliter(this._v, this._t);
            // Same pipeline as getTop with the plane normal reversed to Vector3.up.
            MeshSpliter.Plane plane = new MeshSpliter.Plane(new Vector3(0, height, 0), Vector3.up);
            spl.UpdatePlane(plane);
            spl.Split();
            var mesh = spl.getMesh();
            var borders = spl.sortBorders();
            var dico_m = spl.getMeshAsVector3Reference();

            Tuple<Vector3[], int[]> res = new Tuple<Vector3[], int[]>(new Vector3[0], new int[0]);
            if (flatFill)
            {
                // zNormal +1 makes the cap face up, (0, 1, 0), closing the top of the kept lower
                // part.
                res = refillCuttedTrianglesAndFlatFillV2(new HashSet<Vector3>(mesh.Item1), mesh.Item2.ToList(), 1,height, ref dico_m, borders, out out_OpenPolygons);
           
             
            }
            else
            {
                out_OpenPolygons = borders;
                res = new Tuple<Vector3[], int[]>(mesh.Item1, mesh.Item2);
            }

            return res;

        }

        /// <summary>
        /// Get a portion of the 3D Mesh
        /// </summary>
        /// <param name="from"></param>
        /// <param name="thickness"></param>
        /// <returns></returns>
        public Tuple<Vector3[], int[]> getSlice(float from, float thickness, out List<int[]> out_OpenPolygons, bool flatFill = false)
        {
            List<int[]> OpenPolygonsTop = null;
            // The first cut keeps what lies above from; its loops index resTop's vertex array.
            Tuple<Vector3[], int[]> resTop = getTop(from, out OpenPolygonsTop, flatFill);

            // A second instance is needed because getBottom cuts the arrays held by the object;
            // its normals are recomputed from the first result, since the cut added vertices that
            // have no entry in _n.
            ZenneRel cutter = new ZenneRel(resTop.Item1, resTop.Item2, Utils.calculateNormals(resTop.Item1, resTop.Item2));
            List<int[]> OpenPolygonsBottom = null;
            // Cutting the top part at from + thickness keeps the band between the two heights;
            // example: from = 2, thickness = 0.5 keeps geometry between y = 2 and y = 2.5.
            Tuple<Vector3[], int[]> resBottom = cutter.getBottom(from + thickness, out OpenPolygonsBottom, flatFill);

            // The loops from the first cut index resTop's vertices: they are moved to the same
            // positions in resBottom, so every loop in the merged list refers to the returned mesh.
            Dictionary<Vector3, int> indexBottom = new Dictionary<Vector3, int>();
            for (int i = 0; i < resBottom.Item1.Length; i++)
            {
                // If two vertices of resBottom share a position, the later index wins in this map.
                indexBottom[resBottom.Item1[i]] = i;
            }
            // Each index p of a top loop becomes the index of the same position in resBottom; a
            // top-loop position absent from resBottom makes the dictionary indexer throw
            // KeyNotFoundException.
            OpenPolygonsTop = OpenPolygonsTop.Select(l => l.Select(p => indexBottom[resTop.Item1[p]]).ToArray()).ToList();
            // The bottom loops already index resBottom, so they are appended unchanged after the
            // remapped top loops.
            OpenPolygonsTop.AddRange(OpenPolygonsBottom);
            out_OpenPolygons = OpenPolygonsTop;

            return resBottom;
        }


        /// <summary>
        /// Split in half a triangles mesh 
        /// By all points above or equal the height are considered up. All other dawn
        /// /!\ Edge are going up and are clockwise sorted
        /// </summary>
        /// <param name="height"></param>
        /// <param name="part">Partie du mesh gardée</param>
        /// <param name="out_dicoCuttedMesh">dico (vector3 point, index) de tout les points du demi-mesh</param>
        /// <param name="out_rings">Borders en liste d'edges connecté</param>
        /// <returns></returns>
        private Tuple<HashSet<Vector3>, List<int>> splitInHalf(float height, MESH_PART part,
            out Dictionary<Vector3, int> out_dicoCuttedMesh,
            out List<Tuple<List<Edge>, bool>> out_rings)
        {
            // The stopwatch only measures this method; the elapsed time is written to the Unity
            // log at the end.
            System.Diagnostics.Stopwatch time = new System.Diagnostics.Stopwatch();
            time.Start();
            // Maps each kept position to its new compact index; later steps look kept corners up
            // by position, not by original index.
            Dictionary<Vector3, int> dicoCuttedMesh = new Dictionary<Vector3, int>();

            HashSet<Vector3> newMeshVertices = new HashSet<Vector3>();
            List<int> newMeshTriangles = new List<int>();

            HashSet<Edge> borderEdges = new HashSet<Edge>();
            HashSet<int> borderVertices = new HashSet<int>();
            
            // Running count of kept vertices, used as the next compact index. If two input
            // vertices share a position, the dictionary keeps the later index while the set holds
            // one entry, yet the counter still advances for both.
            int index_border = 0;
            // On récupère tout les vertices qui nous intéresse
            for (int v = 0; v < this._v.Length; v++)
            {
                // Example with height 1: a vertex at y = 1 is kept for both parts, one at y = 0.5
                // only for BOTTOM, one at y = 1.5 only for TOP.
                if (part == MESH_PART.BOTTOM && this._v[v].y <= height)
                {
                    dicoCuttedMesh[this._v[v]] = index_border;
                    newMeshVertices.Add(this._v[v]);
                    index_border++;

                }
                if (part == MESH_PART.TOP && this._v[v].y >= height)
                {
                    dicoCuttedMesh[this._v[v]] = index_border;
                    newMeshVertices.Add(this._v[v]);
                    index_border++;
                }

            }

            // On détecte les edge coupé et les triangles gardés
            float m_epsilon_x = Utils.getEpsilon(this._v[0].x);
            // The tolerances come from the coordinates of vertex 0 through Utils.getEpsilon, so _v
            // must not be empty; the resulting vector is passed to every ComputeIntersectPlaneLine
            // call below.
            float m_epsilon_y = Utils.getEpsilon(this._v[0].y);
            float m_epsilon_z = Utils.getEpsilon(this._v[0].z);
            Vector3 v_accuracy = new Vector3(m_epsilon_x, m_epsilon_y, m_epsilon_z);
            for (int t = 0; t < this._t.Length; t += 3)
            {
                // Corner positions and normals are read through the triangle's indices; _n must
                // therefore be at least as long as the largest index used in _t.
                Vector3 coord_v1 = this._v[this._t[t]];
                Vector3 coord_v2 = this._v[this._t[t + 1]];
                Vector3 coord_v3 = this._v[this._t[t + 2]];
                Vector3 normal_1 = this._n[this._t[t]];
                Vector3 normal_2 = this._n[this._t[t + 1]];
                Vector3 normal_3 = this._n[this._t[t + 2]];

                bool inA = false;
                bool inB = false;
                bool inC = false;

                int cptInside = 0;
                // A corner counts as kept when its position is in the kept set, so a corner that
                // shares a position with a kept vertex is kept too.
                if (newMeshVertices.Contains(coord_v1))
                {
                    cptInside++;
                    inA = true;
                }
                if (newMeshVertices.Contains(coord_v2))
                {
                    cptInside++;
                    inB = true;
                }
                if (newMeshVertices.Contains(coord_v3))
                {
                    cptInside++;
                    inC = true;
                }

                // Tout les points du triangles sont gardés
                if (cptInside == 3)
                {
                    // A triangle with all three corners kept is copied with remapped indices; a
                    // triangle with none kept is dropped without further work.
                    newMeshTriangles.AddRange(new int[] { dicoCuttedMesh[coord_v1], dicoCuttedMesh[coord_v2], dicoCuttedMesh[coord_v3] });
                }
                // Il y'a un cut à detecter
                if (cptInside == 1 || cptInside == 2)
                {
                    //  Check si c'est pas le rebord
                    int same = 0;
                    // Exact float equality: a triangle with two or more corners exactly at the
                    // height is treated as lying on the rim and yields no crossed edges. Example:
                    // corners at y = 1, 1, 0 with height 1 give same = 2 and the triangle is
                    // skipped.
                    same = coord_v1.y.Equals(height) ? same + 1 : same;
                    same = coord_v2.y.Equals(height) ? same + 1 : same;
                    same = coord_v3.y.Equals(height) ? same + 1 : same;
                    if (same < 2)
                    {
                        // Original indices of kept corners of crossing triangles; sortCuttedEdges
                        // uses them to orient each crossed edge so that its P1 is the kept end.
                        if (inA)
                            borderVertices.Add(this._t[t]);
                        if (inB)
                            borderVertices.Add(this._t[t + 1]);
                        if (inC)
                            borderVertices.Add(this._t[t + 2]);

                        bool m_intersect = false;
                        bool m_intersect_1 = false;
                        bool m_intersect_2 = false;

                        // All three sides are tested against the plane y = height with normal (0,
                        // -1, 0); each out flag reports whether that side reaches the plane within
                        // its bounds.
                        Vector3 intersectionEdge1 = ComputeIntersectPlaneLine(new Vector3(0, -1, 0), new Vector3(0, height, 0), coord_v1, coord_v2, v_accuracy, out m_intersect);
                        Vector3 intersectionEdge2 = ComputeIntersectPlaneLine(new Vector3(0, -1, 0), new Vector3(0, height, 0), coord_v1, coord_v3, v_accuracy, out m_intersect_1);
                        Vector3 intersectionEdge3 = ComputeIntersectPlaneLine(new Vector3(0, -1, 0), new Vector3(0, height, 0), coord_v2, coord_v3, v_accuracy, out m_intersect_2);

                        int nbrIntersect = 0;
                        nbrIntersect = m_intersect ? nbrIntersect + 1 : nbrIntersect;
                        nbrIntersect = m_intersect_1 ? nbrIntersect + 1 : nbrIntersect;
                        nbrIntersect = m_intersect_2 ? nbrIntersect + 1 : nbrIntersect;

                        // A triangle counts as cut only when at least two sides reach the plane.
                        // Example: corners at y = 0, 2, 2 with height 1: sides v1-v2 and v1-v3
                        // cross, side v2-v3 lies wholly above, so two edges are recorded.
                        if (nbrIntersect >= 2)
                        {
                            if (m_intersect)
                            {
                                // Each recorded edge carries its original endpoint indices,
                                // positions, normals and intersection point, which sortCuttedEdges
                                // and the refill methods read later.
                                Edge new_edge = new Edge(this._t[t], this._t[t + 1]);
                                new_edge.Coord1 = coord_v1;
                                new_edge.Coord2 = coord_v2;
                                new_edge.Normal1 = normal_1;
                                new_edge.Normal2 = normal_2;
                                new_edge.Intersection = intersectionEdge1;
                                borderEdges.Add(new_edge);
                            }
                            if (m_intersect_1)
                            {
                                Edge new_edge = new Edge(this._t[t], this._t[t + 2]);
                                new_edge.Coord1 = coord_v1;
                                new_edge.Coord2 = coord_v3;
                                new_edge.Normal1 = normal_1;
                                new_edge.Normal2 = normal_3;
                                new_edge.Intersection = intersectionEdge2;
                                borderEdges.Add(new_edge);
                            }
                            if (m_intersect_2)
                            {
                                Edge new_edge = new Edge(this._t[t + 1], this._t[t + 2]);
                                new_edge.Coord1 = coord_v2;
                                new_edge.Coord2 = coord_v3;
                                new_edge.Normal1 = normal_2;
                                new_edge.Normal2 = normal_3;
                                new_edge.Intersection = intersectionEdge3;
                                borderEdges.Add(new_edge);
                            }
                        }
                    }
                }
            }
                       // Convertion des edges en liste triéé
            out_rings = sortCuttedEdges(borderEdges, borderVertices);
            // The position map returned here holds only kept original vertices; intersection
            // points are added to it later, by the refill methods.
            out_dicoCuttedMesh = dicoCuttedMesh;

            time.Stop();
            UnityEngine.Debug.Log("SPLIT half : " + time.ElapsedMilliseconds + " ms");


            // Triangles crossing the plane are not in the returned list; only fully kept ones are,
            // indexed with the compact numbering of out_dicoCuttedMesh.
            return new Tuple<HashSet<Vector3>, List<int>>(newMeshVertices, newMeshTriangles);
        }

        /// <summary>
        /// Refill the hole of the mesh
        /// </summary>
        /// <param name="remainVertices"></param>
        /// <param name="remainTriangles"></param>
        /// <param name="dico_cuttedMesh"></param>
        /// <param name="rings">Represent the border as an edge list</param>
        /// <returns></returns>
        private Tuple<Vector3[], int[]> refillCuttedTriangles(HashSet<Vector3> remainVertices, List<int> remainTriangles, Dictionary<Vector3, int> dico_cuttedMesh
       , List<Tuple<List<Edge>, bool>> rings
        , out List<List<Edge>> out_OpenPolygons)
        {
            // For each ring, adds the intersection points as vertices and triangulates the strip
            // between the cut line and the kept corners of the cut triangles, producing one
            // outline per ring.
            List<List<Edge>> m_OpenPolygons = new List<List<Edge>>();
            for (int b = 0; b < rings.Count; b++)
            {
                List<Edge> new_borders = new List<Edge>();

                // Same segment count as in getCutLines: Count segments when the ring's flag is
                // true, Count - 1 otherwise.
                for (int e = 0; e < (rings[b].Item2 == true ? rings[b].Item1.Count : rings[b].Item1.Count - 1); e++)
                {
                    Edge currentEdge = rings[b].Item1[e];
                    Edge nextEdge = e != rings[b].Item1.Count - 1 ? rings[b].Item1[e + 1] : rings[b].Item1[0];

                    int index_inter_1 = -1;
                    int index_inter_2 = -1;
                    // A position not yet in the map gets index remainVertices.Count, read before
                    // Add, so the new point is numbered right after the existing entries.
                    if (!dico_cuttedMesh.TryGetValue(currentEdge.Intersection, out index_inter_1))
                    {
                        dico_cuttedMesh[currentEdge.Intersection] = remainVertices.Count();
                        index_inter_1 = remainVertices.Count();
                        remainVertices.Add(currentEdge.Intersection);

                    }
                    if (!dico_cuttedMesh.TryGetValue(nextEdge.Intersection, out index_inter_2))
                    {
                        dico_cuttedMesh[nextEdge.Intersection] = remainVertices.Count();
                        index_inter_2 = remainVertices.Count();
                        remainVertices.Add(nextEdge.Intersection);
                    }
                    // When both crossed edges start at the same kept corner, the kept piece is one
                    // triangle (intersection 1, corner, intersection 2). Otherwise it is a quad
                    // (intersection 1, current corner, next corner, intersection 2), split into
                    // triangles A and B along intersection 1 to the next corner.
                    if (currentEdge.P1 == nextEdge.P1)
                    {
                        // alignTriangle swaps the winding when the computed face normal is more
                        // than 90 degrees from the kept corner's original vertex normal, so
                        // rebuilt triangles face the same way as the surface they replace.
                        int[] A = alignTriangle(new int[] { index_inter_1, dico_cuttedMesh[currentEdge.Coord1], index_inter_2 }, new Vector3[] { currentEdge.Intersection, currentEdge.Coord1, nextEdge.Intersection }, currentEdge.Normal1);
                        remainTriangles.AddRange(A);
                        
                    }
                    else
                    {
                        int[] A = alignTriangle(new int[] { index_inter_1, dico_cuttedMesh[currentEdge.Coord1], dico_cuttedMesh[nextEdge.Coord1]}, new Vector3[] { currentEdge.Intersection, currentEdge.Coord1, nextEdge.Coord1 }, currentEdge.Normal1);
                        int[] B = alignTriangle(new int[] { index_inter_1, dico_cuttedMesh[nextEdge.Coord1], index_inter_2 }, new Vector3[] { currentEdge.Intersection, nextEdge.Coord1, nextEdge.Intersection }, currentEdge.Normal1);
                        remainTriangles.AddRange(A);
                        remainTriangles.AddRange(B);
                    }
                    // Consecutive intersections form one side of the opening's outline, indexed in
                    // the same numbering as the triangles.
                    new_borders.Add(new Edge(index_inter_1, index_inter_2, currentEdge.Intersection, nextEdge.Intersection));
                }
                m_OpenPolygons.Add(new_borders);
            }
            out_OpenPolygons = m_OpenPolygons;
            return new Tuple<Vector3[], int[]>(remainVertices.ToArray(), remainTriangles.ToArray());
        }

        /// <summary>
        /// Builds the rim triangles of each ring like refillCuttedTriangles, then caps each ring by
        /// trapezoidation. Trapezoid corners that land inside outline edges are inserted into those
        /// edges, the rim triangles resting on them are split accordingly, and each trapezoid
        /// becomes one or two flat triangles.
        /// </summary>
        private Tuple<Vector3[], int[]> refillCuttedTrianglesAndFlatFill(HashSet<Vector3> remainVertices, List<int> remainTriangles,
            float zNormal, ref Dictionary<Vector3, int> dico_cuttedMesh
                , List<Tuple<List<Edge>, bool>> rings, out List<List<Edge>> out_OpenPolygons)
        {
            List<List<Edge>> m_OpenPolygons = new List<List<Edge>>();
            // One dictionary per ring, keyed by the index the outline edge gets in new_borders.
            // True marks the rim triangle whose side P1-P2 lies on that outline edge and may need
            // splitting later; false marks a triangle with no side on the outline.
            List<Dictionary<int, Tuple<Triangle,bool>[]>> polygonsTrianglesCutted = new List<Dictionary<int, Tuple<Triangle, bool>[]>>();
            for (int b = 0; b < rings.Count; b++)
            {
               
                Dictionary<int, Tuple<Triangle, bool>[]> dicoTrianglesCutted = new Dictionary<int, Tuple<Triangle, bool>[]>();

                List<Edge> new_borders = new List<Edge>();

                // Unlike refillCuttedTriangles, every ring is treated as closed here: the last
                // edge always pairs with the first, whatever the ring's flag.
                for (int e = 0; e < rings[b].Item1.Count; e++)
                {
                    Edge currentEdge = rings[b].Item1[e];
                    Edge nextEdge = e != rings[b].Item1.Count - 1 ? rings[b].Item1[e + 1] : rings[b].Item1[0];

                    int index_inter_1 = -1;
                    int index_inter_2 = -1;

                    // On ajoute le point d'itersection du premier cut
                    if (!dico_cuttedMesh.TryGetValue(currentEdge.Intersection, out index_inter_1))
                    {
                        dico_cuttedMesh[currentEdge.Intersection] = remainVertices.Count();
                        index_inter_1 = remainVertices.Count();
                        remainVertices.Add(currentEdge.Intersection);

                    }
                    if (!dico_cuttedMesh.TryGetValue(nextEdge.Intersection, out index_inter_2))
                    {
                        dico_cuttedMesh[nextEdge.Intersection] = remainVertices.Count();
                        index_inter_2 = remainVertices.Count();
                        remainVertices.Add(nextEdge.Intersection);
                    }

                    if (currentEdge.P1 == nextEdge.P1)
                    {
                        // P1 and P2 are the two intersections, so side P1-P2 is the outline edge;
                        // the kept corner is P3, which the fan splitting below uses as the apex.
                        Triangle new_Triangle = new Triangle(index_inter_1, index_inter_2, dico_cuttedMesh[currentEdge.Coord1]);
                       
                        new_Triangle.e1 = new Edge(new_Triangle.P2, new_Triangle.P1);
                        new_Triangle.e2 = new Edge(new_Triangle.P3, new_Triangle.P2);
                        new_Triangle.e3 = new Edge(new_Triangle.P1, new_Triangle.P3);
                        new_Triangle.Coord1 = currentEdge.Intersection;
                        new_Triangle.Coord2 = nextEdge.Intersection;
                        new_Triangle.Coord3 = currentEdge.Coord1;
                        new_Triangle.normal = currentEdge.Normal1;
                        // new_borders.Count is read before the Add below, so the key equals the
                        // index this outline edge is about to receive.
                        dicoTrianglesCutted[new_borders.Count] = new Tuple<Triangle, bool>[] { new Tuple<Triangle, bool>(new_Triangle, true) };
                    }
                    else
                    {
                        // The first half of the quad has no side on the outline, so it is stored
                        // with false and later emitted unsplit.
                        Triangle new_Triangle_1 = new Triangle(index_inter_1, dico_cuttedMesh[currentEdge.Coord1], dico_cuttedMesh[nextEdge.Coord1]);
                        new_Triangle_1.e1 = new Edge(new_Triangle_1.P1, new_Triangle_1.P2);
                        new_Triangle_1.e2 = new Edge(new_Triangle_1.P2, new_Triangle_1.P3);
                        new_Triangle_1.e3 = new Edge(new_Triangle_1.P3, new_Triangle_1.P1);
                        
                        new_Triangle_1.Coord1 = currentEdge.Intersection;
                        new_Triangle_1.Coord2 = currentEdge.Coord1;
                        new_Triangle_1.Coord3 = nextEdge.Coord1;
                        new_Triangle_1.normal = currentEdge.Normal1;

                        // The second half again has its side P1-P2 on the outline and the next
                        // kept corner as P3, so it is flagged true.
                        Triangle new_Triangle_2 = new Triangle(index_inter_1, index_inter_2, dico_cuttedMesh[nextEdge.Coord1]);
                        new_Triangle_2.e1 = new Edge(new_Triangle_2.P2, new_Triangle_2.P1);
                        new_Triangle_2.e2 = new Edge(new_Triangle_2.P3, new_Triangle_2.P2);
                        new_Triangle_2.e3 = new Edge(new_Triangle_2.P1, new_Triangle_2.P3);

                        new_Triangle_2.Coord1 = currentEdge.Intersection;
                        new_Triangle_2.Coord2 = nextEdge.Intersection;
                        new_Triangle_2.Coord3 = nextEdge.Coord1;
                        new_Triangle_2.normal = currentEdge.Normal1;

                        dicoTrianglesCutted[new_borders.Count] = new Tuple<Triangle, bool>[] { new Tuple<Triangle, bool>(new_Triangle_1, false),
                            new Tuple<Triangle, bool>(new_Triangle_2, true) };

                    }

                    new_borders.Add(new Edge(index_inter_1, index_inter_2, currentEdge.Intersection, nextEdge.Intersection));
                    
                   
                }
               
                
                polygonsTrianglesCutted.Add(dicoTrianglesCutted);
                m_OpenPolygons.Add(new_borders);
            }

            // Trapezoidation.TestIncludeLoop takes the triangle dictionaries by ref and returns
            // the loops; the loop below reads both lists with the same index poly, so they must
            // stay aligned position by position.
            m_OpenPolygons = Trapezoidation.TestIncludeLoop(m_OpenPolygons, ref polygonsTrianglesCutted);


            // out_OpenPolygons refers to the same list object as m_OpenPolygons, so the outlines
            // replaced at the end of each pass also appear through the out parameter.
            out_OpenPolygons = m_OpenPolygons;
            for (int poly = 0; poly < m_OpenPolygons.Count; poly++)
            {
                List<Edge> new_borders = m_OpenPolygons[poly];
                Dictionary<int, Tuple<Triangle, bool>[]> dicoTrianglesCutted = polygonsTrianglesCutted[poly];

                Trapezoidation traps = new Trapezoidation(new_borders);
                // On récupère les trapèzes (convexes ou concave)
                List<Trapezoid> lstTrap = traps.trapezoid();

                List<Edge> re_ordered_edges = new List<Edge>();

                // On regroupe tout les points pour chaque arretes des trapèzes
                SortedDictionary<int, HashSet<Point>> dico_pts_to_add = new SortedDictionary<int, HashSet<Point>>();
                for (int t = 0; t < lstTrap.Count; t++)
                {
                    for (int s = 0; s < 4; s++)
                    {
                        // A corner may list several edge indices; only the first one is used to
                        // place it.
                        HashSet<int> indexEdgeDecoupees = lstTrap[t].P(s).EdgeIndex;

                        if (indexEdgeDecoupees.Count >= 1)
                        {
                            HashSet<Point> m_ensemble;
                            if (!dico_pts_to_add.TryGetValue(indexEdgeDecoupees.First(), out m_ensemble))
                            {
                                dico_pts_to_add[indexEdgeDecoupees.First()] = new HashSet<Point>();
                            }
                            // Corners equal to an endpoint of the edge are already outline
                            // vertices, so only interior points are collected; a key can therefore
                            // end up with an empty set.
                            if (!new_borders[indexEdgeDecoupees.First()].Coord1.Equals(lstTrap[t].P(s).Coord) &&
                                !new_borders[indexEdgeDecoupees.First()].Coord2.Equals(lstTrap[t].P(s).Coord))
                            {
                                dico_pts_to_add[indexEdgeDecoupees.First()].Add(lstTrap[t].P(s));
                            }
                        }
                    }
                }

                //  re-trie l'ensemble des arêtes en ajoutant les nouveaux segments dans l'ordre
                int index_current_edge = 0;
                // The copy shares its HashSet values with dico_pts_to_add, so setting VerticeIndex
                // on a point here is visible through both; some keys are later replaced by new
                // sets of indexed points.
                SortedDictionary<int, HashSet<Point>> old_dico_pts = new SortedDictionary<int, HashSet<Point>>(dico_pts_to_add);
                foreach (KeyValuePair<int, HashSet<Point>> it in dico_pts_to_add)
                {
                    // Outline edges lying before the current key are copied unchanged, and
                    // index_current_edge then skips past the edge being split.
                    for (int i = index_current_edge; i < it.Key; i++)
                    {
                        re_ordered_edges.Add(new_borders[i]);
                    }
                    index_current_edge = it.Key + 1;

                    // Si il reste un seul point a ajouté à l'edge donnée
                    if (it.Value.Count == 1)
                    {
                        // On détecte si le point appartient déja à notre mesh cut
                        int index = remainVertices.Count();
                        // HashSet.Add returns false when the position is already present; the
                        // index is then found by a linear search over the set's listing, which
                        // costs time proportional to the vertex count per point.
                        if (!remainVertices.Add(it.Value.First().Coord))
                        {
                            index = remainVertices.ToList().IndexOf(it.Value.First().Coord);
                        }

                        // One interior point splits the outline edge into P1-point and point-P2,
                        // keeping the outline continuous.
                        Edge sub_edge_qui_connect_bord_1 = new Edge(new_borders[it.Key].P1, index,
                            new_borders[it.Key].Coord1, it.Value.First().Coord);
                        Edge sub_edge_qui_connect_bord_2 = new Edge(index, new_borders[it.Key].P2,
                            it.Value.First().Coord, new_borders[it.Key].Coord2);
                        // The vertex index is stored on the point so the triangle-splitting step
                        // can build triangles through it, and the position is mapped so trapezoid
                        // corners at this point resolve to the same vertex.
                        old_dico_pts[it.Key].First().VerticeIndex = index;
                        dico_cuttedMesh[it.Value.First().Coord] = index;

                        // On ajoute les edge au bords
                        re_ordered_edges.Add(sub_edge_qui_connect_bord_1);
                        re_ordered_edges.Add(sub_edge_qui_connect_bord_2);
                    }
                    else if (it.Value.Count > 1)
                    {
                        Point p = new Point();
                        p.Coord = new_borders[it.Key].Coord1;
                        p.VerticeIndex = new_borders[it.Key].P1;
                        // Several points on one edge are ordered by nearest-neighbour chaining
                        // from the edge's first endpoint, so the sub-edges run P1, q0, q1, ..., P2
                        // along the original edge.
                        List<Point> m_reordered_point = p.sortNearestNeighbor(it.Value.ToList());

                        HashSet<Point> new_hash_pt = new HashSet<Point>();

                        int index = remainVertices.Count();
                        if (!remainVertices.Add(m_reordered_point[0].Coord))
                        {
                            index = remainVertices.ToList().IndexOf(m_reordered_point[0].Coord);
                        }
                        Edge sub_edge_create_line = new Edge(p.VerticeIndex, index, p.Coord, m_reordered_point[0].Coord);
                        dico_cuttedMesh[m_reordered_point[0].Coord] = index;
                        m_reordered_point[0].VerticeIndex = index;
                        new_hash_pt.Add(m_reordered_point[0]);
                        re_ordered_edges.Add(sub_edge_create_line);

                        for (int i = 1; i < m_reordered_point.Count; i++)
                        {
                            index = remainVertices.Count();
                            if (!remainVertices.Add(m_reordered_point[i].Coord))
                            {
                                index = remainVertices.ToList().IndexOf(m_reordered_point[i].Coord);
                            }
                            Edge sub_edge = new Edge(sub_edge_create_line.P2, index,
                                sub_edge_create_line.Coord2, m_reordered_point[i].Coord);
                            dico_cuttedMesh[m_reordered_point[i].Coord] = index;
                            m_reordered_point[i].VerticeIndex = index;
                            new_hash_pt.Add(m_reordered_point[i]);
                            re_ordered_edges.Add(sub_edge);
                            // A copy of the last sub-edge becomes the link that the next point
                            // attaches to, through its P2.
                            sub_edge_create_line = new Edge(sub_edge.P1, sub_edge.P2, sub_edge.Coord1, sub_edge.Coord2);
                        }

                        // The chain is closed onto the original edge's second endpoint.
                        Edge sub_edge_qui_connect_bord = new Edge(sub_edge_create_line.P2, new_borders[it.Key].P2,
                            sub_edge_create_line.Coord2, new_borders[it.Key].Coord2);
                        re_ordered_edges.Add(sub_edge_qui_connect_bord);

                        // The points of this edge are replaced by a set whose points carry vertex
                        // indices, which the splitting step reads.
                        old_dico_pts[it.Key] = new_hash_pt;
                    }
                    else
                    {
                        // An edge whose set is empty (only endpoint corners landed on it) is kept
                        // as it is.
                        re_ordered_edges.Add(new_borders[it.Key]);
                    }
                }

                // On assemble avec le bords corrigé
                new_borders = new List<Edge>(re_ordered_edges);

                // On resoud les cuts effectué
                foreach (KeyValuePair<int, Tuple<Triangle, bool>[]> it in dicoTrianglesCutted)
                {
                    // The key is the outline-edge index from the first loop; inserted points are
                    // looked up with it in old_dico_pts.
                    int oldIndex = it.Key;

                    Tuple<Triangle, bool>[] lstTrianglesCut = it.Value;

                    for(int lst=0; lst< lstTrianglesCut.Length; lst++)
                    {
                        Triangle t = lstTrianglesCut[lst].Item1;
                        if (lstTrianglesCut[lst].Item2)
                        {

                            HashSet<Point> hsp;
                            if (old_dico_pts.TryGetValue(oldIndex,out hsp))
                            {
                                // return la liste des points que l'on a ajouté à la mesh
                                if (hsp.Count() == 1)
                                {
                                    // One inserted point p on side P1-P2 splits the triangle into
                                    // (P1, p, P3) and (p, P2, P3), both sharing the apex P3.
                                    Point p = hsp.First();

                                    int[] A = alignTriangle(new int[] { t.P1, p.VerticeIndex, t.P3 }, new Vector3[] { t.Coord1, p.Coord, t.Coord3 }, t.normal);
                                    int[] B = alignTriangle(new int[] { p.VerticeIndex, t.P2, t.P3 }, new Vector3[] { p.Coord, t.Coord2, t.Coord3 }, t.normal);
                                    remainTriangles.AddRange(A);
                                    remainTriangles.AddRange(B);
                                }
                                else if (hsp.Count() > 1)
                                {

                                    // Several points give a fan around P3. Example with points q0
                                    // and q1: (P1, q0, P3), (q0, q1, P3) and (q1, P2, P3), three
                                    // triangles instead of one.
                                    List<Point> lstPt = hsp.ToList();

                                    int[] A = alignTriangle(new int[] { t.P1, lstPt[0].VerticeIndex, t.P3 }, new Vector3[] { t.Coord1, lstPt[0].Coord, t.Coord3 }, t.normal);
                                    remainTriangles.AddRange(A);
                                    for (int i = 1; i < lstPt.Count; i++)
                                    {
                                        int[] tA = alignTriangle(new int[] { lstPt[i - 1].VerticeIndex, lstPt[i].VerticeIndex, t.P3 }, new Vector3[] { lstPt[i - 1].Coord, lstPt[i].Coord, t.Coord3 }, t.normal);
                                        remainTriangles.AddRange(tA);
                                    }

                                    int[] C = alignTriangle(new int[] { lstPt.Last().VerticeIndex, t.P2, t.P3 }, new Vector3[] { lstPt.Last().Coord, t.Coord2, t.Coord3 }, t.normal);
                                    remainTriangles.AddRange(C);
                                }
                                else
                                {
                                    // With no inserted point, or no entry for the edge, the
                                    // triangle is emitted whole, re-aligned to its stored normal.
                                    int[] A = alignTriangle(new int[] { t.P1, t.P2, t.P3 }, new Vector3[] { t.Coord1, t.Coord2, t.Coord3 }, t.normal);
                                    remainTriangles.AddRange(A);

                                }
                             }
                            else
                            {
                                int[] A = alignTriangle(new int[] { t.P1, t.P2, t.P3 }, new Vector3[] { t.Coord1, t.Coord2, t.Coord3 }, t.normal);
                                remainTriangles.AddRange(A);
                            }
                        }
                        else
                        {
                            int[] A = alignTriangle(new int[] { t.P1, t.P2, t.P3 }, new Vector3[] { t.Coord1, t.Coord2, t.Coord3 }, t.normal);
                            remainTriangles.AddRange(A);
                        }
                    }
                    
                }


                // On refait des triangles avec nos traps
                for (int t = 0; t < lstTrap.Count; t++)
                {
                    // Every trapezoid corner is looked up by position in dico_cuttedMesh, so a
                    // corner that was never given a vertex makes the indexer throw.
                    Point[] pTri;
                    if (lstTrap[t].isTriangle(out pTri))
                    {

                            // Triangular trapezoids go through alignTriangle with the flat normal
                            // (0, zNormal, 0); the reversed order for positive zNormal is then
                            // corrected by the alignment itself if needed.
                            if (zNormal > 0)
                            {
                          
                            remainTriangles.AddRange(
                                alignTriangle(new int[]
                                {
                                    dico_cuttedMesh[pTri[0].Coord], dico_cuttedMesh[pTri[2].Coord],dico_cuttedMesh[pTri[1].Coord]

                                },new Vector3[] { pTri[0].Coord, pTri[2].Coord, pTri[1].Coord }, new Vector3(0, zNormal, 0))
                                );
                            }
                            else
                            {

                                int[] A = alignTriangle(new int[] { dico_cuttedMesh[pTri[0].Coord], dico_cuttedMesh[pTri[1].Coord], dico_cuttedMesh[pTri[2].Coord] }, new Vector3[] { pTri[0].Coord, pTri[1].Coord, pTri[2].Coord }, new Vector3(0, zNormal, 0));
                                remainTriangles.AddRange(A);

                            }

                        
                    }
                    else if (pTri.Length == 4)
                    {
                     

                            // Four-corner trapezoids are split along diagonal 0-2 without
                            // alignTriangle; the winding is chosen only by the sign of zNormal,
                            // reversed when zNormal is positive.
                            if (zNormal > 0)
                            {
                                remainTriangles.AddRange(new int[] { dico_cuttedMesh[pTri[0].Coord], dico_cuttedMesh[pTri[2].Coord], dico_cuttedMesh[pTri[1].Coord] });
                                remainTriangles.AddRange(new int[] { dico_cuttedMesh[pTri[0].Coord], dico_cuttedMesh[pTri[3].Coord], dico_cuttedMesh[pTri[2].Coord] });
                            }
                            else
                            {
                                remainTriangles.AddRange(new int[] { dico_cuttedMesh[pTri[0].Coord], dico_cuttedMesh[pTri[1].Coord], dico_cuttedMesh[pTri[2].Coord] });
                                remainTriangles.AddRange(new int[] { dico_cuttedMesh[pTri[0].Coord], dico_cuttedMesh[pTri[2].Coord], dico_cuttedMesh[pTri[3].Coord] });
                            }

                        

                    }
                }

                // The outline with its inserted points replaces the original one, both here and
                // through out_OpenPolygons.
                m_OpenPolygons[poly] = new_borders;


            }

            return new Tuple<Vector3[], int[]>(remainVertices.ToArray(), remainTriangles.ToArray());
        }


        /// <summary>
        /// Refactorisation du versant
        /// </summary>
        private Tuple<Vector3[], int[]> refillCuttedTrianglesAndFlatFillV2(HashSet<Vector3> remainVertices, List<int> remainTriangles,
                    float zNormal, float height, ref Dictionary<Vector3, int> dico_cuttedMesh
                        , List<int[]> borders, out List<int[]> out_OpenPolygons)
        {
            // Border edges longer than edgeSize (in mesh units) are subdivided before capping; the
            // steps after that are: loop nesting by LoopAnalyser, triangulation by Poly2Mesh, two
            // passes that rebuild cap triangles along the rim, and output of the new loops.
            float edgeSize = 1.0f;
            List<List<Edge>> newBorderRings = new List<List<Edge>>();
            List<int> newRemainTriangles = new List<int>();
            // Snapshot of the positions as received; new points appended later are not in v, so v
            // is only read with original indices.
            Vector3[] v = remainVertices.ToArray();

            Dictionary<Edge, Triangle> edgeAndTriangles = new Dictionary<Edge, Triangle>();
            HashSet<Triangle> trianglesToRemove = new HashSet<Triangle>();
            HashSet<Triangle> trianglesAdded = new HashSet<Triangle>();
            HashSet<Triangle> recreateTriangles = new HashSet<Triangle>();


            // Creation du dico des edges connectées aux triangles
            for (int i = 0; i < remainTriangles.Count; i+=3)
            {
                // Each triangle gets its own face normal from its corners, used when re-aligning
                // the pieces it is split into.
                Triangle t = new Triangle(remainTriangles[i], remainTriangles[i + 1], remainTriangles[i + 2]);
                t.normal = MeshOp.computeNormal(v[remainTriangles[i]], v[remainTriangles[i + 1]], v[remainTriangles[i + 2]]);
                // Every side maps to its triangle; for a side shared by two triangles, the one
                // processed last is kept.
                edgeAndTriangles[new Edge(remainTriangles[i], remainTriangles[i + 1])] = t;
                edgeAndTriangles[new Edge(remainTriangles[i], remainTriangles[i + 2])] = t;
                edgeAndTriangles[new Edge(remainTriangles[i+1], remainTriangles[i + 2])] = t;

                // This set starts with every kept triangle; after ExceptWith and UnionWith below
                // it becomes the final triangle set of the kept part.
                trianglesToRemove.Add(t);
            }

            // Mise en loop des edges
            for (int b=0; b < borders.Count; b++)
            {
                List<Edge> newBorders = new List<Edge>();

                // Edges are formed between consecutive entries only; no edge from the last entry
                // back to the first is made here.
                for (int e=0; e< borders[b].Length-1; e++)
                {
                    int p1 = borders[b][e];
                    int p2 = borders[b][e+1];

                    Vector3 v1 = v[p1];
                    Vector3 v2 = v[p2];

                    float distance = Vector3.Distance(v1, v2);

                    Edge currentEdge = new Edge(p1, p2);
                    // Each border edge must be a side of some kept triangle, otherwise the
                    // dictionary indexer throws.
                    Triangle t = edgeAndTriangles[currentEdge];


                    if (distance > edgeSize)
                    {
                        // devision du triangle en plusieurs
                        int nTri = (int)(distance / edgeSize) + 1;
                        // The edge is cut into nTri equal pieces of length distance / nTri.
                        // Example: distance 2.5 gives nTri = 3 and new points at one third and two
                        // thirds of the way from v1 to v2.
                        Vector3 dir = (v2 - v1) * (1.0f / nTri);

                        Vector3 prec = v1;

                        int previousIndex = p1;
                        Vector3 newVert = Vector3.zero;

                        int newIndexVert = -1;

                        // The rim triangle's third corner is the apex of the fan that replaces it.
                        int vertexOriginalOutEdge = t.opposite(currentEdge);
                        Vector3 vOriginalOut = v[vertexOriginalOutEdge];
                        // The triangle being replaced is collected here; ExceptWith below
                        // subtracts this set from the kept set, which is how the split triangle
                        // leaves the output.
                        trianglesAdded.Add(new Triangle(p1, p2, vertexOriginalOutEdge));

                        for (int i=1; i< nTri; i++)
                        {
                            newVert = v1 + i * dir;

                            // The new point is numbered remainVertices.Count before it is added,
                            // and registered in dico_cuttedMesh so later stages can find it by
                            // position.
                            newIndexVert = remainVertices.Count();
                            remainVertices.Add(newVert);
                            dico_cuttedMesh[newVert] = newIndexVert;

                            // Each piece of the subdivided edge forms a triangle with the apex,
                            // aligned to the original face normal so the fan keeps the surface's
                            // facing.
                            int[] A = alignTriangle(new int[] { previousIndex, vertexOriginalOutEdge, newIndexVert }, new Vector3[] { prec, vOriginalOut, newVert }, t.normal);
                            recreateTriangles.Add(new Triangle(A[0], A[1], A[2]));

                            // The outline takes the sub-edges in place of the long edge, so the
                            // cap is built against the finer border.
                            newBorders.Add(new Edge(previousIndex, newIndexVert, prec, newVert));

                            prec = newVert;
                            previousIndex = newIndexVert;
                        }

                        // The last piece ends on the original endpoint p2.
                        int[] B = alignTriangle(new int[] { previousIndex, vertexOriginalOutEdge, p2 }, new Vector3[] { prec, vOriginalOut, v2 }, t.normal);
                        recreateTriangles.Add(new Triangle(B[0], B[1], B[2]));
                        newBorders.Add(new Edge(previousIndex, p2, prec, v2));
                        
                    }
                    else
                    {
                        // Short edges stay as they are and their triangle is put back in the
                        // output unchanged.
                        newBorders.Add(new Edge(p1, p2, v1, v2));
                        recreateTriangles.Add(t);
                    }

                }


                newBorderRings.Add(newBorders);

            }

            trianglesToRemove.ExceptWith(trianglesAdded);
            
            // Final set = all kept triangles, minus the split ones, plus the fan pieces and
            // untouched rim triangles; its enumeration order sets the output order.
            trianglesToRemove.UnionWith(recreateTriangles);

            foreach(Triangle t in trianglesToRemove)
            {
                newRemainTriangles.AddRange(new int[] { t.P1,t.P2,t.P3});
            }
            // Only the local parameter is reassigned; the caller's list is not changed, since it
            // was not passed by ref.
            remainTriangles = newRemainTriangles;

            // LoopAnalyser receives a copy of the rings list; findHoles fills _output_loops, each
            // possibly carrying _holes. newBorderRings[l] is read below with the same index l as
            // _output_loops[l].
            LoopAnalyser la = new LoopAnalyser(new List<List<Edge>>(newBorderRings));
            la.findHoles();

            for (int l=0; l < la._output_loops.Count; l ++)
            {
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();

                Poly2Mesh.Polygon p = new Poly2Mesh.Polygon();
                p.outside = la._output_loops[l].toPoints();

                if (la._output_loops[l]._holes != null)
                {
                    for (int h = 0; h < la._output_loops[l]._holes.Count; h ++)
                    {
                        List<Point> hole = la._output_loops[l]._holes[h].toPoints();
                        // Holes with three or fewer points are left out of the polygon passed to
                        // Poly2Mesh.
                        if (hole.Count > 3) {
                            p.holes.Add(hole);
                        }
                    }
                }

                // Item1 holds the triangulation's vertices, Item2 its triangles, and Item3 gives,
                // for each vertex, an index into remainVertices, or -1 for a point the
                // triangulation created.
                Tuple<Vector3[], int[], int[]> builder = Poly2Mesh.build(p);

                List<Vector3> lstVert = builder.Item1.ToList();
                List<Vector3> newVert = new List<Vector3>();
                List<int> remainingTriangles = builder.Item2.ToList();
                List<int> mapperIndex = builder.Item3.ToList();
                List<Vector3> verticeOrigin = remainVertices.ToList();
                    

                for (int i =0; i < mapperIndex.Count; i++)
                {
                    // Vertices that came from the mesh take their exact original position; created
                    // points keep their x and z but are snapped to the cut height.
                    if (mapperIndex[i] != -1)
                    {
                        newVert.Add(verticeOrigin[mapperIndex[i]]);
                    }
                    else
                    {
                        Vector3 tmp = lstVert[i];
                        tmp.y = height;
                        newVert.Add(tmp);
                    }
                  
                }

                // Je cherche les edges d'origine pour les lier à mes nouveaux triangles

                Dictionary<Edge, Tuple<int, int>> edgedictio = new Dictionary<Edge, Tuple<int, int>>();
                // ON enregistres les nouveaux index + on enregistres les hypoténuses
                Dictionary<int, int> newolderindex = new Dictionary<int, int>();
                // For every cap triangle, newolderindex records original index to cap index, and
                // edgedictio records each directed side with the opposite corner and the
                // triangle's offset in remainingTriangles.
                for (int i=0; i< remainingTriangles.Count; i += 3)
                {
                    int rt0 = remainingTriangles[i];
                    int rt1 = remainingTriangles[i + 1];
                    int rt2 = remainingTriangles[i + 2];

                    newolderindex[mapperIndex[rt0]] = rt0;
                    newolderindex[mapperIndex[rt1]] = rt1;
                    newolderindex[mapperIndex[rt2]] = rt2;

                    Edge e1 = new Edge(rt0, rt1, newVert[rt0], newVert[rt1]);
                    Edge e2 = new Edge(rt1, rt2, newVert[rt1], newVert[rt2]);
                    Edge e3 = new Edge(rt2, rt0, newVert[rt2], newVert[rt0]);

                    edgedictio[e1] = new Tuple<int, int>(rt2,i);
                    edgedictio[e2] = new Tuple<int, int>(rt0, i);
                    edgedictio[e3] = new Tuple<int, int>(rt1, i);

                }

                HashSet<Vector3> hsNewVert = new HashSet<Vector3>(newVert);
                // Original indices used by the cap; only border vertices in this set take part in
                // the two rim passes below.
                HashSet<int> hsmapperIndex = new HashSet<int>(mapperIndex);

                Vector3 prev = Vector3.zero;
                Vector3 current = Vector3.zero;

                int previousIndex = -1;
                int currIndex = -1;

                bool set1 = false;
                bool set2 = false;

                Edge previousEdge = null;

                bool first = true;

                // Je coupe le triangle en deux pour créer mes edges
                for (int e=0; e < newBorderRings[l].Count; e++)
                {

                    // First pass: walks the border and looks at each pair of consecutive border
                    // vertices that the cap uses, treating the pair as a cap side.
                    Edge currEdge = newBorderRings[l][e];

                    // The first used vertex opens the pair; every later one closes it, after which
                    // the window slides forward by one.
                    if (hsmapperIndex.Contains(currEdge.P1) && !set1)
                    {
                        set1 = true;
                        prev = currEdge.Coord1;
                        previousIndex = newolderindex[currEdge.P1];
                    }
                    else if (hsmapperIndex.Contains(currEdge.P1) & set1)
                    {
                        set2 = true;

                        current = currEdge.Coord1;
                        currIndex = newolderindex[currEdge.P1];
                    }

                    if (set1 & set2)
                    {

                        Edge newEdge = new Edge(previousIndex, currIndex, prev, current);
                        Tuple<int,int> rimTriangle;

                        // A cap triangle resting on the pair is found by the directed side, so a
                        // cap triangle whose side runs the other way is not matched.
                        if (edgedictio.TryGetValue(newEdge, out rimTriangle))
                        {
                            Vector3 median = newVert[rimTriangle.Item1];

                            // When the apex of this rim triangle lies on the previous rim side,
                            // the triangle is blanked with -1 and replaced by two triangles
                            // through a new point halfway between the apex and the current vertex.
                            if (!first && previousEdge.containsCoord(median))
                            {

                                int index_to_remove = rimTriangle.Item2;
                                remainingTriangles[index_to_remove] = -1;
                                remainingTriangles[index_to_remove + 1] = -1;
                                remainingTriangles[index_to_remove + 2] = -1;


                                newVert.Add((median + current)/2);

                                remainingTriangles.AddRange(new int[] { newVert.Count - 1, previousIndex, currIndex });
                                remainingTriangles.AddRange(new int[] { newVert.Count - 1, previousEdge.P1, previousEdge.P2 });


                                // The midpoint becomes a mesh vertex, and mapperIndex grows in
                                // step with newVert so cap index and original index stay paired.
                                remainVertices.Add(newVert.Last());
                                dico_cuttedMesh[newVert.Last()] = remainVertices.Count - 1;

                                mapperIndex.Add(remainVertices.Count - 1);
                            }

                            previousEdge = newEdge;
                            first = false;
                        }

                        // The closing vertex becomes the opening vertex of the next pair.
                        set1 = true;
                        prev = current;
                        previousIndex = currIndex;
                        set2 = false;
                        currIndex = -1;



                    }

                }



                newolderindex.Clear();
                newolderindex = new Dictionary<int, int>();
                Dictionary<Vector3, int> mapperInObject = new Dictionary<Vector3, int>();
                HashSet<Triangle> trianglesLoop = new HashSet<Triangle>();
                HashSet<Triangle> ignoredTriangles = new HashSet<Triangle>();
                Dictionary<Edge, int> edgeToTriangleIndex = new Dictionary<Edge, int>();

                
                // On détecte les triangles a fermer
                for (int i = 0; i < remainingTriangles.Count; i += 3)
                {

                    int rt0 = remainingTriangles[i];
                    int rt1 = remainingTriangles[i +1];
                    int rt2 = remainingTriangles[i + 2];

                    if (rt0 != -1 && rt1 != -1 && rt2 != -1)
                    {

                        // A point created by the triangulation maps to -1, so a triangle touching
                        // it carries -1 in trianglesLoop and is skipped when the cap triangles are
                        // emitted.
                        int rti0 = mapperIndex[rt0];
                        int rti1 = mapperIndex[rt1];
                        int rti2 = mapperIndex[rt2];

                        Edge e1 = new Edge(rt0, rt1, newVert[rt0], newVert[rt1]);
                        Edge e2 = new Edge(rt1, rt2, newVert[rt1], newVert[rt2]);
                        Edge e3 = new Edge(rt2, rt0, newVert[rt2], newVert[rt0]);

                        // Each side maps to its opposite corner, so the second pass can find the
                        // apex of the cap triangle on a rim pair.
                        edgeToTriangleIndex[e1] = rt2;
                        edgeToTriangleIndex[e2] = rt0;
                        edgeToTriangleIndex[e3] = rt1;


                        newolderindex[mapperIndex[rt0]] = rt0;
                        newolderindex[mapperIndex[rt1]] = rt1;
                        newolderindex[mapperIndex[rt2]] = rt2;

                        mapperInObject[newVert[rt0]] = rt0;
                        mapperInObject[newVert[rt1]] = rt1;
                        mapperInObject[newVert[rt2]] = rt2;

                        trianglesLoop.Add(new Triangle(rti0, rti1, rti2));
                    }
                }

                List<int> trianglesLoopIndices = new List<int>();

                // SECOND WAY //
                prev = Vector3.zero;
                current = Vector3.zero;

                previousIndex = -1;
                currIndex = -1;
                set1 = false;
                set2 = false;
                // Border vertices lying between two cap-used vertices are collected here and
                // fanned in once the pair is closed.
                List<Vector3> intermediatePoints = new List<Vector3>();


                for (int e = 0; e < newBorderRings[l].Count; e++)
                {
                    Edge currEdge = e< newBorderRings[l].Count ? newBorderRings[l][e] : newBorderRings[l][0];

                    if (hsmapperIndex.Contains(currEdge.P1) && !set1)
                    {
                        set1 = true;
                        prev = currEdge.Coord1;
                        previousIndex = newolderindex[currEdge.P1];
                    }
                    else if (hsmapperIndex.Contains(currEdge.P1) & set1)
                    {
                        set2 = true;

                        current = currEdge.Coord1;
                        currIndex = newolderindex[currEdge.P1];
                        
                    }
                    else
                    {
                        intermediatePoints.Add(currEdge.Coord1);

                    }

                    if (set1 & set2)
                    {


                        // Original index of the pair's opening vertex, the first hub of the fan.
                        int indexTriCenter = dico_cuttedMesh[prev];

                        int indexCenterTri = -1;
                        Vector3 centerMedian_coord = Vector3.zero;
                        bool findOnOriginal = false;
                        // The cap triangle on the pair is found by its directed side; its apex is
                        // used only when that position is a vertex of the mesh.
                        if (edgeToTriangleIndex.TryGetValue(new Edge(previousIndex, currIndex, prev, current), out indexCenterTri ))
                        {
                            centerMedian_coord = newVert[indexCenterTri];
                            indexCenterTri = -1;

                            if (dico_cuttedMesh.TryGetValue(centerMedian_coord, out indexCenterTri))
                            {
                                findOnOriginal = true;

                            }

                        }

                        if (findOnOriginal)
                        {

                            // The cap triangle spanning the pair is set aside and replaced by a
                            // fan that also reaches the border points between the pair.
                            ignoredTriangles.Add(new Triangle(dico_cuttedMesh[prev], indexCenterTri, dico_cuttedMesh[current]));

                            // On relie en éventail les points intermédiaires au centre
                            for (int tr = 0; tr < intermediatePoints.Count; tr++)
                            {
                                // Example with intermediate points a and b: triangles (prev, apex,
                                // a), (a, apex, b) and (b, apex, current). With none, one triangle
                                // (prev, apex, current) replaces the set-aside one.
                                int indexIntermediate = dico_cuttedMesh[intermediatePoints[tr]];
                                trianglesLoopIndices.AddRange(new int[] { indexTriCenter, indexCenterTri, indexIntermediate });
                                indexTriCenter = indexIntermediate;
                            }
                            // When the apex is the current vertex itself, the closing triangle
                            // would be degenerate and is not added.
                            if (indexCenterTri != dico_cuttedMesh[current])
                            {
                                trianglesLoopIndices.AddRange(new int[] { indexTriCenter, indexCenterTri, dico_cuttedMesh[current] });
                            }

                        }

                        set1 = true;
                        prev = current;
                        previousIndex = currIndex;
                        set2 = false;
                        currIndex = -1;

                        // The collected points belong to this pair only and are cleared before the
                        // next one.
                        intermediatePoints.Clear();
                        intermediatePoints = new List<Vector3>();
                    }

                }

                // Listing taken after all additions, so indices of subdivision points and
                // midpoints are valid here.
                lstVert = remainVertices.ToList();

                for (int i = 0; i < trianglesLoopIndices.Count; i += 3)
                {
                    int t0 = trianglesLoopIndices[i];
                    int t1 = trianglesLoopIndices[i + 1];
                    int t2 = trianglesLoopIndices[i + 2];

                    if (t0 != -1 && t1 != -1 && t2 != -1)
                    {
                        Vector3 t0_coord = lstVert[t0];
                        Vector3 t1_coord = lstVert[t1];
                        Vector3 t2_coord = lstVert[t2];

                        // Cap triangles are aligned to the flat normal (0, zNormal, 0), facing
                        // down for a top part and up for a bottom part.
                        int[] A = alignTriangle(new int[] { t0, t1, t2 }, new Vector3[] { t0_coord, t1_coord, t2_coord }, new Vector3(0, zNormal, 0));
                        remainTriangles.AddRange(A);

                    }
                   
                }

                // Cap triangles replaced by fans are removed before the rest of the cap is
                // emitted, so no area is covered twice.
                trianglesLoop.ExceptWith(ignoredTriangles);

                List<Triangle> lstTrioSorted = trianglesLoop.ToList();

                
                // Je refourré mes triangles avec les nouveaux points référencés et les anciens / en cas d'interpolation
                for (int i=0; i<lstTrioSorted.Count; i++)
                {
                    int t0 = lstTrioSorted[i].P1;
                    int t1 = lstTrioSorted[i].P2;
                    int t2 = lstTrioSorted[i].P3;

                    // Triangles holding -1 involve a point created by the triangulation and are
                    // not emitted.
                    if (t0!=-1 && t1 != -1 && t2!=-1)
                    {

                        Vector3 t0_coord = lstVert[t0];
                        Vector3 t1_coord = lstVert[t1];
                        Vector3 t2_coord = lstVert[t2];

                        int[] A = alignTriangle(new int[] { t0, t1, t2 }, new Vector3[] { t0_coord, t1_coord, t2_coord }, new Vector3(0, zNormal, 0));
                        remainTriangles.AddRange(A);
                    }
                }

            }


            // Each output loop lists the first endpoint of every outline edge, subdivision points
            // included, without repeating the first point at the end.
            List<int[]> m_OpenPolygons = new List<int[]>();

            for (int i=0; i< newBorderRings.Count; i++)
            {
                List<int> lst = new List<int>();
                for (int j=0; j < newBorderRings[i].Count; j ++)
                {
                    lst.Add(newBorderRings[i][j].P1);
                }

                m_OpenPolygons.Add(lst.ToArray());
            }

            out_OpenPolygons = m_OpenPolygons;

            return new Tuple<Vector3[], int[]>(remainVertices.ToArray(), remainTriangles.ToArray());
        }


 /// <summary>
        /// Tri les différentes arétes
        /// </summary>
        /// <param name="cuttedEdges">arretes coupées</param>
        /// <param name="cuttedVertices">les vertices originaux</param>
        /// <returns></returns>
        private List<Tuple<List<Edge>, bool>> sortCuttedEdges(HashSet<Edge> cuttedEdges, HashSet<int> cuttedVertices)
        {
            // With no crossed edge or no kept corner, there is nothing to chain and an empty list
            // is returned.
            if (cuttedEdges.Count == 0 || cuttedVertices.Count == 0)
            {
                return new List<Tuple<List<Edge>, bool>>();

            }

            List<Tuple<List<Edge>,bool>> borders = new List<Tuple<List<Edge>, bool>>();

            Dictionary<Edge, Edge> findClockEdge = new Dictionary<Edge, Edge>();

            HashSet<Edge> checkedEdges = new HashSet<Edge>();
            HashSet<Vector3> checkedIntersection = new HashSet<Vector3>();

            Edge currentEdge = null;
            List<Edge> finalLoop = new List<Edge>();


            HashSet<Triangle> tangibleTriangles = new HashSet<Triangle>();
            HashSet<Triangle> previousTangibleTriangle = new HashSet<Triangle>();

            bool isInside = true;

            // Clockwise de tout les points
            foreach (Edge borderCheck in cuttedEdges)
            {
                // Each crossed edge maps to itself, so an edge taken from a triangle of
                // triangle_voisin resolves to the instance recorded by splitInHalf, which holds
                // the intersection and coordinates.
                findClockEdge[borderCheck] = borderCheck;
            }
            
            
            currentEdge = findClockEdge[cuttedEdges.First()];
            checkedEdges.Add(currentEdge);
            checkedIntersection.Add(currentEdge.Intersection);

            // Rings are built with edges oriented from the kept corner; inverted() is applied when
            // P1 is the dropped end.
            if (!cuttedVertices.Contains(currentEdge.P1))
            {
                currentEdge = currentEdge.inverted();
            }
            finalLoop.Add(currentEdge);

            Stack<Edge> stackHelper = new Stack<Edge>();

            
            // The walk stops through break once every crossed edge is visited; the counter caps it
            // at one million steps.
            for (int g=0; g < 1000000; g++)
            {
                
                List<Edge> selection = new List<Edge>();
                bool foundDirectTriangleVoisin = false;

                isInside = true;

                currentEdge.draw("rouge",0.001f, "currentEgde [" + currentEdge.Coord1.y + "] - ["+ currentEdge.Coord2.y +"]    ("+g+")");
                Drawer.create_sphere(currentEdge.Intersection,"rose","inter");

                tangibleTriangles = new HashSet<Triangle>();

                // Candidates are first sought among the triangles sharing the current edge, that
                // is, the next crossed edge across the same cut triangle.
                HashSet<Triangle> m_currentTriangles = this.triangle_voisin[currentEdge];

                foreach (Triangle triangleEch in m_currentTriangles)
                {
                    triangleEch.draw("blanc", 0.001f, "tri");

                    // A candidate is a crossed edge not yet visited.
                    if (!checkedEdges.Contains(triangleEch.e1) && cuttedEdges.Contains(triangleEch.e1))
                    {
                        selection.Add(findClockEdge[triangleEch.e1]);
                        foundDirectTriangleVoisin = true;
                        findClockEdge[triangleEch.e1].draw("rouge", 0.001f,"add 1er chance");
                    }
                    if (!checkedEdges.Contains(triangleEch.e2) && cuttedEdges.Contains(triangleEch.e2))
                    {
                        selection.Add(findClockEdge[triangleEch.e2]);
                        foundDirectTriangleVoisin = true;
                        findClockEdge[triangleEch.e2].draw("rouge", 0.001f, "add 1er chance");
                    }
                    if (!checkedEdges.Contains(triangleEch.e3) && cuttedEdges.Contains(triangleEch.e3))
                    {
                        selection.Add(findClockEdge[triangleEch.e3]);
                        foundDirectTriangleVoisin = true;
                        findClockEdge[triangleEch.e3].draw("rouge", 0.001f, "add 1er chance");
                    }
                }

                if (!foundDirectTriangleVoisin)
                {
                    // Fallback when no adjacent triangle offers a candidate: every edge of the
                    // mesh sharing an endpoint index with the current edge is scanned, at a cost
                    // proportional to the number of edges.
                    foreach (KeyValuePair<Edge, HashSet<Triangle>> kvp in this.triangle_voisin)
                    {
                        if (kvp.Key.P1 == currentEdge.P1 || kvp.Key.P2 == currentEdge.P1 || kvp.Key.P1 == currentEdge.P2 || kvp.Key.P2 == currentEdge.P2)
                        {
                            if (!checkedEdges.Contains(kvp.Key) && cuttedEdges.Contains(kvp.Key))
                            {
                                findClockEdge[kvp.Key].draw("rouge", 0.001f, "add 2er chance");
                                selection.Add(findClockEdge[kvp.Key]);
                            }
                        }

                    }
                }

                // A single candidate is taken directly.
                if (selection.Count == 1)
                {
                    currentEdge = findClockEdge[selection[0]];
                    tangibleTriangles = this.triangle_voisin[selection[0]];
                    foundDirectTriangleVoisin = true;
                    currentEdge.draw("rouge",0.001f, "found direct : " + selection.Count);

                }
                else if (selection.Count > 1)
                {

                    // Among several candidates, one whose intersection point has not been visited
                    // is preferred; if there is exactly one such candidate, indexSTM already
                    // points at it.
                    int cptIntersectionStm = 0;
                    int indexSTM = -1;

                    for (int i=0; i < selection.Count; i++)
                    {
                        if (!checkedIntersection.Contains(selection[i].Intersection))
                        {
                            cptIntersectionStm++;
                            indexSTM = i;
                        }
                    }

                    if (cptIntersectionStm == 1)
                    {
                     
                        selection[indexSTM].draw("rouge", 0.001f, "found from new intersection");
                    }

                        
                    // With several unvisited intersections, or none, each candidate is scored by
                    // the unvisited crossed edges with new intersections in its own triangles, and
                    // the highest score wins.
                    if (cptIntersectionStm > 1 || indexSTM == -1)
                    {

                        List<Tuple<int, List<Edge>>> listPossibleIndexSelected = new List<Tuple<int, List<Edge>>>();
                        StringBuilder sb1 = new StringBuilder();
                        

                        int maxCountSti = -1;
                        indexSTM = -1;

                        for (int i = 0; i < selection.Count; i++)
                        {
                            List<Edge> lstCountSti = new List<Edge>();
                            foreach (Triangle tri in this.triangle_voisin[selection[i]])
                            {

                                if (cuttedEdges.Contains(tri.e1) && !checkedEdges.Contains(tri.e1) &&
                                    !checkedIntersection.Contains(tri.e1.Intersection)
                                    ){
                                    lstCountSti.Add(tri.e1);
                                }
                                if (cuttedEdges.Contains(tri.e2) && !checkedEdges.Contains(tri.e2) &&
                                    !checkedIntersection.Contains(tri.e2.Intersection)
                                    ){
                                    lstCountSti.Add(tri.e2);
                                }
                                if (cuttedEdges.Contains(tri.e3) && !checkedEdges.Contains(tri.e3) &&
                                    !checkedIntersection.Contains(tri.e3.Intersection)
                                    )
                                {
                                    lstCountSti.Add(tri.e3);
                                }


                            }
                            sb1.Append("[ "+i+" , "+ lstCountSti.Count + " ] , ");


                            int count = lstCountSti.Count();

                            if (count > maxCountSti)
                            {
                                indexSTM = i;
                                maxCountSti = count;
                                listPossibleIndexSelected.Clear();

                            }
                            // After a new maximum clears the list, this check also holds, so the
                            // new best is always the first entry of the fresh list.
                            if (count == maxCountSti)
                            {
                                listPossibleIndexSelected.Add(new Tuple<int, List<Edge>>(i, lstCountSti));
                            }


                        }

                        
                        StringBuilder sb2 = new StringBuilder();

                        // Ties are broken one level deeper: the candidates' qualifying edges are
                        // expanded through their triangles and counted without duplicates.
                        // Example: first-level scores 1, 2, 2 leave candidates 1 and 2, compared
                        // by this second count.
                        if (listPossibleIndexSelected.Count > 1) {

                            List<Tuple<int, List<Edge>>> choices = new List<Tuple<int, List<Edge>>>();
                       

                            maxCountSti = -1;
                            indexSTM = -1;

                            foreach (Tuple<int, List<Edge>> indexSelected in listPossibleIndexSelected)
                            {
                                List<Edge> lstCountSti = indexSelected.Item2;
                                HashSet<Edge> setCountSti = new HashSet<Edge>();

                                for (int i = 0; i < lstCountSti.Count; i++)
                                {
                                    foreach (Triangle tri in this.triangle_voisin[lstCountSti[i]])
                                    {
                                        
                                        if (cuttedEdges.Contains(tri.e1) && !checkedEdges.Contains(tri.e1) &&
                                            !checkedIntersection.Contains(tri.e1.Intersection)
                                            )
                                        {
                                            setCountSti.Add(tri.e1);
                                        }
                                        if (cuttedEdges.Contains(tri.e2) && !checkedEdges.Contains(tri.e2) &&
                                            !checkedIntersection.Contains(tri.e2.Intersection)
                                            )
                                        {
                                            setCountSti.Add(tri.e2);
                                        }
                                        if (cuttedEdges.Contains(tri.e3) && !checkedEdges.Contains(tri.e3) &&
                                            !checkedIntersection.Contains(tri.e3.Intersection)
                                            )
                                        {
                                            setCountSti.Add(tri.e3);
                                        }


                                    }
                                }

                                int count = setCountSti.Count;

                                sb2.Append("[ " + indexSelected.Item1 + " : " + count + " ] , ");

                                if (count > maxCountSti)
                                {
                                    indexSTM = indexSelected.Item1;
                                    maxCountSti = count;
                                    choices.Clear();
                                }
                                if (count == maxCountSti)
                                {
                                    choices.Add(new Tuple<int, List<Edge>>(indexSelected.Item1, setCountSti.ToList()));
                                }
                            }

                            // The first tied choice is the one taken; the other tied choices are
                            // pushed on the stack so the walk can return to them after a dead end.
                            for (int choice=1; choice<choices.Count; choice++)
                            {
                                if (selection[choices[choice].Item1] != currentEdge && !checkedEdges.Contains(selection[choices[choice].Item1]))
                                {
                                    stackHelper.Push(selection[choices[choice].Item1]);
                                    selection[choices[choice].Item1].draw("bleu", 0.001f, "ADD STM");
                                }
                            }
                        }


                        findClockEdge[selection[indexSTM]].draw("rouge", 0.001f, "found selection 1 : " + selection.Count + " : " + sb1.ToString()
                            + " found selection 2 : " + listPossibleIndexSelected.Count + " --> "+sb2);

                    }


                    // The winner becomes the current edge, and its triangles are compared with the
                    // previous step's triangles below.
                    currentEdge = findClockEdge[selection[indexSTM]];
                    tangibleTriangles = this.triangle_voisin[selection[indexSTM]];

                    foundDirectTriangleVoisin = true;

                    foreach (Triangle t in tangibleTriangles)
                    {
                        t.draw("blanc", 0.001f, "current tri 2nd selection");
                    }
                }


                
                // SET EQUALS
                HashSet<Triangle> keptTriangles = new HashSet<Triangle>(tangibleTriangles);
                // Triangles shared by the previous and current edges have been crossed already, so
                // their other crossed edges are marked visited to keep the walk from stepping back
                // across them.
                keptTriangles.IntersectWith(previousTangibleTriangle);

                checkedEdges.Add(currentEdge);
                checkedIntersection.Add(currentEdge.Intersection);
                findClockEdge[currentEdge].draw("bleu",0.001f,"remove c");

                foreach (Triangle triangleEch in keptTriangles)
                {

                    if (cuttedEdges.Contains(triangleEch.e1))
                    {
                        checkedEdges.Add(findClockEdge[triangleEch.e1]);
                        checkedIntersection.Add(findClockEdge[triangleEch.e1].Intersection);
                        findClockEdge[triangleEch.e1].draw("bleu", 0.001f,"remove");
                    }
                    if (cuttedEdges.Contains(triangleEch.e2))
                    {
                        checkedEdges.Add(findClockEdge[triangleEch.e2]);
                        checkedIntersection.Add(findClockEdge[triangleEch.e2].Intersection);
                        findClockEdge[triangleEch.e2].draw("bleu", 0.001f,"remove");
                    }
                    if (cuttedEdges.Contains(triangleEch.e3))
                    {
                        checkedEdges.Add(findClockEdge[triangleEch.e3]);
                        checkedIntersection.Add(findClockEdge[triangleEch.e3].Intersection);
                        findClockEdge[triangleEch.e3].draw("bleu", 0.001f, "remove");
                    }
                }

                previousTangibleTriangle = new HashSet<Triangle>(tangibleTriangles);

                // Each accepted edge is oriented from its kept corner before being appended to the
                // ring.
                if (foundDirectTriangleVoisin){

                    if (!cuttedVertices.Contains(currentEdge.P1)){
                        currentEdge = currentEdge.inverted();
                    }

                    finalLoop.Add(currentEdge);
                }

                // A dead end on an edge with a single triangle lies on an open border of the mesh:
                // the ring is flagged false and, when the first edge still has two triangles, the
                // walk restarts there with the ring reversed so it can grow from the other end.
                if (m_currentTriangles.Count == 1 && !foundDirectTriangleVoisin)
                {
                    isInside = false;

                    if (currentEdge != finalLoop.First() && this.triangle_voisin[finalLoop.First()].Count > 1)
                    {
                        currentEdge = finalLoop.First();
                        m_currentTriangles = this.triangle_voisin[finalLoop.First()];

                        finalLoop.Reverse();
                        foundDirectTriangleVoisin = true;
                    }

                }

                if (!foundDirectTriangleVoisin)
                {
                    

                    // On rebrousse chemin // On regarde si il nous reste dans notre stack
                    if (stackHelper.Count > 0)
                    {
                        // Backtracking: stacked edges visited in the meantime are discarded and
                        // the walk resumes from the next one left.
                        while (stackHelper.Count > 0 && checkedEdges.Contains(stackHelper.Peek()))
                        {
                            stackHelper.Pop();
                        }
                        if (stackHelper.Count > 0)
                        {
                            currentEdge = stackHelper.Pop();
                            currentEdge.draw("blanc",0.001f, "USE STM");
                        }
                    }
                    else
                    {
                        currentEdge.draw("blanc", 0.001f, "LOST");
                        // On simule la première loop
                        if (checkedEdges.Count == cuttedEdges.Count)
                        {
                            break;
                        }

                        // On vérifie ce qu'il nous manque
                        foreach (Edge eb in cuttedEdges)
                        {
                            // The first unvisited crossed edge starts a new ring; the finished
                            // ring is stored with its flag and the backtracking stack is reset.
                            if (!checkedEdges.Contains(eb))
                            {
                                // On prepare la nouvelle loop

                                checkedEdges.Add(eb);
                                checkedIntersection.Add(eb.Intersection);
                                currentEdge = eb;
                                currentEdge.draw("blanc", 0.001f, "NEW LOOP");
                                
                                borders.Add(new Tuple<List<Edge>, bool>( finalLoop,isInside));
                                finalLoop = new List<Edge>() { cuttedVertices.Contains(eb.P1) ? eb : eb.inverted() };
                                stackHelper = new Stack<Edge>();

                                break;
                            }
                        }
                    }
                }
            }

            // The last ring is added here, since the break does not store it.
            if (finalLoop.Count > 0)
            {
                borders.Add(new Tuple<List<Edge>,bool>( finalLoop, isInside));
            }
            return borders;
        }


        /// <summary>
        /// Calcule l'intersection entre un plan et une droite de l'espace
        /// </summary>
        /// <param name="planeNormal">Normal du plan</param>
        /// <param name="planePos">position du plan</param>
        /// <param name="linePos1">Position num 1 de la droite</param>
        /// <param name="linePos2">Position num 2 de la droite</param>
        /// <param name="accuracy">accuracy d'aproximmation</param>
        /// <param name="intersect">True si il ya une intersection</param>
        /// <returns></returns>
        private Vector3 ComputeIntersectPlaneLine(Vector3 planeNormal, Vector3 planePos, Vector3 linePos1, Vector3 linePos2, Vector3 accuracy, out bool intersect)
        {
            // The early test compares only y values, so the plane is taken as horizontal through
            // planePos.y. The line is rejected when both ends are strictly on one side or both lie
            // exactly on the plane, and NaN is returned.
            intersect = true;

            // Premier test les deux points sont en dessus
            if ((linePos1.y > planePos.y && linePos2.y > planePos.y) ||

                // Premier test les deux points sont en dessous
                (linePos1.y < planePos.y && linePos2.y < planePos.y) ||

                // Premier test les deux points sont egaux a la position du plan
                (linePos1.y == planePos.y && linePos2.y == planePos.y))
            {
                intersect = false;
                return new Vector3(float.NaN, float.NaN, float.NaN);
            }

            Vector3 intersection = new Vector3(float.NaN, float.NaN, float.NaN);

            // Unit direction from linePos2 towards linePos1.
            Vector3 lineVec = new Vector3(linePos1.x - linePos2.x, linePos1.y - linePos2.y, linePos1.z - linePos2.z).normalized;
            float dotProduct01 = Vector3.Dot(planeNormal, lineVec);

            // A dot product within 1e-06 of zero means the line runs parallel to the plane, and no
            // intersection point is computed.
            if (dotProduct01 > 1e-06f || dotProduct01 < -1e-06f)
            {
                // Signed distance along the unit direction from linePos1 to the plane. Example:
                // normal (0, -1, 0), linePos1 (0, 0, 0), linePos2 (0, 2, 0), height 1: direction
                // (0, -1, 0), dot 1, factor -1, giving the point (0, 1, 0).
                float factor01 = Vector3.Dot(new Vector3(planePos.x - linePos1.x, planePos.y - linePos1.y, planePos.z - linePos1.z), planeNormal) / dotProduct01;

                intersect = true;
                intersection = new Vector3(linePos1.x + lineVec.x * factor01, linePos1.y + lineVec.y * factor01, linePos1.z + lineVec.z * factor01);
                // A point outside the segment's bounds is rejected, leaving intersect false and
                // NaN.
                if (!CheckPointIsInSegment(linePos1, linePos2, intersection, accuracy))
                {
                    intersect = false;
                    intersection = new Vector3(float.NaN, float.NaN, float.NaN);
                }
            }
            return intersection;
        }

        public bool CheckPointIsInSegment(Vector3 a, Vector3 b, Vector3 c, Vector3 accuracy)
        {
            // Inclusive bounding-box test: c passes when each coordinate lies between those of a
            // and b; it does not check that c lies on the line through them.
            if (c.x <= Math.Max(a.x, b.x) && c.x >= Math.Min(a.x, b.x) &&
                    c.y <= Math.Max(a.y, b.y) && c.y >= Math.Min(a.y, b.y) &&
                        c.z <= Math.Max(a.z, b.z) && c.z >= Math.Min(a.z, b.z))
                return true;
            return false;
        }

        /// <summary>
        /// Ré-aligne la normal des triangles;
        /// </summary>
        /// <param name="t"></param>
        /// <param name="v"></param>
        /// <param name="normal"></param>
        /// <returns></returns>
        private int[] alignTriangle(int[] t, Vector3[] v, Vector3 normal)
        {
            // The result is a new array; only its first three entries are set, whatever the length
            // of t.
            int[] new_triangle = new int[t.Length];
            normal = normal.normalized;
            int orderA = t[0];
            int orderB = t[1];
            int orderC = t[2];

            // The face normal follows the order given: (v1 - v0) x (v2 - v0). Example: v0 (0, 0,
            // 0), v1 (1, 0, 0), v2 (0, 0, 1) gives (0, -1, 0).
            Vector3 normalCalculated = Vector3.Cross(v[1] - v[0], v[2] - v[0]);
            normalCalculated = normalCalculated.normalized;

            // When the wanted normal is more than 90 degrees away, the second and third indices
            // are swapped to reverse the winding; in the example above, a wanted normal of (0, 1,
            // 0) is 180 degrees away and triggers the swap. At exactly 90 degrees the order is
            // kept.
            if (Vector3.Angle(normal, normalCalculated) > 90)
            {
                int m_oldB = orderB;
                orderB = orderC;
                orderC = m_oldB;
            }

            new_triangle[0] = orderA;
            new_triangle[1] = orderB;
            new_triangle[2] = orderC;

            return new_triangle;
        }
    }
}
