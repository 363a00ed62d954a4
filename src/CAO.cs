/*
 * Abstract contract to get and set a 2D angle pair and a 3D position.
 */
using UnityEngine;

public abstract class CAO : MonoBehaviour 
{
	public abstract Vector2 getAngles();
	public abstract void setAngles(Vector2 v);
	public abstract Vector3 getPosition();
	public abstract void setPosition(Vector3 v);
}
