/*
 * Stores a quaternion as x, y, z, w in Data and derives its rotation angle and rotation vector; a
 * factory builds one from Euler angles in degrees. Angle normalizes Data in place before
 * computing, and RotVect calls Angle, so reading either property can change Data.
 */
using System;

namespace SOLSALOR.Etc
{
    public class Quat
    {
        /// <summary>
        /// Reading this rewrites Data. A negative w replaces the quaternion by its negation, which
        /// is the same rotation, and a w above 1 is clamped to 1. With w at least 0, the result
        /// lies between 0 and pi.
        /// </summary>
        public double Angle
        {
            get
            {
                if (Data[3] < 0.0)
                {
                    // Conjugate negates x, y and z; negating w as well gives -q.
                    var q = Conjugate;
                    q.Data[3] *= -1.0;
                    Data = q.Data;
                }

                if (Data[3] > 1.0)
                {
                    Data[3] = 1.0;
                }

                // atan2(|xyz|, w) is half the rotation angle, so it is doubled. For example,
                // w = cos(0.5) gives 1.0.
                double result = 2.0 * Math.Atan2(
                    Math.Sqrt(Data[0] * Data[0] + Data[1] * Data[1] + Data[2] * Data[2]),
                    Data[3]
                );
                if (result > Math.PI)
                {
                    return result - 2.0 * Math.PI;
                }

                return result;
            }
        }

        public Vector3D RotVect
        {
            get
            {
                // The axis is x, y, z divided by its length and then scaled by Angle. For a zero
                // rotation the length is 0, Div falls back to Double.Epsilon, and the result is
                // the zero vector.
                var v = new Vector3D(Data[0], Data[1], Data[2]);
                return v.Div(v.Norm).Mul(Angle);
            }
        }

        public double[] Data
        {
            get;
            private set;
        } = new double[4];

        /// <summary>
        /// Returns a new Quat and leaves this instance unchanged.
        /// </summary>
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
        /// Halves roll rx, pitch ry and yaw rz and combines them in yaw-pitch-roll order. For
        /// example, rx = 180 with ry = rz = 0 gives cos 90 = 0 and sin 90 = 1, so w = 0, x = 1 and
        /// y = z = 0.
        /// </summary>
        public static Quat FromEulerAnglesDeg(double rx, double ry, double rz)
        {
            double deg2rad = Math.PI / 180.0;

            double rollInRadians = rx * deg2rad;
            double pitchInRadians = ry * deg2rad;
            double yawInRadians = rz * deg2rad;

            double cosYaw = Math.Cos(yawInRadians * 0.5);
            double sinYaw = Math.Sin(yawInRadians * 0.5);

            double cosRoll = Math.Cos(rollInRadians * 0.5);
            double sinRoll = Math.Sin(rollInRadians * 0.5);

            double cosPitch = Math.Cos(pitchInRadians * 0.5);
            double sinPitch = Math.Sin(pitchInRadians * 0.5);

            var q = new Quat();

            q.Data[3] = cosYaw * cosRoll * cosPitch + sinYaw * sinRoll * sinPitch;
            q.Data[0] = cosYaw * sinRoll * cosPitch - sinYaw * cosRoll * sinPitch;
            q.Data[1] = cosYaw * cosRoll * sinPitch + sinYaw * sinRoll * cosPitch;
            q.Data[2] = sinYaw * cosRoll * cosPitch - cosYaw * sinRoll * sinPitch;

            return q;
        }
    }
}
