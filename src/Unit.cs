/*
 * Tags a unit with a team, Blue or Red, and an isPlayer flag; Distance returns the straight-line
 * distance between two points.
 */
using UnityEngine;

public class Unit : MonoBehaviour {

	public UnitType unitType;
	public bool isPlayer;
	public enum UnitType
	{
		Blue,
		Red

	}

	enum AIType
	{
		Distance,
		Melee
	}




	float Distance(Vector3 a, Vector3 b)
	{
		float dX = a.x - b.x;
		float dY = a.y - b.y;
		float dZ = a.z - b.z;
		return (float) System.Math.Sqrt(System.Math.Pow(dX, 2) + System.Math.Pow(dY, 2) + System.Math.Pow(dZ, 2));
	}
}
