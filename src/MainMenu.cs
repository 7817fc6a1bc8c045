/*
 * Main menu controller. It hides its panels, writes default camera PlayerPrefs on first run, and
 * sets the version label. Its public methods load scenes or quit. After a scene load it clears any
 * leftover static custom battle data.
 */
using UnityEngine;


using UnityEngine.SceneManagement;

using UnityEngine.UI;

using System;



public class MainMenu : MonoBehaviour
{
	public GameObject GameModeSelectionPanel;

	public Text versionText;

	public Text releaseText;

	public GameObject[] buttonsToDeactivateInBeta;

	private bool downloadListenerAdded;

	public GameObject equipmentPanel;

	private void Start()
	{
		GameModeSelectionPanel.SetActive (false);

		equipmentPanel.gameObject.SetActive (false);

		// Each of the six keys is written only when missing, so saved camera position and rotation
		// values are kept.
		if (!PlayerPrefs.HasKey ("cameraPosX")) 
		{
			PlayerPrefs.SetFloat ("cameraPosX", CameraSettings.defaultCameraPosition.x);
		}
		if (!PlayerPrefs.HasKey ("cameraPosY")) 
		{
			PlayerPrefs.SetFloat ("cameraPosY", CameraSettings.defaultCameraPosition.y);
		}
		if (!PlayerPrefs.HasKey ("cameraPosZ")) 
		{
			PlayerPrefs.SetFloat ("cameraPosZ", CameraSettings.defaultCameraPosition.z);
		}
		if (!PlayerPrefs.HasKey ("cameraRotX")) 
		{
			PlayerPrefs.SetFloat ("cameraRotX", CameraSettings.defaultCameraRotation.x);
		}
		if (!PlayerPrefs.HasKey ("cameraRotY")) 
		{
			PlayerPrefs.SetFloat ("cameraRotY", CameraSettings.defaultCameraRotation.y);
		}
		if (!PlayerPrefs.HasKey ("cameraRotZ")) 
		{
			PlayerPrefs.SetFloat ("cameraRotZ", CameraSettings.defaultCameraRotation.z);
		}

		// The catch swallows failures such as an unassigned text reference.
		try 
		{
			versionText.text = "Version:\n";

			versionText.text += "Full Release 1";

			releaseText.gameObject.SetActive(false);

		} catch {}
	}

	private void Update()
	{
		
	}

	// Buttons -->Gamemodes-->
	public void showGameModeSelectionPanel()
	{
		GameModeSelectionPanel.SetActive (!GameModeSelectionPanel.activeInHierarchy);
	}

	// Buttons -->Gamemodes-->
	public void loadEndlessGame(int index)
	{
		// Only 1 to 3 load a scene; any other value does nothing.
		switch (index) 
		{
		case 1: 
			SceneManager.LoadScene ("EndlessArena_Light"); 
			break;
		case 2:
		    SceneManager.LoadScene ("EndlessArena_Medium"); 
			break;
		case 3: 
			SceneManager.LoadScene ("EndlessArena_Hard"); 
			break;
	    }
	}

	// Buttons -->Gamemodes-->
	public void loadCampaignGame(int index) 
	{
		// The scene name is built by concatenation: index 2 loads "Campaign2".
		SceneManager.LoadScene ("Campaign" + index);
	}

	// Buttons -->Gamemodes-->
	public void customBattle()
	{
		SceneManager.LoadScene ("CustomBattleEditor");
	}

	// Button
	public void closeGame()
	{
		Application.Quit ();
	}

	/// <summary>
	/// Unity calls this message after a scene loads; it resets the static battle data reference to
	/// null.
	/// </summary>
	public void OnLevelWasLoaded()
	{
		if (CustomBattleEditorRuntimeData.currentBattleData != null) {
			CustomBattleEditorRuntimeData.currentBattleData = null;
		}
	}
}
