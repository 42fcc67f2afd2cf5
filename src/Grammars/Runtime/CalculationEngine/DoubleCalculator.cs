/*
 * Implements nullable double arithmetic and tolerant comparisons. Arithmetic returns null only
 * when both operands are null; a single null counts as 0. Every comparison is true when both
 * operands are null; otherwise values within the fault of each other count as equal.
 */
using System;

namespace Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Runtime.CalculationEngine
{
    public struct DoubleCalculator : ICalculator<double>
    {
        private static readonly double? NullValue = null;
        public double? Add(double? a, double? b)
        {
            // Add(null, 2) gives 2, while Add(null, null) gives null.
            if (!a.HasValue && !b.HasValue) return NullValue;
            return a.GetValueOrDefault() + b.GetValueOrDefault();
        }

        public double? Sub(double? a, double? b)
        {
            if (!a.HasValue && !b.HasValue) return NullValue;
            return a.GetValueOrDefault() - b.GetValueOrDefault();
        }

        public double? Mul(double? a, double? b)
        {
            if (!a.HasValue && !b.HasValue) return NullValue;
            return a.GetValueOrDefault() * b.GetValueOrDefault();
        }

        public double? Div(double? a, double? b)
        {
            if (!a.HasValue && !b.HasValue) return NullValue;
            // Div(1, null) computes 1 / 0, which is Infinity and becomes null; Div(0, 0) gives NaN
            // and also becomes null.
            var result = a.GetValueOrDefault() / b.GetValueOrDefault();
            if (double.IsNaN(result) || double.IsInfinity(result)) return NullValue;
            return result;
        }

        public bool LT(double? a, double? b, double fault)
        {
            // Both-null makes even LT true, matching the other comparisons.
            return !a.HasValue && !b.HasValue ||
                   Less(a.GetValueOrDefault(), b.GetValueOrDefault(), fault, false);
        }

        public bool GT(double? a, double? b, double fault)
        {
            return !a.HasValue && !b.HasValue ||
                   Greater(a.GetValueOrDefault(), b.GetValueOrDefault(), fault, false);
        }

        public bool LTE(double? a, double? b, double fault)
        {
            return !a.HasValue && !b.HasValue ||
                   Less(a.GetValueOrDefault(), b.GetValueOrDefault(), fault, true);
        }

        public bool GTE(double? a, double? b, double fault)
        {
            return !a.HasValue && !b.HasValue ||
                   Greater(a.GetValueOrDefault(), b.GetValueOrDefault(), fault, true);
        }

        public bool EQ(double? a, double? b, double fault)
        {
            // EQ(1.0, 1.05, 0.1) is true because the difference 0.05 is within the fault.
            return (!a.HasValue && !b.HasValue) || Math.Abs(a.GetValueOrDefault() - b.GetValueOrDefault()) <= fault;

        }
        public bool NE(double? a, double? b, double fault)
        {
            // When both values (nulls as zero) are zero, NE is false whatever the fault; NE(null,
            // 0, f) is false, and otherwise the difference must exceed the fault.
            return (!a.HasValue && !b.HasValue) || ((a.GetValueOrDefault() != 0 || b.GetValueOrDefault() != 0) && Math.Abs(a.GetValueOrDefault() - b.GetValueOrDefault()) > fault);
        }

        public double? Abs(double? a)
        {
            if (!a.HasValue)
                return a;
            return Math.Abs(a.Value);
        }

        public double? Floor(double? a)
        {
            if (!a.HasValue)
                return a;
            return Math.Floor(a.Value);
        }


        public double? Round(double? a, int precision, int function)
        {
            if (!a.HasValue)
                return a;
            // Precision and function are passed to Utils.Round unchanged.
            return Utils.Round(a.Value, precision, function);
        }


        public double? Nullif(double? a, double? b)
        {
            // Nulls compare as 0 here, so Nullif(0, null) returns null, and Nullif(null, 5)
            // returns a, which is null.
            if (a.GetValueOrDefault() != b.GetValueOrDefault())
            {
                return a;
            }
            return NullValue;
        }

        public double? Isnull(double? a, double? b)
        {
            if (!a.HasValue)
                return b;
            return a;
        }

        private static bool Less(double left, double right, double epsilon, bool orequal)
        {
            // Less(1.0, 1.05, 0.1, false) is false: within epsilon the values count as equal and
            // the result is orequal.
            if (Math.Abs(left - right) <= epsilon)
                return orequal;
            return left < right;
        }


        private static bool Greater(double left, double right, double epsilon, bool orequal)
        {
            if (Math.Abs(left - right) <= epsilon)
                return orequal;
            return left > right;
        }
    }
}
