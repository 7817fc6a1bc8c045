using UnityEngine;

/// <summary>
/// Formation description for followers; getTargetPosition currently always returns the origin.
/// </summary>
public class UnitFormation  {

	//this class describes the formation units should stand in while following
	public GameObject leader; //who is leading
	public GameObject[] units; //the units following
	public int rowWidth; //for square/row/diamond
	public float unitDistance; //distance of the units
	public FormationType formationType; //type of the formation

	public Vector3 getTargetPosition(GameObject unit){
		return new Vector3(0,0,0);
	}

	public enum FormationType{
		Square,
		Circle,
		Diamond,
		Row

	}

}
