using System.Collections.Generic;

namespace packing3D
{
    /// <summary>
    /// The items of a build: an ItemBuilder puts the items it builds into its model.
    /// </summary>
    public partial class Model
    {
        List<Item> items = new List<Item>();

        /// <summary>
        /// Empties the model for a new build.
        /// </summary>
        public void init()
        {
            lock (items)
            {
                items.Clear();
            }
        }
    }
}
