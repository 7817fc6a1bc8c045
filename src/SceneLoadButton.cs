/*
 * Loads the scene named by sceneName on click; that scene must be in the build settings.
 */
using UnityEngine;

using UnityEngine.UI;

using UnityEngine.SceneManagement;



[RequireComponent(typeof(Button))]
public class SceneLoadButton : MonoBehaviour
{
	public string sceneName;

	private void Start()
	{
		GetComponent<Button> ().onClick.AddListener (buttonClicked);
	}

	private void buttonClicked()
	{
		SceneManager.LoadScene (sceneName);
	}
}
