// Stand-in for the SpriteShape package (SpriteShapeController, Spline): only the members the game's scripts call; nothing is drawn, the closed curve is only written into the EdgeCollider2D on the same object.
using System;
using System.Collections.Generic;

namespace UnityEngine.U2D
{
    public enum ShapeTangentMode
    {
        Linear,
        Continuous,
        Broken,
    }

    /// <summary>Control points (local space) with left/right tangents and a tangent mode each.</summary>
    public class Spline
    {
        private struct ControlPoint
        {
            public Vector3 position;
            public Vector3 leftTangent;
            public Vector3 rightTangent;
            public ShapeTangentMode mode;
        }

        private List<ControlPoint> controlPoints = new List<ControlPoint>();

        /// <summary>Bumped on every change; the controller rewrites its collider when it differs.</summary>
        internal int version;

        public void Clear()
        {
            controlPoints.Clear();
            version++;
        }

        /// <summary>Inserts a point with linear tangent mode and zero tangents.</summary>
        public void InsertPointAt(int index, Vector3 point)
        {
            if (index < 0 || index > controlPoints.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }
            controlPoints.Insert(index, new ControlPoint { position = point, mode = ShapeTangentMode.Linear });
            version++;
        }

        public Vector3 GetPosition(int index)
        {
            return controlPoints[index].position;
        }

        public void SetPosition(int index, Vector3 point)
        {
            ControlPoint cp = controlPoints[index];
            cp.position = point;
            Replace(index, cp);
        }

        public void SetTangentMode(int index, ShapeTangentMode mode)
        {
            ControlPoint cp = controlPoints[index];
            cp.mode = mode;
            Replace(index, cp);
        }

        public void SetLeftTangent(int index, Vector3 tangent)
        {
            ControlPoint cp = controlPoints[index];
            cp.leftTangent = tangent;
            Replace(index, cp);
        }

        public void SetRightTangent(int index, Vector3 tangent)
        {
            ControlPoint cp = controlPoints[index];
            cp.rightTangent = tangent;
            Replace(index, cp);
        }

        /// <summary>Stores the point, bumping the version only when it differs from the one it replaces.</summary>
        private void Replace(int index, ControlPoint cp)
        {
            ControlPoint old = controlPoints[index];
            if (Same(old.position, cp.position) && Same(old.leftTangent, cp.leftTangent) &&
                Same(old.rightTangent, cp.rightTangent) && old.mode == cp.mode)
            {
                return;
            }
            controlPoints[index] = cp;
            version++;
        }

        internal Spline Clone()
        {
            Spline copy = new Spline();
            copy.controlPoints = new List<ControlPoint>(controlPoints);
            copy.version = version;
            return copy;
        }

        /// <summary>
        /// The closed curve through the points: for each point to the next (wrapping) a cubic Bezier from p_i with
        /// controls p_i + right_i and p_next + left_next; a Linear point counts as having zero tangents (straight).
        /// <paramref name="segmentsPerSpan"/> samples per span, and the last point repeats the first.
        /// </summary>
        internal Vector2[] SampleClosed(int segmentsPerSpan)
        {
            int n = controlPoints.Count;
            if (n == 0)
            {
                return null;
            }
            if (n == 1)
            {
                Vector2 only = new Vector2(controlPoints[0].position.x, controlPoints[0].position.y);
                return new[] { only, only };
            }
            Vector2[] result = new Vector2[n * segmentsPerSpan + 1];
            int k = 0;
            for (int i = 0; i < n; i++)
            {
                ControlPoint a = controlPoints[i];
                ControlPoint b = controlPoints[(i + 1) % n];
                double p0x = a.position.x, p0y = a.position.y;
                double p3x = b.position.x, p3y = b.position.y;
                double p1x = p0x, p1y = p0y;
                double p2x = p3x, p2y = p3y;
                if (a.mode != ShapeTangentMode.Linear)
                {
                    p1x += a.rightTangent.x;
                    p1y += a.rightTangent.y;
                }
                if (b.mode != ShapeTangentMode.Linear)
                {
                    p2x += b.leftTangent.x;
                    p2y += b.leftTangent.y;
                }
                for (int s = 0; s < segmentsPerSpan; s++)
                {
                    double t = (double)s / segmentsPerSpan;
                    double u = 1 - t;
                    double w0 = u * u * u;
                    double w1 = 3 * u * u * t;
                    double w2 = 3 * u * t * t;
                    double w3 = t * t * t;
                    result[k++] = new Vector2(
                        (float)(w0 * p0x + w1 * p1x + w2 * p2x + w3 * p3x),
                        (float)(w0 * p0y + w1 * p1y + w2 * p2y + w3 * p3y));
                }
            }
            result[k] = result[0];
            return result;
        }

        private static bool Same(Vector3 a, Vector3 b)
        {
            return a.x == b.x && a.y == b.y && a.z == b.z;
        }
    }

    /// <summary>Holds a <see cref="Spline"/>; each frame, if the spline changed, writes its closed curve into the EdgeCollider2D on the same object.</summary>
    public class SpriteShapeController : MonoBehaviour
    {
        internal const int SegmentsPerSpan = 16;

        private Spline splineData = new Spline();
        private int writtenVersion = -1;
        private EdgeCollider2D writtenCollider;

        public Spline spline => splineData;

        internal override void OnCloned()
        {
            base.OnCloned();
            splineData = splineData.Clone();
            writtenVersion = -1;
            writtenCollider = null;
        }

        internal override void EngineUpdate(float deltaTime)
        {
            base.EngineUpdate(deltaTime);
            if (!enabled)
            {
                return;
            }
            EdgeCollider2D edge = GetComponent<EdgeCollider2D>();
            if (edge == null)
            {
                return;
            }
            if (splineData.version == writtenVersion && ReferenceEquals(edge, writtenCollider))
            {
                return;
            }
            Vector2[] outline = splineData.SampleClosed(SegmentsPerSpan);
            if (outline != null)
            {
                edge.SetPointsNoCopy(outline);
            }
            writtenVersion = splineData.version;
            writtenCollider = edge;
        }
    }
}
