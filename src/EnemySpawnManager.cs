/*
 * Defers enemy spawning while a map is being generated. BeginMapGen opens a queue, and spawners
 * registering through AddSpawner are queued while it exists; otherwise they spawn at once.
 * EndMapGen uses the start and end chunk positions to give each queued spawner a difficulty. It
 * then starts all of them and drops the queue, so BeginMapGen must run before spawners wake and
 * EndMapGen after the chunks are placed.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnemySpawnManager
{
    private static List<EnemyGroupSpawner> delayedSpawners = null;

    public static void BeginMapGen()
    {
        if (delayedSpawners == null)
        {
            delayedSpawners = new List<EnemyGroupSpawner>();
        }

        // Clears the shared flag so a group left flagged does not make the first new group wait.
        EnemyGroupSpawner.isSpawning = false;
    }

    public static float CalculateDifficulty(Vector2 startPosition, Vector2 endPosition, Vector2 spawnerPosition)
    {
        float playerProgressPerformance = 1.0f / (1.0f + Vector2.Distance(startPosition, endPosition));
        float chunkZonePerformance = 1.5f * Vector2.Distance(startPosition, spawnerPosition) - Vector2.Distance(endPosition, spawnerPosition);

        // Noise with spread 0.25 is added before the S curve. With start (0,0) and end (9,0), a
        // spawner at the end gives 0.1 × 13.5 = 1.35, so about 0.79 before noise and 0.99 once
        // stretched. A spawner at the start gives -0.9, so about 0.29 and then 0.15. The stretch
        // maps sigmoid values 0.2 to 0.8 onto 0 to 1 and clamps the rest.
        float returnedDifficulty = Sigmoid(RandomGaussian() / 4.0f + (playerProgressPerformance * chunkZonePerformance));

        // Normalise our difficulties back to 0-1 and adjust it to allow us to fine tune the distribution.
        float normalDifficulty = Mathf.Clamp01((returnedDifficulty - 0.5f) * 1.6666666f + 0.5f);

        // Adjust our difficulty based on player preference.
        if (SettingsManager.GetDifficulty () == Difficulty.EASY)
        {
            // Squaring lowers mid values while keeping 0 and 1: 0.5 becomes 0.25, and the square
            // root on hard gives about 0.71.
            normalDifficulty = Mathf.Pow(normalDifficulty, 2.0f);
        }
        if (SettingsManager.GetDifficulty () == Difficulty.HARD)
        {
            normalDifficulty = Mathf.Pow(normalDifficulty, 0.5f);
        }

        return normalDifficulty;
    }

    public static void EndMapGen(MapGenerator mapGenerator)
    {
        if (delayedSpawners != null)
        {
            Vector2 startPosition = mapGenerator.startChunk.transform.position;
            Vector2 endPosition = mapGenerator.endChunk.transform.position;

            // Every difficulty is assigned before any spawner starts.
            foreach (EnemyGroupSpawner spawner in delayedSpawners)
            {
                if (spawner != null)
                {
                    spawner.Difficulty = CalculateDifficulty(startPosition,
                        endPosition,
                        spawner.transform.position);
                }
            }

            Debug.Log("Starting delayed spawning");

            foreach (EnemyGroupSpawner spawner in delayedSpawners)
            {
                if (spawner != null)
                {
                    spawner.SpawnEnemies();
                }
            }

            // SpawnEnemies only starts coroutines, so this marks that spawning has begun, not that
            // it has finished.
            Debug.Log("Finished delayed spawning");

            // Closes the queue; later spawners now spawn immediately.
            delayedSpawners = null;
        }
    }

    public static void AddSpawner(EnemyGroupSpawner spawner)
    {
        if (delayedSpawners != null)
        {
            Debug.Log("Adding to spawn later: " + spawner.name, spawner);
            delayedSpawners.Add(spawner);
            return;
        }

        Debug.LogWarning("Immediately spawning " + spawner.name, spawner);

        // Difficulty is still -1 here, so the group spawner picks a random difficulty.
        spawner.SpawnEnemies();
    }

    // S curve.
    private static float Sigmoid(float n)
    {
        return 1.0f / (1.0f + Mathf.Exp(-n));
    }

    // Sample from a gaussian distribution.
    private static float RandomGaussian()
    {
        float r = 0.0f;
        // Twelve uniform samples centred on zero sum to mean 0 and variance 1.
        for (int i = 0; i < 12; ++i)
        {
            r += (Random.value - 0.5f);
        }
        return r;
    }
}
