using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace DRAVEVIO.Robotics.Controllers.RapidDomain
{
    /// <summary>
    /// A RAPID pos: x, y and z.
    /// </summary>
    public struct Pos
    {
        public double X;
        public double Y;
        public double Z;
    }

    /// <summary>
    /// A RAPID orient: the quaternion q1 to q4.
    /// </summary>
    public struct Orient
    {
        public double Q1;
        public double Q2;
        public double Q3;
        public double Q4;
    }

    /// <summary>
    /// A RAPID confdata: the axis quadrants cf1, cf4, cf6 and the configuration cfx.
    /// </summary>
    public struct ConfData
    {
        public int Cf1;
        public int Cf4;
        public int Cf6;
        public int Cfx;
    }

    /// <summary>
    /// A RAPID robjoint: the six robot axes in degrees.
    /// </summary>
    public struct RobJoint
    {
        public double Rax_1;
        public double Rax_2;
        public double Rax_3;
        public double Rax_4;
        public double Rax_5;
        public double Rax_6;
    }

    /// <summary>
    /// A RAPID extjoint: the six external axes (9E9 for an axis that is not there).
    /// </summary>
    public struct ExtJoint
    {
        public double Eax_a;
        public double Eax_b;
        public double Eax_c;
        public double Eax_d;
        public double Eax_e;
        public double Eax_f;
    }

    /// <summary>
    /// The coordinate system an offset is given in; the value goes to the controller as is.
    /// </summary>
    public enum CoordinateSystemType
    {
    }

    /// <summary>
    /// A RAPID robtarget: position, orientation, axis configuration and external axes.
    /// </summary>
    public struct RobTarget
    {
        public static readonly RobTarget Empty;

        public Pos Trans;
        public Orient Rot;
        public ConfData Robconf;
        public ExtJoint Extax;

        /// <summary>
        /// Sets the target from a RAPID literal such as
        /// "[[600,0,800],[1,0,0,0],[0,0,0,0],[9E9,9E9,9E9,9E9,9E9,9E9]]".
        /// </summary>
        public void FillFromString(string value)
        {
            double[][] parts = RapidLiteral.Parse(value, "robtarget", 3, 4, 4, 6);
            Trans.X = parts[0][0];
            Trans.Y = parts[0][1];
            Trans.Z = parts[0][2];
            Rot.Q1 = parts[1][0];
            Rot.Q2 = parts[1][1];
            Rot.Q3 = parts[1][2];
            Rot.Q4 = parts[1][3];
            Robconf.Cf1 = RapidLiteral.ToInt(parts[2][0], value);
            Robconf.Cf4 = RapidLiteral.ToInt(parts[2][1], value);
            Robconf.Cf6 = RapidLiteral.ToInt(parts[2][2], value);
            Robconf.Cfx = RapidLiteral.ToInt(parts[2][3], value);
            Extax = RapidLiteral.ToExtJoint(parts[3]);
        }
    }

    /// <summary>
    /// A RAPID jointtarget: robot axes and external axes.
    /// </summary>
    public struct JointTarget
    {
        public static readonly JointTarget Empty;

        public RobJoint RobAx;
        public ExtJoint ExtAx;

        /// <summary>
        /// Sets the target from a RAPID literal such as "[[0,0,0,0,90,0],[9E9,9E9,9E9,9E9,9E9,9E9]]".
        /// </summary>
        public void FillFromString(string value)
        {
            double[][] parts = RapidLiteral.Parse(value, "jointtarget", 6, 6);
            RobAx.Rax_1 = parts[0][0];
            RobAx.Rax_2 = parts[0][1];
            RobAx.Rax_3 = parts[0][2];
            RobAx.Rax_4 = parts[0][3];
            RobAx.Rax_5 = parts[0][4];
            RobAx.Rax_6 = parts[0][5];
            ExtAx = RapidLiteral.ToExtJoint(parts[1]);
        }
    }

    /// <summary>
    /// Reads RAPID record literals made of groups of numbers, "[[a,b],[c,d,e]]".
    /// </summary>
    internal static class RapidLiteral
    {
        /// <summary>
        /// Splits the literal into its groups, each of the given size; anything else is a
        /// FormatException naming the expected type.
        /// </summary>
        internal static double[][] Parse(string value, string typeName, params int[] sizes)
        {
            string text = value == null ? string.Empty : Regex.Replace(value, @"\s+", string.Empty);
            if (!text.StartsWith("[[") || !text.EndsWith("]]"))
            {
                throw new FormatException(string.Format("Not a {0} value: \"{1}\"", typeName, value));
            }
            string[] groups = text.Substring(2, text.Length - 4).Split(new string[] { "],[" }, StringSplitOptions.None);
            if (groups.Length != sizes.Length)
            {
                throw new FormatException(string.Format("Not a {0} value: \"{1}\"", typeName, value));
            }
            double[][] parts = new double[groups.Length][];
            for (int i = 0; i < groups.Length; i++)
            {
                string[] numbers = groups[i].Split(',');
                if (numbers.Length != sizes[i])
                {
                    throw new FormatException(string.Format("Not a {0} value: \"{1}\"", typeName, value));
                }
                parts[i] = new double[numbers.Length];
                for (int j = 0; j < numbers.Length; j++)
                {
                    parts[i][j] = double.Parse(numbers[j], NumberStyles.Float, CultureInfo.InvariantCulture);
                }
            }
            return parts;
        }

        internal static int ToInt(double number, string value)
        {
            if (number != Math.Floor(number) || Math.Abs(number) > int.MaxValue)
            {
                throw new FormatException(string.Format("Not an integer in \"{0}\": {1}", value, number));
            }
            return (int)number;
        }

        internal static ExtJoint ToExtJoint(double[] axes)
        {
            ExtJoint extax;
            extax.Eax_a = axes[0];
            extax.Eax_b = axes[1];
            extax.Eax_c = axes[2];
            extax.Eax_d = axes[3];
            extax.Eax_e = axes[4];
            extax.Eax_f = axes[5];
            return extax;
        }
    }
}
