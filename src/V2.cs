/*
 * A 2D vector with an optional index, set to -1 when none is given, wrapping a Vector2 for
 * arithmetic and for Utils2D.Intersect calls.
 */
using UnityEngine;
using mattatz.Triangulation2DSystem;
using zennerel;

public class V2 {
	public int index;
	public Vector2 coord;
	public V2(float x, float y, int index) {
		this.coord = new Vector2 (x, y);
		this.index = index;
	}
	public V2(float x, float y) {
		this.coord = new Vector2 (x, y);
		this.index = -1;
	}
	public V2(Vector2 v) {
		this.coord = v;
		this.index = -1;
	}

	/// <summary>
	/// Results go through the Vector2 constructor, so they carry index -1.
	/// </summary>
	public static V2 operator+(V2 v1, V2 v2) {
		return new V2 (v1.coord + v2.coord);
	}
	public static V2 operator-(V2 v1, V2 v2) {
		return new V2 (v1.coord - v2.coord);
	}
	public static V2 operator*(V2 v1, float value) {
		return new V2 (v1.coord * value);
	}

	public float magnitude {
		get {
			return coord.magnitude;
		}
	}
	public float x {
		get {
			return coord.x;
		}
		set {
			coord.x = value;
		}
	}
	public float y {
		get {
			return coord.y;
		}
		set {
			coord.y = value;
		}
	}
	public static V2 one {
		get {
			return new V2 (1, 1, -1);
		}
	}
}
