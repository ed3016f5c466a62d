/*
 * Holds one static registry that enemy AIs add themselves to and remove themselves from. The first
 * instance to wake becomes the registry. AddEnemy and AllEnemies use that instance without
 * checking it, while RemoveEnemy tolerates its absence.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnemyAIManager : MonoBehaviour {
    private List<BasicEnemyAI> allEnemies = new List<BasicEnemyAI>();
    private static EnemyAIManager instance = null;

    public static void AddEnemy(BasicEnemyAI enemy) {
        instance.allEnemies.Add(enemy);
    }

    public static void RemoveEnemy(BasicEnemyAI enemy) {
        if (instance != null) {
            instance.allEnemies.Remove(enemy);
        }
    }

    public static List<BasicEnemyAI> AllEnemies { get { return instance.allEnemies; } }

    // Use this for initialization
    void Awake () {
        if (instance == null) {
            instance = this;
        }
	}

    void OnDestroy () {
        if (instance == this) {
            instance = null;
        }
    }
	
	// Update is called once per frame
	void Update () {
	
	}
}
