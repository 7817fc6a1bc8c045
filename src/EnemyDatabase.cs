/*
 * A ScriptableObject asset listing enemy entries; its getters filter the list by team and, for
 * King of the Hill and Conquest, by the matching allow flag, dropping entries without a prefab,
 * while getPrefab looks an entry up by id.
 */
using System;
using System.Linq;
using UnityEngine;

public class EnemyDatabase : ScriptableObject {
    
    public EnemyDatabaseEnemy[] enemies;

    public EnemyDatabaseEnemy[] getRedUnits() {
        // Each getter builds a new array on every call; an entry with a null prefab is left out
        // even when all its flags allow it.
        return enemies.Where(n => n.type == Unit.UnitType.Red && n.prefab != null).ToArray();
    }
    public EnemyDatabaseEnemy[] getBlueUnits() {
        return enemies.Where(n => n.type == Unit.UnitType.Blue && n.prefab != null).ToArray();
    }
    public EnemyDatabaseEnemy[] getKingOfTheHillRedUnits() {
        // Keeps only entries flagged for King of the Hill.
        return enemies.Where(n => n.type == Unit.UnitType.Red && n.prefab != null && n.allowInKingOfTheHill).ToArray();
    }
    public EnemyDatabaseEnemy[] getKingOfTheHillBlueUnits() {
        return enemies.Where(n => n.type == Unit.UnitType.Blue && n.prefab != null && n.allowInKingOfTheHill).ToArray();
    }
    public EnemyDatabaseEnemy[] getConquestRedUnits() {
        return enemies.Where(n => n.type == Unit.UnitType.Red && n.prefab != null && n.allowInConquest).ToArray();
    }
    public EnemyDatabaseEnemy[] getConquestBlueUnits() {
        return enemies.Where(n => n.type == Unit.UnitType.Blue && n.prefab != null && n.allowInConquest).ToArray();
    }

    public GameObject getPrefab(int id) {
        // With duplicate ids the first matching entry wins; an unknown id returns null instead of
        // throwing.
        EnemyDatabaseEnemy enemy = enemies.FirstOrDefault(n => n.id == id);

        return enemy != null ? enemy.prefab : null;
    }

    [Serializable]
    public class EnemyDatabaseEnemy {
        public GameObject prefab;
        public Sprite icon;
        public int id;
        public string description;

        public Unit.UnitType type;
        /// <summary>
        /// allowInBeta defaults to false while the other allow flags and placeForwardDirection
        /// default to true.
        /// </summary>
        public bool allowInBeta;
        public bool allowInArena = true;
        public bool allowInConquest = true;
        public bool allowInKingOfTheHill = true;
        public bool allowInMultiplayer = true;
        public bool placeForwardDirection = true;
    }
}
