/*
 * Checks both teams' tickets every frame. A side at zero or fewer tickets loses, so the game panel
 * is hidden and endGame names the other side as winner.
 */
using UnityEngine;

public class ConquestEndGamePanel : EndGamePanel {

	public ConquestGamePanel conquestGamePanel;

	//---------------//
	//Unity Functions
	//---------------//

	void Update()
	{
		if (conquestGamePanel.blueTickets <= 0) {
			conquestGamePanel.gameObject.SetActive (false);
			endGame ("Red guys won!",redWinColor);
		}

		if (conquestGamePanel.redTickets <= 0) {
			conquestGamePanel.gameObject.SetActive (false);
			endGame ("Blue guys won!",blueWinColor);
		}
	}

}
