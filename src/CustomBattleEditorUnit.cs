/*
 * Editor-side Unit that carries a placement id and behaviour flags set through Init, plus a
 * comparison of those flags between two units.
 */
using UnityEngine;

public class CustomBattleEditorUnit : Unit
{
	public int id;

	public bool defaultBehaviour = true;
	public bool guardMode, defaultRange, doubleRange, halfRange, quaterRange;



	public void Init(bool defaultBehaviour, bool guardMode, bool defaultRange, bool doubleRange, bool halfRange, bool quaterRange)
	{
		this.defaultBehaviour = defaultBehaviour;
		this.guardMode = guardMode;
		this.defaultRange = defaultRange;
		this.doubleRange = doubleRange;
		this.halfRange = halfRange;
		this.quaterRange = quaterRange;
	}

	/// <summary>
	/// Returns true only when all six flags match; id and inherited Unit state are not compared. A
	/// null argument throws on the first access.
	/// </summary>
	public bool equalBehaviourValues(CustomBattleEditorUnit unit)
	{
		if(defaultBehaviour != unit.defaultBehaviour)
		{
			return false;
		}
		if(guardMode != unit.guardMode)
		{
			return false;
		}
		if(defaultRange != unit.defaultRange)
		{
			return false;
		}
		if(doubleRange != unit.doubleRange)
		{
			return false;
		}
		if(halfRange != unit.halfRange)
		{
			return false;
		}
		if(quaterRange != unit.quaterRange)
		{
			return false;
		}
		return true;
	}
}
