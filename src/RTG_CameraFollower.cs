/*
 * Keeps this object's rotation equal to the main camera's, applied in LateUpdate so that the
 * camera's rotation for the frame is already final.
 */
using UnityEngine;

public class RTG_CameraFollower : MonoBehaviour
{
	public float distance = 5.0f;	
	private static float xDeg = 0.0f;
	private static float yDeg = 0.0f;
	private float currentDistance;
	private float desiredDistance;	
	private Quaternion currentRotation;
	private Quaternion desiredRotation;
	private Quaternion rotation = Quaternion.identity;
	private Vector3 position = Vector3.zero;						

	/// <summary>
	/// The starting distance is measured to the world origin, and the current and desired values
	/// start out equal to it and to the transform.
	/// </summary>
	void Start()
	{	
		distance = Vector3.Distance(transform.position, Vector3.zero);
		currentDistance = distance;
		desiredDistance = distance;

		position = transform.position;
		rotation = transform.rotation;
		currentRotation = transform.rotation;
		desiredRotation = transform.rotation;
	}

	void LateUpdate(){ transform.rotation = UnityEngine.Camera.main.transform.rotation; }
}
