using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Manages multiple light rays originating from a source, creating a spray pattern with configurable
/// ray count and spread angle. Handles ray pooling and lifecycle management.
/// </summary>
public class LightSource : MonoBehaviour
{
    [Header("Light Source Settings")]
    private int rayCount = 20;
    private float spreadAngle = 30f;
    [SerializeField] private GameObject lightRayPrefab;

    [SerializeField] private float updateInterval = 0.1f;

    private List<LightRay> activeRays = new List<LightRay>();
    private LightRayPool rayPool;

    /// <summary>
    /// Called on game start. Initializes the light ray system and begins periodic updates.
    /// </summary>
    void Start()
    {
        UpdateConfig();
        // When this object has no pool, one is created that has neither a parent nor a poolSize
        // set, so it fills to its default of 100.
        if (!TryGetComponent<LightRayPool>(out rayPool))
        {
            GameObject poolObj = new GameObject("LightRayPool");
            rayPool = poolObj.AddComponent<LightRayPool>();
            rayPool.lightRayPrefab = lightRayPrefab;
        }

        // Every interval, all rays are recycled and traced again, so moving lenses are picked up
        // at that rate and not every frame.
        InvokeRepeating("UpdateLightRays", 0f, updateInterval);
        lightRayPrefab.GetComponent<LineRenderer>();

        SubscribeDependencies();
    }

    private void SubscribeDependencies()
    {
        EventBus.OnProgressSelected += UpdateConfig;
        // UpdateConfig is subscribed first, so a rebuild after the event uses the new count and
        // spread.
        EventBus.OnProgressSelected += UpdateLightRays;
    }

    private void UnsubscribeDependencies()
    {
        EventBus.OnProgressSelected -= UpdateConfig;
        EventBus.OnProgressSelected -= UpdateLightRays;
    }

    private void UpdateConfig()
    {
        var cfg = GameManager.Instance.config;
        rayCount = cfg.rayCount;
        spreadAngle = cfg.raySpreadAngle;
    }

    /// <summary>
    /// Updates all light rays by clearing existing rays and creating new ones with updated parameters.
    /// </summary>
    private void UpdateLightRays()
    {
        foreach (LightRay ray in activeRays)
        {
            if (ray != null && ray.gameObject != null)
            {
                // The ray is deactivated before it is returned, so the same ray is never shown
                // twice.
                ray.gameObject.SetActive(false);
                if (rayPool != null)
                {
                    rayPool.ReturnLightRay(ray.gameObject);
                }
                else
                {
                    Destroy(ray.gameObject);
                }
            }
        }
        activeRays.Clear();

        // A rayCount of zero or below leaves the source with no rays.
        for (int i = 0; i < rayCount; i++)
        {
            CreateRay(i);
        }
    }

    /// <summary>
    /// Creates a single light ray with direction based on ray index and spread angle.
    /// </summary>
    /// <param name="rayIndex">Index of the ray in the spray pattern.</param>
    private void CreateRay(int rayIndex)
    {
        GameObject rayObj;
        if (rayPool != null)
        {
            rayObj = rayPool.GetLightRay();
        }
        else
        {
            rayObj = Instantiate(lightRayPrefab);
        }

        Vector2 rayDirection = CalculateRayDirection(rayIndex);

        LightRay lightRay = rayObj.GetComponent<LightRay>();
        if (lightRay != null)
        {
            lightRay.Initialize(transform.position, rayDirection);
            activeRays.Add(lightRay);
        }
        else
        {
            Debug.LogError("LightRay component not found on prefab!");
        }
    }

    /// <summary>
    /// Calculates the direction vector for a ray based on its index in the spray pattern.
    /// </summary>
    /// <param name="rayIndex">Index of the ray (0 to rayCount-1).</param>
    /// <returns>Normalized direction vector for the ray.</returns>
    private Vector2 CalculateRayDirection(int rayIndex)
    {
        if (rayCount == 1)
        {
            return transform.right;
        }

        // Rays are spread evenly edge to edge: 20 rays over 30 degrees gives steps of about 1.58
        // degrees, from -15 to +15.
        float angleStep = spreadAngle / (rayCount - 1);

        float rayAngle = -spreadAngle / 2f + angleStep * rayIndex;

        Vector2 forward = transform.right;
        // The angle is measured from the source's local right axis, so rotating the source turns
        // the whole spray.
        return Quaternion.Euler(0, 0, rayAngle) * forward;
    }
    void OnDestroy()
    {
        UnsubscribeDependencies();
    }
}
