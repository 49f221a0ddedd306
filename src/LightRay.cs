using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Represents a light ray system that simulates light propagation including reflection, 
/// refraction through lenses, and interaction with enemies and obstacles.
/// </summary>
[RequireComponent(typeof(LineRenderer))]
public class LightRay : MonoBehaviour
{
    [Header("Light Settings")]
    private float intensity = 1f;
    [SerializeField] private int maxBounces = 10;
    [SerializeField] private float step = 0.01f;

    [Header("Visual Settings")]
    [SerializeField] private float rayStartOffset = 0.1f;
    [SerializeField] private float lightWidth = 0.04f;
    private Color lightColor = Color.yellow;

    [SerializeField] private LayerMask enemyLayer;
    [SerializeField] private LayerMask lensLayer;
    [SerializeField] private LayerMask obstacleLayer;

    private LineRenderer lineRenderer;
    private Vector2 currentDirection;
    /// <summary>
    /// Tracks whether the ray is inside a lens, which decides whether it is entering or leaving at
    /// the next lens hit. Initialize resets it on each reuse.
    /// </summary>
    private bool isInsideLens = false;
    private LensPhysics currentLens;

    /// <summary>
    /// Called on instantiation. Initializes the LineRenderer component and light color, and subscribes to progress updates.
    /// </summary>
    void Awake()
    {
        lineRenderer = GetComponent<LineRenderer>();
        if (lineRenderer == null)
        {
            Debug.LogError("LineRenderer not found on LightRay!");
        }

        lightColor = ColorPaletteManager.Instance.CurrentPalette.lightRayColor;

        // Matched by the unsubscribe in OnDestroy so destroyed rays do not receive the event.
        EventBus.OnProgressSelected += UpdateConfig;
    }

    /// <summary>
    /// Initializes the light ray with start position and direction.
    /// </summary>
    /// <param name="startPos">Starting position of the light ray.</param>
    /// <param name="direction">Initial direction of the light ray.</param>
    public void Initialize(Vector2 startPos, Vector2 direction)
    {
        transform.position = startPos;
        currentDirection = direction.normalized;
        isInsideLens = false;
        currentLens = null;

        if (lineRenderer != null)
        {
            UpdateLineRendererColors();
            lineRenderer.startWidth = lightWidth;
            lineRenderer.endWidth = lightWidth;
        }
        // Runs before the path is traced so any exposure dealt uses the configured intensity.
        UpdateConfig();
        CalculateLightPath();
    }
    private void UpdateConfig()
    {
        var cfg = GameManager.Instance.config;
        intensity = cfg.rayIntensity;
    }

    /// <summary>
    /// Calculates the complete path of the light ray including reflections, refractions, and interactions.
    /// </summary>
    private void CalculateLightPath()
    {
        List<Vector3> points = new List<Vector3>();

        // Starts a little ahead of the source so the first raycast does not hit a collider at the
        // origin.
        Vector2 currentPos = transform.position + (Vector3)(currentDirection * rayStartOffset);
        Vector2 currentDir = currentDirection;

        points.Add(currentPos);

        for (int i = 0; i < maxBounces; i++)
        {
            // This holds the same value on every pass.
            LayerMask combinedMask = enemyLayer | lensLayer | obstacleLayer;

            RaycastHit2D hit = Physics2D.Raycast(currentPos, currentDir, Mathf.Infinity, combinedMask);

            if (hit.collider == null)
            {
                // A ray that hits nothing is drawn 100 units out.
                points.Add(currentPos + currentDir * 100f);
                break;
            }

            points.Add(hit.point);

            // Tags, not layers, decide how a hit is handled, and any other tagged layer reflects.
            if (hit.collider.CompareTag("Lens"))
            {
                if (!HandleLensInteraction(ref currentPos, ref currentDir, hit))
                    break;
                continue;
            }

            if (hit.collider.CompareTag("Enemy"))
            {
                EnemyDamagedBase damageHandler = hit.collider.GetComponent<EnemyDamagedBase>();
                if (damageHandler != null)
                {
                    float currentIntensity = GetCurrentIntensity();
                    damageHandler.AddLightExposure(currentIntensity);
                    // An enemy absorbs the ray and takes exposure, so the path stops there.
                    break;
                }
                else
                {
                    break;
                }
            }

            if (hit.collider.CompareTag("Obstacle"))
            {
                break;
            }

            if (!HandleReflection(ref currentPos, ref currentDir, hit))
                break;
        }

        VisualizePath(points.ToArray());
    }

    /// <summary>
    /// Handles interaction with lens objects including refraction calculations.
    /// </summary>
    /// <param name="currentPos">Reference to current position.</param>
    /// <param name="currentDir">Reference to current direction.</param>
    /// <param name="hit">Raycast hit information.</param>
    /// <returns>True if ray continues, false if ray should stop.</returns>
    private bool HandleLensInteraction(ref Vector2 currentPos, ref Vector2 currentDir, RaycastHit2D hit)
    {
        LensPhysics lens = hit.collider.GetComponent<LensPhysics>();
        if (lens == null) return false;

        // The lens supplies the normal, not hit.normal, so curved surfaces bend the ray correctly.
        Vector2 normal = lens.GetNormalAtPoint(hit.point);

        if (!isInsideLens)
        {
            float n1 = 1.0f;
            float n2 = lens.GetRefractionIndex();

            Vector2 refracted = Refract(currentDir, normal, n1, n2);

            if (refracted != Vector2.zero)
            {
                currentDir = refracted;
                isInsideLens = true;
                currentLens = lens;
                // Moving a small step past the hit stops the next raycast from hitting the same
                // surface again.
                currentPos = hit.point + currentDir * step;
                return true;
            }
            else
            {
                return HandleReflection(ref currentPos, ref currentDir, hit, true);
            }
        }
        else
        {
            float n1 = lens.GetRefractionIndex();
            float n2 = 1.0f;

            // Leaving the lens, the normal is flipped so it faces against the direction of travel,
            // as Refract expects.
            Vector2 exitNormal = -normal;
            Vector2 refracted = Refract(currentDir, exitNormal, n1, n2);

            if (refracted != Vector2.zero)
            {
                currentDir = refracted;
                isInsideLens = false;
                currentLens = null;
                currentPos = hit.point + currentDir * step;
                return true;
            }
            else
            {
                // On total internal reflection the ray stays inside the lens, so isInsideLens
                // stays true.
                return HandleReflection(ref currentPos, ref currentDir, hit, true);
            }
        }
    }

    /// <summary>
    /// Handles light reflection off surfaces.
    /// </summary>
    /// <param name="currentPos">Reference to current position.</param>
    /// <param name="currentDir">Reference to current direction.</param>
    /// <param name="hit">Raycast hit information.</param>
    /// <param name="isInternalReflection">Whether this is internal reflection within a lens.</param>
    /// <returns>Boolean indicating if reflection succeeded.</returns>
    private bool HandleReflection(ref Vector2 currentPos, ref Vector2 currentDir, RaycastHit2D hit, bool isInternalReflection = false)
    {
        Vector2 normal = hit.normal;

        currentDir = Vector2.Reflect(currentDir, normal);
        currentPos = hit.point + currentDir * step;
        return true;
    }

    /// <summary>
    /// Calculates the refracted direction of light using Snell's law.
    /// </summary>
    /// <param name="incident">Incident direction vector.</param>
    /// <param name="normal">Surface normal vector.</param>
    /// <param name="n1">Refractive index of the first medium.</param>
    /// <param name="n2">Refractive index of the second medium.</param>
    /// <returns>Refracted direction vector or Vector2.zero if total internal reflection occurs.</returns>
    private Vector2 Refract(Vector2 incident, Vector2 normal, float n1, float n2)
    {
        incident = incident.normalized;
        normal = normal.normalized;

        float eta = n1 / n2;
        // Positive when the incident ray points against the normal.
        float cosI = -Vector2.Dot(normal, incident);
        // k is sin² of the refracted angle. For example, going from glass 1.5 to air at sinI = 0.8
        // gives k = 2.25 * 0.64 = 1.44 > 1, so there is no refracted ray.
        float k = eta * eta * (1.0f - cosI * cosI);

        if (k > 1.0f)
            return Vector2.zero;

        float sqrtK = Mathf.Sqrt(1.0f - k);
        // This is the vector form of Snell's law, and it gives a unit direction when both inputs
        // are normalized.
        return eta * incident + (eta * cosI - sqrtK) * normal;
    }

    /// <summary>
    /// Updates the color of the LineRenderer with current lightColor.
    /// </summary>
    private void UpdateLineRendererColors()
    {
        if (lineRenderer != null)
        {
            lineRenderer.startColor = lightColor;
            lineRenderer.endColor = lightColor;
        }
    }

    /// <summary>
    /// Visualizes the light path using LineRenderer component.
    /// </summary>
    /// <param name="points">Array of points representing the light path.</param>
    private void VisualizePath(Vector3[] points)
    {
        if (lineRenderer != null)
        {
            lineRenderer.positionCount = points.Length;
            lineRenderer.SetPositions(points);
            UpdateLineRendererColors();
        }
    }

    /// <summary>
    /// Clears the light path visualization and resets ray state.
    /// </summary>
    private void Clear()
    {
        if (lineRenderer != null)
        {
            lineRenderer.positionCount = 0;
        }
        isInsideLens = false;
        currentLens = null;
    }

    /// <summary>
    /// Returns the current intensity value of the light ray.
    /// </summary>
    /// <returns>Current intensity of the light ray.</returns>
    public float GetCurrentIntensity()
    {
        return intensity;
    }
    private void OnDestroy()
    {
        EventBus.OnProgressSelected -= UpdateConfig;
    }
}
