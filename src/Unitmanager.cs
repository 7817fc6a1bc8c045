/*
 * Repeatedly gives units an enemy to attack or a point to walk to, and keeps a count of units per
 * team. A coroutine runs forever once Awake (when autoStart is set) or StartWork starts it. Each
 * pass collects all Unit objects in the scene, picks the nearest valid enemy for each one and
 * queues the choices as UnitJob records. Only after the whole scan does it hand those jobs to each
 * unit's AI component. It waits a frame after every unit that found a target, so one pass spans
 * several frames and the units it read may be destroyed before their jobs are applied.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UnitManager : MonoBehaviour {
    /// <summary>
    /// Snapshot of all Unit objects taken at the start of each pass; it is not refreshed while the
    /// pass runs.
    /// </summary>
    [HideInInspector]
    public Unit[] units;
    public bool autoStart;
    /// <summary>
    /// Count of Blue units and count of all other units, leaving out units with an Empty_AI
    /// component. Both are written only at the end of a pass, so Awake sets them to 1 and they read
    /// 1 until the first pass finishes.
    /// </summary>
    [HideInInspector]
    public int blueUnitsAmount = 1;
    [HideInInspector]
    public int redUnitsAmount = 1;
    /// <summary>
    /// One decision from a scan: attack target (moveToPoint false) or walk to pointPos (moveToPoint
    /// true). pointPos is the enemy's position at scan time, so it does not follow the enemy
    /// afterwards.
    /// </summary>
    public sealed class UnitJob
    {
        public Unit source;
        public Unit target;
        public bool moveToPoint = false;
        public Vector3 pointPos = Vector3.zero;
        public UnitJob()
        {
        }
        public UnitJob(Unit source, bool moveToPoint, Vector3 pointPos)
        {
            this.source = source;
            this.moveToPoint = moveToPoint;
            this.pointPos = pointPos;
        }
        public UnitJob(Unit source, Unit target)
        {
            this.source = source;
            this.target = target;
            this.moveToPoint = false;
        }
    }
    public void Awake()
    {
        blueUnitsAmount = 1;
        redUnitsAmount = 1;
        if (autoStart)
        {
            StartWork();
        }
    }

    public virtual void StartWork()
    {
        StartCoroutine(slowUpdate());
    }
    public virtual IEnumerator slowUpdate()
    {
        while (true)
        {
            // Re-read on every pass, so spawned and destroyed units are picked up. The yield right
            // after lets one frame pass before the scan starts.
            units = GameObject.FindObjectsOfType<Unit>();
            int blue = 0;
            int red = 0;
            yield return null;
            List<UnitJob> targetList = new List<UnitJob>();

            for (int i = 0; i < units.Length; i++)
            {
                Unit selected = null;
                // Units without Empty_AI are counted, and any unitType other than Blue counts as
                // red. Any exception is swallowed, so that unit just goes uncounted.
                try
                {
                    if (units[i].GetComponent<Empty_AI>() == null)
                    {
                        if (units[i].unitType == Unit.UnitType.Blue)
                        {
                            blue += 1;
                        }
                        else
                        {
                            red += 1;
                        }
                    }
                }
                catch { }
                // First search: enemies (a different unitType, which also excludes the unit
                // itself) strictly between minAttackDistance and followDistance. A closer
                // candidate replaces the current choice, and so does any candidate that is off a
                // platform while the current one is on a platform. Example: minAttackDistance 2,
                // followDistance 20, enemies at 1, 5 and 12. The enemy at 1 is too close. Scanning
                // 5 then 12 keeps 5 unless 5 is on a platform and 12 is not, while scanning 12
                // then 5 always ends on 5. Units with no AI component throw and are skipped by the
                // catch.
                for (int a = 0; a < units.Length; a++)
                {
                    try
                    {
                        if (units[i].unitType != units[a].unitType && Vector3.Distance(units[i].transform.position, units[a].transform.position) < units[i].GetComponent<AI>().followDistance && Vector3.Distance(units[i].transform.position, units[a].transform.position) > units[i].GetComponent<AI>().minAttackDistance)
                        {
                            if (selected != null)
                            {
                                if (Vector3.Distance(units[i].transform.position, units[a].transform.position) < Vector3.Distance(units[i].transform.position, selected.transform.position) || ((selected.GetComponent<AI>().isOnPlatform) && !units[a].GetComponent<AI>().isOnPlatform))
                                {
                                    selected = units[a];
                                    // A siege unit is replaced by its controlUnit, so the attack
                                    // goes to the operator. Later distance and platform
                                    // comparisons use that controlUnit, and a null controlUnit
                                    // clears the selection.
                                    if (units[a].GetComponent<Catapult_AI>() != null)
                                    {
                                        selected = units[a].GetComponent<Catapult_AI>().controlUnit;
                                    }
                                    if (units[a].GetComponent<Ballista_AI>() != null)
                                    {
                                        selected = units[a].GetComponent<Ballista_AI>().controlUnit;
                                    }
                                    if (units[a].GetComponent<Hwacha_AI>() != null)
                                    {
                                        selected = units[a].GetComponent<Hwacha_AI>().controlUnit;
                                    }
                                }
                            }
                            else
                            {
                                selected = units[a];
                                if (units[a].GetComponent<Catapult_AI>() != null)
                                {
                                    selected = units[a].GetComponent<Catapult_AI>().controlUnit;
                                }
                                if (units[a].GetComponent<Ballista_AI>() != null)
                                {
                                    selected = units[a].GetComponent<Ballista_AI>().controlUnit;
                                }
                                if (units[a].GetComponent<Hwacha_AI>() != null)
                                {
                                    selected = units[a].GetComponent<Hwacha_AI>().controlUnit;
                                }
                            }
                        }
                    }
                    catch { }
                }
                // Waiting one frame for each unit that found a target spreads a large scan across
                // several frames.
                if (selected != null)
                {
                    targetList.Add(new UnitJob(units[i], selected));
                    yield return null;
                }
                else
                {
                    bool furtherIterate = false;
                    try
                    {
                        furtherIterate = units[i].GetComponent<AI>().moveSlowlyTowardsFarTargets;

                    }catch { }
                        if (selected == null)
                        {
                            // Fallback search with no upper range. Only units whose AI has
                            // moveSlowlyTowardsFarTargets set pick the nearest enemy beyond
                            // minAttackDistance, with no platform preference. They get a
                            // move-to-point job at that enemy's current position.
                            for (int b = 0; b < units.Length; b++)
                            {
                                try
                                {
                                    if (units[i].unitType != units[b].unitType && units[i].GetComponent<AI>().moveSlowlyTowardsFarTargets && Vector3.Distance(units[i].transform.position, units[b].transform.position) > units[i].GetComponent<AI>().minAttackDistance)
                                    {
                                        if (selected != null)
                                        {
                                            if (Vector3.Distance(units[i].transform.position, units[b].transform.position) < Vector3.Distance(units[i].transform.position, selected.transform.position))
                                            {
                                                selected = units[b];
                                                if (units[b].GetComponent<Catapult_AI>() != null)
                                                {
                                                    selected = units[b].GetComponent<Catapult_AI>().controlUnit;
                                                }
                                                if (units[b].GetComponent<Ballista_AI>() != null)
                                                {
                                                    selected = units[b].GetComponent<Ballista_AI>().controlUnit;
                                                }
                                                if (units[b].GetComponent<Hwacha_AI>() != null)
                                                {
                                                    selected = units[b].GetComponent<Hwacha_AI>().controlUnit;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            selected = units[b];
                                            if (units[b].GetComponent<Catapult_AI>() != null)
                                            {
                                                selected = units[b].GetComponent<Catapult_AI>().controlUnit;
                                            }
                                            if (units[b].GetComponent<Ballista_AI>() != null)
                                            {
                                                selected = units[b].GetComponent<Ballista_AI>().controlUnit;
                                            }
                                            if (units[b].GetComponent<Hwacha_AI>() != null)
                                            {
                                                selected = units[b].GetComponent<Hwacha_AI>().controlUnit;
                                            }
                                        }
                                    }
                                }
                                catch { }
                            }
                            if (selected != null)
                            {
                                try
                                {
                                    targetList.Add(new UnitJob(units[i], true, selected.transform.position));
                                }
                                catch { }
                            }
                        }
                }
            }
            // Jobs are applied only after the full scan, and units with no job this pass keep
            // their earlier orders. For a target job, an AI with followPlayer set is sent through
            // moveToTarget; any other AI just has its target field set. If the target was
            // destroyed during the scan's frame yields, Unity's overloaded == treats it as null,
            // so following AIs are told to stop. A failure such as a missing AI skips only that
            // job.
            for (int a = 0; a < targetList.Count; a++)
            {
                try
                {
                    if (!targetList[a].moveToPoint)
                    {
                        if (targetList[a].target != null)
                        {
                            if (targetList[a].source.GetComponent<AI>().followPlayer)
                            {
                                targetList[a].source.GetComponent<AI>().moveToTarget(targetList[a].target);
                            }
                            else
                            {
                                targetList[a].source.GetComponent<AI>().target = targetList[a].target;
                            }
                        }
                        else
                        {
                            if (targetList[a].source.GetComponent<AI>().followPlayer)
                            {
                                targetList[a].source.GetComponent<AI>().stopMoving();
                            }
                        }
                    }
                    else
                    {
                        targetList[a].source.GetComponent<AI>().moveToPoint(targetList[a].pointPos);
                    }
                }
                catch { }
            }
            // The counts are published after the pass, so readers never see a partial count.
            blueUnitsAmount = blue;
            redUnitsAmount = red;
            yield return null;
        }
    }
}
