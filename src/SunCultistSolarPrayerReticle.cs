/*
 * Reticle for a timed barrage: DoVolley schedules fireballsPerBarrage fireballs 0.2 s apart and
 * disables the reticle after the last one. Each fireball copies the reticle's damage info and
 * self-buff settings.
 */
using UnityEngine;
using UnityEngine.Networking;

public class SunCultistSolarPrayerReticle : ControllableProjectileLogic
{
    public int fireballsPerBarrage = 1;

    public BaseMovementManager SelfBuffTarget { get; set; }
    public BuffData SelfBuff { get; set; }

    public override void DoVolley()
    {
        float delay = 0F;
        for (int i = 0; i < fireballsPerBarrage; i++)
        {
            Invoke("SpawnFireball", delay);
            // For 3 fireballs, spawns run at 0, 0.2 and 0.4 s, and Deactivate runs at 0.6 s.
            delay += 0.2F;
        }
        Invoke("Deactivate", delay);
    }

    private void SpawnFireball()
    {
        GameObject fireball = (GameObject)GameObject.Instantiate(prefabToSpawn, transform.position, Quaternion.identity);
        SunCultistSolarPrayerFireball fireballLogic = fireball.GetComponent<SunCultistSolarPrayerFireball>();
        fireballLogic.dInfo = dInfo;
        fireballLogic.SelfBuffTarget = SelfBuffTarget;
        fireballLogic.SelfBuff = SelfBuff;
        fireballLogic.ShootProjectile(Vector2.zero, dInfo, buffDataList);
        FlareIndicator();
    }

    private void Deactivate()
    {
        gameObject.SetActive(false);
    }
}
