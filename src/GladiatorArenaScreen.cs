/*
 * Counts kills during the arena mode and, once the player's CharacterMovementController is gone,
 * shows an end panel with score and stored highscore, calls TimeController.lerpToEnd and keeps the
 * cursor unlocked. Any Shield under the player is destroyed at Start.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class GladiatorArenaScreen : MonoBehaviour {
    [Header("UI")]
    public Image backgroundImage;
    public Text scoreText;

    public Image newHighscoreImage;

    public Image dedicatedPauseMenu;

    [Header("Scene Object")]
    public GameObject player;
    public TimeController timeController;
    public CursorController cursorController;

    [HideInInspector]
    public int kills;

    /// <summary>
    /// Set once so the end panel is built only on the first frame the movement controller is
    /// missing.
    /// </summary>
    bool end;

    [Header("Visuals")]
    public Color badColor = Color.white;
    public Color goodColor = Color.white;

    void Start() {
        backgroundImage.gameObject.SetActive(false);
        newHighscoreImage.gameObject.SetActive(false);
        dedicatedPauseMenu.gameObject.SetActive(false);

        KillNotifier.onEnemyKilled += KillNotifier_onEnemyKilled;

        if(player.GetComponentInChildren<Shield>() != null) {
            Destroy(player.GetComponentInChildren<Shield>().gameObject);
        }
    }

    private void Update() {
        if(!end && player.GetComponent<CharacterMovementController>() == null) {
            end = true;
            endGamePanel();
        }
    }

    void OnDestroy() {
        KillNotifier.onEnemyKilled -= KillNotifier_onEnemyKilled;
    }

    private void KillNotifier_onEnemyKilled(object sender, System.EventArgs e) {
        kills++;
    }

    void endGamePanel() {
        // GetInt returns 0 when no highscore is saved, so a first run with at least one kill
        // counts as a new highscore.
        int highScore = PlayerPrefs.GetInt("gladiatorArenaHighscore");

        backgroundImage.gameObject.SetActive(true);

        // A tie keeps the bad color; only a strictly higher kill count is saved.
        if(kills > highScore) {
            highScore = kills;
            PlayerPrefs.SetInt("gladiatorArenaHighscore", highScore);

            backgroundImage.color = goodColor;
            newHighscoreImage.gameObject.SetActive(true);
        } else {
            backgroundImage.color = badColor;
        }

        scoreText.text = "Score:\t\t\t" + kills + "\nHighscore:\t" + highScore;

        timeController.lerpToEnd();

        dedicatedPauseMenu.gameObject.SetActive(true);
        cursorController.keepCursorUnlocked = true;
    }
}
