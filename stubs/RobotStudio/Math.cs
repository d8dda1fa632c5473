// Stand-in for DRAVEVIO.Robotics.Math, the RobotStudio math library: vectors and rigid transforms
// (a rotation and a translation), with the members the smart components use.
using System;

namespace DRAVEVIO.Robotics.Math
{
    public struct Vector2
    {
        public double u, v;
    }

    public struct Vector3
    {
        public double x, y, z;

        public Vector3(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    /// <summary>
    /// A rigid transform: rotation r (row-major 3x3) and translation t. EulerZYX holds the angles
    /// (x, y, z) in radians of the rotation Rz(z) * Ry(y) * Rx(x).
    /// </summary>
    public struct Matrix4
    {
        double r00, r01, r02, r10, r11, r12, r20, r21, r22, tx, ty, tz;

        public Matrix4(Vector3 translation, Vector3 eulerZYX) : this()
        {
            EulerZYX = eulerZYX;
            Translation = translation;
        }

        public static Matrix4 Identity
        {
            get { return new Matrix4 { r00 = 1, r11 = 1, r22 = 1 }; }
        }

        public Vector3 Translation
        {
            get { return new Vector3(tx, ty, tz); }
            set { tx = value.x; ty = value.y; tz = value.z; }
        }

        public Vector3 EulerZYX
        {
            get
            {
                return new Vector3(System.Math.Atan2(r21, r22),
                    System.Math.Atan2(-r20, System.Math.Sqrt(r00 * r00 + r10 * r10)),
                    System.Math.Atan2(r10, r00));
            }
            set
            {
                double ca = System.Math.Cos(value.x), sa = System.Math.Sin(value.x);
                double cb = System.Math.Cos(value.y), sb = System.Math.Sin(value.y);
                double cc = System.Math.Cos(value.z), sc = System.Math.Sin(value.z);
                r00 = cc * cb; r01 = cc * sb * sa - sc * ca; r02 = cc * sb * ca + sc * sa;
                r10 = sc * cb; r11 = sc * sb * sa + cc * ca; r12 = sc * sb * ca - cc * sa;
                r20 = -sb; r21 = cb * sa; r22 = cb * ca;
            }
        }

        /// <summary>
        /// Inverts in place, using the transpose of the rotation.
        /// </summary>
        public void InvertRigid()
        {
            Matrix4 m = this;
            r01 = m.r10; r02 = m.r20; r10 = m.r01; r12 = m.r21; r20 = m.r02; r21 = m.r12;
            tx = -(r00 * m.tx + r01 * m.ty + r02 * m.tz);
            ty = -(r10 * m.tx + r11 * m.ty + r12 * m.tz);
            tz = -(r20 * m.tx + r21 * m.ty + r22 * m.tz);
        }

        public static Matrix4 operator *(Matrix4 a, Matrix4 b)
        {
            return new Matrix4
            {
                r00 = a.r00 * b.r00 + a.r01 * b.r10 + a.r02 * b.r20,
                r01 = a.r00 * b.r01 + a.r01 * b.r11 + a.r02 * b.r21,
                r02 = a.r00 * b.r02 + a.r01 * b.r12 + a.r02 * b.r22,
                r10 = a.r10 * b.r00 + a.r11 * b.r10 + a.r12 * b.r20,
                r11 = a.r10 * b.r01 + a.r11 * b.r11 + a.r12 * b.r21,
                r12 = a.r10 * b.r02 + a.r11 * b.r12 + a.r12 * b.r22,
                r20 = a.r20 * b.r00 + a.r21 * b.r10 + a.r22 * b.r20,
                r21 = a.r20 * b.r01 + a.r21 * b.r11 + a.r22 * b.r21,
                r22 = a.r20 * b.r02 + a.r21 * b.r12 + a.r22 * b.r22,
                tx = a.r00 * b.tx + a.r01 * b.ty + a.r02 * b.tz + a.tx,
                ty = a.r10 * b.tx + a.r11 * b.ty + a.r12 * b.tz + a.ty,
                tz = a.r20 * b.tx + a.r21 * b.ty + a.r22 * b.tz + a.tz
            };
        }
    }
}
