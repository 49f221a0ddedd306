/*
 * Draws and recolours the editing handles for a lens: a marker and a tinted drag area over each of
 * the four control points, plus a ring around the lens pivot that serves as a rotation handle.
 * Start reads the control points from LensShape and the colours from the palette manager, then
 * builds the objects. Each frame Update works out what the mouse is over, then positions and
 * colours the markers, rebuilds and colours the ring, and applies A/D keyboard rotation. Control
 * points stay in the lens's local space and go through TransformPoint, so moving or rotating the
 * lens moves the markers without changing the stored points. LensShape owns dragging and rotating;
 * this class only reads its IsDragging, IsRotating and DraggedPointIndex, and new points arrive
 * through OnControlPointsUpdated.
 */
using UnityEngine;
using UnityEngine.U2D;

public class LensVisualizer : MonoBehaviour
{
    [Header("Control Points Visualization")]
    [SerializeField] private bool showControlPoints = true;
    /// <summary>
    /// Used both for the hover test in UpdateHoverState and, doubled, as the marker's scale; for
    /// example 0.3 gives a scale of 0.6 on a unit sphere, so the visible marker matches the hover
    /// circle.
    /// </summary>
    [SerializeField] private float controlPointRadius = 0.3f;
    /// <summary>
    /// Applied directly as the drag area's scale when it is created, with no doubling; later edits
    /// do not resize existing objects.
    /// </summary>
    [SerializeField] private float dragAreaRadius = 1f;

    [Header("Control Point Prefabs")]
    [SerializeField] private GameObject controlPointPrefab;
    [SerializeField] private GameObject dragAreaPrefab;
    [SerializeField] private GameObject rotationHandlePrefab;

    [Header("Colors")]
    private Color dragAreaHoverColor = new Color(1f, 1f, 1f, 0.2f);
    private Color controlPointHoverColor = Color.yellow;
    private Color controlPointDragColor = Color.black;
    private Color verticalControlPointColor = Color.blue;
    private Color verticalDragAreaColor = new Color(0f, 0f, 1f, 0.2f);
    private Color horizontalControlPointColor = Color.red;
    private Color horizontalDragAreaColor = new Color(1f, 0f, 0f, 0.2f);
    private Color rotationHandleColor = new Color(0f, 0.8f, 1f, 0.3f);
    private Color rotationHandleHoverColor = new Color(0f, 1f, 1f, 0.5f);
    private Color rotationHandleActiveColor = new Color(1f, 0.5f, 0f, 0.7f);

    /// <summary>
    /// Replaced in Start by the array from LensShape; all four entries are in the lens's local
    /// space.
    /// </summary>
    private Vector2[] controlPoints = new Vector2[POINT_COUNT];
    private GameObject[] controlPointVisuals = new GameObject[POINT_COUNT];
    private GameObject[] dragAreaVisuals = new GameObject[POINT_COUNT];

    const int POINT_COUNT = 4;

    private GameObject controlPointsContainer;

    /// <summary>
    /// -1 means no point is under the mouse; otherwise it is an index from 0 to 3.
    /// </summary>
    private int hoveredPointIndex = -1;

    [SerializeField] private bool showRotationHandle = true;
    [SerializeField] private float rotationSpeed = 100f;
    private GameObject rotationHandleVisual;
    private LineRenderer rotationHandleRenderer;
    private const int ROTATION_SEGMENTS = 32;
    private LensShape lensShape;
    private bool isRotationHandleHovered = false;

    public int HoveredPointIndex => hoveredPointIndex;

    void Start() 
    {
        lensShape = GetComponent<LensShape>();
        if (lensShape == null)
        {
            Debug.LogError("LensShape component not found!");
            return;
        }
        
        controlPoints = lensShape.GetControlPoints();
        // The palette colours are read first, so the drag areas built in InitializeVisuals take
        // them; drag areas are never recoloured later.
        SetColors();
        InitializeVisuals();
        // Set after the visuals are built, so the ring object always exists;
        // UpdateRotationHandleVisual shows or hides it every frame from this flag.
        showRotationHandle = !lensShape.enablePointRotationControl;
    }

    void SetColors()
    {
        var palette = ColorPaletteManager.Instance.CurrentPalette;

        dragAreaHoverColor = palette.dragAreaHoverColor;

        controlPointHoverColor =  palette.controlPointHoverColor;
        controlPointDragColor = palette.controlPointDragColor;
        verticalControlPointColor = palette.verticalControlPointColor;
        verticalDragAreaColor = palette.verticalDragAreaColor;
        horizontalControlPointColor = palette.horizontalControlPointColor;
        horizontalDragAreaColor = palette.horizontalDragAreaColor;

        rotationHandleColor = palette.rotationHandleDefaultColor;
        rotationHandleHoverColor = palette.rotationHandleHoverColor;
        rotationHandleActiveColor = palette.rotationHandleActiveColor;
    }

    void Update()
    {
        // Hover runs first so that the colours picked in UpdateControlPointVisuals and
        // UpdateRotationHandleColor use this frame's mouse position.
        UpdateHoverState();
        UpdateControlPointVisuals();
        UpdateRotationHandleVisual();
        UpdateRotationHandleColor();
        HandleKeyboardRotation();
    }

    private void InitializeVisuals()
    {
        CreateControlPointVisuals();
        CreateRotationHandleVisual();
    }

    private void CreateControlPointVisuals()
    {
        if (controlPointsContainer == null)
        {
            controlPointsContainer = new GameObject("ControlPointsVisuals");
            controlPointsContainer.transform.SetParent(transform);
            controlPointsContainer.transform.localPosition = Vector2.zero;
        }

        for (int i = 0; i < POINT_COUNT; i++)
        {
            CreateDragAreaVisual(i);
            CreateControlPointVisual(i);
        }
    }

    private void CreateControlPointVisual(int index)
    {
        DestroyIfExists(controlPointVisuals[index]);
        // With no prefab, a primitive sphere is created, and a unit sphere is one unit across,
        // which is why the radius is doubled here.
        controlPointVisuals[index] = CreateVisualObject(controlPointPrefab, $"ControlPoint_{index}", PrimitiveType.Sphere, controlPointRadius * 2f);
        UpdateControlPointColor(index);
    }

    private void CreateDragAreaVisual(int index)
    {
        DestroyIfExists(dragAreaVisuals[index]);
        dragAreaVisuals[index] = CreateVisualObject(dragAreaPrefab, $"DragArea_{index}", PrimitiveType.Sphere, dragAreaRadius);
        SetupTransparentMaterial(dragAreaVisuals[index]);
        UpdateDragAreaColor(index);
    }

    private GameObject CreateVisualObject(GameObject prefab, string name, PrimitiveType fallbackType, float scale)
    {
        // A prefab keeps its own colliders, while the fallback primitive loses its collider so it
        // cannot block physics queries.
        GameObject obj = prefab != null ? Instantiate(prefab) : GameObject.CreatePrimitive(fallbackType);
        obj.name = name;
        obj.transform.SetParent(controlPointsContainer.transform);
        // The Vector2 becomes a Vector3 with z of zero, so the object's depth scale is zero and
        // the sphere is flattened into the XY plane.
        obj.transform.localScale = Vector2.one * scale;
        
        if (prefab == null) Destroy(obj.GetComponent<Collider>());
        return obj;
    }

    private void SetupTransparentMaterial(GameObject obj)
    {
        var renderer = obj.GetComponent<Renderer>();
        if (renderer != null)
        {
            // Sprites/Default blends by alpha, which lets the semi-transparent drag area colours
            // show through; UpdateDragAreaColor then replaces this starting colour.
            var material = new Material(Shader.Find("Sprites/Default"));
            material.color = dragAreaHoverColor;
            renderer.material = material;
        }
        
        var spriteRenderer = obj.GetComponent<SpriteRenderer>();
        if (spriteRenderer != null)
        {
            spriteRenderer.color = dragAreaHoverColor;
        }
    }

    private void CreateRotationHandleVisual()
    {
        DestroyIfExists(rotationHandleVisual);

        if (rotationHandlePrefab != null)
        {
            rotationHandleVisual = Instantiate(rotationHandlePrefab);
            rotationHandleVisual.name = "RotationHandle";
            rotationHandleVisual.transform.SetParent(transform);
            rotationHandleVisual.transform.localPosition = Vector2.zero;
            rotationHandleVisual.transform.localRotation = Quaternion.identity;
            
            // The outer radius is the middle of the hover band: radius 2 and width 1 give 2.5, so
            // the scale is 5 and a one-unit-wide prefab would span that circle.
            float handleOuterRadius = lensShape.rotationHandleRadius + lensShape.rotationHandleWidth * 0.5f;
            rotationHandleVisual.transform.localScale = Vector3.one * (handleOuterRadius * 2f);
            
            ApplyColorToVisual(rotationHandleVisual, rotationHandleColor);
        }
        else
        {
            // The line is drawn narrower than the hover band, so with a width of 1 it covers 0.7
            // units centred inside the 1-unit band that UpdateHoverState tests.
            float visualWidth = lensShape.rotationHandleWidth * 0.7f;

            rotationHandleVisual = new GameObject("RotationHandle");
            rotationHandleVisual.transform.SetParent(transform);
            rotationHandleVisual.transform.localPosition = Vector2.zero;

            rotationHandleRenderer = rotationHandleVisual.AddComponent<LineRenderer>();
            // Local positions make the ring follow the lens's position and rotation without
            // recomputing points.
            rotationHandleRenderer.useWorldSpace = false;
            rotationHandleRenderer.startWidth = visualWidth;
            rotationHandleRenderer.endWidth = visualWidth;
            rotationHandleRenderer.material = new Material(Shader.Find("Sprites/Default"));
            // White vertex colours leave the colour to the material, which UpdateRotationHandleColor
            // sets.
            rotationHandleRenderer.startColor = Color.white;
            rotationHandleRenderer.endColor = Color.white;
            rotationHandleRenderer.loop = true;
            rotationHandleRenderer.numCornerVertices = ROTATION_SEGMENTS;
        }
    }

    private void UpdateRotationHandleVisual()
    {
        if (rotationHandleVisual == null)
            return;
            
        rotationHandleVisual.SetActive(showRotationHandle);
        if (!showRotationHandle)
            return;

        if (rotationHandlePrefab != null)
        {
            float handleOuterRadius = lensShape.rotationHandleRadius + lensShape.rotationHandleWidth * 0.5f;
            rotationHandleVisual.transform.localScale = Vector3.one * (handleOuterRadius * 2f);
        }
        else if (rotationHandleRenderer != null)
        {
            // One extra point is allocated because the loop runs to j equal to ROTATION_SEGMENTS,
            // where the angle reaches 2π and the last point lands on the first.
            Vector3[] positions = new Vector3[ROTATION_SEGMENTS + 1];
            // Recomputed every frame, so changes to the radius or width on LensShape show up
            // straight away; for radius 2 and width 1 the ring sits at 2.5 units.
            float handleOuterRadius = lensShape.rotationHandleRadius + lensShape.rotationHandleWidth * 0.5f;

            for (int j = 0; j <= ROTATION_SEGMENTS; j++)
            {
                float angle = j * 2 * Mathf.PI / ROTATION_SEGMENTS;
                float x = Mathf.Cos(angle) * handleOuterRadius;
                float y = Mathf.Sin(angle) * handleOuterRadius;
                positions[j] = new Vector3(x, y, 0);
            }
            
            rotationHandleRenderer.positionCount = positions.Length;
            rotationHandleRenderer.SetPositions(positions);
        }
    }

    private void UpdateControlPointVisuals()
    {
        if (controlPointsContainer == null)
            return;
            
        // Hiding the container hides every marker and drag area together, since they are all its
        // children.
        controlPointsContainer.SetActive(showControlPoints);
        if (!showControlPoints)
            return;
        
        for (int i = 0; i < POINT_COUNT; i++)
        {
            // TransformPoint applies the lens's position, rotation and scale, which is how
            // keyboard rotation moves the markers without touching controlPoints.
            Vector3 worldPos = transform.TransformPoint(controlPoints[i]);
            
            if (controlPointVisuals[i] != null)
            {
                controlPointVisuals[i].transform.position = worldPos;
                UpdateControlPointColor(i);
            }
            
            if (dragAreaVisuals[i] != null)
            {
                dragAreaVisuals[i].transform.position = worldPos;
                dragAreaVisuals[i].SetActive(showControlPoints);
            }
        }
    }

    private void UpdateControlPointColor(int index)
    {
        if (controlPointVisuals[index] == null) return;
        
        Color targetColor = GetTargetColor(index);
        ApplyColorToVisual(controlPointVisuals[index], targetColor);
    }

    /// <summary>
    /// Called only when the drag area is created, so drag areas keep their vertical, horizontal or
    /// default colour and never react to hover or dragging.
    /// </summary>
    private void UpdateDragAreaColor(int index)
    {
        Color dragAreaColor = GetDragAreaColor(index);
        ApplyColorToVisual(dragAreaVisuals[index], dragAreaColor);
    }

    private Color GetDragAreaColor(int index)
    {
        if (lensShape.IsVerticalPoint(index))
            return verticalDragAreaColor;
        
        if (lensShape.IsHorizontalPoint(index))
            return horizontalDragAreaColor;
        
        return dragAreaHoverColor;
    }

    /// <summary>
    /// Because UpdateHoverState clears the hover index whenever a drag is in progress, only the
    /// dragged point takes a special colour during a drag.
    /// </summary>
    private Color GetTargetColor(int index)
    {
        // Перетаскиваемая точка
        if (lensShape != null && lensShape.IsDragging && index == lensShape.DraggedPointIndex)
            return controlPointDragColor;
        
        // Точка под курсором
        if (index == hoveredPointIndex)
            return controlPointHoverColor;
        
        // Базовые цвета для вертикальных/горизонтальных точек
        return GetBaseControlPointColor(index);
    }

    private Color GetBaseControlPointColor(int index)
    {
        if (lensShape.IsVerticalPoint(index))
            return verticalControlPointColor;
        
        if (lensShape.IsHorizontalPoint(index))
            return horizontalControlPointColor;
        
        // A point that is neither vertical nor horizontal falls back to the hover colour and so
        // looks the same whether or not it is hovered.
        return controlPointHoverColor;
    }

    private void ApplyColorToVisual(GameObject visual, Color color)
    {
        if (visual == null) return;
        
        var renderer = visual.GetComponent<Renderer>();
        if (renderer != null)
        {
            // Reading renderer.material gives this renderer its own material copy, so recolouring
            // one marker does not tint the others.
            renderer.material.color = color;
        }
        
        // A SpriteRenderer is also a Renderer, so a sprite gets both its material colour and its
        // sprite colour set.
        var spriteRenderer = visual.GetComponent<SpriteRenderer>();
        if (spriteRenderer != null)
        {
            spriteRenderer.color = color;
        }
    }

    private void UpdateHoverState()
    {
        if (lensShape != null)
        {
            // While LensShape is dragging or rotating, hover highlights are cleared and the mouse
            // is not tested, so nothing else lights up mid-gesture.
            if (lensShape.IsDragging || lensShape.IsRotating)
            {
                hoveredPointIndex = -1;
                isRotationHandleHovered = false;
                return; 
            }
        }

        // The z value from ScreenToWorldPoint is dropped by the Vector2 conversion, so only the XY
        // distance counts.
        Vector2 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        hoveredPointIndex = -1;
        isRotationHandleHovered = false;
        
        // Проверяем точки управления
        for (int i = 0; i < POINT_COUNT; i++)
        {
            Vector3 worldPos = transform.TransformPoint(controlPoints[i]);
            if (Vector2.Distance(mousePos, worldPos) < controlPointRadius)
            {
                hoveredPointIndex = i;
                // The first point within range wins, so when circles overlap the lower index is
                // taken, and a hovered point also stops the rotation band test below.
                return;
            }
        }
        
        // Проверяем ручку вращения
        if (showRotationHandle)
        {
            float distance = Vector2.Distance(mousePos, transform.position);
            float innerRadius = lensShape.rotationHandleRadius;
            // The band runs from the radius out to radius plus width, edges included: with radius
            // 2 and width 1, a mouse 2.4 units from the pivot counts as hovering the ring.
            float outerRadius = lensShape.rotationHandleRadius + lensShape.rotationHandleWidth;
            
            if (distance >= innerRadius && distance <= outerRadius)
            {
                isRotationHandleHovered = true;
            }
        }
    }
    
    private void UpdateRotationHandleColor()
    {
        if (rotationHandleVisual == null)
            return;

        Color targetColor = rotationHandleColor;
        
        // Active rotation outranks hover, so the ring keeps its active colour for the whole
        // gesture even though hover is cleared meanwhile.
        if (lensShape != null && lensShape.IsRotating)
        {
            targetColor = rotationHandleActiveColor;
        }
        else if (isRotationHandleHovered)
        {
            targetColor = rotationHandleHoverColor;
        }
        
        ApplyColorToVisual(rotationHandleVisual, targetColor);
    }
    
    private void DestroyIfExists(GameObject obj)
    {
        if (obj != null)
        {
            Destroy(obj);
        }
    }

    public void OnControlPointsUpdated(Vector2[] newControlPoints)
    {
        // The array is kept by reference, so later changes the caller makes to its elements also
        // appear in the markers.
        controlPoints = newControlPoints;
        UpdateControlPointVisuals();
    }
    
    public void OnLensRotated()
    {
        UpdateControlPointVisuals();
    }
    private void HandleKeyboardRotation()
    {
        // Keyboard rotation works only while the ring is shown, which is when LensShape's point
        // rotation control is off.
        if (!showRotationHandle || lensShape == null)
            return;

        float rotationInput = 0f;

        if (Input.GetKey(KeyCode.A))
            rotationInput = -1f;

        // Checked after A, so holding both keys rotates as if only D were pressed.
        if (Input.GetKey(KeyCode.D))
            rotationInput = 1f;

        if (rotationInput != 0f)
        {
            float speedMultiplier = Input.GetKey(KeyCode.LeftShift) ? 3f : 1f;
            // The angle is in degrees per second: speed 100 at a 0.02 s frame turns 2 degrees, or
            // 6 with left Shift held.
            float rotationAmount = rotationInput * rotationSpeed * Time.deltaTime * speedMultiplier;
            
            // Only the transform turns; the local control points stay the same, and the markers
            // are refreshed below so they match within the same frame.
            transform.Rotate(0, 0, rotationAmount);
            
            OnLensRotated();
            UpdateControlPointVisuals();
            UpdateRotationHandleVisual();
        }
    }

    void OnValidate()
    {
        // Runs only in play mode after the visuals exist, so inspector changes such as toggling
        // showControlPoints take effect at once while sizes set at creation stay as they were.
        if (Application.isPlaying && controlPointsContainer != null)
        {
            UpdateControlPointVisuals();
        }
    }
    
    void OnDestroy()
    {
        // The container and the ring are children of this object; they are destroyed explicitly
        // here.
        DestroyIfExists(controlPointsContainer);
        DestroyIfExists(rotationHandleVisual);
    }
}
