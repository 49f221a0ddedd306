/*
 * Builds and edits a closed four-point spline (top, right, bottom, left) that forms the lens
 * outline, driven by the mouse every frame. A press can start a whole-lens rotation when the
 * cursor is in a ring around the transform, a drag of the point LensVisualizer reports as hovered,
 * or both at once. While the button is held, rotation follows the cursor's angle around the pivot.
 * Dragging either slides the point along its own axis while tilting the lens, or moves it freely
 * under LensConstraints. Each drag step rereads controlPoints from the spline and recomputes the
 * right and left tangents from each side's three points. On release, constraints are applied and
 * LensPhysics rebuilds its normals.
 */
using UnityEngine;
using UnityEngine.U2D;

[RequireComponent(typeof(SpriteShapeController))]
public class LensShape : MonoBehaviour
{
    private const int POINT_COUNT = 4;
    /// <summary>
    /// These indices must match the order in which InitializeLens inserts spline points.
    /// </summary>
    private const int TOP = 0, RIGHT = 1, BOTTOM = 2, LEFT = 3;

    [Header("Lens Settings")]
    [System.NonSerialized] public Vector2 physicsCenter = Vector2.zero;

    [Header("Rotation Settings")]
    public float rotationHandleRadius = 2f;
    public float rotationHandleWidth = 0.5f;
    public bool enablePointRotationControl = true;
    /// <summary>
    /// Smallest sideways cursor offset that tilts the lens during a point drag.
    /// </summary>
    [SerializeField] float rotationTreshold = 0.1f;
    /// <summary>
    /// Degrees of tilt per world unit of sideways offset, applied again on every frame the offset
    /// persists.
    /// </summary>
    [SerializeField] float rotationSensitivity = 4f;

    [Header("Tangent Settings")]
    [SerializeField] private float tangentBaseStrength = 1f;
    /// <summary>
    /// Used only by SetFallbackTangents.
    /// </summary>
    [SerializeField] private float tangentDistanceCoef = 1f;

    private Spline spline;
    private LensConstraints constraints;
    private Vector2[] controlPoints = new Vector2[POINT_COUNT];
    /// <summary>
    /// -1 means no point is being dragged.
    /// </summary>
    private int draggedPointIndex = -1;
    private bool isDragging = false;
    private bool isRotating = false;
    /// <summary>
    /// World offset from the grabbed point to the cursor, kept in free-drag mode so the point does
    /// not jump under the cursor.
    /// </summary>
    private Vector2 dragOffset;
    private Vector2 rotationStartMousePos;
    private float rotationStartAngle;

    public bool IsDragging => isDragging;
    public int DraggedPointIndex => draggedPointIndex;
    public bool IsRotating => isRotating;
    public Vector2[] GetControlPoints() => controlPoints;
    public Vector2 GetPhysicsCenter() => physicsCenter;

    private void Start()
    {
        spline = GetComponent<SpriteShapeController>().spline;
        constraints = GetComponent<LensConstraints>();
        InitializeLens();
    }

    private void Update()
    {
        // Input runs first so that the physics center reflects this frame's edits.
        HandleInput();
        UpdatePhysicsCenter();
    }

    /// <summary>
    /// Starts as a unit diamond. Only the right and left points get Continuous tangent mode, and
    /// their tangents are later set as opposite pairs; the top and bottom points keep the spline's
    /// default mode.
    /// </summary>
    private void InitializeLens()
    {
        spline.Clear();
        controlPoints[TOP] = new Vector2(0f, 1f);
        controlPoints[RIGHT] = new Vector2(1f, 0f);
        controlPoints[BOTTOM] = new Vector2(0f, -1f);
        controlPoints[LEFT] = new Vector2(-1f, 0f);

        for (int i = 0; i < POINT_COUNT; i++)
        {
            spline.InsertPointAt(i, controlPoints[i]);
            if (IsHorizontalPoint(i))
            {
                spline.SetTangentMode(i, ShapeTangentMode.Continuous);
            }
        }
        UpdateControlPointsArray();
        UpdateTangents();
    }

    /// <summary>
    /// A single press can start both rotation and a drag. A release always applies constraints and
    /// notifies LensPhysics, even if nothing was being edited.
    /// </summary>
    private void HandleInput()
    {
        if (Input.GetMouseButtonDown(0))
        {
            Vector2 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            if (TryStartRotation(mousePos))
            {
                isRotating = true;
            }

            if (TryStartDrag(mousePos))
            {
                isDragging = true;
            }
        }
        else if (Input.GetMouseButtonUp(0))
        {
            // Constraints, when present and enabled, are applied once on release, on top of any
            // adjustment made while dragging.
            if (constraints != null && constraints.enabled) constraints.ApplyAllConstraints();
            GetComponent<LensPhysics>().OnLensShapeChanged();
            EndDrag();
            EndRotation();
        }
        else if (Input.GetMouseButton(0))
        {
            if (isRotating)
            {
                ContinueRotation();
            }

            if (isDragging)
            {
                ContinueDrag();
            }
        }
    }

    /// <summary>
    /// The point moves along its own local axis by the cursor offset projected on the matching
    /// world axis, which brings it level with the cursor along that axis. The offset across that
    /// axis tilts the lens. For BOTTOM with sensitivity 4, an offset of 0.5 along right adds 2
    /// degrees; TOP, whose multiplier is -1, gets -2. Because this repeats each frame, the lens
    /// keeps turning while the cursor stays off-axis.
    /// </summary>
    private void HandlePointBasedRotationAndMovement(Vector2 mousePos)
    {
        // Базовые векторы
        Vector2 right = transform.right;
        Vector2 up = transform.up;
        Vector2 localRight = transform.InverseTransformDirection(right);
        Vector2 localUp = transform.InverseTransformDirection(up);

        // Текущая позиция точки
        Vector2 currentPointWorld = transform.TransformPoint(controlPoints[draggedPointIndex]);
        Vector2 mouseDelta = mousePos - currentPointWorld;

        // Для верхней и левой точек инвертируем логику поворота
        Vector2 moveDir = Vector2.zero;
        Vector2 rotateDir = Vector2.zero;
        float rotationMultiplier = 1f;

        switch (draggedPointIndex)
        {
            case TOP:
                moveDir = localUp;
                rotateDir = right;
                rotationMultiplier = -1f;  // Инвертируем для верхней точки
                break;
            case BOTTOM:
                moveDir = localUp;
                rotateDir = right;
                rotationMultiplier = 1f;
                break;
            case RIGHT:
                moveDir = localRight;
                rotateDir = up;
                rotationMultiplier = 1f;
                break;
            case LEFT:
                moveDir = localRight;
                rotateDir = up;
                rotationMultiplier = -1f;  // Инвертируем для левой точки
                break;
        }

        // Движение
        float moveAmount = Vector2.Dot(mouseDelta, moveDir == localUp ? up : right);
        Vector2 constrainedPosition = controlPoints[draggedPointIndex] + moveDir * moveAmount;
        SetPoint(draggedPointIndex, constrainedPosition);

        // Поворот
        float rotationAmount = Vector2.Dot(mouseDelta, rotateDir);
        if (Mathf.Abs(rotationAmount) > rotationTreshold)
        {
            float rotationSpeed = rotationAmount * rotationSensitivity * rotationMultiplier;
            float newRotation = transform.localEulerAngles.z + rotationSpeed;
            transform.localEulerAngles = new Vector3(0, 0, newRotation);
        }
    }

    /// <summary>
    /// Works in world units; on a hit it stores the start angle and cursor position that
    /// ContinueRotation measures from.
    /// </summary>
    private bool TryStartRotation(Vector2 mousePos)
    {
        float distanceToCenter = Vector2.Distance(mousePos, transform.position);
        float innerRadius = rotationHandleRadius;
        float outerRadius = rotationHandleRadius + rotationHandleWidth;

        if (distanceToCenter >= innerRadius && distanceToCenter <= outerRadius)
        {
            rotationStartMousePos = mousePos;
            rotationStartAngle = transform.localEulerAngles.z;
            return true;
        }
        return false;
    }

    private bool TryStartDrag(Vector2 mousePos)
    {
        LensVisualizer visualizer = GetComponent<LensVisualizer>();
        if (visualizer != null && visualizer.HoveredPointIndex != -1)
        {
            int pointIndex = visualizer.HoveredPointIndex;
            Vector2 localPointPosition = transform.TransformPoint(controlPoints[pointIndex]);
            dragOffset = mousePos - localPointPosition;
            draggedPointIndex = pointIndex;

            // Запоминаем начальные значения для вращения
            if (enablePointRotationControl)
            {
                rotationStartAngle = transform.localEulerAngles.z;
                rotationStartMousePos = mousePos;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Rotation is measured from the stored start each frame rather than summed, so it does not
    /// drift. Starting at 10 degrees, a cursor moved from angle 0 to 90 around the pivot gives 100.
    /// When Atan2 wraps, the change can jump by 360, which gives the same orientation.
    /// </summary>
    private void ContinueRotation()
    {
        Vector2 currentMousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        
        // Вычисляем углы между центром и точками мыши
        Vector2 startDirection = (rotationStartMousePos - (Vector2)transform.position).normalized;
        Vector2 currentDirection = (currentMousePos - (Vector2)transform.position).normalized;
        
        float startAngle = Mathf.Atan2(startDirection.y, startDirection.x) * Mathf.Rad2Deg;
        float currentAngle = Mathf.Atan2(currentDirection.y, currentDirection.x) * Mathf.Rad2Deg;
        
        // Добавляем разницу углов к начальному повороту
        float deltaAngle = currentAngle - startAngle;
        float newRotation = rotationStartAngle + deltaAngle;
        
        transform.localEulerAngles = new Vector3(0, 0, newRotation);
    }

    /// <summary>
    /// Constraints act during the drag only in free mode; in point-based mode they are applied only
    /// on release.
    /// </summary>
    private void ContinueDrag()
    {
        if (draggedPointIndex == -1) return;

        Vector2 mousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);

        if (enablePointRotationControl)
        {
            HandlePointBasedRotationAndMovement(mousePosition);
        }
        else
        {
            Vector2 newWorldPosition = mousePosition - dragOffset;
            Vector2 newLocalPosition = transform.InverseTransformPoint(newWorldPosition);

            if (constraints != null && constraints.enabled)
            {
                newLocalPosition = constraints.GetConstrainedPosition(draggedPointIndex, newLocalPosition);
            }

            SetPoint(draggedPointIndex, newLocalPosition);
        }

        UpdateControlPointsArray();
        UpdateTangents();
    }

    /// <summary>
    /// Both sides share TOP and BOTTOM, so only the RIGHT and LEFT tangents are written.
    /// </summary>
    private void UpdateTangents()
    {
        // Обновляем оба арка
        UpdateArcTangents(TOP, RIGHT, BOTTOM);
        UpdateArcTangents(TOP, LEFT, BOTTOM);
    }

    /// <summary>
    /// Only the tangent length comes from the fitted radius; the callers pass RIGHT or LEFT, whose
    /// tangents point straight along local y, up on one side and down on the other.
    /// </summary>
    private void UpdateArcTangents(int startIdx, int middleIdx, int endIdx)
    {
        Vector2 startPoint = controlPoints[startIdx];
        Vector2 middlePoint = controlPoints[middleIdx];
        Vector2 endPoint = controlPoints[endIdx];

        if (!FindCircleThroughThreePoints(startPoint, middlePoint, endPoint,
            out Vector2 center, out float radius))
        {
            SetFallbackTangents(middleIdx);
            return;
        }

        // Направление к центру круга
        Vector2 toCenter = (center - middlePoint);
        // Тангенциальное направление (перпендикуляр к радиусу)
        Vector2 tangentDir = new Vector2(-toCenter.y, toCenter.x).normalized;

        float tangentStrength = radius * tangentBaseStrength;

        Vector3 leftTangent, rightTangent;

        // Система натяжения с учетом направления движения
        if (middleIdx == RIGHT) {
            leftTangent = new Vector3(0, tangentStrength, 0);
            rightTangent = new Vector3(0, -tangentStrength, 0);
        }
        else if (middleIdx == LEFT) {
            leftTangent = new Vector3(0, -tangentStrength, 0);  // Инвертируем
            rightTangent = new Vector3(0, tangentStrength, 0);
        }
        else {
            leftTangent = -tangentDir * tangentStrength;
            rightTangent = tangentDir * tangentStrength;
        }

        spline.SetLeftTangent(middleIdx, leftTangent);
        spline.SetRightTangent(middleIdx, rightTangent);
    }

    private bool FindCircleThroughThreePoints(Vector2 p1, Vector2 p2, Vector2 p3,
        out Vector2 center, out float radius)
    {
        center = Vector2.zero;
        radius = 0f;

        // Если точки почти коллинеарны
        if (Mathf.Abs((p1.x - p2.x) * (p3.y - p2.y) - (p3.x - p2.x) * (p1.y - p2.y)) < 0.0001f)
        {
            return false;
        }

        // Середины отрезков
        Vector2 mid1 = (p1 + p2) * 0.5f;
        Vector2 mid2 = (p2 + p3) * 0.5f;

        // Пернендикулярные направления
        Vector2 dir1 = (p2 - p1).normalized;
        Vector2 dir2 = (p3 - p2).normalized;
        Vector2 perpDir1 = new Vector2(-dir1.y, dir1.x);
        Vector2 perpDir2 = new Vector2(-dir2.y, dir2.x);

        // Решаем систему уравнений
        float a1 = perpDir1.x;
        float b1 = perpDir1.y;
        float c1 = a1 * mid1.x + b1 * mid1.y;

        float a2 = perpDir2.x;
        float b2 = perpDir2.y;
        float c2 = a2 * mid2.x + b2 * mid2.y;

        float det = a1 * b2 - a2 * b1;

        if (Mathf.Abs(det) < 0.0001f)
        {
            return false;
        }

        center.x = (c1 * b2 - c2 * b1) / det;
        center.y = (a1 * c2 - a2 * c1) / det;
        radius = Vector2.Distance(center, p1);

        return true;
    }

    private void SetFallbackTangents(int pointIndex)
    {
        // Used when the points are collinear; the length grows with the handle's distance from the
        // lens's local origin.
        float tangentLength = tangentBaseStrength * Vector2.Distance(controlPoints[pointIndex], Vector2.zero) * tangentDistanceCoef;

        switch (pointIndex)
        {
            case RIGHT:
                spline.SetLeftTangent(RIGHT, new Vector3(0, tangentLength, 0));
                spline.SetRightTangent(RIGHT, new Vector3(0, -tangentLength, 0));
                break;
            case LEFT:
                spline.SetLeftTangent(LEFT, new Vector3(0, -tangentLength, 0));
                spline.SetRightTangent(LEFT, new Vector3(0, tangentLength, 0));
                break;
        }
    }

    /// <summary>
    /// Writes the spline and the controlPoints mirror together so they stay in step; the position
    /// is in the lens's local space.
    /// </summary>
    public void SetPoint(int idx, Vector2 position)
    {
        if (idx >= POINT_COUNT)
        {
            Debug.LogError("Wrong idx in SetPoint()");
            return;
        }
        spline.SetPosition(idx, position);
        controlPoints[idx] = position;
    }

    /// <summary>
    /// The offset is added in local space to the mirrored position.
    /// </summary>
    public void MovePoint(int idx, Vector2 deltaPosition) {
        SetPoint(idx, controlPoints[idx] + deltaPosition);
    }

    /// <summary>
    /// With right (2,0.5) and left (-1,0.5), the center is (0.5,0.5); top and bottom have no
    /// effect.
    /// </summary>
    private void UpdatePhysicsCenter()
    {
        physicsCenter = (controlPoints[RIGHT] + controlPoints[LEFT]) * 0.5f;
    }

    private void EndDrag()
    {
        isDragging = false;
        draggedPointIndex = -1;
    }

    private void EndRotation()
    {
        isRotating = false;
    }

    /// <summary>
    /// Copies positions back from the spline, so controlPoints matches whatever the spline now
    /// holds.
    /// </summary>
    private void UpdateControlPointsArray()
    {
        for (int i = 0; i < POINT_COUNT; i++)
        {
            controlPoints[i] = spline.GetPosition(i);
        }
    }

    public bool IsVerticalPoint(int index) => index == TOP || index == BOTTOM;
    public bool IsHorizontalPoint(int index) => index == RIGHT || index == LEFT;
}
