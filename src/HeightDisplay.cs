using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// Shows the top of the highest shape above the bed floor, recomputed on a background thread.
/// </summary>
public class HeightDisplay : MonoBehaviour
{
	public static float _heightValue;
	private Text text;

	public System.Threading.Thread computeThread;

	public Tuple<Vector3[], Vector3, Quaternion>[] ThreadData;
	private readonly object threadDataLock = new object();
	private volatile bool stopped = false;

	// Use this for initialization
	void Start()
	{
		text = GetComponent<Text>();
		ThreadData = new Tuple<Vector3[], Vector3, Quaternion>[0];

		computeThread = new System.Threading.Thread(computeJob);
		computeThread.IsBackground = true;
		computeThread.Priority = System.Threading.ThreadPriority.Lowest;
		computeThread.Start();

		StartCoroutine(CoroutineThreadSupervisor());
	}

	private IEnumerator CoroutineThreadSupervisor()
	{
		while (true)
		{
			lock (threadDataLock)
			{ 
				// A fresh array is filled under the lock the worker takes to read it; vertex copies
				// are taken here because Unity objects may only be read on the main thread.
				ThreadData = new Tuple<Vector3[], Vector3, Quaternion>[SharedShapes._shapes.Count];
				int i = 0;
				foreach (var item in SharedShapes._shapes)
				{
					ThreadData[i] = new Tuple<Vector3[], Vector3, Quaternion>(item.Value.vertices, SharedShapes._shapesGo[item.Key].transform.position, SharedShapes._shapesGo[item.Key].transform.rotation);
					i = i + 1;
				}
			}
			// Wakes the worker out of its infinite sleep so it recomputes with the new snapshot
			// every 0.2 s.
			computeThread.Interrupt();
			yield return new WaitForSeconds(0.2f);
		}

	}
	private void computeJob()
	{
		while (!stopped)
		{
			float min_pos_y = float.MaxValue;
			float max_pos_y = float.MinValue;

			// The filled snapshot is taken under the lock and read outside it, so the supervisor
			// does not wait on the computation.
			Tuple<Vector3[], Vector3, Quaternion>[] data;
			lock (threadDataLock)
			{
				data = ThreadData;
			}
			for (int j = 0; j < data.Length; j++)
			{
				Vector3[] vertices = data[j].Item1;
				vertices = MeshOp.rotateTo(vertices, data[j].Item3);
				vertices = MeshOp.moveTo(vertices, data[j].Item2);
				for (int v = 0; v < vertices.Length; v++)
				{
					if (vertices[v].y < min_pos_y)
						min_pos_y = vertices[v].y;
					if (vertices[v].y > max_pos_y)
						max_pos_y = vertices[v].y;
				}
			}
					// Height is measured from the floor at -printerHeight/2; with no shapes
					// max_pos_y stays float.MinValue and clamps to 0.
					float height = max_pos_y + OptionsManager._printerHeight / 2;
			height = height < 0 ? 0 : height;
			_heightValue = height;
			// Text can only be changed on the main thread, so the update is queued there.
			ThreadDispatch.Instance().Enqueue(() => 
			{
				//Keep one digit after comma
				text.text = ((int)(height * 10) / 10f) + " mm";
			});
			try
			{
				// Sleeps until the supervisor interrupts; the interrupt exception is the expected
				// wake-up.
				System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
			}
			catch (Exception)
			{

			}



		}
	}

	void OnDestroy()
	{
		// Wakes the worker so it leaves its loop and does not outlive the display.
		stopped = true;
		computeThread?.Interrupt();
	}

	IEnumerator coroutineCompute()
	{
		while (true)
		{
			//Compute bounding box
			float min_pos_y = float.MaxValue;
			float max_pos_y = float.MinValue;

			foreach (KeyValuePair<string, Mesh> shape in SharedShapes._shapes)
			{
				Vector3[] vertices = shape.Value.vertices;

				//Apply rotation
				vertices = MeshOp.rotateTo(vertices, SharedShapes._shapesGo[shape.Key].transform.rotation);

				//Apply position
				vertices = MeshOp.moveTo(vertices, SharedShapes._shapesGo[shape.Key].transform.position);

				//Apply min/max
				for (int i = 0; i < vertices.Length; i++)
				{
					if (vertices[i].y < min_pos_y)
						min_pos_y = vertices[i].y;
					if (vertices[i].y > max_pos_y)
						max_pos_y = vertices[i].y;
				}
			}

			//Get the height
			float height = max_pos_y + OptionsManager._printerHeight/2;
			height = height < 0 ? 0 : height;

			//Apply to text
			text.text = ((int)(height * 10) / 10f) + " mm";

			//Keeping height value static
			_heightValue = height;

			yield return new WaitForSeconds(0.5f);

		}
	}
}
