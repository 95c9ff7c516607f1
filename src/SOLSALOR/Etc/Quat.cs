using System;

namespace SOLSALOR.Etc
{
    /// <summary>
    /// Unit quaternion stored as x, y, z in Data[0..2] and the scalar part w in Data[3].
    /// </summary>
    public class Quat
    {
        public double Angle
        {
            get
            {
                // A negative w is flipped to the equivalent quaternion with positive w, so the
                // angle stays in 0..pi. This rewrites Data in place.
                if (Data[3] < 0.0)
                {
                    var q = Conjugate;
                    q.Data[3] *= -1.0;
                    Data = q.Data;
                }

                // Rounding can push w slightly above 1; clamping keeps the atan2 input in range.
                if (Data[3] > 1.0)
                {
                    Data[3] = 1.0;
                }

                // atan2(|xyz|, w) is half the rotation angle, so it is doubled. For example,
                // w = cos(0.5) gives 1.0.
                double result = 2.0 * System.Math.Atan2(
                    System.Math.Sqrt(Data[0] * Data[0] + Data[1] * Data[1] + Data[2] * Data[2]),
                    Data[3]
                );
                if (result > Math.PI)
                {
                    return result - 2.0 * Math.PI;
                }

                return result;
            }
        }

        /// <summary>
        /// Rotation-vector form is the unit axis scaled by Angle. A zero axis divides by
        /// Double.Epsilon instead of zero, which yields NaN for a zero vector.
        /// </summary>
        public Vector3D RotVect
        {
            get
            {
                var v = new Vector3D(Data[0], Data[1], Data[2]);
                return v.Div(v.Norm).Mul(Angle);
            }
        }

        public double[] Data
        {
            get;
            private set;
        } = new double[4];

        public Quat Conjugate
        {
            get
            {
                var q = new Quat();
                q.Data[0] = -1.0 * Data[0];
                q.Data[1] = -1.0 * Data[1];
                q.Data[2] = -1.0 * Data[2];
                q.Data[3] = Data[3];

                return q;
            }
        }

        /// <summary>
        /// Builds the quaternion from rx, ry and rz given in degrees and converted to radians. Each
        /// factor uses a half angle, so 90 degrees gives cos(45 degrees).
        /// </summary>
        public static Quat FromEulerAnglesDeg(double rx, double ry, double rz)
        {
            double deg2rad = Math.PI / 180.0;

            double rollInRadians = rx * deg2rad;
            double pitchInRadians = ry * deg2rad;
            double yawInRadians = rz * deg2rad;

            double cycx = Math.Cos(yawInRadians * 0.5);
            double sycx = Math.Sin(yawInRadians * 0.5);

            double cxcx = Math.Cos(rollInRadians * 0.5);
            double sxcx = Math.Sin(rollInRadians * 0.5);

            double cycz = Math.Cos(pitchInRadians * 0.5);
            double sycz = Math.Sin(pitchInRadians * 0.5);

            var q = new Quat();

            // The scalar part is written to Data[3], matching the layout Angle and RotVect read.
            q.Data[3] = cycx * cxcx * cycz + sycx * sxcx * sycz;
            q.Data[0] = cycx * sxcx * cycz - sycx * cxcx * sycz;
            q.Data[1] = cycx * cxcx * sycz + sycx * sxcx * cycz;
            q.Data[2] = sycx * cxcx * cycz - cycx * sxcx * sycz;

            return q;
        }
    }
}
