namespace packing3D
{
    /// <summary>
    /// A mesh triangle, its corners in winding order V1, V2, V3.
    /// </summary>
    public class Triangle
    {
        public Vertex V1;
        public Vertex V2;
        public Vertex V3;

        internal Triangle(Vertex v1, Vertex v2, Vertex v3)
        {
            V1 = v1;
            V2 = v2;
            V3 = v3;
        }
    }
}
