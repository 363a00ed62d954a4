namespace zennerel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using UnityEngine;

    /// <summary>
    /// This class make the "trapezoidation" of a input polygons
    /// (where polygons are manage via Edges)
    /// </summary>
    public class Trapezoidation
    {
        /// <summary>
        /// BEHAVIOUR_TYPE describe the type of behaviour of a <see cref="Point"/> regarding an y scanline
        /// MIN(2 edges) = V; MAX(2 edges) = ^, HMAX(1 edge) = -, HMIN(), INTER(2 edges) = equal to another point
        /// </summary>
        private enum BEHAVIOUR_TYPE
        {
            INTER,

            MIN,

            MAX,

            HMAX,

            HMIN,

            HORIZONTAL,

            UNKNOW
        }

        /// <summary>
        /// Order possibility
        /// </summary>
        private enum SORRT_DIRECTION
        {
            /// <summary>
            /// X.
            /// </summary>
            X,

            /// <summary>
            /// Y.
            /// </summary>
            Y,

            /// <summary>
            /// Z.
            /// </summary>
            Z
        }

        /// <summary>
        /// input edges (polygons)
        /// </summary>
        private List<Edge> _inputPolygons;

        /// <summary>
        /// vertices sorted from max -> min Z
        /// </summary>
        private Point[] _sortedVerticesY;

        /// <summary>
        /// dimensions of the carre englobant
        /// </summary>
        private Vector2 _carreEnglobantDimensions;

        /// <summary>
        /// init class
        /// </summary>
        /// <param name="polygons">list of edges (polygons)</param>
        public Trapezoidation(List<Edge> polygons)
        {
            this._inputPolygons = polygons;
        }

        /// <summary>
        /// make the trapezoidation of the key object
        /// </summary>
        /// <returns>the list of geometrik trapeze of 2 polygons</returns>
        public List<Trapezoid> trapezoid()
        {
            // The sweep depends on _sortedVerticesY and _carreEnglobantDimensions, and only
            // sortByY fills them.
            this.sortByY();
            List<Trapezoid> trapezeList = new List<Trapezoid>();

            List<Point> ptsFrom = new List<Point>();
            List<Point> ptsTo = new List<Point>();
            List<Point> ptsStorer1 = new List<Point>();

            Point[] ptsScaned;
            // This collects every coordinate, and every approximation, already used by a scan line
            // that produced trapezoids. A scan line sharing any of them is taken to continue an
            // open run instead of closing a trapezoid.
            HashSet<Vector3> previousPtScanCoord = new HashSet<Vector3>();
            float maxY = float.MaxValue;
            // Every level is scanned, the lowest one included. If fewer than two distinct levels
            // are given, no trapezoid comes out.
            for (int i = 0; i < this._sortedVerticesY.Length; i++)
            {
                // Vertices are ordered from high z to low z, so this condition processes each
                // distinct z level once. Later vertices at the same z are skipped because their
                // scan would repeat the same line.
                if (this._sortedVerticesY[i].Coord.z < maxY)
                {
                    maxY = this._sortedVerticesY[i].Coord.z;
                    // The tolerance is scaled to the size of the coordinate, so larger coordinates
                    // tolerate larger rounding errors.
                    float ecarty = Utils.getEpsilon(this._sortedVerticesY[i].Coord.z);
                    float ecartx = Utils.getEpsilon(this._sortedVerticesY[i].Coord.x);
                    ptsScaned = this.scanFrom(this._sortedVerticesY[i], ecartx, ecarty);

                    int countEqual = 0;
                    bool findEqual = false;
                    List<int> indexPotential = new List<int>();

                    // The text built here is never read afterwards.
                    StringBuilder stb = new StringBuilder();

                    // on va voir la concordance des points avec les points le y precedant
                    // aux cas par cas
                    // ils doivent avoir au minimum un voisin env
                    quickSort(ref ptsScaned, 0, ptsScaned.Length - 1, SORRT_DIRECTION.X);
                    for (int j = 0; j < ptsScaned.Length; j++)
                    {
                        // get the previous points which interlaced with the x coord of points[j]
                        HashSet<Vector3> set = new HashSet<Vector3>(previousPtScanCoord);
                        set.IntersectWith(ptsScaned[j].getAllApproxAndCoord());
                        stb.Append("[ ");
                        foreach (Vector3 v in set)
                        {
                            stb.Append(v.ToString("F8"));
                        }

                        stb.Append(" ]");

                        // if it exist we store the best x// car plus minimum de distance entre le point scanner et le point en cours
                        if (set.Count > 0)
                        {
                            countEqual++;
                            findEqual = true;
                        }
                        else
                        {
                            // on assure la verticalitée mais pour le moment on s'assure que cela puisse former un trapeze
                            indexPotential.Add(j);
                        }
                    }

                    // si l'on a trouvé aucune concordance on va cree le trapeze
                    // en profitant de boucle on fait le preattribution des triangles
                    if (!findEqual)
                    {
                        // on ajoute les points toujours dans l'ordre croissant
                        for (int j = 0; j < ptsScaned.Length; j++)
                        {
                            // Every point on this line is marked as already consumed before the
                            // classification step, so later lines can recognise it.
                            previousPtScanCoord.UnionWith(ptsScaned[j].getAllApproxAndCoord());
                        }

                        ptsTo = new List<Point>();
                        ptsStorer1 = new List<Point>();
                        BEHAVIOUR_TYPE check = BEHAVIOUR_TYPE.UNKNOW;
                        for (int j = 0; j < ptsScaned.Length; j++)
                        {
                            check = this.getBehaviourType(ptsScaned[j], this._sortedVerticesY[i].Coord);
                            // A MAX vertex closes two trapezoids, so it is added twice. That keeps
                            // the point count even and lets the pairs at j and j+1 line up.
                            if (check == BEHAVIOUR_TYPE.MAX)
                            {
                                ptsTo.Add(ptsScaned[j]);
                                ptsTo.Add(ptsScaned[j]);
                            }

                            if (check == BEHAVIOUR_TYPE.HMAX)
                            {
                                ptsTo.Add(ptsScaned[j]);
                            }

                            // On the very first scan line nothing lies above, so a passing-through
                            // point has no region to close.
                            if (check == BEHAVIOUR_TYPE.INTER && i > 0)
                            {
                                ptsTo.Add(ptsScaned[j]);
                            }

                            // A MIN vertex opens two regions below it, so it goes in twice. The
                            // same applies to MAX above.
                            if (check == BEHAVIOUR_TYPE.MIN)
                            {
                                ptsStorer1.Add(ptsScaned[j]);
                                ptsStorer1.Add(ptsScaned[j]);
                            }

                            if (check == BEHAVIOUR_TYPE.INTER || check == BEHAVIOUR_TYPE.HMIN)
                            {
                                ptsStorer1.Add(ptsScaned[j]);
                            }
                        }

                        // Trapezoids are formed only when the upper level and this level have
                        // matching point counts. Any mismatch drops the whole level without
                        // producing output.
                        if (ptsFrom.Count > 1 && ptsStorer1.Count > 1)
                        {
                            if (ptsFrom.Count == ptsStorer1.Count)
                            {
                                for (int j = 0; j < ptsFrom.Count; j += 2)
                                {
                                    // This guards against an odd count, where the last point has
                                    // no partner and is skipped.
                                    if (j + 1 >= ptsFrom.Count)
                                    {
                                        break;
                                    }

                                    Trapezoid trapeze = new Trapezoid();
                                    // P1 and P4 lie on the upper line and P2 and P3 on the current
                                    // one. Each side runs from left to right.
                                    trapeze.P1 = ptsFrom[j]; // A
                                    trapeze.P2 = ptsStorer1[j]; // B
                                    trapeze.P3 = ptsStorer1[j + 1]; // C
                                    trapeze.P4 = ptsFrom[j + 1]; // D
                                    trapezeList.Add(trapeze);
                                }
                            }
                        }

                        // The points that close here become the upper boundary for the next level.
                        ptsFrom = new List<Point>(ptsTo);
                        ptsTo.Clear();
                    }
                    else
                    {
                        // on verifie cette nouvelle concordance ne brise pas le tableau en rajoutant les points potentiel
                        // si oui on rajoute le groupe de points verifiant les conditions dans l'ordre croissant
                        for (int j = 0; j < indexPotential.Count; j++)
                        {
                            Point tmpPt = ptsScaned[indexPotential[j]];
                            BEHAVIOUR_TYPE check = this.getBehaviourType(tmpPt, this._sortedVerticesY[i].Coord);
                            if (check == BEHAVIOUR_TYPE.MAX && !ptsFrom.Contains(tmpPt))
                            {
                                ptsFrom.Add(tmpPt);
                                ptsFrom.Add(tmpPt);
                            }

                            if (check == BEHAVIOUR_TYPE.HMAX && !ptsFrom.Contains(tmpPt))
                            {
                                ptsFrom.Add(tmpPt);
                            }

                            if (check == BEHAVIOUR_TYPE.INTER && i > 0 && !ptsFrom.Contains(tmpPt))
                            {
                                ptsFrom.Add(tmpPt);
                            }
                        }

                        // on re-trie la sequence
                        Point[] fromArray = ptsFrom.ToArray();
                        quickSort(ref fromArray, 0, fromArray.Length - 1, SORRT_DIRECTION.X);
                        ptsFrom = fromArray.ToList();
                    }
                }
            }

            return trapezeList;
        }

        /// <summary>
        /// Get all vertices from polygons and sort them from the MAX z to the MIN z
        /// Notice that every point could be in multiple polygon
        /// <br></br>
        /// In the same time we create every <see cref="Point"/>
        /// </summary>
        public void sortByY()
        {
            // This is keyed by vertex index, so a vertex shared by several edges becomes one Point
            // that records every edge touching it. Only the P1 end of each edge is recorded, which
            // relies on closed loops where each vertex starts exactly one edge.
            Dictionary<int, Point> sortedVertices = new Dictionary<int, Point>();

            float xmin = float.MaxValue;
            float zmin = float.MaxValue;
            float xmax = float.MinValue;
            float zmax = float.MinValue;

            for (int i = 0; i < this._inputPolygons.Count; i++)
            {
                Point p;
                if (!sortedVertices.TryGetValue(this._inputPolygons[i].P1, out p))
                {
                    p = new Point();
                    p.Coord = this._inputPolygons[i].Coord1;
                    p.VerticeIndex = this._inputPolygons[i].P1;
                    p.EdgeIndex = new HashSet<int>();
                }

                p.EdgeIndex.Add(i);
                xmin = p.Coord.x < xmin ? p.Coord.x : xmin;
                zmin = p.Coord.z < zmin ? p.Coord.z : zmin;
                xmax = p.Coord.x > xmax ? p.Coord.x : xmax;
                zmax = p.Coord.z > zmax ? p.Coord.z : zmax;
                sortedVertices[this._inputPolygons[i].P1] = p;
            }

            // These are the width and depth of the bounding box in x and z. scanFrom uses the
            // width to make its scan segment long enough.
            this._carreEnglobantDimensions = new Vector2(xmax - xmin, zmax - zmin);

            this._sortedVerticesY = sortedVertices.Values.ToArray();
            // The Z order sorts in descending z, so the highest vertex comes first.
            this.quickSort(ref this._sortedVerticesY, 0, this._sortedVerticesY.Length - 1, SORRT_DIRECTION.Z);
        }

        /// <summary>
        /// method use to sort array
        /// </summary>
        /// <param name="arr">array to sort</param>
        /// <param name="left">index from</param>
        /// <param name="right">index to</param>
        /// <param name="direction">direction of sorting</param>
        private void quickSort(ref Point[] arr, int left, int right, SORRT_DIRECTION direction)
        {
            // An empty array reaches this with right = -1 and returns at once.
            if (left > right || left < 0 || right < 0)
            {
                return;
            }

            int mid = this.partition(ref arr, left, right, direction);
            // partition returns -1 only when left > right, and that case has already been excluded
            // above.
            if (mid != -1)
            {
                this.quickSort(ref arr, left, mid - 1, direction);
                this.quickSort(ref arr, mid + 1, right, direction);
            }
        }

        /// <summary>
        /// put pivot to the good place
        /// </summary>
        /// <param name="arr">array to scan</param>
        /// <param name="left">index from</param>
        /// <param name="right">index to</param>
        /// <param name="direction">direction of sorting</param>
        /// <returns>the index of pivot after movments</returns>
        private int partition(ref Point[] arr, int left, int right, SORRT_DIRECTION direction)
        {
            if (left > right)
            {
                return -1;
            }

            int i = left;
            // This is a Lomuto partition using the last element as the pivot. Only strictly
            // smaller elements move left, or strictly larger ones for Z. Equal keys can therefore
            // end up in any order, and the sort is not stable.
            Point pivot = arr[right];
            for (int j = left; j < right; j++)
            {
                // Z sorts in descending order, while X and Y sort in ascending order.
                if (direction == SORRT_DIRECTION.Z)
                {
                    if (arr[j].Coord.z > pivot.Coord.z)
                    {
                        this.swap(ref arr, j, i);
                        i++;
                    }
                }
                else if (direction == SORRT_DIRECTION.X)
                {
                    if (arr[j].Coord.x < pivot.Coord.x)
                    {
                        this.swap(ref arr, j, i);
                        i++;
                    }
                }
                else if (direction == SORRT_DIRECTION.Y)
                {
                    if (arr[j].Coord.y < pivot.Coord.y)
                    {
                        this.swap(ref arr, j, i);
                        i++;
                    }
                }
            }

            this.swap(ref arr, i, right);
            return i;
        }

        /// <summary>
        /// simple method to swap 2 values
        /// </summary>
        /// <param name="A">in.out array</param>
        /// <param name="left">index 1</param>
        /// <param name="right">index 2</param>
        private void swap(ref Point[] A, int left, int right)
        {
            Point tmp = A[left];
            A[left] = A[right];
            A[right] = tmp;
        }

        /// <summary>
        /// scan this point in -/+ x direction and return the potential inersectied point (point which is
        /// on a neighbor edge of a edge 'in the scan direction)
        /// </summary>
        /// <param name="p">origin point</param>
        /// <param name="accuracyX">default accuracy on x</param>
        /// <param name="accuracyY">default accuracy on y</param>
        /// <returns>an array of all the possible neighbor</returns>
        public Point[] scanFrom(Point p, float accuracyX = float.NaN, float accuracyY = float.NaN)
        {
            // we scan into +/- 1 * the carre englobant o
            // we stock all informations into a dictionary
            Dictionary<Vector3, Point> dico = new Dictionary<Vector3, Point>();

            // The scan segment runs horizontally through p from x minus twice the bounding width
            // to x plus twice the bounding width, so it crosses every edge whose z range contains
            // p's z. With a width of 3 and p.x = 1 it spans x = -5 to 7.
            float xmin = p.Coord.x - (2 * this._carreEnglobantDimensions.x);
            float xmax = p.Coord.x + (2 * this._carreEnglobantDimensions.x);
            float zmax = p.Coord.z;
            float zmin = p.Coord.z;

            float zAccuracy;
            float xAccuracy;

            for (int i = 0; i < this._inputPolygons.Count; i++)
            {
                float ax = this._inputPolygons[i].Coord1.x;
                float bx = this._inputPolygons[i].Coord2.x;
                float ay = this._inputPolygons[i].Coord1.z;
                float by = this._inputPolygons[i].Coord2.z;

                // Only the first edge sets the tolerance when none is passed, so every later edge
                // in the same scan reuses the epsilon taken from the first edge's Coord1.
                if (float.IsNaN(accuracyX) && float.IsNaN(accuracyY))
                {
                    accuracyX = Utils.getEpsilon(ax);
                    accuracyY = Utils.getEpsilon(ay);
                }

                // An end snaps within five epsilons, while the intersection window is ten epsilons
                // wide. A hit can therefore pass the range test and still fail to snap, and it
                // then takes the plain branch at the bottom.
                xAccuracy = 5 * accuracyX;
                zAccuracy = 5 * accuracyY;
                float accCalcX = 10 * accuracyX;
                float accCalcY = 10 * accuracyY;
                // This limit is measured along z only. It decides whether a neighbouring edge lies
                // flat at the scan level and so is walked through.
                float accDenomX = 1 * accuracyY; // c'est normal on va chercher une translation

                bool horiz = false;
                Vector2 interPt = lines2DIntersection(
                    xmin,
                    zmax,
                    xmax,
                    zmin,
                    ax,
                    ay,
                    bx,
                    by,
                    out horiz,
                    accCalcX,
                    accCalcY);

                // on veux juste les triangles ou l'on doit clean 1 ou 2 vertice
                if (!float.IsNaN(interPt.x) && !float.IsNaN(interPt.y))
                {
                    // on remet le bon z
                    Vector2 tmpv = interPt;
                    tmpv.y = p.Coord.z;
                    Vector3 inter1 = new Vector3(tmpv.x, p.Coord.y, tmpv.y); // valeur tmp
                    Vector3 inter2 = new Vector3(tmpv.x, p.Coord.y, tmpv.y); // valeur tmp
                    Vector3 approx1 = new Vector3(tmpv.x, p.Coord.y, tmpv.y); // valeur tmp
                    Vector3 approx2 = new Vector3(tmpv.x, p.Coord.y, tmpv.y); // valeur tmp
                    bool findE1 = false;
                    bool findE2 = false;

                    // on va voir si il y a une correlation avec les approx deja faites
                    if (Utils.abDiff(tmpv.x, ax) <= xAccuracy && Utils.abDiff(tmpv.y, ay) <= zAccuracy)
                    {
                        this._inputPolygons[i].addApprox1(p.Coord, inter1);
                        inter1 = this._inputPolygons[i].Coord1;
                        findE1 = true;
                    }
                    else if (Utils.abDiff(tmpv.x, bx) <= xAccuracy && Utils.abDiff(tmpv.y, by) <= zAccuracy)
                    {
                        this._inputPolygons[i].addApprox2(p.Coord, inter2);
                        inter2 = this._inputPolygons[i].Coord2;
                        findE2 = true;
                    }

                    Point p1;
                    List<int> tmpEdge = new List<int>();
                    List<int> tmpEdge2 = new List<int>();
                    // These are the edges before and after i in the list, wrapping at both ends.
                    // The lookup assumes consecutive edges in the list share a vertex. If the
                    // guessed neighbour does not touch the snapped coordinate, the index is
                    // stepped back toward i.
                    int edgeIndex = i == 0 ? this._inputPolygons.Count - 1 : i - 1;
                    int edgeIndex2 = i == this._inputPolygons.Count - 1 ? 0 : i + 1;
                    if (!this._inputPolygons[edgeIndex].Coord1.Equals(inter1) && !this._inputPolygons[edgeIndex].Coord2.Equals(inter1) && !this._inputPolygons[edgeIndex].Coord1.Equals(inter2) && !this._inputPolygons[edgeIndex].Coord2.Equals(inter2))
                    {
                        edgeIndex = edgeIndex == this._inputPolygons.Count - 1 ? 0 : edgeIndex + 1;
                    }

                    if (!this._inputPolygons[edgeIndex2].Coord1.Equals(inter2) && !this._inputPolygons[edgeIndex2].Coord2.Equals(inter2) && !this._inputPolygons[edgeIndex2].Coord1.Equals(inter1) && !this._inputPolygons[edgeIndex2].Coord2.Equals(inter1))
                    {
                        edgeIndex2 = edgeIndex2 == 0 ? this._inputPolygons.Count - 1 : edgeIndex2 - 1;
                    }

                    if (findE1)
                    {
                        if (!dico.TryGetValue(inter1, out p1))
                        {
                            p1 = new Point();
                            p1.Coord = inter1;
                            p1.VerticeIndex = -1;
                            p1.EdgeIndex = new HashSet<int>();
                        }

                        p1.addApprox(p.Coord, approx1);
                        p1.EdgeIndex.Add(edgeIndex);
                        p1.EdgeIndex.Add(edgeIndex2);
                        dico[inter1] = p1;
                    }

                    if (findE2)
                    {
                        if (!dico.TryGetValue(inter2, out p1))
                        {
                            p1 = new Point();
                            p1.Coord = inter2;
                            p1.VerticeIndex = -1;
                            p1.EdgeIndex = new HashSet<int>();
                        }

                        p1.addApprox(p.Coord, approx2);
                        p1.EdgeIndex.Add(edgeIndex);
                        p1.EdgeIndex.Add(edgeIndex2);
                        dico[inter2] = p1;
                    }

                    // on verifie que l'approx corrigee n'a pas des points deja attribues
                    // pour cela on travail en deux etapes
                    // premierement on verifie s'il y a une correction
                    // si oui on test sur chaque coté 
                    // deuxieme on benouille sur les aretes afin de voir les points
                    // qu'il faudrait encore corriger et inverssement
                    if (findE1 || findE2)
                    {
                        // This loop walks outward along consecutive edges that lie flat at the
                        // scan z, within accDenomX. Each one gets its far end recorded as an
                        // approximation at the scan level, so a horizontal run collapses onto one
                        // level. It stops when neither side advances. It has no step limit, so a
                        // closed loop whose edges all stay flat would keep going.
                        while (true)
                        {
                            tmpEdge.Add(edgeIndex);
                            tmpEdge2.Add(edgeIndex2);

                            Edge e1 = this._inputPolygons[edgeIndex];
                            Edge e2 = this._inputPolygons[edgeIndex2];

                            // These choose which of the two snapped coordinates each walking side
                            // is currently chained to.
                            Vector3 inter1V = e1.Coord1.Equals(inter1) || e1.Coord2.Equals(inter1) ? inter1 : inter2;
                            Vector3 inter2V = e2.Coord1.Equals(inter2) || e2.Coord2.Equals(inter2) ? inter2 : inter1;

                            int newIndex = -1;
                            int newIndex2 = -1;

                            Vector3 interTmp = Vector3.zero;
                            Vector3 inter2tmp = Vector3.zero;
                            if (e1.Coord2.Equals(inter1V) && Utils.abDiff(e1.Coord1.z, p.Coord.z) <= accDenomX)
                            {
                                newIndex = edgeIndex;
                                inter1V = this._inputPolygons[edgeIndex].Coord2;
                                this._inputPolygons[edgeIndex].addApprox1(p.Coord, new Vector3(e1.Coord1.x, e1.Coord1.y, p.Coord.z));
                                // tmpEdge.Last() is the edge that was just added, which here is
                                // edgeIndex itself, so both ends of the same edge receive an
                                // approximation.
                                this._inputPolygons[tmpEdge.Last()].addApprox2(p.Coord, new Vector3(e1.Coord1.x, e1.Coord1.y, p.Coord.z));
                                inter1 = this._inputPolygons[edgeIndex].Coord1;
                                interTmp = this._inputPolygons[edgeIndex].Coord1;
                            }

                            if (e1.Coord1.Equals(inter1V) && Utils.abDiff(e1.Coord2.z, p.Coord.z) <= accDenomX)
                            {
                                newIndex = edgeIndex;
                                inter1V = this._inputPolygons[edgeIndex].Coord1;
                                this._inputPolygons[edgeIndex].addApprox2(p.Coord, new Vector3(e1.Coord2.x, e1.Coord2.y, p.Coord.z));
                                this._inputPolygons[tmpEdge.Last()].addApprox1(p.Coord, new Vector3(e1.Coord2.x, e1.Coord2.y, p.Coord.z));
                                inter1 = this._inputPolygons[edgeIndex].Coord2;
                                interTmp = this._inputPolygons[edgeIndex].Coord2;
                            }

                            if (e2.Coord2.Equals(inter2V) && Utils.abDiff(e2.Coord1.z, p.Coord.z) <= accDenomX)
                            {
                                newIndex2 = edgeIndex2;
                                inter2V = this._inputPolygons[edgeIndex2].Coord2;
                                this._inputPolygons[edgeIndex2].addApprox1(p.Coord, new Vector3(e2.Coord1.x, e2.Coord1.y, p.Coord.z));
                                this._inputPolygons[tmpEdge2.Last()].addApprox2(p.Coord, new Vector3(e2.Coord1.x, e2.Coord1.y, p.Coord.z));
                                inter2 = this._inputPolygons[edgeIndex2].Coord1;
                                inter2tmp = this._inputPolygons[edgeIndex2].Coord1;
                            }

                            if (e2.Coord1.Equals(inter2V) && Utils.abDiff(e2.Coord2.z, p.Coord.z) <= accDenomX)
                            {
                                newIndex2 = edgeIndex2;
                                inter2V = this._inputPolygons[edgeIndex2].Coord1;
                                this._inputPolygons[edgeIndex2].addApprox2(p.Coord, new Vector3(e2.Coord2.x, e2.Coord2.y, p.Coord.z));
                                this._inputPolygons[tmpEdge2.Last()].addApprox1(p.Coord, new Vector3(e2.Coord2.x, e2.Coord2.y, p.Coord.z));
                                inter2 = this._inputPolygons[edgeIndex2].Coord2;
                                inter2tmp = this._inputPolygons[edgeIndex2].Coord2;
                            }

                            if (newIndex == -1 && newIndex2 == -1)
                            {
                                break;
                            }
                            else
                            {
                                if (newIndex != -1)
                                {
                                    // Side 1 walks toward lower indices and side 2 toward higher
                                    // ones, wrapping at both ends of the list.
                                    edgeIndex = newIndex == 0 ? this._inputPolygons.Count - 1 : newIndex - 1;
                                }

                                if (newIndex2 != -1)
                                {
                                    edgeIndex2 = newIndex2 == this._inputPolygons.Count - 1 ? 0 : newIndex2 + 1;
                                }
                            }
                        }
                    }
                    else
                    {
                        // on se contente d'ajouter les edges
                        if (!dico.TryGetValue(inter1, out p1))
                        {
                            p1 = new Point();
                            p1.Coord = inter1;
                            p1.VerticeIndex = -1;
                            p1.EdgeIndex = new HashSet<int>();
                        }
                        else
                        {
                            p1 = dico[inter1];
                        }

                        p1.EdgeIndex.Add(i);
                        dico[inter1] = p1;
                    }
                }
            }

            // The result comes out in dictionary order, not sorted along x. Callers that need
            // left-to-right order sort it afterwards.
            return dico.Values.ToArray();
        }

        /// <summary>
        /// l'idee est de retourner le point d'intersection si l'intersection se produit au milieu du segment
        /// si il ce produit a une autre extremitee on retourne la valeur d'accuracy afin de pouvoir
        /// inverser les valeurs de x et de y pour generer une approssimation de l'intersection, et eventuellement
        /// l'approx a du boulot
        /// </summary>
        /// <param name="x1">point 1 a x</param>
        /// <param name="y1">point 1 a y</param>
        /// <param name="x2">point 2 a x</param>
        /// <param name="y2">point 2 a y</param>
        /// <param name="x3">point 3 a x</param>
        /// <param name="y3">point 3 a y</param>
        /// <param name="x4">point 4 a x</param>
        /// <param name="y4">point 4 a y</param>
        /// <param name="horizontal">output Value (if NaN value is horizontal -> infinity</param>
        /// <returns>Vector2 : NaN if not found, and value if found</returns>
        private static Vector2 lines2DIntersection(float x1, float y1, float x2, float y2, float x3, float y3, float x4, float y4, out bool horizontal, float accuracyX, float accuracyY)
        {
            double ax1 = x1;
            double ay1 = y1;
            double ax2 = x2;
            double ay2 = y2;
            double bx3 = x3;
            double by3 = y3;
            double bx4 = x4;
            double by4 = y4;

            // l'idee est de trouver l'equation de la premiere droite
            // trouver l'equation de la seconde droite
            // s'il n'y a pas d'intersection on ne va pas chercher a couper juste a la fin du segment
            // afin d'arreter les approx recursives potenielles oo
            // a = y2 - y1
            // b = x1 - x2
            // c = y4 - y3
            // d = x3 - x4
            double a = ay2 - ay1;
            // Each line is written as a*X + b*Y = e. For the segment from (0,0) to (2,2), a = 2, b
            // = -2 and e = 0.
            double b = ax1 - ax2;
            double c = by4 - by3;
            double d = bx3 - bx4;

            // a * X + b * Y = e
            // c * X + d * Y = f
            //
            // si apres calcul on trouve que necessairement X et Y sont compris dans les ensembles de chaque droites alors il y a
            // intersection, cad que tout les couples (X,Y) forme une droite concurente. On cherche les sommets d'un triangle oo
            double e = a * ax1 + b * ay1;
            double f = c * bx3 + d * by3;
            // A determinant of zero means the lines are parallel. An edge lying exactly along the
            // scan line is then reported as no intersection.
            double det = (a * d) - (b * c);

            if (det == 0)
            {
                // parallele
                horizontal = true; // failed hid value
                return new Vector2(float.NaN, float.NaN);
            }

            // Cramer's rule gives the crossing point. For the scan line y = 1 and the segment from
            // (0,0) to (2,2), the result is x = 1, y = 1.
            double x = ((d * e) - (b * f)) / det;
            double y = ((a * f) - (c * e)) / det;

            // on verifie que l'intersection est comprise entre les droites d'origines
            if (x - accuracyX <= Math.Max(x3, x4) && x + accuracyX >= Math.Min(x3, x4) && y - accuracyY <= Math.Max(y3, y4) && y + accuracyY >= Math.Min(y3, y4))
            {
                horizontal = false;
                return new Vector2(Convert.ToSingle(x), Convert.ToSingle(y));
            }

            horizontal = false;
            return new Vector2(float.NaN, float.NaN);
        }

        /// <summary>
        /// get the behaviour of this Point relative to other edges
        /// </summary>
        /// <param name="p">this Point</param>
        /// <param name="scanReference">the reference coordinate of the <see cref="getApprox"/> method</param>
        /// <returns>the BehaviourType, UNKNOW if it can't be determined</returns>
        private BEHAVIOUR_TYPE getBehaviourType(Point p, Vector3 scanReference)
        {
            BEHAVIOUR_TYPE type = BEHAVIOUR_TYPE.UNKNOW;
            // The coordinates used here are the approximated values stored under this scan's key,
            // so snapped ends compare at the scan level.
            Vector3 appC = p.getApprox(scanReference);

            Vector3 appE1 = Vector3.zero;
            Vector3 appE2 = Vector3.zero;
            Vector3 e1c1 = Vector3.zero;
            Vector3 e1c2 = Vector3.zero;
            bool equalCheck = false;
            // A point on only one edge is the middle of a crossing. Both ends of that edge are
            // compared with the point.
            if (p.EdgeIndex.Count == 1)
            {
                Edge edge1 = this._inputPolygons[p.EdgeIndex.First()];
                appE1 = edge1.getApprox1(scanReference);
                appE2 = edge1.getApprox2(scanReference);
                e1c1 = edge1.Coord1;
                e1c2 = edge1.Coord2;
                equalCheck = false;
            }
            else
            {
                Edge edge1 = this._inputPolygons[p.EdgeIndex.First()];
                Edge edge2 = this._inputPolygons[p.EdgeIndex.Last()];
                // For a shared vertex, each edge's far end is taken, meaning the end that does not
                // touch the other edge.
                if (!edge1.P1.Equals(edge2.P1) && !edge1.P1.Equals(edge2.P2))
                {
                    appE1 = edge1.getApprox1(scanReference);
                    e1c1 = edge1.Coord1;
                }
                else
                {
                    appE1 = edge1.getApprox2(scanReference);
                    e1c2 = edge1.Coord2;
                }

                if (!edge2.P1.Equals(edge1.P1) && !edge2.P1.Equals(edge1.P2))
                {
                    appE2 = edge2.getApprox1(scanReference);
                    e1c1 = edge2.Coord1;
                }
                else
                {
                    appE2 = edge2.getApprox2(scanReference);
                    e1c2 = edge2.Coord2;
                }

                equalCheck = true;
            }

            // When both approximations are zero there is nothing to compare, and the type stays
            // UNKNOW.
            if (appE1 == Vector3.zero && appE2 == Vector3.zero)
            {
                // wtf on peut pas faire de calcul, c'est que dalle
                return type;
            }

            // on clean les floats, car par perte de precision ou difference d'operande possibles
            // le resultat peut eventuellemnt vriller dans certains cas
            appE1.z = Utils.cleanTruncFloat(appE1.z);
            appE2.z = Utils.cleanTruncFloat(appE2.z);
            appC.z = Utils.cleanTruncFloat(appC.z);

            // Both distances are rounded and then compared with an epsilon based on the point's z.
            // A difference within epsilon counts as lying on the same level.
            var resultE1 = Utils.cleanRoundFloat(Utils.abDiff(appE1.z, appC.z));
            var resultE2 = Utils.cleanRoundFloat(Utils.abDiff(appE2.z, appC.z));
            var epsilon = Utils.getEpsilon(p.Coord.z);
            if (resultE1 <= epsilon)
            {
                if (resultE2 <= epsilon)
                {
                    type = BEHAVIOUR_TYPE.HORIZONTAL;
                }
                else if (appE2.z > appC.z & equalCheck) // on se trouve ^
                {
                    type = BEHAVIOUR_TYPE.HMIN;
                }
                else if (appE2.z < appC.z & equalCheck) // on se trouve v
                {
                    type = BEHAVIOUR_TYPE.HMAX;
                }
            }
            else if (resultE2 <= epsilon)
            {
                if (resultE1 <= epsilon)
                {
                    type = BEHAVIOUR_TYPE.HORIZONTAL;
                }
                else if (appE1.z > appC.z & equalCheck) // on se trouve ^
                {
                    type = BEHAVIOUR_TYPE.HMIN;
                }
                else if (appE1.z < appC.z & equalCheck) // on se trouve v
                {
                    type = BEHAVIOUR_TYPE.HMAX;
                }
            }
            else if (appE1.z > appC.z)
            {
                if (appE2.z + epsilon < appC.z & equalCheck) // interpoint
                {
                    type = BEHAVIOUR_TYPE.INTER;
                }
                else if (appE2.z > appC.z & equalCheck) // min
                {
                    type = BEHAVIOUR_TYPE.MIN;
                }
                else if (resultE2 <= epsilon & equalCheck) // on force le type cumulant un ^ et un -
                {
                    type = BEHAVIOUR_TYPE.HMIN;
                }
                else if (appE2.z < appC.z && !equalCheck) // juste un v a ce sommet et rapport a ^
                {
                    type = BEHAVIOUR_TYPE.INTER;
                }
            }
            else if (appE1.z < appC.z)
            {
                if (appE2.z - epsilon > appC.z & equalCheck) // interpoint
                {
                    type = BEHAVIOUR_TYPE.INTER;
                }
                else if (resultE2 <= epsilon & equalCheck) // on force le type cumulant un ^ et un -
                {
                    type = BEHAVIOUR_TYPE.HMAX;
                }
                else if (appE2.z < appC.z & equalCheck) // max
                {
                    type = BEHAVIOUR_TYPE.MAX;
                }
                else if (appE2.z > appC.z && !equalCheck) // juste un v a ce sommet et rapport a ^
                {
                    type = BEHAVIOUR_TYPE.INTER;
                }
            }
            else
            {
                Debug.Log("error on GetBehaviourType : " + p.EdgeIndex.Count + " voisin founded : " + "NO CONFIGURATION AVAILABLE");
            }

            return type;
        }

        /// <summary>
        /// round with supp value
        /// </summary>
        /// <param name="val">value to round</param>
        /// <param name="precision">precision of rounder</param>
        /// <returns>return the value rounded</returns>
        private static float RoundUp(float val, int precision)
        {
            // precision is offset by one, so precision 3 scales by 100. For example, 1.231 becomes
            // 1.24.
            var roundPrecision = (float)Math.Pow(10, precision - 1);
            return (float)Math.Ceiling(val * roundPrecision) / roundPrecision;
        }

        /// <summary>
        /// method that try to find the loop that can be include into each other
        /// update the dictionary simultaneouslty in order to have the child loops dictionary
        /// merged
        /// </summary>
        /// <param name="loops">input loops</param>
        /// <param name="dico">input / output dictionary</param>
        /// <returns>output loops</returns>
        public static List<List<Edge>> TestIncludeLoop(List<List<Edge>> loops, ref List<Dictionary<int, Tuple<Triangle, bool>[]>> dico)
        {
            Debug.Log("input : " + loops.Count);
            bool exchangeTurn = true;
            HashSet<int> indexToDelete = new HashSet<int>();
            Dictionary<int, List<Edge>> loopsByIndex = new Dictionary<int, List<Edge>>();
            // Merging repeats until a full pass joins nothing, so containment nested several
            // levels deep collapses fully.
            while (exchangeTurn)
            {
                loopsByIndex = new Dictionary<int, List<Edge>>();
                indexToDelete = new HashSet<int>();
                exchangeTurn = false;
                for (int i = 0; i < loops.Count; i++)
                {
                    if (!indexToDelete.Contains(i))
                    {
                        List<Edge> l1 = loops[i];

                        for (int j = 0; j < loops.Count; j++)
                        {
                            if (i != j && !indexToDelete.Contains(j))
                            {
                                if (loopIsInsideLoop(loops[j], l1))
                                {
                                    // The inner loop's edges are appended to the outer loop and
                                    // the inner loop is marked for removal. Nothing joins the two,
                                    // so the result is no longer a single chain.
                                    l1.AddRange(loops[j]);
                                    indexToDelete.Add(j);
                                    exchangeTurn = true;

                                    if (dico != null)
                                    {
                                        // fusion des dictionnaires mais ont incremente les indices (horlogique j'avoue oo)
                                        Dictionary<int, Tuple<Triangle, bool>[]> dicolr1 = dico[i];
                                        Dictionary<int, Tuple<Triangle, bool>[]> dicolr2 = dico[j];
                                        int c = dicolr1.Count;
                                        foreach (var item in dicolr2)
                                        {
                                            dico[i][c + item.Key] = item.Value;
                                        }
                                    }
                                }
                            }
                        }

                        loopsByIndex[i] = l1;
                    }
                }

                // on prepare pour la sauvegarde des nouveaux dictionaires
                List<List<Edge>> r = new List<List<Edge>>();
                List<Dictionary<int, Tuple<Triangle, bool>[]>> nDico = new List<Dictionary<int, Tuple<Triangle, bool>[]>>();

                foreach (var item in loopsByIndex)
                {
                    if (!indexToDelete.Contains(item.Key))
                    {
                        r.Add(item.Value);
                        // The dictionaries are kept index-aligned with the surviving loops. A null
                        // dico stays null.
                        if (dico != null)
                        {
                            nDico.Add(dico[item.Key]);
                        }
                    }
                }

                loops = r;
                dico = dico != null ? nDico : null;
            }

            Debug.Log("output : " + loopsByIndex.Count);
            return loops;
        }

        public static List<List<Edge>> TestIncludeLoopV2(List<List<Edge>> loops)
        {
            Debug.Log("input : " + loops.Count);
            bool exchangeTurn = true;
            HashSet<int> indexToDelete = new HashSet<int>();
            Dictionary<int, List<Edge>> loopsByIndex = new Dictionary<int, List<Edge>>();
            while (exchangeTurn)
            {
                loopsByIndex = new Dictionary<int, List<Edge>>();
                indexToDelete = new HashSet<int>();
                exchangeTurn = false;
                for (int i = 0; i < loops.Count; i++)
                {
                    if (!indexToDelete.Contains(i))
                    {
                        List<Edge> l1 = loops[i];

                        for (int j = 0; j < loops.Count; j++)
                        {
                            if (i != j && !indexToDelete.Contains(j))
                            {
                                if (loopIsInsideLoop(loops[j], l1))
                                {
                                    bool isp1;
                                    // The hole is bridged from the end of its last edge to the
                                    // nearest end of an edge on the outer loop that the scan
                                    // reaches.
                                    int inb = getLinkEdgeBetween(loops[j].Last().Coord2, l1, out isp1);
                                    Edge mid;
                                    if (isp1)
                                    {
                                        mid = new Edge(l1[inb].P1, loops[j].Last().P2, l1[inb].Coord1, loops[j].Last().Coord2);
                                    }
                                    else
                                    {
                                        mid = new Edge(l1[inb].P2, loops[j].Last().P2, l1[inb].Coord2, loops[j].Last().Coord2);
                                    }

                                    Edge mid2;
                                    // This starts at the second-to-last edge of the hole. It then
                                    // walks back until at least 0.5 of hole length has been
                                    // passed, or the whole hole, so the second bridge stays clear
                                    // of the first.
                                    int ic = loops[j].Count - 1 - 1;
                                    mid2 = new Edge(loops[j][ic].P2, l1[inb].P2, loops[j][ic].Coord2, l1[inb].Coord2);
                                    var dist = loops[j].Last().magnitude();

                                    while (dist <= .5 && ic >= 0)
                                    {
                                        dist += loops[j][ic].magnitude();
                                        mid2 = new Edge(loops[j][ic].P2, l1[inb].P2, loops[j][ic].Coord2, l1[inb].Coord2);
                                        ic--;
                                        Debug.Log("TRY 1 " + ic + " : " + dist);
                                    }

                                    // If the two bridges cross, the hole is walked the other way
                                    // so its direction matches the outer loop before it is spliced in.
                                    if (mattatz.Triangulation2DSystem.Utils2D.Intersect(
                                        new V2(mid.Coord1.x, mid.Coord1.z),
                                        new V2(mid.Coord2.x, mid.Coord2.z),
                                        new V2(mid2.Coord1.x, mid2.Coord1.z),
                                        new V2(mid2.Coord2.x, mid2.Coord2.z)))
                                    {
                                        loops[j] = loops[j].Select(e => e.inverted()).Reverse().ToList();
                                    }
                                    else
                                    {
                                        Debug.Log("pas d'inersection :D");
                                    }

                                    loops[j].Insert(0, mid);
                                    loops[j].Add(mid.inverted());
                                    // The bridge, the hole and the bridge back are inserted at the
                                    // end of edge inb the bridge leaves from. The list stays a
                                    // single sequence, with the hole entered and left through the
                                    // bridge.
                                    l1.InsertRange(isp1 ? inb : inb + 1, loops[j]);
                                    indexToDelete.Add(j);
                                    exchangeTurn = true;
                                }
                            }
                        }

                        loopsByIndex[i] = l1;
                    }
                }

                // on prepare pour la sauvegarde des nouveaux dictionaires
                List<List<Edge>> r = new List<List<Edge>>();
                List<Dictionary<int, Tuple<Triangle, bool>[]>> nDico = new List<Dictionary<int, Tuple<Triangle, bool>[]>>();

                foreach (var item in loopsByIndex)
                {
                    if (!indexToDelete.Contains(item.Key))
                    {
                        r.Add(item.Value);
                    }
                }

                loops = r;
            }

            Debug.Log("output : " + loopsByIndex.Count);
            return loops;
        }

        /// <summary>
        /// Test l1 is inside l2
        /// </summary>
        /// <param name="l1">loop 1</param>
        /// <param name="l2">loop 2</param>
        /// <returns>return true if the scan from the first point of l1 meets l2 on both sides</returns>
        private static bool loopIsInsideLoop(List<Edge> l1, List<Edge> l2)
        {
            if (l1.Count == 0 || l2.Count == 0)
            {
                return false;
            }

            Point pt;

            // The candidate outer loop gets its own sweep instance so the scan sees only that
            // loop's edges.
            Trapezoidation t = new Trapezoidation(l2);
            t.sortByY();

            pt = new Point();
            pt.Coord = l1.First().Coord1;
            Point[] result = t.scanFrom(pt);

            bool neg = false;
            bool pos = false;
            for (int j = 0; j < result.Length; j++)
            {
                if (result[j].Coord.x < pt.Coord.x)
                {
                    neg = true;
                }

                if (result[j].Coord.x > pt.Coord.x)
                {
                    pos = true;
                }
            }

            // A point counts as inside when the horizontal scan from the inner loop's first point
            // meets the outer loop on both sides. Only that one point is tested, and how many
            // crossings lie on each side is not checked.
            return pos & neg;
        }

        /// <summary>
        /// Try to get the edge index of the material loop regarding the point
        /// Tres beaucoup d'fdp sont possible
        /// Ok une methode qui ne vas pas marcher a tout les coup, mais c'est mieux que rien
        /// quand on voithere tje me dit que c'est la galere
        /// la voila la voici ce qu'il manquait pour tout casser
        /// le point est a l'interieur du materiel
        /// le scan ne passe pas par aucune arraite du loop
        /// mais l'arrete en question et incrustee
        /// scan -> quelque chose comme une <- -> -> -> -> arrete -> <- -> ->
        /// et pour la premiere j'ai simplement pas compris en fait... cest mort j'ai pas la flemme
        /// </summary>
        /// <param name="from">origin point</param>
        /// <param name="l">loop </param>
        /// <param name="isP1">is the closest point of Edge is the P1(true), or P2(false)</param>
        /// <returns>the edge index potentially between from and the material</returns>
        private static int getLinkEdgeBetween(Vector3 from, List<Edge> l, out bool isP1)
        {
            if (l.Count == 0)
            {
                isP1 = false;
                return -1;
            }

            Trapezoidation t = new Trapezoidation(l);
            t.sortByY();
            Point p = new Point();
            p.Coord = from;
            // Every edge touched by a scan crossing is a candidate. The one whose end lies closest
            // to from in the x-z plane wins, and isP1 reports which end that was.
            Point[] result = t.scanFrom(p);

            int index = -1;
            float dist = float.MaxValue;
            isP1 = false;
            // If the scan hits nothing, -1 is returned, and callers that index with it will fail.
            if (result.Length > 0)
            {
                for (int i = 0; i < result.Length; i++)
                {
                    int[] ed = result[i].EdgeIndex.ToArray();
                    for (int j = 0; j < ed.Length; j++)
                    {
                        Vector2 fromw = new Vector2(from.x, from.z);
                        Vector2 coord1w = new Vector2(l[ed[j]].Coord1.x, l[ed[j]].Coord1.z);
                        Vector2 coord2w = new Vector2(l[ed[j]].Coord2.x, l[ed[j]].Coord2.z);
                        var dist1 = Vector2.Distance(fromw, coord1w);
                        var dist2 = Vector2.Distance(fromw, coord2w);
                        if (dist > dist1)
                        {
                            dist = dist1;
                            index = ed[j];
                            isP1 = true;
                        }

                        if (dist > dist2)
                        {
                            dist = dist2;
                            index = ed[j];
                            isP1 = false;
                        }
                    }
                }
            }

            return index;
        }
    }
}
