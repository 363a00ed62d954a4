using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace packing3D
{
    public partial class Model
    {
        /// <summary>
        /// Builds one Item per mesh on worker threads. fuzzyLevel is the number of levels of each
        /// tree (7 gives up to 64 leaves); nbPartition the number of trees per item, the triangles
        /// being cut into that many runs along the mesh's longest side (with 1, Trees[0] holds the
        /// whole mesh); errorLimit the margin, in mm, by which leaf boxes are grown so that
        /// rounding never parts surfaces that meet; mirror, by mesh name, whether the item is
        /// turned over about its centre on x, y and z (a mesh missing from it is not).
        /// </summary>
        public class ItemBuilder
        {
            int _threads;
            Mesh[] _meshes;
            int _fuzzyLevel;
            int _nbPartition;
            float _errorLimit;
            Dictionary<string, Tuple<bool, bool, bool>> _mirror;
            Model _model;

            Action<Item[]> _onBuildDone;

            public ItemBuilder(int threads, Mesh[] meshes, int fuzzyLevel, int nbPartition, float errorLimit, Dictionary<string, Tuple<bool, bool, bool>> mirror, Model model)
            {
                _threads = threads;
                _meshes = meshes;
                _fuzzyLevel = fuzzyLevel;
                _nbPartition = nbPartition;
                _errorLimit = errorLimit;
                _mirror = mirror;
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
                Vector3 pivot = mesh.center();
                Tuple<bool, bool, bool> turn;
                if (_mirror != null && _mirror.TryGetValue(mesh.Name, out turn) && (turn.Item1 || turn.Item2 || turn.Item3))
                {
                    mesh = mesh.mirrored(new Vector3(turn.Item1 ? -1 : 1, turn.Item2 ? -1 : 1, turn.Item3 ? -1 : 1), pivot);
                }

                // Corners about the pivot, sorted by centre along the longest side of the bounds.
                List<Vector3[]> corners = new List<Vector3[]>(mesh.Triangles.Count);
                Box bounds = new Box();
                foreach (Triangle t in mesh.Triangles)
                {
                    Vector3[] c = { t.V1.Position - pivot, t.V2.Position - pivot, t.V3.Position - pivot };
                    corners.Add(c);
                    bounds = bounds.ExtendForce(new Box(Vector3.Min(Vector3.Min(c[0], c[1]), c[2]), Vector3.Max(Vector3.Max(c[0], c[1]), c[2])));
                }
                Vector3 size = bounds.Max - bounds.Min;
                int axis = size.x >= size.y && size.x >= size.z ? 0 : (size.y >= size.z ? 1 : 2);
                corners.Sort((a, b) => (a[0] + a[1] + a[2])[axis].CompareTo((b[0] + b[1] + b[2])[axis]));

                int parts = Math.Max(1, _nbPartition);
                Tree[] trees = new Tree[parts];
                for (int p = 0; p < parts; p++)
                {
                    int from = corners.Count * p / parts, to = corners.Count * (p + 1) / parts;
                    trees[p] = new Tree(corners.GetRange(from, to - from), _fuzzyLevel, _errorLimit);
                }
                return new Item(mesh, pivot, trees);
            }
        }
    }
}
