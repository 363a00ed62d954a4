using UnityEngine;

namespace packing3D
{
    /// <summary>
    /// Axis-aligned box from Min to Max. The empty box has Min at +infinity and Max at -infinity:
    /// it holds nothing, meets no box, and extending it gives the other box.
    /// </summary>
    public class Box
    {
        public Vector3 Min;
        public Vector3 Max;

        public Box()
        {
            Min = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
            Max = new Vector3(float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity);
        }

        public Box(Vector3 min, Vector3 max)
        {
            Min = min;
            Max = max;
        }

        /// <summary>
        /// A new box holding this box and other, even when this one is empty. Neither box is
        /// changed, so a tree's boxes can be passed in and the result kept apart from them.
        /// </summary>
        public Box ExtendForce(Box other)
        {
            return new Box(Vector3.Min(Min, other.Min), Vector3.Max(Max, other.Max));
        }
    }
}
