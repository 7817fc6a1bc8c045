/*
 * Drives unit AI for a flag-capture battle: at start it precomputes 100 ground-snapped points
 * scattered around each flag, then a coroutine loops forever over all units. Each pass counts
 * units per side, picks for every unit the nearest opposing unit inside its follow range but
 * beyond its minimum attack distance, and otherwise sends it toward a stored point near the
 * closest flag its side does not own. Orders are gathered into a list during the scan and only
 * applied after it, then the side counts are published. StartWork must run before slowUpdate,
 * since the loop reads the panel and point table it sets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Conquest_UnitManager : UnitManager
{
    private ConquestGamePanel conquestPanel;
    /// <summary>
    /// Indexed [flag, slot]; each flag has 100 candidate destinations, and units pick a slot by
    /// their list index, so units heading to one flag get different points.
    /// </summary>
    Vector3[,] targetPointsAroundFlags;

	/// <summary>
	/// Forwards to the base Awake so its setup still runs when Unity calls this one.
	/// </summary>
	void Awake ()
    {
        base.Awake();
	}

    public override void StartWork()
    {
        // Assumes a ConquestGamePanel exists in the scene; the length of its flags array sets the
        // first table dimension.
        conquestPanel = FindObjectOfType<ConquestGamePanel>();
        targetPointsAroundFlags = new Vector3[conquestPanel.flags.Length, 100];
        
        for (int y = 0; y < targetPointsAroundFlags.GetLength(0); y++)
        {
            for (int x = 0; x < targetPointsAroundFlags.GetLength(1); x++)
            {
                // Each point is offset up to 7.5 units on X and Z from the flag's world origin; a
                // flag at (10, 0, 20) gives X in [2.5, 17.5] and Z in [12.5, 27.5]. Y starts at
                // the flag's height.
                float tempPosX = conquestPanel.flags[y].flag.transform.TransformPoint(Vector3.zero).x + Random.Range(-7.5f, 7.5f);
                float tempPosZ = conquestPanel.flags[y].flag.transform.TransformPoint(Vector3.zero).z + Random.Range(-7.5f, 7.5f);
                float tempPosY = conquestPanel.flags[y].flag.transform.TransformPoint(Vector3.zero).y;
                RaycastHit hit;
                // Casts down from height 100 for 1000 units against the TerrainPlane layer only;
                // on a hit the point is snapped to the ground, otherwise it keeps the flag's Y.
                if(Physics.Raycast(new Ray(new Vector3(tempPosX, 100, tempPosZ), Vector3.down), out hit, 1000, LayerMask.GetMask("TerrainPlane")))
                {
                    tempPosY = hit.point.y;
                }
                targetPointsAroundFlags[y, x] = new Vector3(tempPosX, tempPosY, tempPosZ);
            }
        }

        // Unit assignment starts only after the point table is filled.
        StartCoroutine(slowUpdate());
    }

    public override IEnumerator slowUpdate()
    {
        while (true)
        {
            //load all units
            units = FindObjectsOfType<Unit>();
            // Counts are kept locally and copied to the shared totals only at the end of a pass,
            // so the totals never hold a partly counted value.
            int blue = 0;
            int red = 0;
            // Yields here and after each target found, so one pass spreads over many frames; units
            // destroyed meanwhile throw when accessed and the catch blocks skip them.
            yield return null;

            List<UnitJob> targetList = new List<UnitJob>();
            //search closest to unit enemy unit and attack it
            for (int c = 0; c < units.Length; c++)
            {
                Unit selected = null;

                try
                {
                    // Units carrying Empty_AI are left out of the totals but still get orders
                    // below; any unit that is not Blue counts as Red.
                    if (units[c].GetComponent<Empty_AI>() == null)
                    {
                        if(units[c].unitType == Unit.UnitType.Blue)
                        {
                            blue++;
                        }
                        else
                        {
                            red++;
                        }
                    }
                } catch
                { }
                // Compares against every unit, itself included; the type check drops itself and
                // teammates.
                for (int x = 0; x < units.Length; x++)
                {
                    try
                    {
                        if (units[c].unitType != units[x].unitType)
                        {
                            // The enemy must be strictly nearer than followDistance and strictly
                            // farther than minAttackDistance; with 30 and 2, enemies at 1.5 or 30
                            // are ignored.
                            if (Vector3.Distance(units[c].transform.position, units[x].transform.position) < units[c].GetComponent<AI>().followDistance && Vector3.Distance(units[c].transform.position, units[x].transform.position) > units[c].GetComponent<AI>().minAttackDistance)
                            {
                                if (selected != null)
                                {
                                    // A candidate replaces the current pick when it is closer, or
                                    // when the pick is on a platform and the candidate is not, so
                                    // an off-platform enemy wins even if farther away.
                                    if (Vector3.Distance(units[c].transform.position, units[x].transform.position) < Vector3.Distance(units[c].transform.position, selected.transform.position) || (selected.GetComponent<AI>().isOnPlatform && !units[x].GetComponent<AI>().isOnPlatform))
                                    {
                                        selected = units[x];

                                        // For siege units the target becomes their controlUnit;
                                        // the checks run in order, so a later component overrides
                                        // an earlier one, and later distance comparisons use the
                                        // controlUnit's position.
                                        if (units[x].GetComponent<Catapult_AI>() != null)
                                        {
                                            selected = units[x].GetComponent<Catapult_AI>().controlUnit;
                                        }

                                        if (units[x].GetComponent<Ballista_AI>() != null)
                                        {
                                            selected = units[x].GetComponent<Ballista_AI>().controlUnit;
                                        }
                                        if (units[x].GetComponent<Hwacha_AI>() != null)
                                        {
                                            selected = units[x].GetComponent<Hwacha_AI>().controlUnit;
                                        }
                                    }
                                }
                                else
                                {
                                    selected = units[x];

                                    if (units[x].GetComponent<Catapult_AI>() != null)
                                    {
                                        selected = units[x].GetComponent<Catapult_AI>().controlUnit;
                                    }

                                    if (units[x].GetComponent<Ballista_AI>() != null)
                                    {
                                        selected = units[x].GetComponent<Ballista_AI>().controlUnit;
                                    }
                                    if (units[x].GetComponent<Hwacha_AI>() != null)
                                    {
                                        selected = units[x].GetComponent<Hwacha_AI>().controlUnit;
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {

                    }
                }

                // selected can also be null when a siege unit's controlUnit is null, which sends
                // this unit toward a flag instead.
                if (selected != null)
                {
                    targetList.Add(new UnitJob(units[c], selected));
                    yield return null;
                }
                else
                {
                    bool furtherIterate = false;
                    try
                    {
                        // Any failure reading the AI leaves furtherIterate false.
                        furtherIterate = units[c].GetComponent<AI>().moveSlowlyTowardsFarTargets;
                    }
                    catch
                    { }

                    if ((selected == null) || furtherIterate)
                    {
                        try
                        {
                            // Gives -1 when the unit's side owns every flag, and then this unit
                            // gets no new order this pass.
                            int nearestFlagIndex = getNearestFlagIndex(units[c].transform.position, units[c].unitType);

                            if (nearestFlagIndex != -1)
                            {
                                // The slot is the unit's index modulo 100, so unit 137 uses slot
                                // 37; it can change between passes because the unit list is
                                // rebuilt each time.
                                targetList.Add(new UnitJob(units[c], true, targetPointsAroundFlags[nearestFlagIndex, c % targetPointsAroundFlags.GetLength(1)]));
                            }
                        }
                        catch
                        {

                        }

                    }
                }
            }

            // A unit with no entry in the list keeps whatever order it had before.
            for (int x = 0; x < targetList.Count; x++)
            {
                try
                {
                    if (!targetList[x].moveToPoint)
                    {
                        if (targetList[x].target != null)
                        {
                            // followPlayer units are actively moved to their target; other units
                            // only have target assigned.
                            if (targetList[x].source.GetComponent<AI>().followPlayer)
                            {
                                targetList[x].source.GetComponent<AI>().moveToTarget(targetList[x].target);
                            }
                            else
                            {
                                targetList[x].source.GetComponent<AI>().target = targetList[x].target;
                            }
                        }
                        else
                        {
                            // A target destroyed since the scan compares equal to null;
                            // followPlayer units then stop moving.
                            if (targetList[x].source.GetComponent<AI>().followPlayer)
                            {
                                targetList[x].source.GetComponent<AI>().stopMoving();
                            }
                        }
                    }
                    else
                    {
                        targetList[x].source.GetComponent<AI>().moveToPoint(targetList[x].pointPos);
                    }
                }
                catch
                {

                }
            }

            // Totals are written once per pass, after all orders are applied.
            blueUnitsAmount = blue;
            redUnitsAmount = red;
            yield return null;

        }
    }

    /// <summary>
    /// Maps Blue units to the Blue owner and every other type to Red, then returns the index of the
    /// nearest flag not owned by that side, measured to each flag's world origin; on equal
    /// distances the lower index is kept.
    /// </summary>
    int getNearestFlagIndex(Vector3 position, Unit.UnitType type)
    {
        ConquestFlag.Owner targetOwner = ConquestFlag.Owner.Red;
        if(type == Unit.UnitType.Blue)
        {
            targetOwner = ConquestFlag.Owner.Blue;
        }

        int findedFlagId = -1;

        for (int x = 0; x < conquestPanel.flags.Length; x++)
        {
            if (conquestPanel.flags[x].flag.owner != targetOwner)
            {
                if (findedFlagId != -1)
                {
                    if (Vector3.Distance(position, conquestPanel.flags[x].flag.transform.TransformPoint(Vector3.zero)) < Vector3.Distance(position, conquestPanel.flags[findedFlagId].flag.transform.TransformPoint(Vector3.zero)))
                    {
                        findedFlagId = x;
                    }
                }
                else
                {
                    findedFlagId = x;
                }
            }
        }

        return findedFlagId;
    }
}
