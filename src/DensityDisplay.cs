/*
 * Shows how much of the printer's build volume the loaded shapes fill, as a percentage label.
 * Every 0.2 seconds a main-thread coroutine copies each shape's vertex and triangle arrays into
 * ThreadData and wakes a low-priority background thread. That thread sums the mesh volumes,
 * divides by width times depth times height, queues the label text and sleeps again.
 * threadDataLock guards only the swap of the shared snapshot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public class DensityDisplay : MonoBehaviour
{
    private Text text;
    public Thread computeThread;
    public Tuple<Vector3[], int[]>[] ThreadData;
    private readonly object threadDataLock = new object();
    private volatile bool stopped = false;

    private void Start()
    {
        text = GetComponent<Text>();
        ThreadData = new Tuple<Vector3[], int[]>[0];
        computeThread = new Thread(new ThreadStart(computeJob));
        computeThread.IsBackground = true;
        computeThread.Priority = System.Threading.ThreadPriority.Lowest;
        computeThread.Start();
        StartCoroutine(CoroutineThreadSupervisor());
    }

    private IEnumerator CoroutineThreadSupervisor()
    {
        while (true)
        {
            // While this check is true the label shows a placeholder, and the worker gets no new
            // snapshot and is not woken.
            if (SharedShapes.checkShapeIsOutside(""))
            {
                text.text = "-- %";
                yield return new WaitForEndOfFrame();
            }
            else
            {
                lock (threadDataLock)
                {
                    // A new array replaces the old one instead of being refilled, so a snapshot
                    // the worker already holds stays whole.
                    ThreadData = new Tuple<Vector3[], int[]>[SharedShapes._shapes.Count];
                    int index = 0;
                    foreach (KeyValuePair<string, Mesh> shape in SharedShapes._shapes)
                    {
                        ThreadData[index] = new Tuple<Vector3[], int[]>(shape.Value.vertices, shape.Value.triangles);
                        index++;
                    }
                }
                // If the worker is mid-sum rather than asleep, the interrupt stays pending and its
                // next Sleep throws at once, so this snapshot is still processed.
                computeThread.Interrupt();
            }
            yield return new WaitForSeconds(0.2f);
        }
    }

    private void computeJob()
    {
        while (!stopped)
        {
            int width = OptionsManager._printerWidth;
            int depth = OptionsManager._printerDepth;
            float printerVolume = width * depth * HeightDisplay._heightValue;
            float shapesVolume = 0f;
            // The filled snapshot is taken under the lock and summed outside it, so the supervisor
            // does not wait on the sum.
            Tuple<Vector3[], int[]>[] data;
            lock (threadDataLock)
            {
                data = ThreadData;
            }
            for (int i = 0; i < data.Length; i++)
            {
                Vector3[] vertices = data[i].Item1;
                int[] triangles = data[i].Item2;
                shapesVolume += VolumeOfMesh(vertices, triangles);
            }
            // Percentage of the build volume. For example, 200 x 200 x 100 is 4,000,000, and
            // shapes of 1,000,000 give 25. NaN, such as 0/0, infinity, such as 1/0 before the
            // height is known, and negatives are shown as 0.
            float density = shapesVolume * 100f / printerVolume;
            density = density < 0f || float.IsNaN(density) || float.IsInfinity(density) ? 0f : density;
            // Unity components may only be touched from the main thread, so the label write is
            // queued through ThreadDispatch instead of done here.
            ThreadDispatch.Instance().Enqueue(() =>
            {
                // Truncates to one decimal: 25.37 becomes 253, then 25.3.
                text.text = ((int)(density * 10f) / 10f) + " %";
            });
            try
            {
                // Sleeps until the supervisor or OnDestroy interrupts it. The exception that ends
                // the sleep is swallowed so the loop re-checks stopped.
                Thread.Sleep(Timeout.Infinite);
            }
            catch (Exception)
            {
            }
        }
    }

    private void OnDestroy()
    {
        // Wakes the worker so it leaves its loop and does not outlive the display.
        stopped = true;
        computeThread?.Interrupt();
    }

    /// <summary>
    /// Volume of the tetrahedron spanned by the origin and the triangle, p1·(p2×p3)/6. For (1,0,0),
    /// (0,1,0), (0,0,1) only v123 is nonzero, giving 1/6; swapping two points flips the sign.
    /// </summary>
    private static float SignedVolumeOfTriangle(Vector3 p1, Vector3 p2, Vector3 p3)
    {
        float v321 = p3.x * p2.y * p1.z;
        float v231 = p2.x * p3.y * p1.z;
        float v312 = p3.x * p1.y * p2.z;
        float v132 = p1.x * p3.y * p2.z;
        float v213 = p2.x * p1.y * p3.z;
        float v123 = p1.x * p2.y * p3.z;
        return (1.0f / 6.0f) * (-v321 + v231 + v312 - v132 - v213 + v123);
    }

    /// <summary>
    /// For a closed mesh the signed tetrahedra outside the surface cancel, leaving the enclosed
    /// volume whatever the origin. Abs removes the sign that depends on winding. Vertices are taken
    /// as stored, with no transform applied.
    /// </summary>
    public static float VolumeOfMesh(Vector3[] vertices, int[] triangles)
    {
        float volume = 0f;
        for (int i = 0; i < triangles.Length; i += 3)
        {
            Vector3 p1 = vertices[triangles[i]];
            Vector3 p2 = vertices[triangles[i + 1]];
            Vector3 p3 = vertices[triangles[i + 2]];
            volume += SignedVolumeOfTriangle(p1, p2, p3);
        }
        return Mathf.Abs(volume);
    }
}
