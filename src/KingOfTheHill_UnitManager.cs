/*
 * Drives King of the Hill AI. StartWork scatters 100 ground points around the owner flag, then
 * starts an endless coroutine. Each pass of the coroutine counts units per team, picks for each
 * unit the nearest enemy in range, and queues attack or move jobs. Only after the whole scan does
 * it apply those jobs. Units with no enemy in range are sent to the flag point that matches their
 * array index. Exceptions are caught per unit, so one faulty unit does not end the pass.
 */
using System.Collections;

using System.Collections.Generic;


using UnityEngine;



public class KingOfTheHill_UnitManager : UnitManager
{
	private KingOfTheHillGamePanel kingOfTheHillPanel;

	private Vector3[] targetPointsArroundFlag;

	private void Awake ()
	{
		base.Awake ();
	}

	public override void StartWork ()
	{
		kingOfTheHillPanel = FindObjectOfType<KingOfTheHillGamePanel> ();

		// Points are matched to units by array index. A unit at index 100 or higher throws at the
		// point lookup, and the catch drops its job.
		targetPointsArroundFlag = new Vector3[100];

		for (int i = 0; i < targetPointsArroundFlag.Length; i ++) {
			// The offsets span ±7.5 on x and z, so every point lies in a 15 by 15 square centred
			// on the flag.
			float x = kingOfTheHillPanel.OwnerFlag.transform.TransformPoint (Vector3.zero).x + Random.Range (-7.5f, 7.5f);
			float z = kingOfTheHillPanel.OwnerFlag.transform.TransformPoint (Vector3.zero).z + Random.Range (-7.5f, 7.5f);
			float y = kingOfTheHillPanel.OwnerFlag.transform.TransformPoint (Vector3.zero).y;

			RaycastHit hit;

			// Casts down from height 100, up to 1000 units, against the TerrainPlane layer only.
			// For example, with the flag at y 2 and terrain hit at 3.4, y becomes 3.4; on a miss
			// it stays at the flag's height.
			if (Physics.Raycast(new Ray(new Vector3(x, 100, z), Vector3.down), out hit, 1000, 1 << LayerMask.NameToLayer("TerrainPlane"))) {
				y = hit.point.y;
			}

			targetPointsArroundFlag [i] = new Vector3 (x, y, z);
		}

		StartCoroutine (slowUpdate ());
	}

	public override IEnumerator slowUpdate ()
	{
		while (true) {
			// The unit list is refreshed each pass, so spawned and destroyed units are picked up.
			units = FindObjectsOfType<Unit>();

			int blue = 0;
			int red = 0;

			yield return null;

			List<UnitJob> targetList = new List<UnitJob>();

			for (int index = 0; index < units.Length; index ++) {
				Unit selected = null;

				try {
					// Units with Empty_AI are left out of the counts, and any type other than Blue
					// counts as red.
					if (units[index].GetComponent<Empty_AI>() == null) {
						if (units[index].unitType == Unit.UnitType.Blue) {
							blue++;
						} else {
							red++;
						}
					}
				} catch {}

				for(int index2 = 0; index2 < units.Length; index2 ++)
				{
					try 
					{
						// A candidate must be of another type, closer than this unit's
						// followDistance and farther than its minAttackDistance.
						if(units[index].unitType != units[index2].unitType && Vector3.Distance(units[index].transform.position, units[index2].transform.position)<units[index].GetComponent<AI>().followDistance && Vector3.Distance(units[index].transform.position, units[index2].transform.position)>units[index].GetComponent<AI>().minAttackDistance)
						{
							if(selected != null)
							{
								// The new candidate replaces the current pick if it is closer, or
								// if the current pick stands on a platform and the new one does
								// not. Ground targets can therefore win even when farther away.
								if(Vector3.Distance(units[index].transform.position, units[index2].transform.position)<Vector3.Distance(units[index].transform.position, selected.transform.position) || (selected.GetComponent<AI>().isOnPlatform && !units[index2].GetComponent<AI>().isOnPlatform))
								{
									selected = units[index2];
									
									// Siege weapons are swapped for their control unit. If several
									// of these AIs are present, the Hwacha check runs last and
									// wins.
									if(units[index2].GetComponent<Catapult_AI>()!=null)
									{
										selected = units[index2].GetComponent<Catapult_AI>().controlUnit;
									}
									if(units[index2].GetComponent<Ballista_AI>()!=null)
									{
										selected = units[index2].GetComponent<Ballista_AI>().controlUnit;
									}
									if(units[index2].GetComponent<Hwacha_AI>()!=null)
									{
										selected = units[index2].GetComponent<Hwacha_AI>().controlUnit;
									}
								}
							}
							else
							{
								selected = units[index2];
								
								if(units[index2].GetComponent<Catapult_AI>()!=null)
								{
									selected = units[index2].GetComponent<Catapult_AI>().controlUnit;
								}
								if(units[index2].GetComponent<Ballista_AI>()!=null)
								{
									selected = units[index2].GetComponent<Ballista_AI>().controlUnit;
								}
								if(units[index2].GetComponent<Hwacha_AI>()!=null)
								{
									selected = units[index2].GetComponent<Hwacha_AI>().controlUnit;
								}
							}
						}
					}
					catch{}
				}

				if (selected != null) {
					targetList.Add (new UnitJob(units[index], selected));
					
					// Yielding once per unit that found a target spreads one pass over many
					// frames.
					yield return null;
				} else {
					bool furtherIterate = false;

					try {
						furtherIterate = units [index].GetComponent<AI> ().moveSlowlyTowardsFarTargets;
					} catch {}

					if (selected == null) {
						try {
							targetList.Add (new UnitJob (units [index], true, targetPointsArroundFlag[index]));
						} catch{}
					}
				}
			}
			
			for(int index = 0; index < targetList.Count; index ++)
			{
				try 
				{
					if(!targetList[index].moveToPoint)
					{
						// A null target here means the unit was destroyed after it was chosen.
						if(targetList[index].target != null)
						{
							// followPlayer units chase the target; all others only have their
							// target field set.
							if(targetList[index].source.GetComponent<AI>().followPlayer)
							{
								targetList[index].source.GetComponent<AI>().moveToTarget(targetList[index].target);
							}
							else
							{
								targetList[index].source.GetComponent<AI>().target = targetList[index].target;
							}
						}
						else if(targetList[index].source.GetComponent<AI>().followPlayer)
						{
							targetList[index].source.GetComponent<AI>().stopMoving();
						}
					}
					else
					{
						targetList[index].source.GetComponent<AI>().moveToPoint(targetList[index].pointPos);
					}
				}
				catch {}
			}
			
			// Counts are published after the jobs have been applied.
			blueUnitsAmount = blue;
			redUnitsAmount = red;
			
			yield return null;
		}
	}
}
