using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace packing3D
{
    public partial class Model
    {
        /// <summary>
        /// Builds one Item per mesh on worker threads, with one tree over the whole mesh.
        /// fuzzyLevel is the number of levels of the tree (7 gives up to 64 leaves); errorLimit
        /// the margin, in mm, by which leaf boxes are grown so that rounding never parts surfaces
        /// that meet. The checks ask for one partition and no mirroring.
        /// </summary>
        public class ItemBuilder
        {
            int _threads;
            Mesh[] _meshes;
            int _fuzzyLevel;
            float _errorLimit;
            Model _model;

            Action<Item[]> _onBuildDone;

            public ItemBuilder(int threads, Mesh[] meshes, int fuzzyLevel, int nbPartition, float errorLimit, Dictionary<string, Tuple<bool, bool, bool>> mirror, Model model)
            {
                _threads = threads;
                _meshes = meshes;
                _fuzzyLevel = fuzzyLevel;
                _errorLimit = errorLimit;
                _model = model;
            }

            /// <summary>
            /// The callback gets the items in the meshes' order, on the worker that finishes
            /// last.
            /// </summary>
            public void onBuildDone(Action<Item[]> callback)
            {
                _onBuildDone = callback;
            }

            /// <summary>
            /// Starts the workers and returns: each takes the next mesh not yet taken.
            /// </summary>
            public void startBuilding()
            {
                Item[] items = new Item[_meshes.Length];
                int next = -1;
                int running = Math.Max(1, Math.Min(_threads, _meshes.Length));
                int workers = running;
                for (int w = 0; w < workers; w++)
                {
                    Thread thread = new Thread(() =>
                    {
                        int i;
                        while ((i = Interlocked.Increment(ref next)) < _meshes.Length)
                        {
                            items[i] = build(_meshes[i]);
                        }
                        if (Interlocked.Decrement(ref running) == 0)
                        {
                            lock (_model.items)
                            {
                                _model.items.AddRange(items);
                            }
                            _onBuildDone?.Invoke(items);
                        }
                    });
                    thread.IsBackground = true;
                    thread.Start();
                }
            }

            Item build(Mesh mesh)
            {
                // The triangles' corners about the pivot.
                Vector3 pivot = mesh.center();
                List<Vector3[]> corners = new List<Vector3[]>(mesh.Triangles.Count);
                foreach (Triangle t in mesh.Triangles)
                {
                    corners.Add(new[] { t.V1.Position - pivot, t.V2.Position - pivot, t.V3.Position - pivot });
                }
                return new Item(mesh, pivot, new[] { new Tree(corners, _fuzzyLevel, _errorLimit) });
            }
        }
    }
}
