// Stand-in for the maker's framework: comparisons of doubles with a tolerance.
using System;

namespace NorveVia.UI.Framework.Extensions.Doubles
{
    public static class DoubleExtensions
    {
        /// <summary>Tolerance of the comparisons that take none.</summary>
        private const double DefaultEpsilon = 1e-6;

        public static bool NearlyEqual(this double a, double b) => NearlyEqual(a, b, DefaultEpsilon);

        public static bool NearlyZero(this double a, double epsilon) => NearlyEqual(a, 0, epsilon);

        public static bool LesserOrNearlyEqual(this double a, double b) => LesserOrNearlyEqual(a, b, DefaultEpsilon);

        public static bool LesserOrNearlyEqual(this double a, double b, double epsilon) => a < b || NearlyEqual(a, b, epsilon);

        public static bool LargerOrNearlyEqual(this double a, double b) => a > b || NearlyEqual(a, b, DefaultEpsilon);

        private static bool NearlyEqual(double a, double b, double epsilon) => a.Equals(b) || Math.Abs(a - b) <= epsilon;
    }
}
