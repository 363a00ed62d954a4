/*
 * Checks whether any two shapes in the build volume overlap, driven by a single toggle button.
 * Starting a run rotates each shape's mesh, derives a translation and pivot for it, and passes
 * everything to packing3D's ItemBuilder. The builder's completion callback calls
 * performCheckCollision with the run number taken at start. That method pairs items whose first
 * trees overlap through TreeIntersection, confirms each pair with a triangle-against-edge test,
 * and queues the alert and the red box drawing through ThreadDispatch. The check reads _isActive
 * and the _run counter, so a stop or a newer run drops results that are still in flight.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using System;

public class Collision : MonoBehaviour
{
    Button _button;

    public GameObject _iconPlay;
    public GameObject _iconStop;

    /// <summary>
    /// Shows an endless loader while a run is busy; StopLoading ends it.
    /// </summary>
    public RunLoading _loading;

    // list of collision box GO
    public GameObject _prefabRedLightCollision;

    /// <summary>
    /// Boxes drawn for the last result; clearBoxCollisions destroys them and replaces the field
    /// with a fresh list, so it is not null after a clear.
    /// </summary>
    public List<GameObject> _displayedBoxCollisions;

    /// <summary>
    /// True from a successful start until a stop; the triangle loops in CheckCollisionPointsExist
    /// read it, so a stop cuts a running check short.
    /// </summary>
    bool _isActive = false;
    // Counts the starts, so a run stopped and followed by a new one shows nothing.
    int _run = 0;

    
    // Start is called before the first frame update
    void Start()
    {
        _button = GetComponent<Button>();
        // The same button starts and stops. A stop also removes the drawn boxes and ends the
        // loader, so boxes from a run that found collisions stay visible until this stop.
        _button.onClick.AddListener(() =>
        {
            if (!_isActive)
            {
                StartCheckCollisions();    
            }
            else
            {
                StopCheckCollisions();
                clearBoxCollisions();
                StopLoading();
            }
        });
    }

    void StartCheckCollisions()
    {
        // With no shapes only an error alert is shown, and the icons, button state and _isActive
        // stay as they were.
        if (SharedShapes._shapes == null || SharedShapes._shapes.Count == 0)
            SingletonUI<AlertGenerator>.instance.Generate("Error", "There is no shape inside the build volume", AlertGenerator.AlertType.ALERT);
        else
        {
            _iconPlay.SetActive(false);
            _iconStop.SetActive(true);
            GetComponent<ButtonSupervised>().setActive(true);
            _loading.loadInfinite();

            _isActive = true;
            // Each start takes a new run number, and performCheckCollision compares it with _run
            // before showing anything. Example: start (run 1), stop, start (run 2); when run 1's
            // check finishes, 1 != 2 and its results are dropped.
            int run = ++_run;

            // Boxes from any previous run are removed before the new check.
            clearBoxCollisions();


            // These initial lists are replaced through the out parameters of PrepareMesh.
            List<Vector3> translations = new List<Vector3>();
            List<Vector3> pivots = new List<Vector3>();

            // The three lists come out in the same order, so index i in meshes, translations and
            // pivots refers to the same shape.
            List<Tuple<Vector3[], int[], String>> meshes = PrepareMesh(out translations, out pivots );

            // performCheckCollision is not called here but from the builder's completion callback,
            // carrying the run number captured above.
            preparerModel(meshes,
                   translations,
                   pivots,
                    items => performCheckCollision(items, run)
                );
        }

        
    }


    /// <summary>
    /// For each shape, rotates its vertex array by its GameObject's rotation, so orientation is
    /// baked into the vertices and only position is left as a translation. The third value returned
    /// by MeshOp.getMinMaxCenter for the rotated vertices becomes the pivot, and GameObject
    /// position plus that value becomes the translation. Output order follows the enumeration of
    /// SharedShapes._shapes, and _shapesGo is looked up with the same key.
    /// </summary>
    List<Tuple<Vector3[], int[], String>> PrepareMesh(out List<Vector3> trans , out List<Vector3> pivts)
    {
        List<Tuple<Vector3[], int[], String>> meshes = new List<Tuple<Vector3[], int[], String>>();
        List<Vector3> translations = new List<Vector3>();
        List<Vector3> pivots = new List<Vector3>();

        foreach (KeyValuePair<string, Mesh> s in SharedShapes._shapes)
        {
            Vector3[] vertices = s.Value.vertices;
            int[] triangles = s.Value.triangles;
            String key = s.Key;

            Quaternion rot = SharedShapes._shapesGo[s.Key].transform.rotation;

            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i] = rot * vertices[i];
            }

            Tuple<Vector3, Vector3, Vector3> minmaxC = MeshOp.getMinMaxCenter(vertices);
            Vector3 pivot = minmaxC.Item3;

            translations.Add(SharedShapes._shapesGo[s.Key].transform.position + minmaxC.Item3);
            pivots.Add(pivot);


            meshes.Add(new Tuple<Vector3[], int[], String>(vertices, triangles, key));
        }

        pivts = pivots;
        trans = translations;

        return meshes;
    }

    /// <summary>
    /// Turns the prepared meshes into packing3D items and hands them to callback once ItemBuilder
    /// is done. The translation and pivot lists are converted in place with toRepClasique, so the
    /// caller's lists change as well. The callback copies them into items by index, which relies on
    /// the builder returning items in the order of _meshs.
    /// </summary>
    void preparerModel(List<Tuple<Vector3[], int[], String>> meshes, List<Vector3> translations, List<Vector3> pivots, Action<packing3D.Model.Item[]> callback)
    {
        packing3D.Model model = new packing3D.Model();

        // The processor count, one partition, fuzzy level 7 and error limit 0.1 are passed
        // unchanged to the ItemBuilder constructor below.
        int proc = SystemInfo.processorCount;

        int nb_partition = 1;
        int fuzzy_level = 7;
        float error_limit = 0.1f;

        packing3D.Mesh[] _meshs = new packing3D.Mesh[meshes.Count];
        Dictionary<string, Tuple<bool, bool, bool>> _mirrorOption = new Dictionary<string, Tuple<bool, bool, bool>>();


        model.init();

        for (int ite = 0; ite < meshes.Count; ite++)
        {
            // Every shape is registered with all three mirror flags off, keyed by its shape name.
            _mirrorOption[meshes[ite].Item3] = new Tuple<bool, bool, bool>(false, false, false);

            translations[ite] = packing3D.Mesh.toRepClasique(translations[ite]);
            pivots[ite] = packing3D.Mesh.toRepClasique(pivots[ite]);

            _meshs[ite] = packing3D.Mesh.FromUnity(meshes[ite].Item1, meshes[ite].Item2, meshes[ite].Item3);
        }

        packing3D.Model.ItemBuilder ItemBuilder = new packing3D.Model.ItemBuilder(proc, _meshs, fuzzy_level, nb_partition, error_limit, _mirrorOption, model);

        // The handler is attached before startBuilding is called at the end. It overwrites each
        // item's Translation, Pivot and Mesh with the values at the same index.
        ItemBuilder.onBuildDone((packing3D.Model.Item[] _items) =>
        {
            for (int i = 0; i < _items.Length; ++i)
            {
                _items[i].Translation = translations[i];
                _items[i].Pivot = pivots[i]; 
                _items[i].Mesh = _meshs[i];
            }

            

            callback?.Invoke(_items);
        }
        );


        ItemBuilder.startBuilding();
    }

    /// <summary>
    /// Works in two stages: a cheap tree-box test on every unordered pair, then the triangle test
    /// only on the pairs whose trees overlap. The final results reach the UI only through the
    /// queued action, which checks again that this run is still current.
    /// </summary>
    void performCheckCollision(packing3D.Model.Item[] items, int run)
    {
        // passed[i] holds the partners already tested with i, so each unordered pair is tested
        // once. Example with 3 items: (0,1), (0,2) and (1,2) are tested, while (1,0), (2,0) and
        // (2,1) are skipped.
        List<HashSet<int>> passed = new List<HashSet<int>>();

        bool collisionFound = false;

        List<Tuple<int, int, packing3D.Box, packing3D.Box>> overlappingPairs = new List<Tuple<int, int, packing3D.Box, packing3D.Box>>();

        List<packing3D.Box> CollisionBox = new List<packing3D.Box>();

        for (int i = 0; i < items.Length; i++)
        {
            passed.Add(new HashSet<int>());
        }

        for (int i = 0; i < items.Length; i++)
        {
            for (int j = 0; j < items.Length; j++)
            {
                if (i != j)
                {
                    if (!passed[i].Contains(j) && !passed[j].Contains(i))
                    {
                        passed[i].Add(j);
                        passed[j].Add(i);

                        // Only the first tree of each item is compared.
                        packing3D.Tree t1 = items[i].Trees[0];
                        packing3D.Tree t2 = items[j].Trees[0];

                        packing3D.Box collision1 = null;
                        packing3D.Box collision2 = null;

                        // On overlap, collision1 and collision2 hold the merged overlapping leaf
                        // boxes of each tree, still without the item translation, which
                        // CheckCollisionPointsExist adds.
                        if (TreeIntersection.Intersects(t1, t2, items[i].Translation, items[j].Translation,
                                                        out collision1, out collision2))
                        {
                            overlappingPairs.Add(new Tuple<int, int, packing3D.Box, packing3D.Box>(i, j, collision1, collision2));
                        }

                    }
                }
            }
        }

        for(int i = 0; i < overlappingPairs.Count; i++)
        {
            packing3D.Model.Item item1 = items[overlappingPairs[i].Item1];
            packing3D.Model.Item item2 = items[overlappingPairs[i].Item2];

            packing3D.Box b1, b2;
            b1 = overlappingPairs[i].Item3;
            b2 = overlappingPairs[i].Item4;

            // At most one box is returned per pair, so the count shown in the alert is the number
            // of colliding pairs, not the number of contact points.
            packing3D.Box B = CheckCollisionPointsExist(item1, item2, b1, b2);

            if (B != null)
            {
                collisionFound = true;
                CollisionBox.Add(B);
            }



        }

        // If the user stopped during the run, the stop path already cleared the boxes and the
        // loading, so nothing is shown; the queued action checks again on the main thread.
        if (_isActive == false || run != _run)
            return;

        ThreadDispatch.Instance().Enqueue(
            () => {
                if (_isActive == false || run != _run)
                    return;
                // With collisions the button stays in its stop state so the red boxes remain until
                // the user stops. With none, the run is ended here.
                if (collisionFound)
                {
                    SingletonUI<AlertGenerator>.instance.Generate("Colision", CollisionBox.Count + " collision found", AlertGenerator.AlertType.ALERT);
                }
                else
                {
                    SingletonUI<AlertGenerator>.instance.Generate("Colision", "No collision found", AlertGenerator.AlertType.CHECK);
                    StopCheckCollisions();
                }

                for (int i = 0; i < CollisionBox.Count; ++i)
                {
                    // The box corners already include the item translations, so a zero offset is
                    // passed.
                    _displayedBoxCollisions.Add(Drawer.create_box(CollisionBox[i], Vector3.zero, "RedLightCollision", "intersection", 0.5f));
                }

                StopLoading();
            }
        );

    }

    

    /// <summary>
    /// Check the collisions point on model
    /// </summary>
    packing3D.Box CheckCollisionPointsExist(packing3D.Model.Item item1, packing3D.Model.Item item2, packing3D.Box box1, packing3D.Box box2)
    {

        // Returns the overlap box of the two leaf extents as soon as one edge of an item2 triangle
        // crosses an item1 triangle inside that box. It returns null when no edge does, or as soon
        // as a stop is seen. Up to tr1.Count times tr2.Count triangle pairs are examined, fewer
        // when item1 triangles have no edge touching the box.
        Vector3 p1_translate = item1.Translation;
        Vector3 p2_translate = item2.Translation;

        Vector3 p1_pivot = item1.Pivot;
        Vector3 p2_pivot = item2.Pivot;

        // Box for item 1 with translation in referential
        Vector3 bt1_min = box1.Min + p1_translate;
        Vector3 bt1_max = box1.Max + p1_translate;
        // Box for item 2 with translation in referential
        Vector3 bt2_min = box2.Min + p2_translate;
        Vector3 bt2_max = box2.Max + p2_translate;

        // Intersect box between two tested items
        Vector3 min_box = Vector3.Max(bt1_min, bt2_min);
        Vector3 max_box = Vector3.Min(bt1_max, bt2_max);
        // These two lines keep min_box no greater than max_box on each axis. Example on x: extents
        // 0..2 and 3..5 give 3 and 2, and then both become 2, a flat box that the strict
        // pointInBox never contains.
        min_box = Vector3.Min(min_box, max_box);
        max_box = Vector3.Max(min_box, max_box);

        List<packing3D.Triangle> tr1 = item1.Mesh.Triangles;
        List<packing3D.Triangle> tr2 = item2.Mesh.Triangles;


        //triangles of first item
        for (int i = 0; i < tr1.Count; i++)
        {

            // Checked on every triangle so a stop ends a long check quickly; the null result means
            // the caller adds no box for this pair.
            if (_isActive == false)
                return null;

            // Get point P1 P2 P3: T1
            Vector3 T1p1 = (tr1[i].V1.Position + p1_translate) - p1_pivot;
            Vector3 T1p2 = (tr1[i].V2.Position + p1_translate) - p1_pivot;
            Vector3 T1p3 = (tr1[i].V3.Position + p1_translate) - p1_pivot;

            // Segments composed by P1P2, P1P3, P2P3
            if (   segmInBox(min_box, max_box, T1p1, T1p2) || segmInBox(min_box, max_box, T1p1, T1p3)
                || segmInBox(min_box, max_box, T1p2, T1p3))
            {
                // Reached only when at least one edge of the item1 triangle touches the overlap
                // box.
                for (int t = 0; t < tr2.Count; t++)
                {
                    if (_isActive == false)
                        return null;

                    // Both items' vertices are moved into the shared frame the same way: plus the
                    // item translation, minus the item pivot.
                    Vector3 T2p1 = (tr2[t].V1.Position + p2_translate) - p2_pivot;
                    Vector3 T2p2 = (tr2[t].V2.Position + p2_translate) - p2_pivot;
                    Vector3 T2p3 = (tr2[t].V3.Position + p2_translate) - p2_pivot;

                    // Each edge of the item2 triangle is tried in turn, and only if it reaches the
                    // box; the intersection point found is not used.
                    Vector3 inter = Vector3.zero;
                    
                    // Check segment of T1 with T2, if point in triangle find collision
                    if (segmInBox(min_box, max_box, T2p1, T2p2) && intersectTriangle(T1p1, T1p2, T1p3, T2p1, T2p2, out inter))
                        return new packing3D.Box(min_box, max_box);
                    
                    else if (segmInBox(min_box, max_box, T2p1, T2p3) && intersectTriangle(T1p1, T1p2, T1p3, T2p1, T2p3, out inter))
                        return new packing3D.Box(min_box, max_box);
                    
                    else if (segmInBox(min_box, max_box, T2p2, T2p3) && intersectTriangle(T1p1, T1p2, T1p3, T2p2, T2p3, out inter))
                        return new packing3D.Box(min_box, max_box);
                }
            }
        }
        
        return null;
    }


    Vector3[] searchCollisionPoints(packing3D.Model.Item item1, packing3D.Model.Item item2, packing3D.Box box1, packing3D.Box box2)
    {
        List<Vector3> collisions = new List<Vector3>();

        Vector3 p1_translate = item1.Translation;
        Vector3 p2_translate = item2.Translation;

        Vector3 p1_pivot = item1.Pivot;
        Vector3 p2_pivot = item2.Pivot;

        // Box for item 1 with translation in referential
        Vector3 bt1_min = box1.Min + p1_translate;
        Vector3 bt1_max = box1.Max + p1_translate;
        // Box for item 2 with translation in referential
        Vector3 bt2_min = box2.Min + p2_translate;
        Vector3 bt2_max = box2.Max + p2_translate;

        // Intersect box between two tested items
        Vector3 min_box = Vector3.Max(bt1_min, bt2_min);
        Vector3 max_box = Vector3.Min(bt1_max, bt2_max);
        min_box = Vector3.Min(min_box, max_box);
        max_box = Vector3.Max(min_box, max_box);

        List<packing3D.Triangle> tr1 = item1.Mesh.Triangles;
        List<packing3D.Triangle> tr2 = item2.Mesh.Triangles;

        int totalTriangle1 = 0;
        int totalTriangle2 = 0;

        int total = 0;


        bool startFlag = false;
        bool passedS0 = false;

        //triangles of first item
        for (int i = 0; i < tr1.Count; i++)
        {
            if (_isActive == false)
                return null;

            // Get point P1 P2 P3: T1
            Vector3 T1p1 = (tr1[i].V1.Position + p1_translate) - p1_pivot;
            Vector3 T1p2 = (tr1[i].V2.Position + p1_translate) - p1_pivot;
            Vector3 T1p3 = (tr1[i].V3.Position + p1_translate) - p1_pivot;

            // check if one the points in the min_box 
            if (pointInBox(min_box, max_box, T1p1)
                || pointInBox(min_box, max_box, T1p2)
                || pointInBox(min_box, max_box, T1p3)
                )
            {
                totalTriangle1++;

                if (startFlag == false)
                {
                    startFlag = true;
                    passedS0 = true;
                }

                for (int t = 0; t < tr2.Count; t++)
                {
                    if (_isActive == false)
                        return null;

                    Vector3 T2p1 = (tr2[t].V1.Position + p2_translate) - p2_pivot;
                    Vector3 T2p2 = (tr2[t].V2.Position + p2_translate) - p2_pivot;
                    Vector3 T2p3 = (tr2[t].V3.Position + p2_translate) - p2_pivot;


                    // check if one the points in the min_box 
                    if (pointInBox(min_box, max_box, T2p1)
                        || pointInBox(min_box, max_box, T2p2)
                        || pointInBox(min_box, max_box, T2p3)
                        )
                    {
                        if (startFlag == true && passedS0 == true)
                        {
                            totalTriangle2++;
                        }

                        total += 3;

                        Vector3 inter = Vector3.zero;
                        // Check segment of T1 with T2, if point in triangle find collision
                        if (intersectTriangle(T1p1, T1p2, T1p3, T2p1, T2p2, out inter))
                        {
                            collisions.Add(inter);
                        }
                        else if (intersectTriangle(T1p1, T1p2, T1p3, T2p1, T2p3, out inter))
                        {
                            collisions.Add(inter);
                        }
                        else if (intersectTriangle(T1p1, T1p2, T1p3, T2p2, T2p3, out inter))
                        {
                            collisions.Add(inter);
                        }
                    }
                }

                passedS0 = false;
            }
        }

        Debug.Log("TEST : " + "[T1 = " + totalTriangle1 + " / " + tr1.Count + "] , [T2  = " + totalTriangle2 + " / " + tr2.Count + "] , [TOT = " + total + "]");
        

        return collisions.ToArray();
    }


    /// <summary>
    /// Tests segment P1P2 against triangle T1T2T3. It finds where the segment meets the triangle's
    /// plane, then checks that this point lies inside the triangle. inter is zero whenever the
    /// result is false.
    /// </summary>
    bool intersectTriangle(Vector3 T1,
                           Vector3 T2,
                           Vector3 T3,
                           Vector3 P1,
                           Vector3 P2,
                           out Vector3 inter)
    {
        Vector3 triangleCenter = (T1 + T2 + T3) / 3f;

        // The normal comes from two edges of the triangle. For a degenerate triangle it is the
        // zero vector, so intersectPlane sees a zero factor and reports no hit.
        Vector3 planeNormal = Vector3.Cross(T3 - T2, T1 - T2).normalized;

        Vector3 result = Vector3.zero;

        // If plane intersect
        if (intersectPlane(P1, P2, triangleCenter, planeNormal, out result) && pointInTriangle(T1, T2, T3, result))
        {
            inter = result;
            return true;
        }


        inter = Vector3.zero;
        return false;
    }

    /// <summary>
    /// Direction runs from P2 toward P1. d is the signed distance along it from P1 to the plane,
    /// and R = P1 + direction * d. Example: P1=(0,1,0), P2=(0,-1,0), plane through the origin with
    /// normal (0,1,0): the factor is 1, d = -1, R = (0,0,0), which pointBetween accepts.
    /// </summary>
    bool intersectPlane(Vector3 P1,
                        Vector3 P2,
                        Vector3 planePos,
                        Vector3 planeNormal,
                        out Vector3 result)
    {
        Vector3 direction = new Vector3(P1.x - P2.x, P1.y - P2.y, P1.z - P2.z);
        direction = direction.normalized;

        float factor = Vector3.Dot(planeNormal, direction);
        
        // A dot product within 1e-6 of zero means the segment runs parallel to the plane, so no
        // point is returned.
        if (factor > 1e-06f || factor < -1e-06f)
        {
            float d = Vector3.Dot(new Vector3(planePos.x - P1.x, planePos.y - P1.y, planePos.z - P1.z), planeNormal) / factor;
            Vector3 R = new Vector3(P1.x + direction.x * d, P1.y + direction.y * d, P1.z + direction.z * d);

            if (pointBetween(P1, P2, R))
            {
                result = R;
                return true;

            }
        }

        result = Vector3.zero;
        return false;
    }

    /// <summary>
    /// Expects C to lie on line AB, and is true when C is on B's side of A and no farther than B.
    /// Example with A=(0,0,0), B=(2,0,0): C=(1,0,0) passes (dot 2, 4 &gt;= 1); C=A fails because
    /// the dot is 0; C=(3,0,0) fails because 9 &gt; 4.
    /// </summary>
    bool pointBetween(Vector3 A, Vector3 B, Vector3 C)
    {
        bool ok = false;

        Vector3 AB = new Vector3(B.x - A.x, B.y - A.y, B.z - A.z);
        Vector3 AC = new Vector3(C.x - A.x, C.y - A.y, C.z - A.z);

        if (Vector3.Dot(AB, AC) > 0 && AB.sqrMagnitude >= AC.sqrMagnitude)
        {
            ok = true;
        }

        return ok;
    }

    /// <summary>
    /// Area test: a point inside the triangle splits it into three parts whose areas add up to the
    /// whole, while a point outside gives a larger sum. The point is expected to lie in the
    /// triangle's plane, as intersectPlane provides.
    /// </summary>
    bool pointInTriangle(Vector3 T1, Vector3 T2, Vector3 T3, Vector3 point)
    {
        float totalAire = 0f;


        float aire = airTriangle(T1, T2, T3);

        float sub1 = airTriangle(T1, T2, point);
        float sub2 = airTriangle(T2, T3, point);
        float sub3 = airTriangle(T3, T1, point);

        totalAire = sub1 + sub2 + sub3;

        float precision = 4;

        // The tolerance is 4 percent of the full area to absorb float error. Example: area 10
        // gives 0.4, so sums up to 10.4 pass. A triangle of zero area fails the test.
        float ecartMax = (aire * precision) / 100;

        if (Mathf.Abs(totalAire - aire) <= ecartMax && System.Math.Abs(aire) > 0 && System.Math.Abs(totalAire) > 0)
            return true;

        return false;

    }

    /// <summary>
    /// Strict comparisons, so a point lying on a face counts as outside.
    /// </summary>
    bool pointInBox(Vector3 min, Vector3 max, Vector3 p)
    {
        return
            p.x > min.x
         && p.y > min.y
         && p.z > min.z
         && p.x < max.x
         && p.y < max.y
         && p.z < max.z;
    }

    /// <summary>
    /// Slab test: true if either end is strictly inside the box. Otherwise it is true if the line
    /// from p1 toward p2 enters the box at parameter tmin of at most 1 and does not leave it behind
    /// p1.
    /// </summary>
    public bool segmInBox(Vector3 min, Vector3 max, Vector3 p1, Vector3 p2)
    {
        if (pointInBox(min, max, p1) || pointInBox(min, max, p2))
            return true;


        Vector3 rayDir = p2 - p1;
        // A zero direction component gets an infinite inverse, so that axis yields an unbounded
        // range. Example: p1=(-1,0.5,0.5), p2=(2,0.5,0.5), box 0..1: x gives 1/3 and 2/3, while y
        // and z give -inf and +inf, so tmin = 1/3, tmax = 2/3 and the result is true.
        Vector3 rayInv = new Vector3(rayDir.x == 0 ? Mathf.Infinity : 1.0f / rayDir.x,
                                     rayDir.y == 0 ? Mathf.Infinity : 1.0f / rayDir.y,
                                     rayDir.z == 0 ? Mathf.Infinity : 1.0f / rayDir.z);
        float loX = (min.x - p1.x) * rayInv.x;
        float hiX = (max.x - p1.x) * rayInv.x;

        float loY = (min.y - p1.y) * rayInv.y;
        float hiY = (max.y - p1.y) * rayInv.y;

        float loZ = (min.z - p1.z) * rayInv.z;
        float hiZ = (max.z - p1.z) * rayInv.z;

        float tmin = Mathf.Max(Mathf.Max(Mathf.Min(loX, hiX), Mathf.Min(loY, hiY)), Mathf.Min(loZ, hiZ));
        float tmax = Mathf.Min(Mathf.Min(Mathf.Max(loX, hiX), Mathf.Max(loY, hiY)), Mathf.Max(loZ, hiZ));
        // tmax below 0 means the box lies entirely behind p1 along the line.
        if (tmax < 0)
            return false;

        if (tmin > tmax)
            return false;

        if (tmin <= 1)
            return true;

        return false;
    }


    /// <summary>
    /// Heron's formula on doubled side lengths, so the result is four times the triangle's area.
    /// pointInTriangle only compares these values with one another, so the factor cancels out.
    /// </summary>
    public float airTriangle(Vector3 p1, Vector3 p2, Vector3 p3)
    {
        float a = new Vector3(p2.x - p1.x, p2.y - p1.y, p2.z - p1.z).magnitude * 2;
        float b = new Vector3(p3.x - p2.x, p3.y - p2.y, p3.z - p2.z).magnitude * 2;
        float c = new Vector3(p1.x - p3.x, p1.y - p3.y, p1.z - p3.z).magnitude * 2;

        float s = (a + b + c) / 2;

        float abc = s * (s - a) * (s - b) * (s - c);

        // A negative product from rounding, as in a nearly flat triangle, is clamped to 0 before
        // the square root.
        if (abc < 0)
            abc = 0;

        return Mathf.Sqrt(abc);

    }




    /// <summary>
    /// Destroys every drawn box, then leaves an empty list, whether the field held a list or was
    /// null.
    /// </summary>
    void clearBoxCollisions()
    {
        if (_displayedBoxCollisions != null)
        {
            for (int i = 0; i < _displayedBoxCollisions.Count; i++)
            {
                Destroy(_displayedBoxCollisions[i]);
            }

            _displayedBoxCollisions.Clear();
        }

        _displayedBoxCollisions = new List<GameObject>();
    }

    /// <summary>
    /// Resets only the icons, the supervised button state and _isActive; boxes and loader are left
    /// for the caller to handle.
    /// </summary>
    void StopCheckCollisions()
    {
        _iconPlay.SetActive(true);
        _iconStop.SetActive(false);

        GetComponent<ButtonSupervised>().setActive(false);

        _isActive = false;
    }

    void StopLoading()
    {
        _loading.endLoading();
    }
}
