/*
 * Allocates one position per unit and, for Rectangle, picks a column count from the amount: 2 up
 * to 4 units, 3 up to 8, otherwise 4; e.g. 6 units give 3.
 */
using UnityEngine;


public static class UnitFormations {
    public static Vector2[] getFormation(Vector2 origin, CustomBattleEditor.PlacementShape shape, int amount, float distance, GameObject preview) {
        Vector2[] formation = new Vector2[amount];

        if(shape == CustomBattleEditor.PlacementShape.Rectangle) {
            int xSquare = 2;
            if(amount > 4) {
                xSquare = 3;
            }
            if(amount > 8) {
                xSquare = 4;
            }

            int x = 0;
            int y = 0;

            for (int i = 0; i < amount; i++) {
            }
        }

        return formation;
    }
}
