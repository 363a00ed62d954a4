/*
 * Represents an undirected mesh edge between two vertex indices. It can also carry endpoint
 * positions, normals, an intersection point, an ignore flag and per-endpoint tables of substitute
 * positions. Equality and hashing use only the unordered index pair, so an edge and its reverse
 * are the same key in sets and dictionaries. toConnectedEdges relies on this to merge edges shared
 * by neighbouring triangles into one adjacency entry. addApprox1/addApprox2 fill the substitute
 * tables, and getApprox1/getApprox2 read them back, falling back to the plain coordinates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace zennerel
{
    public class Edge
    {
        /// <summary>
        /// Vertex indices of the endpoints; commonPoint and differentPoint use -1 as "no result",
        /// so indices are expected to be non-negative.
        /// </summary>
        public int P1;
        public int P2;
        public Vector3 Coord1;
        public Vector3 Coord2;
        
        /// <summary>
        /// Per-endpoint normals; within this class they are only swapped by inverted.
        /// </summary>
        public Vector3 Normal1;
        public Vector3 Normal2;

        private Vector3 intersection;

        /// <summary>
        /// Set to true through the Intersection setter, never cleared here.
        /// </summary>
        private bool isIntersected;
        private bool ignore;

        /// <summary>
        /// Can be shared by reference between an edge and its inverted copy.
        /// </summary>
        public HashSet<Triangle> parentTriangle;
        /// <summary>
        /// Keys are lookup positions; the presence of a key, not its bool value, is what getApprox1
        /// checks.
        /// </summary>
        public Dictionary<Vector3, bool> _isAproximation1;
        public Dictionary<Vector3, bool> _isAproximation2;
        public Dictionary<Vector3, Vector3> _unaproximedCoord1;
        public Dictionary<Vector3, Vector3> _unaproximedCoord2;

        /// <summary>
        /// Coordinates stay at Vector3.zero until assigned.
        /// </summary>
        public Edge(int p1, int p2)
        {
            P1 = p1;
            P2 = p2;
            parentTriangle = new HashSet<Triangle>();
        }

        public Edge(int p1, int p2, Vector3 coordinate1, Vector3 coordinate2)
        {
            P1 = p1;
            P2 = p2;
            Coord1 = coordinate1;
            Coord2 = coordinate2;
            parentTriangle = new HashSet<Triangle>();
        }

        public bool Equals(Edge other)
        {
           // Direction is ignored, so Edge(3,7) equals Edge(7,3); other must not be null here,
           // since the object overload is what filters null.
           return  P1.Equals(other.P1) && P2.Equals(other.P2) || P1.Equals(other.P2) && P2.Equals(other.P1);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((Edge) obj);
        }

        public override int GetHashCode()
        {
            // Puts the smaller index in the high bits so both directions hash alike, e.g. (3,7)
            // and (7,3) both give (3<<16)^7 = 196615; indices of 65536 or more share bits and only
            // collide, while Equals still decides.
            if(P2 > P1) return (P1 << 16) ^ P2;
            return (P2 << 16) ^ P1;
        }

        public static bool operator ==(Edge left, Edge right)
        {
            // Null-safe: two nulls are equal, and a null right side is rejected by Equals(object).
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals((object)right);
        }

        public static bool operator !=(Edge left, Edge right)
        {
            return !(left == right);
        }
        
        public GameObject draw(String color, float width, string name = "edge")
        {
            // Passes the two coordinates as a two-point array, so coordinates must be set before
            // drawing.
            return Drawer.create_ligne(new Vector3[] {this.Coord1, this.Coord2}, color, name, width, false);
        }

        public int commonPoint(Edge e)
        {
            // P1 is checked first, so for two equal edges this returns P1; -1 means the edges
            // share no vertex.
            if (e.contains(P1))
            {
                return P1;
            }
            if (e.contains(P2))
            {
                return P2;
            }

            return -1;
        }
        
        public int differentPoint(Edge e)
        {
            // Returns the first endpoint of this edge not found in e, or -1 when both endpoints
            // are shared.
            if (!e.contains(P1))
            {
                return P1;
            }
            if (!e.contains(P2))
            {
                return P2;
            }

            return -1;
        }

        public Boolean contains(int p)
        {
            return P1 == p || P2 == p;
        }
        
        public Boolean containsCoord(Vector3 c)
        {
            // Uses Unity's Vector3 ==, which tolerates tiny floating-point differences, unlike the
            // exact Equals used by the dictionaries below.
            return Coord1 == c || Coord2 == c;
        }
        
        public Edge inverted()
        {       
            // Intersection is set before isIntersected in the initializer, so the setter's true is
            // overwritten and the copy keeps the original flag; the ignore flag and approximation
            // tables are not copied.
            return new Edge(P2,P1)
            {
                Coord1 = Coord2,
                Coord2 = Coord1,
                Normal1 = Normal2,
                Normal2 = Normal1,
                Intersection = intersection,
                parentTriangle = parentTriangle,
                isIntersected = isIntersected,
            };
        }
        
        
        /// <summary>
        /// Maps each kept edge to the other kept edges of the same triangles; when _fineSelection
        /// is null every edge is kept, otherwise only edges equal to a selected one, in either
        /// direction.
        /// </summary>
        public static Dictionary<Edge, HashSet<Edge>> toConnectedEdges(int[] triangleArray,Vector3[] vertices,Edge[] _fineSelection = null )
        {
            HashSet<Edge> precalculedEdges = new HashSet<Edge>();
            if (_fineSelection != null)
            {
                for (int i = 0; i < _fineSelection.Length; i++)
                {                    
                    precalculedEdges.Add(_fineSelection[i]);
                }
            }
            Dictionary<Edge, HashSet<Edge>> _connectedEdges = new Dictionary<Edge, HashSet<Edge>>();


            // triangleArray is read in groups of three, so a length that is not a multiple of 3
            // throws when i+2 is out of range.
            for (var i = 0; i < triangleArray.Length; i += 3)
            {
                var p1 = -1;
                var p2 = -1;
                var p3 = -1;
                var c1 = Vector3.zero;
                var c2 = Vector3.zero;
                var c3 = Vector3.zero;
                // Edges follow the triangle's winding: (a,b), (b,c), (c,a).
                var e1 = new Edge(triangleArray[i], triangleArray[i + 1]);
                var e2 = new Edge(triangleArray[i + 1], triangleArray[i + 2]);
                var e3 = new Edge(triangleArray[i + 2], triangleArray[i]);
                bool e1FineSelected = false;
                bool e2FineSelected = false;
                bool e3FineSelected = false;
                if (_fineSelection != null)
                {
                    if (precalculedEdges.Contains(e1))
                    {
                        // Each position is fetched only when the edge starting at that vertex is
                        // selected, so c2 is filled only if e2 is kept.
                        p1 = triangleArray[i];
                        c1 = vertices[p1];
                        e1FineSelected = true;
                    }
                    if (precalculedEdges.Contains(e2))
                    {
                        p2 = triangleArray[i + 1];
                        c2 = vertices[p2];
                        e2FineSelected = true;
                    }
                    if (precalculedEdges.Contains(e3))
                    {
                        p3 = triangleArray[i + 2];
                        c3 = vertices[p3];
                        e3FineSelected = true;
                    }
                }
                else
                {
                    e1FineSelected = true;
                    e2FineSelected = true;
                    e3FineSelected = true;
                    p1 = triangleArray[i];
                    c1 = vertices[p1];
                    p2 = triangleArray[i + 1];
                    c2 = vertices[p2];
                    p3 = triangleArray[i + 2];
                    c3 = vertices[p3];
                }

                if (e1FineSelected)
                {
                    e1.Coord1 = c1;
                } 
                // The end coordinate comes from the next edge's start vertex, so it is assigned
                // only when that edge is also selected; otherwise it stays at zero.
                if (e1FineSelected & e2FineSelected)
                {
                    e1.Coord2 = c2;
                }
                if (e2FineSelected)
                {
                    e2.Coord1 = c2;
                }
                if(e2FineSelected & e3FineSelected)
                {
                    e2.Coord2 = c3;
                }
                if(e3FineSelected)
                {
                    e3.Coord1 = c3;
                }
                if(e3FineSelected & e1FineSelected)
                {
                    e3.Coord2 = c1;
                }
                
                if (e1FineSelected)
                {
                    // Key lookup ignores direction, so an edge shared by two triangles keeps the
                    // first instance as key and gathers neighbours from both triangles.
                    if (!_connectedEdges.ContainsKey(e1))
                    {
                        _connectedEdges[e1] = new HashSet<Edge>();
                    }

                    if (e2FineSelected)
                    {
                        // A HashSet drops a neighbour already present in either direction, keeping
                        // the first instance's coordinates.
                        _connectedEdges[e1].Add(e2);
                    }

                    if (e3FineSelected)
                    {
                        _connectedEdges[e1].Add(e3);
                    }
                }

                if (e2FineSelected)
                {
                    if (!_connectedEdges.ContainsKey(e2))
                    {
                        _connectedEdges[e2] = new HashSet<Edge>();
                    }

                    if (e1FineSelected)
                    {
                        _connectedEdges[e2].Add(e1);
                    }

                    if (e3FineSelected)
                    {
                        _connectedEdges[e2].Add(e3);
                    }
                }

                if (e3FineSelected)
                {
                    if (!_connectedEdges.ContainsKey(e3))
                    {
                        _connectedEdges[e3] = new HashSet<Edge>();
                    }

                    if (e1FineSelected)
                    {
                        _connectedEdges[e3].Add(e1);
                    }

                    if (e2FineSelected)
                    {
                        _connectedEdges[e3].Add(e2);
                    }
                }
            }

            return _connectedEdges;
        }


        public Vector3 Intersection
        {
            get => intersection;
            set
            {
                // Any assignment marks the edge as intersected, including assigning Vector3.zero.
                intersection = value;
                isIntersected = true;
            }
        }



        public Vector3 IsIntersected
        {
            get => intersection;
            set { }
        }

        public bool isIgnore()
        {
            return ignore;
        }

        public void Ignore()
        {
            ignore = true;
        }

        public Vector3 getApprox1(Vector3 from)
        {
            bool b = false;
            // Falls back to Coord1 when no substitute was recorded for this exact position
            // (Vector3 dictionary keys compare exactly).
            if (_isAproximation1 == null || !_isAproximation1.TryGetValue(from, out b))
            {
                return Coord1;
            }
            return _unaproximedCoord1[from];
        }
        
        public void addApprox1(Vector3 from, Vector3 to)
        {
            // Both tables are created together so a recorded key always has a matching value.
            if (_isAproximation1 == null)
            {
                _isAproximation1 = new Dictionary<Vector3, bool>();
                _unaproximedCoord1 = new Dictionary<Vector3, Vector3>();
            }
     
            // Recording the same position again replaces the earlier substitute.
            _isAproximation1[from] = true;
            _unaproximedCoord1[from] = to;
        }
        
        public Vector3 getApprox2(Vector3 from)
        {
            bool b = false;
            // Mirrors getApprox1 for the second endpoint, falling back to Coord2.
            if (_isAproximation2 == null || !_isAproximation2.TryGetValue(from, out b))
            {
                return Coord2;
            }
            return _unaproximedCoord2[from];
        }
        
        public void addApprox2(Vector3 from, Vector3 to)
        {

            if (_isAproximation2 == null)
            {
                _isAproximation2 = new Dictionary<Vector3, bool>();
                _unaproximedCoord2 = new Dictionary<Vector3, Vector3>();
            }
     
           

            _isAproximation2[from] = true;
            _unaproximedCoord2[from] = to;
        }

        public float magnitude()
        {
            // Euclidean length between the stored coordinates; zero if neither has been set.
            return Vector3.Distance(Coord1, Coord2);
        }
    }
}
