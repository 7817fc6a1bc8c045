using UnityEngine;

/// <summary>
/// A unit with only the base AI behaviour and an empty attack hook.
/// </summary>
public class Empty_AI : AI {

	// Use this for initialization
	void Start () {
		base.Start ();
	}

	public override void OnAttackPossible ()
	{
		
	}
}
