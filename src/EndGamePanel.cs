/*
 * Decides when a battle ends and shows the result. Update checks the win condition for the
 * gameModeIndex set by CustomBattleStartCanvas and checks player death in every mode. endGame
 * shows a coloured banner, slows time through TimeController and opens the pause menu.
 * loadCustomBattleEditor returns to the editor scene, keeping a few objects alive, and reloads the
 * stored battle data once loading finishes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.AI;
using UnityEngine.SceneManagement;

public class EndGamePanel : MonoBehaviour
{
	public static string[] deathMessages = { "You died!", "You left this world", "You were destroyed" };

	[Header("Scene Objects")]
	public UnitManager unitManager;
	public TimeController timeController;
	public PauseMenu pauseMenu;

	[Header("Child Objects")]
	public Image background;
	public Text resultText;
	public Image backgroundPauseMenu;

	[Header("Visuals")]
	public Color redWinColor;
	public Color blueWinColor;
	public Color goodColor;

	Color defaultColor;

	

	[HideInInspector] public GameObject targetObject, player, king;
	bool gameFinished;
	public bool isGameFinished { get { return gameFinished; } }
	[HideInInspector] public int gameModeIndex = -1;
	/// <summary>
	/// Uses Time.deltaTime, so the 3-second grace period for mode 0 counts down only while game
	/// time runs.
	/// </summary>
	float startTimer = 3;

	public void Start()
	{
		defaultColor = background.color;
		background.gameObject.SetActive(false);

		backgroundPauseMenu.gameObject.SetActive(false);
	}

	private void Update()
	{
		if(startTimer > 0)
		{
			startTimer -= Time.deltaTime;
		}

		if(!gameFinished)
		{
			// Blue is checked first, so if both teams reach zero in the same frame, red is
			// declared the winner.
			if(gameModeIndex == 0 && startTimer <= 0)
			{
				if(unitManager.blueUnitsAmount == 0)
				{
					endGame("Red guys won!", redWinColor);
				}
				else if(unitManager.redUnitsAmount == 0)
				{
					endGame("Blue guys won!", blueWinColor);
				}
			}
			else if(gameModeIndex == 1)
			{
				// Wins once the player comes within 2.5 units of the target.
				if(player != null && targetObject != null && Vector3.Distance(player.transform.position, targetObject.transform.position) < 2.5f)
				{
					endGame("You won!", goodColor);
				}
			}
			else if(gameModeIndex == 2)
			{
				// The king counts as defeated once its Unit component is gone.
				if(king.GetComponent<Unit>() == null)
				{
					endGame("You won!", goodColor);
				}
			}

			// Player death is detected by the CharacterMovementController being removed. This
			// check runs in every mode, including -1.
			if(player != null && player.GetComponent<CharacterMovementController>() == null)
			{
				endGame(deathMessages[new System.Random().Next(0, deathMessages.Length)], redWinColor);
			}
		}
	}

	public void endGame(string text, Color color)
	{
		gameFinished = true;

		background.gameObject.SetActive(true);
		background.color = color;

		resultText.text = text;

		timeController.lerpToEnd();

		showDedicatedPauseMenu();
	}

	void showDedicatedPauseMenu()
	{
		backgroundPauseMenu.gameObject.SetActive(true);
	}

	public void loadCustomBattleEditor()
	{
		// The object list is taken before loading begins. This object survives through
		// DontDestroyOnLoad so the coroutine can finish. Objects with SceneTimeFix, AmbientMusic
		// or ScreenshotController are kept.
		var gameObjects = FindObjectsOfType<GameObject>();
		var op = SceneManager.LoadSceneAsync("CustomBattleEditor");

		DontDestroyOnLoad(gameObject);

		for(int i=0; i < gameObjects.Length; i++)
		{
			if(gameObjects[i] != null && gameObjects[i] != gameObject)
			{
				if(gameObjects[i].GetComponent<SceneTimeFix>() == null && gameObjects[i].GetComponent<AmbientMusic>() == null && gameObjects[i].GetComponent<ScreenshotController>() == null)
				{
					Destroy(gameObjects[i]);
				}
			}
		}

		StartCoroutine(waitForSceneLoad(op));
	}
	IEnumerator waitForSceneLoad(AsyncOperation asyncOperation)
	{
		while(!asyncOperation.isDone)
		{
			yield return null;
		}

		Time.timeScale = 1;
		// With timeScale set to 1, this gives a fixedDeltaTime of 0.02.
		Time.fixedDeltaTime = Time.timeScale * 0.02f;

		CustomBattleEditor editor = FindObjectOfType<CustomBattleEditor>();
		// Assumes the loaded scene contains a CustomBattleEditor. It reloads the same data the
		// battle was built from before this object destroys itself.
		editor.loadFromData(CustomBattleEditorRuntimeData.currentBattleData);

		Destroy(gameObject);
	}
}
