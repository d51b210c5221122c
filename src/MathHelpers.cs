/*
 * Geometry and number helpers for car control, all static and stateless. Most tests work on the XZ
 * ground plane and drop the Y height. They cover signed angles and side tests, Bezier curves,
 * point-to-line distances and projections, circle centres and braking distance. FindPointOnLane
 * combines ProjectPointOnLine and PointOnWhichSideOfLineSegment to clamp a point onto a lane
 * segment.
 */
using UnityEngine;

public static class MathHelpers {

    /// <summary>
    /// Moves by at most movementSpeed * timeStep without overshooting. Example: from 2 toward 5 at
    /// speed 1 gives 3, and from 4.5 gives exactly 5.
    /// </summary>
    public static float MoveTowards(float currentValue, float targetValue, float movementSpeed, float timeStep = 1) {
        if (Mathf.Abs(targetValue - currentValue) < movementSpeed * timeStep) {
            return currentValue + (targetValue - currentValue);
        } else {
            return currentValue + Mathf.Sign(targetValue - currentValue) * movementSpeed * timeStep;
        }
    }

    public static double Min(double a, double b) {
        // On a tie the first argument is returned.
        return (a <= b) ? a : b;
    }

    public static double Max(double a, double b) {
        return (a >= b) ? a : b;
    }

    /// <summary>
    /// Returns the flat angle from 0 to 180, negated when v2 lies to the right of v1 in Unity's
    /// left-handed frame, since forward cross right points up. GetSignedAngle2 uses the opposite
    /// sign.
    /// </summary>
    public static float GetSignedAngle(Vector3 v1, Vector3 v2) {
        float angle = Vector3.Angle(new Vector3(v1.x, 0, v1.z), new Vector3(v2.x, 0, v2.z));
        if (Vector3.Cross(new Vector3(v1.x, 0, v1.z), new Vector3(v2.x, 0, v2.z)).y > 0) {
            angle = -angle;
        }
        return angle;

    }
    public static float GetSignedAngle2(Vector3 v1, Vector3 v2) {
        float angle = Vector3.Angle(new Vector3(v1.x, 0, v1.z), new Vector3(v2.x, 0, v2.z));
        if (Vector3.Cross(new Vector3(v1.x, 0, v1.z), new Vector3(v2.x, 0, v2.z)).y < 0) {
            angle = -angle;
        }
        return angle;

    }

    /// <summary>
    /// Uses the full 3D vectors, so the height difference changes the angle size, while only the
    /// cross product's Y decides the sign.
    /// </summary>
    public static float GetRelativeSignedAngle(Vector3 v1, Vector3 v2) {
        float angle = Vector3.Angle(v1, v2);
        if (Vector3.Cross(v1, v2).y > 0) {
            angle = -angle;
        }
        return angle;

    }


    public static float ConvertToRadians(float angle) {
        return Mathf.Deg2Rad * angle;
    }

    /// <summary>
    /// Cubic Bezier rewritten in Horner form: t = 0 gives Start and t = 1 gives End.
    /// </summary>
    public static Vector3 InterpolateBezier(Vector3 Start, Vector3 StartTangent, Vector3 EndTangent, Vector3 End, float t) {
        // "Vectorized" cubic bezier formule. Much easier to code and understand.
        return (((-Start + 3 * (StartTangent - EndTangent) + End) * t + (3 * (Start + EndTangent) - 6 * StartTangent)) * t + 3 * (StartTangent - Start)) * t + Start;
    }

    /// <summary>
    /// Quadratic Bezier with a single control point.
    /// </summary>
    public static Vector3 InterpolateBezier2(Vector3 Start, Vector3 Tangent, Vector3 End, float t) {
        return (1 - t) * (1 - t) * Start + 2 * t * (1 - t) * Tangent + t * t * End;
    }

    /// <summary>
    /// Returns the offset to the nearest multiple of gridSize. Example with grid 5: 7 gives -2,
    /// giving 5, and 8 gives +2, giving 10.
    /// </summary>
    public static float gridCorrection(float magnitude, float gridSize) {
        float Remainder = magnitude % gridSize;
        if (Remainder < (gridSize / 2f)) {
            return -Remainder;
        } else {
            return gridSize - Remainder;
        }
    }

    public static Vector3 getSnappedAngle(float angle, Vector3 direction) {
        // Vector3.up is the axis to be rotated about as straight up from the object (just like rotating a car; it spins on its wheels, not on its side or nose).
        Quaternion spin = Quaternion.AngleAxis(-angle, Vector3.up);
        return spin * direction;
    }

    /// <summary>
    /// Computes ua, the position along p1 to p2 where the two infinite lines cross, and accepts
    /// crossings within ten segment lengths either side. For parallel lines bot is zero; the result
    /// is then infinite and returns false, or NaN when the lines coincide, which fails both
    /// comparisons and returns true.
    /// </summary>
    public static bool IntersectionExists(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4) {
        float ua;
        float x1 = p2.x - p1.x;
        float z1 = p2.z - p1.z;
        float x2 = p4.x - p3.x;
        float z2 = p4.z - p3.z;
        float bot = ((z2) * (x1)) - ((x2) * (z1));

        ua = ((x2) * (p1.z - p3.z) + (z2) * (p3.x - p1.x)) / bot;

        if (ua > 10 || ua < -10) { // use 10 instead of 1 as it needs to check beyond the lines.

            return false;
        }

        return true;
    }

    /// <summary>
    /// A point lies on the segment when its distances to both ends add up to the segment length
    /// within 0.0001. Example: A(0,0), B(4,0), C(2,0) gives 2 + 2 = 4.
    /// </summary>
    public static bool pointIsOnLine(Vector2 LineA, Vector2 LineB, Vector2 PointC) {
        float distanceACB = Vector2.Distance(LineA, PointC) + Vector2.Distance(LineB, PointC);
        float distanceAB = Vector2.Distance(LineA, LineB);

        if (distanceACB <= distanceAB + 0.0001f && distanceACB >= distanceAB - 0.0001f) {
            return true;

        } else {
            return false;
        }



    }
    public static bool pointIsOnLine(Vector3 LineA, Vector3 LineB, Vector3 PointC) {
        float distanceACB = Vector3.Distance(LineA, PointC) + Vector3.Distance(LineB, PointC);
        float distanceAB = Vector3.Distance(LineA, LineB);

        if (distanceACB <= distanceAB + 0.0001f && distanceACB >= distanceAB - 0.0001f) {
            return true;

        } else {
            return false;
        }



    }

    /// <summary>
    /// The tolerance applies to the summed distances, not the perpendicular gap, so it forms an
    /// ellipse around the segment.
    /// </summary>
    public static bool pointIsNearLine(Vector3 LineA, Vector3 LineB, Vector3 PointC, float Distance) {
        float distanceACB = Vector3.Distance(LineA, PointC) + Vector3.Distance(LineB, PointC);
        float distanceAB = Vector3.Distance(LineA, LineB);

        if (distanceACB <= distanceAB + Distance && distanceACB >= distanceAB - Distance) {
            return true;

        } else {
            return false;
        }



    }

    /// <summary>
    /// Intersects the perpendicular bisectors of AB and BC on the XZ plane, and Y stays zero.
    /// Example: (-1,0), (0,1), (1,0) as (x, z) gives slopes 1 and -1 and centre (0,0). Equal x
    /// values within a chord give an infinite slope.
    /// </summary>
    public static Vector3 circleCenter(Vector3 A, Vector3 B, Vector3 C) {


        float aSlope = (B.z - A.z) / (B.x - A.x);
        float bSlope = (C.z - B.z) / (C.x - B.x);

        Vector3 point = Vector3.zero;

        point.x = (aSlope * bSlope * (A.z - C.z) + bSlope * (A.x + B.x) - aSlope * (B.x + C.x)) / (2 * (bSlope - aSlope));

        if (aSlope != 0) {
            point.z = -1 * (point.x - (A.x + B.x) / 2) / aSlope + (A.z + B.z) / 2;
        } else {
            point.z = -1 * (point.x - (B.x + C.x) / 2) / bSlope + (B.z + C.z) / 2;
        }

        return point;
    }

    /// <summary>
    /// Distance to the segment, not the infinite line: t at or below zero measures from PointA, and
    /// t past the squared length measures from PointB.
    /// </summary>
    public static float DistanceToPoint(Vector3 point, Vector3 PointA, Vector3 PointB) {
        Vector3 p = point - PointA;
        Vector3 d = PointB - PointA;

        float t = Vector3.Dot(p, d);
        if (t <= 0) {
            return p.magnitude;
        }

        float d2 = Vector3.Dot(d, d);
        if (d2 <= t) {
            return (point - PointB).magnitude;
        }

        float f = t / d2;
        Vector3 q = PointA + f * d;

        return (point - q).magnitude;


    }

    /// <summary>
    /// Signed perpendicular distance, taken as the dot product with the left-hand normal. Example:
    /// line (0,0) to (1,0) and point (0,2) gives 2, and points on the other side are negative.
    /// </summary>
    public static float DistanceToPointVec2(Vector2 point, Vector2 lineStart, Vector2 lineEnd) {
        Vector2 lineDir = (lineEnd - lineStart).normalized;
        lineDir = new Vector2(-lineDir.y, lineDir.x);
        Vector2 hitDir = point - lineStart;

        return Vector2.Dot(lineDir, hitDir);


    }

    /// <summary>
    /// The result is positive when targetDir lies to the right of fwd viewed from above, negative
    /// to the left, and zero when they are parallel.
    /// </summary>
    public static float DirectionLeftRight(Vector3 fwd, Vector3 targetDir, Vector3 up) {
        //We could just use signed angle, but this means its faster. 
        Vector3 perp = Vector3.Cross(fwd, targetDir);

        return Vector3.Dot(perp, up);

    }

    /// <summary>
    /// Computes the 2D cross product of A to B with A to point on the XZ plane. Example: A(0,0),
    /// B(0,1) and point (1,0) gives -1, so right is negative, the reverse of DirectionLeftRight.
    /// </summary>
    public static float DetermineLeftOrRight(Vector3 LineA, Vector3 LineB, Vector3 point) {
        float x1 = LineB.x;
        float y1 = LineB.z;
        float x2 = LineA.x;
        float y2 = LineA.z;
        float x3 = point.x;
        float y3 = point.z;

        return (x1 - x2) * (y3 - y2) - (y1 - y2) * (x3 - x2);

    }

    /// <summary>
    /// Tests against the infinite line in slope-intercept form with a vertical tolerance of 0.001,
    /// so it does not limit the point to the segment.
    /// </summary>
    public static bool IsPointOnLine(Vector2 linePointA, Vector2 linePointB, Vector2 point) {
        float slope = (linePointB.y - linePointA.y) / (linePointB.x - linePointA.x);
        float b = linePointA.y - (slope * linePointA.x);

        if (Mathf.Abs(point.y - (slope * point.x + b)) < 0.001f) {
            return true;
        } else {
            return false;
        }

    }

    /// <summary>
    /// Uses v² / (2 μ g) with μ reduced by 0.1. Example: 20 m/s at friction 1.1 gives 400 / 19.62,
    /// about 20.4 m. Friction must exceed 0.1 for a positive result.
    /// </summary>
    public static float CalculateBrakingDistance(float velocity, float tireFriction) {
        return velocity * velocity / (2 * (tireFriction - 0.1f) * 9.81f);
    }

    /// <summary>
    /// Clamps the projection to the lane: points before the start return StartVec and points past
    /// the end return EndVec.
    /// </summary>
    public static Vector3 FindPointOnLane(Lane lane, Vector3 point) {
        Vector3 lineVec = lane.EndVec - lane.StartVec;
        Vector3 projectedPoint = ProjectPointOnLine(lane.StartVec, lineVec.normalized, point);
        int side = PointOnWhichSideOfLineSegment(lane.StartVec, lane.EndVec, projectedPoint);
        if (side == 0) {
            return projectedPoint;
        } else if (side == 1) {
            return lane.StartVec;
        } else if (side == 2) {
            return lane.EndVec;
        }
        return Vector3.zero;
    }

    /// <summary>
    /// lineVec must be unit length for t to be a distance and the result a true projection.
    /// </summary>
    public static Vector3 ProjectPointOnLine(Vector3 linePoint, Vector3 lineVec, Vector3 point) {
        Vector3 linePointToPoint = point - linePoint;
        float t = Vector3.Dot(linePointToPoint, lineVec);
        return linePoint + lineVec * t;
    }


    /// <summary>
    /// Returns 0 within the segment, 1 at or before linePoint1 and 2 beyond linePoint2. Length is
    /// compared from linePoint1 only, which matches a point already on the line.
    /// </summary>
    public static int PointOnWhichSideOfLineSegment(Vector3 linePoint1, Vector3 linePoint2, Vector3 point) {
        Vector3 lineVec = linePoint2 - linePoint1;
        Vector3 linePointToPoint = point - linePoint1;
        float t = Vector3.Dot(linePointToPoint, lineVec);
        if (t > 0) {
            if (linePointToPoint.magnitude <= lineVec.magnitude) {
                return 0;
            } else {
                return 2;
            }
        } else {
            return 1;
        }
    }


    /// <summary>
    /// Where the circle round (cx, cy) crosses the infinite line through point1 and point2; returns
    /// 0, 1 or 2 and fills that many outputs, in the order point1 to point2 (unused ones are NaN).
    /// Callers keep hits on the segment themselves with pointIsOnLine. Example: radius 1 round the
    /// origin and the line y = 0 give (-1, 0) and (1, 0).
    /// </summary>
    public static int FindLineCircleIntersections(float cx, float cy, float radius, Vector2 point1, Vector2 point2, out Vector2 intersection1, out Vector2 intersection2) {
        float dx = point2.x - point1.x;
        float dy = point2.y - point1.y;
        float A = dx * dx + dy * dy;
        float B = 2 * (dx * (point1.x - cx) + dy * (point1.y - cy));
        float C = (point1.x - cx) * (point1.x - cx) + (point1.y - cy) * (point1.y - cy) - radius * radius;
        float det = B * B - 4 * A * C;

        intersection1 = new Vector2(float.NaN, float.NaN);
        intersection2 = new Vector2(float.NaN, float.NaN);
        if (A <= 0.0000001f || det < 0) {
            return 0;
        }
        if (det == 0) {
            float t = -B / (2 * A);
            intersection1 = new Vector2(point1.x + t * dx, point1.y + t * dy);
            return 1;
        }
        float t1 = (-B - Mathf.Sqrt(det)) / (2 * A);
        float t2 = (-B + Mathf.Sqrt(det)) / (2 * A);
        intersection1 = new Vector2(point1.x + t1 * dx, point1.y + t1 * dy);
        intersection2 = new Vector2(point1.x + t2 * dx, point1.y + t2 * dy);
        return 2;
    }

}
