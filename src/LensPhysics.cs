/*
 * Gives the outward surface normal at a hit point, an inside test and a refraction index for a
 * lens whose outline is an EdgeCollider2D. When isControlled, it keeps one outward normal per
 * collider vertex, blending the normals of the two adjoining segments and turning them away from
 * the LensShape physics center. These normals are rebuilt when the point count changes or
 * OnLensShapeChanged is called. GetNormalAtPoint finds the collider segment nearest a world-space
 * point and either blends that segment's two vertex normals or returns the flat segment normal.
 * The outline is treated as closed, with the last point joined back to the first.
 */
using UnityEngine;

[RequireComponent(typeof(EdgeCollider2D))]
public class LensPhysics : MonoBehaviour
{
    [Header("Lens Physics Settings")]
    private float refractionIndex = 1.5f;
    [SerializeField] private bool useSmoothNormals = true;
    /// <summary>
    /// Lerp weight between the incoming and outgoing segment normals: 0 keeps the incoming one, 1
    /// the outgoing, 0.5 their bisector.
    /// </summary>
    [SerializeField] private float normalSmoothing = 0.5f;
    /// <summary>
    /// When false, Start builds no normals and Update does nothing, so GetNormalAtPoint uses
    /// segment normals unless OnLensShapeChanged has built them.
    /// </summary>
    [SerializeField] private bool isControlled = true;
    
    private EdgeCollider2D edgeCollider;
    private LensShape lensShape;
    private Vector2[] smoothedNormals;
    public EdgeCollider2D LensCollider=> edgeCollider;
    /// <summary>
    /// Snapshot taken at the last rebuild; Update compares only its length with the live collider.
    /// </summary>
    private Vector2[] edgeColliderPoints;

    
    private void Start()
    {
        edgeCollider = GetComponent<EdgeCollider2D>();
        lensShape = GetComponent<LensShape>();
        
        if (isControlled) 
        {
            // Returning here also skips the config read and the event subscription below.
            if (edgeCollider == null || lensShape == null)
            {
                Debug.LogError("EdgeCollider2D or LensShape not found on Lens!");
                return;
            }
            UpdateSmoothedNormals();
        }

        UpdateConfig();
        SubscribeDependencies();
    }

    private void SubscribeDependencies()
    {
        EventBus.OnProgressSelected += UpdateConfig;
    }

    private void UnsubscribeDependencies() 
    {
        EventBus.OnProgressSelected -= UpdateConfig;
    }
    
    private void Update()
    {
        if (!isControlled) return;
        // Update normals when collider points change
        if (edgeCollider.points.Length != edgeColliderPoints?.Length)
        {
            UpdateSmoothedNormals();
        }
    }

    private void UpdateConfig()
    {
        SetRefractionIndex(GameManager.Instance.config.lensRefractionIndex);
    }
    
    /// <summary>
    /// Fewer than three points give an empty array, which makes GetNormalAtPoint use segment
    /// normals. The perpendicular (-y, x) turns a direction 90 degrees counterclockwise: the step
    /// from (0,1) to (1,0) has direction (0.707,-0.707) and normal (0.707,0.707). The flip test
    /// below then points each normal away from the physics center.
    /// </summary>
    private void UpdateSmoothedNormals()
    {
        edgeColliderPoints = edgeCollider.points;
        if (edgeColliderPoints.Length < 3)
        {
            smoothedNormals = new Vector2[0];
            return;
        }

        smoothedNormals = new Vector2[edgeColliderPoints.Length];
        
        // Calculate normals for each point with smoothing
        Vector2 physicsCenter = lensShape != null ? lensShape.GetPhysicsCenter() : Vector2.zero;
        
        for (int i = 0; i < edgeColliderPoints.Length; i++)
        {
            Vector2 prevPoint = edgeColliderPoints[(i - 1 + edgeColliderPoints.Length) % edgeColliderPoints.Length];
            Vector2 currentPoint = edgeColliderPoints[i];
            Vector2 nextPoint = edgeColliderPoints[(i + 1) % edgeColliderPoints.Length];

            // Calculate normals for segments before and after this point
            Vector2 dirToCurrent = (currentPoint - prevPoint).normalized;
            Vector2 normalBefore = new Vector2(-dirToCurrent.y, dirToCurrent.x).normalized;

            Vector2 dirFromCurrent = (nextPoint - currentPoint).normalized;
            Vector2 normalAfter = new Vector2(-dirFromCurrent.y, dirFromCurrent.x).normalized;

            // Interpolate between normals for smoothing
            smoothedNormals[i] = Vector2.Lerp(normalBefore, normalAfter, normalSmoothing).normalized;

            // Ensure normals point away from the center
            Vector2 vectorToCenter = (currentPoint - physicsCenter).normalized;
            if (Vector2.Dot(smoothedNormals[i], vectorToCenter) < 0)
            {
                smoothedNormals[i] = -smoothedNormals[i];
            }
        }
    }

    /// <summary>
    /// Get the normal at a specific hit point
    /// </summary>
    public Vector2 GetNormalAtPoint(Vector2 hitPoint)
    {
        if (edgeCollider == null || edgeCollider.points.Length < 2)
            return Vector2.up;

        if (useSmoothNormals && smoothedNormals != null && smoothedNormals.Length > 0)
        {
            return GetSmoothNormalAtPoint(hitPoint);
        }
        else
        {
            return GetSegmentNormalAtPoint(hitPoint);
        }
    }

    /// <summary>
    /// Every segment, including the closing one from the last point to the first, is tested; on a
    /// tie the earlier segment is kept because the comparison is strict. The returned t gives the
    /// position along that segment.
    /// </summary>
    private Vector2 GetSmoothNormalAtPoint(Vector2 hitPoint)
    {
        Vector2[] points = edgeCollider.points;
        
        // Find the closest segment
        float closestDistance = float.MaxValue;
        int closestSegmentIndex = -1;
        float closestT = 0f;

        for (int i = 0; i < points.Length; i++)
        {
            Vector2 p1 = transform.TransformPoint(points[i]);
            Vector2 p2 = transform.TransformPoint(points[(i + 1) % points.Length]);

            Vector2 closestPoint = GetClosestPointOnSegment(p1, p2, hitPoint, out float t);
            float distance = Vector2.Distance(hitPoint, closestPoint);

            if (distance < closestDistance)
            {
                closestDistance = distance;
                closestSegmentIndex = i;
                closestT = t;
            }
        }

        if (closestSegmentIndex == -1) return Vector2.up;

        // The normals array is only rebuilt in Update when the point count changes, so it can be
        // behind the collider; it is then rebuilt here before it is indexed.
        if (points.Length != smoothedNormals.Length)
        {
            UpdateSmoothedNormals();
        }
        // Interpolate between the two vertices' normals
        Vector2 normal1 = transform.TransformDirection(smoothedNormals[closestSegmentIndex]);
        Vector2 normal2 = transform.TransformDirection(smoothedNormals[(closestSegmentIndex + 1) % points.Length]);
        
        // Use smoothstep for more natural interpolation
        float smoothT = SmoothStep(closestT);
        
        return Vector2.Lerp(normal1, normal2, smoothT).normalized;
    }

    /// <summary>
    /// Unlike the smooth path, the orientation here comes from the direction from the transform's
    /// world position to the hit point, not from the physics center.
    /// </summary>
    private Vector2 GetSegmentNormalAtPoint(Vector2 hitPoint)
    {
        // Normal per segment
        Vector2[] points = edgeCollider.points;
        
        float closestDistance = float.MaxValue;
        Vector2 bestNormal = Vector2.up;

        for (int i = 0; i < points.Length; i++)
        {
            Vector2 p1 = transform.TransformPoint(points[i]);
            Vector2 p2 = transform.TransformPoint(points[(i + 1) % points.Length]);

            Vector2 closestPoint = GetClosestPointOnSegment(p1, p2, hitPoint);
            float distance = Vector2.Distance(hitPoint, closestPoint);

            if (distance < closestDistance)
            {
                closestDistance = distance;
                
                Vector2 edgeDir = (p2 - p1).normalized;
                bestNormal = new Vector2(-edgeDir.y, edgeDir.x).normalized;
                
                Vector2 toHitPoint = (hitPoint - (Vector2)transform.position).normalized;
                if (Vector2.Dot(bestNormal, toHitPoint) < 0)
                {
                    bestNormal = -bestNormal;
                }
            }
        }

        return bestNormal;
    }

    private Vector2 GetClosestPointOnSegment(Vector2 a, Vector2 b, Vector2 point)
    {
        return GetClosestPointOnSegment(a, b, point, out float _);
    }

    /// <summary>
    /// Projects the point onto the line through a and b and clamps t to the segment. For a (0,0), b
    /// (2,0) and point (3,1), t is 6/4 = 1.5, clamped to 1, which gives (2,0).
    /// </summary>
    private Vector2 GetClosestPointOnSegment(Vector2 a, Vector2 b, Vector2 point, out float t)
    {
        Vector2 ab = b - a;
        t = Vector2.Dot(point - a, ab) / ab.sqrMagnitude;
        t = Mathf.Clamp01(t);
        return a + t * ab;
    }

    // Smoothstep interpolation for more natural transitions
    private float SmoothStep(float t)
    {
        return t * t * (3f - 2f * t);
    }

    /// <summary>
    /// Counts upward crossings with the point to the left and downward crossings with it to the
    /// right, in the collider's local space. Any nonzero total counts as inside, so regions where
    /// the outline overlaps itself also count.
    /// </summary>
    public bool IsPointInsideLens(Vector2 worldPoint)
    {
        if (edgeCollider == null)
            return false;

        Vector2 localPoint = transform.InverseTransformPoint(worldPoint);
        
        int windingNumber = 0;
        Vector2[] points = edgeCollider.points;
        
        for (int i = 0; i < points.Length; i++)
        {
            Vector2 p1 = points[i];
            Vector2 p2 = points[(i + 1) % points.Length];
            
            if (p1.y <= localPoint.y)
            {
                if (p2.y > localPoint.y && IsLeft(p1, p2, localPoint) > 0)
                    windingNumber++;
            }
            else
            {
                if (p2.y <= localPoint.y && IsLeft(p1, p2, localPoint) < 0)
                    windingNumber--;
            }
        }
        
        return windingNumber != 0;
    }

    /// <summary>
    /// Cross product of a→b with a→point: positive when the point lies to the left, zero on the
    /// line. For a (0,0), b (1,0) and point (0,1), it gives 1.
    /// </summary>
    private float IsLeft(Vector2 a, Vector2 b, Vector2 point)
    {
        return (b.x - a.x) * (point.y - a.y) - (point.x - a.x) * (b.y - a.y);
    }

    public float GetRefractionIndex()
    {
        return refractionIndex;
    }

    /// <summary>
    /// For example, 0.5 becomes 1 and 4 becomes 3.
    /// </summary>
    public void SetRefractionIndex(float newIndex)
    {
        refractionIndex = Mathf.Clamp(newIndex, 1f, 3f);
    }

    // Call this when lens shape changes
    public void OnLensShapeChanged()
    {
        UpdateSmoothedNormals();
    }

    private void OnDestroy()
    {
        UnsubscribeDependencies();
    }
}
