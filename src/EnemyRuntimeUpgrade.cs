/*
 * Raises the lens damage of one spawner's enemies by 1 every 2 seconds, writing into the runtime
 * config of the EnemySpawner on the same GameObject and telling the spawner to apply it. The value
 * saved when the boss starts, or first in Start, is put back when the boss dies.
 */
using UnityEngine;


public class EnemyRuntimeUpgrade : MonoBehaviour
{
    private float timerDam = 2f;

    private RuntimeEnemyData config;
    private float currentTimer = 0f;

    private float storeDamage;

    EnemySpawner spawner;
    private void Start()
    {
        spawner = GetComponent<EnemySpawner>();
        config = spawner.config;
        storeDamage = config.damageToLens;

        EventBus.OnBossDied += ResetConfig;
        EventBus.OnBossStart += StoreConfig;
    }

    private void Update()
    {
        currentTimer += Time.deltaTime;
        if (currentTimer >= timerDam)
        {
            IncreaseDamage();
            currentTimer = 0f;
        }
    }

    private void IncreaseDamage()
    {
        config.damageToLens++;
        spawner.UpdateConfig();
    }

    private void StoreConfig()
    {
        storeDamage = config.damageToLens;
    }

    private void ResetConfig()
    {
        config.damageToLens = storeDamage;
    }

    private void OnDestroy()
    {
        EventBus.OnBossDied -= ResetConfig;
        EventBus.OnBossStart -= StoreConfig;
    }
}
