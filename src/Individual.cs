/*
 * Holds one candidate orientation for the genetic search in six random bytes. The angles about X,
 * Y and Z each come from two bytes at offsets 0, 2 and 4, read as an unsigned 16-bit value and
 * scaled to degrees. getFitness rotates a copy of the vertices and returns their height, max y
 * minus min y. Population treats a smaller height as fitter.
 */
using UnityEngine;

using System;
using System.Linq;


public class Individual : MonoBehaviour
{
	private byte[] genes;
	private double fitness;

	public static int DEFAULT_SIZE = 6;

	public Individual () {
		genes = new byte[DEFAULT_SIZE];

		fitness = 0;
	}

	public void generateIndividual() 
	{
		// Seeding from a new Guid keeps individuals created in quick succession from sharing a
		// sequence.
		System.Random rdm = new System.Random (Guid.NewGuid ().GetHashCode ());

		rdm.NextBytes (genes);
	}

	public int size() { return genes.Length; }

	public void setGene(int i, byte g) { genes [i] = g; }

	public byte getGene(int i) { return genes [i]; }

	public int getRotationX() { return Map (System.BitConverter.ToUInt16 (genes.Skip (0).Take (2).ToArray(), 0), 0, 65535, 0, 360); }

	public int getRotationY() { return Map (System.BitConverter.ToUInt16 (genes.Skip (2).Take (4).ToArray(), 0), 0, 65535, 0, 360); }

	public int getRotationZ() { return Map (System.BitConverter.ToUInt16 (genes.Skip (4).Take (2+4).ToArray(), 0), 0, 65535, 0, 360); }

	public Vector3[] getIndividualValues(Vector3[] vertices) {
		return MeshOp.rotateTo ((Vector3[])vertices.Clone (), getRotationX (), getRotationY (), getRotationZ ());
	}

	public float getFitness(Vector3[] vertices) {
		// The array is cloned so rotateTo cannot change the caller's vertices. With no vertices,
		// the result is float.MinValue minus float.MaxValue.
		Vector3[] rotatedVerts = MeshOp.rotateTo ((Vector3[])vertices.Clone (), getRotationX (), getRotationY (), getRotationZ ());
		float minY = float.MaxValue;
		float maxY = float.MinValue;

		for (int i = 0; i < rotatedVerts.Length; i++) {
			if (rotatedVerts [i].y < minY)
				minY = rotatedVerts [i].y;
			
			if (rotatedVerts [i].y > maxY)
				maxY = rotatedVerts [i].y;
		}

		return maxY - minY;
	}

	/// <summary>
	/// Computes (v - a) * d / (b - a) with integer division; c does not enter the result. Example:
	/// Map(32768, 0, 65535, 0, 360) gives 11796480 / 65535 = 180.
	/// </summary>
	public static int Map(int v, int a, int b, int c, int d)
	{
		b -= a;
		v -= a;
		return (v * d) / b;
	}
}
