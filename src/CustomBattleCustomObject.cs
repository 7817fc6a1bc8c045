/*
 * Tags a scene object with a public integer id, settable in the Inspector.
 */
using UnityEngine;

public class CustomBattleCustomObject : MonoBehaviour
{
    public int id;
}
