/*
 * A three-component vector whose Div and Mul return new vectors and leave the original unchanged.
 */
using System;

namespace SOLSALOR.Etc
{
    public class Vector3D
    {
        public double Norm => Math.Sqrt(Data[0] * Data[0] + Data[1] * Data[1] + Data[2] * Data[2]);

        public double[] Data
        {
            get;
            private set;
        } = new double[3];

        public Vector3D(double x, double y, double z)
        {
            Data[0] = x;
            Data[1] = y;
            Data[2] = z;
        }

        /// <summary>
        /// Leaves all three components at zero.
        /// </summary>
        public Vector3D() { }

        /// <summary>
        /// Dividing by zero uses Double.Epsilon instead, so a zero vector stays zero while nonzero
        /// components become very large or infinite.
        /// </summary>
        public Vector3D Div(double f)
        {
            double divisor = f == 0.0 ? Double.Epsilon : f;

            return new Vector3D(
                Data[0] / divisor,
                Data[1] / divisor,
                Data[2] / divisor
            );
        }

        public Vector3D Mul(double f)
        {
            return new Vector3D(
                Data[0] * f,
                Data[1] * f,
                Data[2] * f
            );
        }
    }
}
