/*
 * Builds a clamped uniform B-spline over a fixed set of control points and samples positions on
 * it. The constructor fixes the degree and knot vector. Evaluate sums each point times its basis
 * value from CalculateWeight, with parameter t running from 0 to the point count. BuildSmoothLUT
 * must be called before the smooth and curvature methods give distance-based results, because it
 * builds the table from distance fraction to curve time and sets the length.
 */
using System;
using UnityEngine;

public class NURBS
{
    Vector3[] _points;
    int _degree = 1;
    float[] _knotVector;
    float _maxEvaluationValue;
    float _length;
    const int SmoothLUTSize = 1000;
    float[] _smoothLUT;
    bool _hasSmoothLUT;



    public NURBS(Vector3[] points, int degree = 3)
    {
        _points = points;
        var nbrPoints = _points.Length;
        // Capped at one below the point count, so two points give a straight line.
        _degree = Math.Min(degree, nbrPoints - 1);

        _maxEvaluationValue = nbrPoints;
        var knotLength = (_degree + nbrPoints + 1);

        _knotVector = new float[knotLength];

        float internalKnots = (knotLength - 2 * _degree - 1);
        float stepToMax = _maxEvaluationValue / internalKnots;

        for (int i = 0; i < _knotVector.Length; i++)
        {
            // Example with 5 points and degree 3: the step is 5 / 2 = 2.5, so the knots are
            // 0,0,0,0,2.5,5,5,5,5. The repeated end knots make the curve start on its first point
            // and end on its last.
            _knotVector[i] = Mathf.Clamp((i - _degree) * stepToMax, 0, _maxEvaluationValue);
        }


    }

    public float GetLength()
    {
        return _length;
    }

    public Vector3 GetPoint(int index)
    {
        return _points[index];
    }

    public int GetNbrPoints()
    {
        return _points.Length;
    }

    public Vector3 Evaluate(float t)
    {
        if (t <= 0)
        {
            return _points[0];
        }
        if (t >= _maxEvaluationValue)
        {
            return _points[_points.Length - 1];
        }
        Vector3 result = new Vector3(0, 0, 0);
        for (int i = 0; i < _points.Length; i++)
        {
            float weight = CalculateWeight(i, _degree, _knotVector, t);
            result += _points[i] * weight;
        }
        return result;
    }
    public Vector3 EvaluateNormalized(float t)
    {

        return Evaluate(t * _maxEvaluationValue);
    }

    public Vector3 EvaluateNormalizedSmooth(float t)
    {
        if (_hasSmoothLUT)
        {
            // t = 0 gives slot 0; t = 1 gives 999.5, which rounds to 1000 and is clamped to 999.
            int index = Mathf.Clamp(Mathf.RoundToInt(t * SmoothLUTSize - 0.5f), 0, SmoothLUTSize - 1);
            return EvaluateNormalized(_smoothLUT[index]);
        }

        return EvaluateNormalized(t);
    }

    /// <summary>
    /// Computes one basis value for point p at t. It first sets degree-0 values for the spans that
    /// point covers, then raises them one degree per pass, working in place in N.
    /// </summary>
    float CalculateWeight(int p, int degree, float[] kv, float t)
    {
        float[] N = new float[degree + 1];
        int x;
        int numberOfIntervals = kv.Length - 1;
        //Condition to prevent rounding errors.
        if (p == 0 && t == kv[0] ||
            p == numberOfIntervals - degree - 1 && t == kv[numberOfIntervals])
        {
            // Sets the first basis to 1 at the start knot and the last basis to 1 at the end knot,
            // where the half-open span test below would otherwise give 0 for the last.
            return 1;
        }

        if (t < kv[p] || t >= kv[p + degree + 1])
        {
            return 0;
        }

        for (x = 0; x <= degree; x++)
        {
            if (t >= kv[p + x] && t < kv[p + x + 1])
            {
                N[x] = 1;
            }
            else
            {
                N[x] = 0;
            }
        }

        for (int i = 1; i <= degree; i++)
        {
            float saved;
            float tm;

            if (N[0] == 0)
            {
                saved = 0;
            }
            else
            {
                saved = ((t - kv[p]) * N[0]) / (kv[p + i] - kv[p]);
            }

            for (int j = 0; j < (degree - i + 1); j++)
            {
                float Uleft = kv[p + j + 1];
                float Uright = kv[p + j + i + 1];

                if (N[j + 1] == 0)
                {
                    N[j] = saved;
                    saved = 0;
                }
                else
                {
                    tm = N[j + 1] / (Uright - Uleft);
                    N[j] = saved + (Uright - t) * tm;
                    saved = (t - Uleft) * tm;
                }
            }
        }
        return N[0];
    }

    public void BuildSmoothLUT()
    {
        var lastPos = Vector3.zero;
        float[] distances = new float[SmoothLUTSize];
        for (int i = 0; i < SmoothLUTSize; i++)
        {
            // Sums straight-line steps between 1000 evenly spaced samples as an estimate of arc
            // length.
            var time = i / (float)(SmoothLUTSize - 1);
            var pos = EvaluateNormalized(time);
            if (i > 0)
            {
                var distance = (pos - lastPos).magnitude;
                distances[i] = distances[(i - 1)] + distance;
            }
            else
            {
                distances[i] = 0;
            }
            lastPos = pos;
        }

        //Scale 0-1
        float scale = distances[distances.Length - 1];
        for (int i = 0; i < SmoothLUTSize; i++)
        {
            distances[i] = distances[i] / scale;
        }
        _smoothLUT = new float[SmoothLUTSize];

        for (int j = 0; j < SmoothLUTSize; j++)
        {
            // Each slot stores the time of the first sample whose distance fraction passes the
            // target, so equal steps in t cover roughly equal distance.
            float desiredDistance = (j - 0.5f) / (SmoothLUTSize - 1);
            for (int i = 0; i < SmoothLUTSize; i++)
            {
                if (distances[i] > desiredDistance)
                {
                    var outTime = i / (float)(SmoothLUTSize - 1);
                    _smoothLUT[j] = outTime;
                    break;
                }
            }
        }
        _hasSmoothLUT = true;
        // Until this runs, GetLength returns 0 and EvaluateNormalizedSmooth uses plain normalized
        // time.
        _length = scale;
    }

    public float GetCurvatureNormalizedSmooth(float t, float distance)
    {
        // Distance 2 on a curve of length 10 at t = 0.5 samples at t 0.3, 0.5 and 0.7.
        var pLeft = EvaluateNormalizedSmooth(t - distance / _length);
        var pCenter = EvaluateNormalizedSmooth(t);
        var pRight = EvaluateNormalizedSmooth(t + distance / _length);

        var leftDirection = (pCenter - pLeft);
        var rightDirection = pRight - pCenter;
        // Zero when a segment has no length, e.g. when t is at an end and two samples clamp to the
        // same point.
        if (leftDirection.magnitude == 0)
        {
            return 0;
        }
        leftDirection.Normalize();
        if (rightDirection.magnitude == 0)
        {
            return 0;
        }
        rightDirection.Normalize();

        // Degrees of turn: 0 on a straight stretch, 90 at a right-angle corner.
        return Vector3.Angle(leftDirection, rightDirection);
    }
}
