using Sce.PlayStation.Core;

namespace TwoDeePSM
{
    /// <summary>
    /// Mutable value type; assigning or passing it copies both components.
    /// </summary>
    public struct SVector2D
    {
        public float fX;
        public float fY;

        public SVector2D(float fX, float fY)
        {
            this.fX = fX;
            this.fY = fY;
        }

        public SVector2D(SVector2D xV)
        {
            fX = xV.fX;
            fY = xV.fY;
        }

        /// <summary>
        /// Overwrites this instance and returns a copy, so the returned value can be chained while
        /// this one keeps the new values.
        /// </summary>
        public SVector2D CopyFrom(SVector2D xV)
        {
            fX = xV.fX; fY = xV.fY;
            return this;
        }

        // ARITHMETIC OPERATORS
        public static SVector2D operator -(SVector2D xV) // unary minus
        {
            SVector2D res = new SVector2D(-xV.fX, -xV.fY);
            return res;
        }

        public static SVector2D operator +(SVector2D value, SVector2D xV)
        {
            SVector2D res = new SVector2D(value.fX + xV.fX, value.fY + xV.fY);
            return res;
        }

        public static SVector2D operator -(SVector2D value, SVector2D xV)
        {
            SVector2D res = new SVector2D(value.fX - xV.fX, value.fY - xV.fY);
            return res;
        }

        public static SVector2D operator *(SVector2D value, float fValue) // multiply by float
        {
            SVector2D res = new SVector2D() { fX = value.fX * fValue, fY = value.fY * fValue };
            return res;
        }

        /// <summary>
        /// Component-wise product, not a dot product: (2,3)*(4,5) gives (8,15).
        /// </summary>
        public static SVector2D operator *(SVector2D value1, SVector2D value2)
        {
            SVector2D res = new SVector2D() { fX = value1.fX * value2.fX, fY = value1.fY * value2.fY };
            return res;
        }

        public static SVector2D operator /(SVector2D value, float fValue) // divide by float
        {
            SVector2D res = new SVector2D() { fX = value.fX / fValue, fY = value.fY / fValue};
            return res;
        }

        /// <summary>
        /// With the vector on the left, the matrix is applied through PreTransform.
        /// </summary>
        public static SVector2D operator *(SVector2D value, SMatrix2D xMtx)
        {
            return xMtx.PreTransform(value);
        }

        // OTHER CMATH OPERATIONS
        public static float Distance(SVector2D value1, SVector2D value2)
        {
            float p1 = value1.fX - value2.fX;
            float p2 = value1.fY - value2.fY;
            float p3 = p1 * p1 + p2 * p2;
            return (float)CMath.Sqrt(p3);
        }

        public bool ApproxEquals(SVector2D xV)
        {
            // The bounds are strict on both axes, so a difference of exactly 0.001 counts as not
            // equal.
            const float delta = 0.001f;
            return xV.fX > fX - delta && xV.fX < fX + delta &&
                xV.fY > fY - delta && xV.fY < fY + delta;
        }

        public float Dot2(SVector2D xV)
        {
            return fX * xV.fX + fY * xV.fY;
        }

        public float MagnitudeSquared()
        {
            return fX * fX + fY * fY;
        }

        public float Magnitude()
        {
            return (float)CMath.Sqrt(MagnitudeSquared());
        }

        /// <summary>
        /// Returns the length before scaling. A zero vector is left unchanged and returns 0, so
        /// callers can test for 0 instead of getting NaN.
        /// </summary>
        public float Normalize()
        {
            float p1 = Magnitude();

            if (p1 != 0f)
            {
                fX /= p1;
                fY /= p1;
            }
            return p1;
        }

        public SVector2D Lerp(SVector2D xTarget, float fLerp)
        {
            // fLerp is clamped to 0..1, so this never extrapolates; LerpUnclamped does.
            float p1 = CMath.Clamp(fLerp, 0f, 1f);
            float p2 = 1f - p1;

            SVector2D res = new SVector2D(fX * p2 + xTarget.fX * p1, fY * p2 + xTarget.fY * p1);
            return res;
        }

        public SVector2D LerpUnclamped(SVector2D xTarget, float fLerp)
        {
            float p1 = 1f - fLerp;

            SVector2D res = new SVector2D(fX * p1 + xTarget.fX * fLerp, fY * p1 + xTarget.fY * fLerp);
            return res;
        }

        /// <summary>
        /// Writes the result into this vector rather than returning it. s runs from 0 at p1 to 1 at
        /// p2.
        /// </summary>
        public void CatmullRom(SVector2D p0, SVector2D p1, SVector2D p2, SVector2D p3, float s)
        {
            var s2 = s * s;
            var s3 = s2 * s;

            //This is one of many equivalent forms of the basis matrix:
            /*
            [ 0.0,  1.0,  0.0,  0.0],
            [-0.5,  0.0,  0.5,  0.0],
            [ 1.0, -2.5,  2.0, -0.5],
            [-0.5,  1.5, -1.5,  0.5];
             */
            //It is based on four 2D points p0, p1, p2, and p3. Plugging these points, in order, into the equation:

            //    f(s) = [s^3 s^2 s 1] * Basis * [p0 p1 p2 p3]

            //yields the position of the point between p1 and p2. when s is zero, you get the position of p1; when it's 1 you get p2. The tangent vector is a derivative of this equation:

            //    d/ds f(s) = [3s^2 2s 1 0] * Basis * [p0 p1 p2 p3]
            var b0 = (-1.0f * s3 + 2.0f * s2 - s + 0.0f) * 0.5f; // extract coefficients
            var b1 = (-3.0f * s3 + 4.0f * s2 + s + 0.0f) * 0.5f;
            var b2 = (3.0f * s3 - 5.0f * s2 + 0.0f * s + 2.0f) * 0.5f;
            var b3 = (1.0f * s3 - 1.0f * s2 + 0.0f * s + 0.0f) * 0.5f;

            var res = p0 * b0 + p1 * b2 + p2 * b1 + p3 * b3; // evaluate spline
            fX = res.fX;
            fY = res.fY;
        }

        public static SVector2D Max(ref SVector2D v1, ref SVector2D v2)
        {
            return new SVector2D(CMath.Max(v1.fX, v2.fX), CMath.Max(v1.fY, v2.fY));
        }

        public static SVector2D Min(ref SVector2D v1, ref SVector2D v2)
        {
            return new SVector2D(CMath.Min(v1.fX, v2.fX), CMath.Min(v1.fY, v2.fY));
        }

        // With 0 degrees pointing screen up and positive direction clockwise
        public float ToAngle()
        {
            // Uses ATan2(x, -y) with y growing downwards: (0,-1) gives 0, (1,0) gives 90, (0,1)
            // gives 180 and (-1,0) gives -90, so the result lies in -180..180.
            return 360.0f * (CMath.ATan2(fX, -fY) / (2.0f * CMath.Pi));
        }
    }
}
