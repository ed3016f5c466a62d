/*
 * Drives the Storm God boss as a timed state machine. It spawns snakes, then casts thunder strikes
 * every 4 s, and teleports to an adjacent quadrant whenever its health falls below the next fifth
 * of its starting value. StormGodQuadrants supplies the current and adjacent positions. During a
 * teleport, Update is held by a huge cooldown until the Teleport coroutine zeroes it on arrival.
 * The phase starts at SPAWN_SNAKES, the enum's default, and the cooldown starts at 0, so snakes
 * spawn on the first frame.
 */
using UnityEngine;
using System.Collections;

public class StormGodLogic : MonoBehaviour
{
    enum BossPhase
    {
        SPAWN_SNAKES,
        THUNDERS,
        TELEPORT
    };

    private BossPhase currentPhase;
    private StormGodQuadrants quadrants;
    private float coolDown;
    private float timeElapsed;

    private float initialHP;
    private float nextTargetHP;
    /// <summary>
    /// One fifth of the starting health. With 1000 HP the step is 200 and the first teleport
    /// threshold is 800.
    /// </summary>
    private float HPStep;
    private BaseStatsManager bsm;

    public GameObject snakePrefab;
    public GameObject thunderPrefab;

    public int snakesToSpawn = 3;
    public float teleportTime = 4f;
    public float teleportSnakeSpawnDelay = 1;

	void Start ()
    {
        quadrants = FindObjectOfType<StormGodQuadrants>();
        quadrants.currentQuadrant = quadrants.quadrant1;
        GetComponent<Rigidbody2D>().isKinematic = true;
        bsm = GetComponent<BaseStatsManager>();
        initialHP = bsm.stats.Health;
        HPStep = initialHP / 5;
        nextTargetHP = initialHP - HPStep;
    }

	// Update is called once per frame
	void Update ()
    {
        // The health check only fires in THUNDERS and lowers the threshold one step per trigger.
        // If a hit drops health from 1000 to 550, it teleports at the 800 threshold, and after
        // returning to THUNDERS it teleports again because 550 is below 600.
        if (bsm.stats.Health < nextTargetHP && currentPhase == BossPhase.THUNDERS)
        {
            nextTargetHP -= HPStep;
            currentPhase = BossPhase.TELEPORT;
            coolDown = 0;
            return;
        }
        timeElapsed += Time.deltaTime;
        // The timer keeps counting across phases and is reset whenever an action runs, so each
        // action waits coolDown seconds after the previous one.
        if (timeElapsed < coolDown)
            return;

        switch (currentPhase)
        {
            case BossPhase.SPAWN_SNAKES:
                {
                    coolDown = 4;
                    timeElapsed = 0;
                    spawnSnakes();
                    currentPhase = BossPhase.THUNDERS;
                    break;
                }
            case BossPhase.THUNDERS:
                {
                    coolDown = 4;
                    timeElapsed = 0;
                    castThunders();
                    break;
                }
            case BossPhase.TELEPORT:
                {
                    // The huge cooldown keeps Update from acting during the move; the Teleport
                    // coroutine sets coolDown back to 0 when it arrives.
                    coolDown = 10000;
                    timeElapsed = 0;
                    teleport();
                    currentPhase = BossPhase.SPAWN_SNAKES;
                    break;
                }
            default: break;
        }
    }

    void spawnSnakes()
    {
        for (int i = 0; i < snakesToSpawn; i++)
        {
            GameObject newSnake = (Instantiate(snakePrefab, transform.position, Quaternion.identity) as GameObject);
            newSnake.transform.parent = transform;

        }
    }

    void castThunders()
    {
        StartCoroutine(CastThunder());
    }

    IEnumerator CastThunder()
    {
        // Thunder strikes the current quadrant first, then 0.3 s later the first adjacent
        // quadrant, then 0.1 s after that the second.
        GameObject newThunder = (Instantiate(thunderPrefab, quadrants.currentQuadrant.transform.position, Quaternion.identity) as GameObject);
		newThunder.transform.parent = transform;
        yield return new WaitForSeconds(0.3f);
        // The adjacent quadrants are read after the first wait, so they depend on the current
        // quadrant at that moment.
        GameObject[] targetQuadrants = quadrants.getAdjacentQuadrants();
        newThunder = (Instantiate(thunderPrefab, targetQuadrants[0].transform.position, Quaternion.identity) as GameObject);
		newThunder.transform.parent = transform;

        yield return new WaitForSeconds(0.1f);
        newThunder = (Instantiate(thunderPrefab, targetQuadrants[1].transform.position, Quaternion.identity) as GameObject);
		newThunder.transform.parent = transform;

    }

    void teleport()
    {
        StopCoroutine("Teleport");
        StartCoroutine(Teleport());
    }

    IEnumerator Teleport()
    {
        // Random.Range on ints returns 0 to 99, so each adjacent quadrant is picked about half the
        // time.
        int quadrantIndex = Random.Range(0, 100) >= 50 ? 1 : 0;
        var targetQuadrant = quadrants.getAdjacentQuadrants()[quadrantIndex];
        float elapsedTime = 0;
        float snakeSpawnElapsedTime = 0;
        Vector2 initialPos = new Vector2(transform.position.x, transform.position.y);

        // The boss eases along SmoothStep over teleportTime seconds, and a snake spawns each time
        // the spawn timer passes teleportSnakeSpawnDelay. With the defaults of 4 s and 1 s, that
        // is roughly one snake per second of travel.
        while (elapsedTime / teleportTime < 1)
        {
            elapsedTime += Time.deltaTime;
            snakeSpawnElapsedTime += Time.deltaTime;
            transform.position = new Vector3(Mathf.SmoothStep(initialPos.x, targetQuadrant.transform.position.x, elapsedTime / teleportTime),
            Mathf.SmoothStep(initialPos.y, targetQuadrant.transform.position.y, elapsedTime / teleportTime),
            transform.position.z);

            if (snakeSpawnElapsedTime > teleportSnakeSpawnDelay)
            {
                snakeSpawnElapsedTime = 0;
                GameObject newSnake = (Instantiate(snakePrefab, transform.position, Quaternion.identity) as GameObject);
                newSnake.transform.parent = transform;
            }
            yield return null;
        }
        // The boss snaps exactly onto the target because the last frame's interpolation may stop
        // short of it.
        transform.position = targetQuadrant.transform.position;
        quadrants.currentQuadrant = targetQuadrant;
        // Clears the cooldown so the next Update runs SPAWN_SNAKES straight away.
        coolDown = 0;
        
    }
}
