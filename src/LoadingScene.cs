/*
 * Loads MainMenu as soon as Start runs.
 */
using UnityEngine;

using UnityEngine.SceneManagement;



public class LoadingScene : MonoBehaviour
{
	private void Start()
	{
		SceneManager.LoadScene ("MainMenu");
	}
}
