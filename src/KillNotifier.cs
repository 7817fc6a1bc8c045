/*
 * Static event that raises one notice per enemy kill, with a null sender.
 */
using UnityEngine;
using System;

public static class KillNotifier {

    /// <summary>
    /// Starting with an empty delegate lets enemyKilled raise the event even with no subscribers.
    /// </summary>
    public static event EventHandler onEnemyKilled = delegate { };

    public static void enemyKilled()
    {
        onEnemyKilled(null, new EventArgs());
    }

}
