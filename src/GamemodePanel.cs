/*
 * Component with an empty Start, so it adds no behaviour of its own.
 */
using UnityEngine;

using UnityEngine.UI;



public class GamemodePanel : MonoBehaviour
{
	private void Start()
	{
		
	}
}
