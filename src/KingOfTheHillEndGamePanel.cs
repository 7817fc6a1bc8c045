/*
 * Ends the match when either team's remaining capture time, counted down by the game panel,
 * reaches zero. Blue running out means red wins, and red running out means blue wins.
 */
using UnityEngine;

public class KingOfTheHillEndGamePanel : EndGamePanel
{
    [Header("Scene Objects")]
    public KingOfTheHillGamePanel kingOfTheHillGamePanel;

    // Use this for initialization
    void Start()
    {
        base.Start();
    }

    // Update is called once per frame
    void Update()
    {
        if (kingOfTheHillGamePanel.blueTime <= 0)
        {
            endGame("Red guys won!", redWinColor);
        }
        else if (kingOfTheHillGamePanel.redTime <= 0)
        {
            endGame("Blue guys won!", blueWinColor);
        }
    }
}
