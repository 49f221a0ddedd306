/*
 * Keeps the four control points of a LensShape within a set of geometric rules, and writes each
 * corrected position back through SetPoint or MovePoint. Update corrects only the point being
 * dragged. LateUpdate then corrects all four in index order every frame, so the shape is rechecked
 * even when nothing is dragged. Each pass runs the enabled rules in a fixed order, and later rules
 * can overwrite what earlier ones set. The area target comes from the game config and is read
 * again whenever a progress is selected.
 */
using UnityEngine;

[RequireComponent(typeof(LensShape))]
public class LensConstraints : MonoBehaviour
{
   /// <summary>
   /// Points are indexed clockwise from the top, so opposite points are two indices apart;
   /// GetSymmPointIndex relies on this.
   /// </summary>
   private const int POINT_COUNT = 4;
   private const int TOP = 0;
   private const int RIGHT = 1;
   private const int BOTTOM = 2;
   private const int LEFT = 3;

   [Header("Axis Constraints")]
   [SerializeField] private bool verticalAxis = true;
   [SerializeField] private bool horizontalAxis = false;
    
   [Header("Symmetry Mode")]
   [SerializeField] private bool verticalSymmetry = false;
    
   [Header("Area Constraint")]
   [SerializeField] private bool areaConstraint = false;
    
   [Header("Distance Constraint")] 
   [SerializeField] private bool DistanceConstraint = true;
   [SerializeField] private float maxDistanceFromCenter = 4;
   [SerializeField] private float minPointDistance = 0.5f;

   /// <summary>
   /// Compared with CalculateCurrentArea's result, and replaced by the config's lensSize in Start
   /// and on each OnProgressSelected.
   /// </summary>
   private float targetArea = 4;
   private LensShape lensShape;
   /// <summary>
   /// Both read through lensShape, which is assigned only in Start, so they can be used only after
   /// Start has run.
   /// </summary>
   private Vector2[] controlPoints => lensShape.GetControlPoints();
   private Vector2 physicCenter => lensShape.GetPhysicsCenter();

   private void Start()
   {
      lensShape = GetComponent<LensShape>();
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
      int draggedIndex = lensShape.DraggedPointIndex;
      // -1 means that no point is being dragged.
      if (draggedIndex == -1) return;
        
      ApplyConstraints(draggedIndex);
   }
   private void LateUpdate()
   {
      ApplyAllConstraints();
   }
   void UpdateConfig()
   {
      targetArea = GameManager.Instance.config.lensSize;
   }

   public void ApplyAllConstraints()
   {
      for (int i = 0; i < POINT_COUNT; i++)
      {
         ApplyConstraints(i);
      }
   }
    
   public void ApplyConstraints(int pointIndex)
   {
      // Применяем ограничения в порядке приоритета
      if (verticalAxis) ApplyVerticalAxisConstraint(pointIndex);
      if (horizontalAxis) ApplyHorizontalAxisConstraint(pointIndex);
      if (areaConstraint) ApplyAreaConstraint(pointIndex);
      ApplyPointOrderConstraint(pointIndex);
      // Distance runs after point order, so a point that ordering pushed apart is still pulled
      // back within maxDistanceFromCenter. Symmetry runs last, so the mirrored point copies the
      // fully corrected one.
      if (DistanceConstraint) ApplyDistanceConstraint(pointIndex);
      if (verticalSymmetry) ApplyVerticalSymmetryConstraint(pointIndex);
   }

   /// <summary>
   /// Returns a corrected copy of proposedPosition that only the distance and point-order rules
   /// have adjusted. The ApplyConstraints call that follows works on the point already stored in
   /// lensShape, not on the proposed one.
   /// </summary>
   public Vector2 GetConstrainedPosition(int pointIndex, Vector2 proposedPosition)
   {
      Vector2 constrainedPosition = proposedPosition;
        
      // Применяем ограничения к предполагаемой позиции
      if (DistanceConstraint)
         constrainedPosition = ApplyDistanceConstraintToPosition(pointIndex, proposedPosition);
        
        
      constrainedPosition = ApplyPointOrderConstraint(pointIndex, constrainedPosition);
        
      // Также применяем остальные ограничения с обновлением lensShape
      ApplyConstraints(pointIndex);
        
      return constrainedPosition;
   }

   /// <summary>
   /// Mirrors a point across the local x axis onto its opposite point; for example, TOP at (0.3, 2)
   /// sets BOTTOM to (0.3, -2). Points for which IsHorizontalPoint is true are left alone.
   /// </summary>
   private void ApplyVerticalSymmetryConstraint(int pointIndex)
   {
      if(lensShape.IsHorizontalPoint(pointIndex)) return;
      int symmIndex = GetSymmPointIndex(pointIndex);
      var point = controlPoints[pointIndex];
      var symmPoint = new Vector2(point.x, -point.y);
      lensShape.SetPoint(symmIndex, symmPoint);
   }

   private void ApplyDistanceConstraint(int pointIndex)
   {
      lensShape.SetPoint(pointIndex, ApplyDistanceConstraintToPosition(pointIndex, controlPoints[pointIndex]));
   }

   /// <summary>
   /// Three cases are checked, and the first match wins. A point farther than maxDistanceFromCenter
   /// from the local origin is pulled back along its direction, so (6, 8) with a limit of 4 becomes
   /// (2.4, 3.2). A vertical point closer than minPointDistance is pushed out to that distance. A
   /// horizontal point, while the left-right span is under twice minPointDistance, is set
   /// minPointDistance from the physics center.
   /// </summary>
   private Vector2 ApplyDistanceConstraintToPosition(int pointIndex, Vector2 proposedPosition)
   {
      float distance =  Vector2.Distance(proposedPosition, Vector2.zero);
      var result = proposedPosition;
      if(distance > maxDistanceFromCenter)
      {
         // The distance is measured from the local origin, about which the point is scaled.
         result = proposedPosition.normalized * maxDistanceFromCenter;
      } else if (distance < minPointDistance && lensShape.IsVerticalPoint(pointIndex))
      {
         // In Unity a point exactly at the origin has a zero normalized vector, so such a point
         // stays at the origin.
         result = proposedPosition.normalized * minPointDistance;
      } else if (GetHorizontalDistance() < minPointDistance * 2 && lensShape.IsHorizontalPoint(pointIndex))
      {
         result = physicCenter + (proposedPosition - physicCenter).normalized * minPointDistance;
      }
      return result;
   }

   /// <summary>
   /// Moves the pair of points across from the moved one so that width times height heads toward
   /// targetArea. With a current area of 1 and a target of 4, scaleFactor is (sqrt(4) - 1) / 2 =
   /// 0.5, so moving TOP passes half the current width to RIGHT and the negative of that to LEFT.
   /// </summary>
   private void ApplyAreaConstraint(int movedPointIndex)
   {
      var currentArea = CalculateCurrentArea();
      // The division below needs a nonzero area, so a zero area changes nothing.
      if (Mathf.Approximately(currentArea, 0)) return;
      float scaleFactor = (Mathf.Sqrt(targetArea / currentArea) - 1) / 2f;
        
      switch(movedPointIndex)
      {
         case TOP:
         case BOTTOM:
            var right = (Vector2)transform.InverseTransformDirection(transform.right);
            var deltaX = GetHorizontalDistance() * scaleFactor *  right;
            lensShape.MovePoint(RIGHT,deltaX);
            lensShape.MovePoint(LEFT,-deltaX);
            break;
        
         case RIGHT:
         case LEFT:
            var up = (Vector2)transform.InverseTransformDirection(transform.up);
            var deltaY = GetVerticalDistance() * scaleFactor * up;
            lensShape.MovePoint(TOP,deltaY);
            lensShape.MovePoint(BOTTOM,-deltaY);
            break;
      }
   }
   /// <summary>
   /// Removes the sideways part of a point by projecting it onto the object's up direction in local
   /// space; (0.4, 2) becomes (0, 2) when that direction is (0, 1). Points for which
   /// IsHorizontalPoint is true are skipped.
   /// </summary>
   private void ApplyVerticalAxisConstraint(int pointIndex)
   {
      if(lensShape.IsHorizontalPoint(pointIndex)) return;

      // Вертикальный локальный вектор объекта
      Vector2 verticalAxis = transform.InverseTransformDirection(transform.up);

      // Проецируем на вертикальную ось объекта
      var point = controlPoints[pointIndex];
      var projection = Vector2.Dot(point, verticalAxis);
      point = verticalAxis * projection;
        
      lensShape.SetPoint(pointIndex, point);
   }
    
   private void ApplyHorizontalAxisConstraint(int pointIndex)
   {
      if(lensShape.IsVerticalPoint(pointIndex)) return;
      
      // Uses the same projection for left and right points, onto the object's right direction,
      // which removes their vertical offset.
      Vector2 horizontalAxis = transform.InverseTransformDirection(transform.right);
      var point = controlPoints[pointIndex];
      var projection = Vector2.Dot(point, horizontalAxis);
      point = horizontalAxis * projection;

      lensShape.SetPoint(pointIndex, point);
   }
   private void ApplyPointOrderConstraint(int pointIndex)
   {
      lensShape.SetPoint(pointIndex, ApplyPointOrderConstraint(pointIndex,controlPoints[pointIndex]));
   }

   /// <summary>
   /// Keeps TOP at least minPointDistance above BOTTOM, and RIGHT at least minPointDistance to the
   /// right of LEFT, measured along the local axes. When the rule is broken, the point is placed on
   /// the axis itself and loses any sideways offset. For example, with BOTTOM's projection at -1
   /// and minPointDistance 0.5, a TOP that projects to -0.8 becomes the up axis times -0.5.
   /// </summary>
   private Vector2 ApplyPointOrderConstraint(int pointIndex, Vector2 proposedPosition)
   {
      Vector2 localPoint = proposedPosition;
      Vector2 verticalAxis = transform.InverseTransformDirection(transform.up);
      Vector2 horizontalAxis = transform.InverseTransformDirection(transform.right);

      switch (pointIndex)
      {
         case TOP:
            float bottomProjection = Vector2.Dot(controlPoints[BOTTOM], verticalAxis);
            if (Vector2.Dot(localPoint, verticalAxis) < bottomProjection + minPointDistance)
            {
               localPoint = verticalAxis * (bottomProjection + minPointDistance);
            }
            break;
         case BOTTOM:
            float topProjection = Vector2.Dot(controlPoints[TOP], verticalAxis);
            if (Vector2.Dot(localPoint, verticalAxis) > topProjection - minPointDistance)
            {
               localPoint = verticalAxis * (topProjection - minPointDistance);
            }

            break;
         case RIGHT:
            float leftProjection = Vector2.Dot(controlPoints[LEFT], horizontalAxis);
            if(Vector2.Dot(localPoint, horizontalAxis) < leftProjection + minPointDistance)
            {
               localPoint = horizontalAxis * (leftProjection + minPointDistance);
            }
            break;
         case LEFT:
            float rightProjection = Vector2.Dot(controlPoints[RIGHT], horizontalAxis);
            if(Vector2.Dot(localPoint, horizontalAxis) > rightProjection - minPointDistance)
            {
               localPoint = horizontalAxis * (rightProjection - minPointDistance);
            }
            break;
      }

      return localPoint;
   }

   /// <summary>
   /// The straight-line span between opposite points, used as the height, and as the width below.
   /// </summary>
   private float GetVerticalDistance() => 
      Vector2.Distance(controlPoints[TOP], controlPoints[BOTTOM]);
    
   private float GetHorizontalDistance() => 
      Vector2.Distance(controlPoints[RIGHT], controlPoints[LEFT]);
    
   /// <summary>
   /// Multiplies the two spans; ApplyAreaConstraint compares the result with targetArea.
   /// </summary>
   private float CalculateCurrentArea()
   {
      float width = GetHorizontalDistance();
      float height = GetVerticalDistance();
      return width * height;
   }
   
   /// <summary>
   /// Gives the opposite point: 0 maps to 2, 1 to 3, 2 to 0 and 3 to 1.
   /// </summary>
   private int GetSymmPointIndex(int pointIndex)
   {
      return (pointIndex + 2) % POINT_COUNT;
   }

   /// <summary>
   /// Removes the OnProgressSelected handler that Start added, so the event stops calling this
   /// destroyed component.
   /// </summary>
   private void OnDestroy()
   {
      UnsubscribeDependencies();
   }
}
