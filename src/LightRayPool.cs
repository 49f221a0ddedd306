using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Manages a pool of reusable light ray objects to optimize performance by avoiding constant instantiation and destruction.
/// Handles creation, retrieval, and reuse of light ray prefabs.
/// </summary>
public class LightRayPool : MonoBehaviour
{
    public GameObject lightRayPrefab;
    /// <summary>
    /// The pool is filled in Start; when it runs dry GetLightRay makes extra rays and never limits
    /// their number.
    /// </summary>
    public int poolSize = 100;

    private Queue<GameObject> availableRays = new Queue<GameObject>();
    private Transform lightRaysParent;
    private string lightRaysParentName = "LightRays";

    /// <summary>
    /// Initializes the pool system on game start.
    /// </summary>
    void Start()
    {
        InitializeLightRaysParent();
        InitializePool();
    }

    /// <summary>
    /// Creates initial pool of light rays with the specified pool size.
    /// </summary>
    void InitializePool()
    {
        for (int i = 0; i < poolSize; i++)
        {
            GameObject ray = Instantiate(lightRayPrefab, lightRaysParent);
            ray.SetActive(false);
            availableRays.Enqueue(ray);
        }
    }

    /// <summary>
    /// Finds or creates a parent object to organize all light ray instances in the hierarchy.
    /// </summary>
    void InitializeLightRaysParent()
    {
        // Several pools share one hierarchy parent, found by its name.
        GameObject parentObj = GameObject.Find(lightRaysParentName);
        if (parentObj == null)
        {
            parentObj = new GameObject(lightRaysParentName);
        }
        lightRaysParent = parentObj.transform;
    }

    /// <summary>
    /// Retrieves an available light ray from the pool or creates a new one if pool is empty.
    /// </summary>
    /// <returns>A GameObject configured as a light ray.</returns>
    public GameObject GetLightRay()
    {
        if (availableRays.Count > 0)
        {
            GameObject ray = availableRays.Dequeue();
            ray.SetActive(true);
            return ray;
        }
        else
        {
            // Rays created here join the queue only when they are returned.
            return Instantiate(lightRayPrefab, lightRaysParent);
        }
    }

    /// <summary>
    /// Returns a light ray back to the pool for future reuse instead of destroying it.
    /// </summary>
    /// <param name="ray">The light ray GameObject to return to the pool.</param>
    public void ReturnLightRay(GameObject ray)
    {
        // Nothing stops the same ray being returned twice, which would queue it twice.
        ray.SetActive(false);
        availableRays.Enqueue(ray);
    }
}
