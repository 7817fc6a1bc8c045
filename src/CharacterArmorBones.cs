/*
 * Stores six inspector-assigned bone GameObject references for a character and has no behaviour of
 * its own.
 */
using UnityEngine;

public class CharacterArmorBones : MonoBehaviour
{
    public GameObject middle;
    public GameObject head_end;
    public GameObject rightArm;
    public GameObject leftArm;
    public GameObject rightLeg;
    public GameObject leftLeg;

}
