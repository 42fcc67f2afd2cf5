/*
 * Integer arithmetic for the matrix engine with null-aware rules: an arithmetic result is null
 * only when both operands are null, otherwise a missing operand counts as zero. Comparisons also
 * treat nulls as zero and use a tolerance: values whose difference is within it count as equal, so
 * LT and GT give false and LTE and GTE give true.
 */
using System;

namespace Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Runtime.CalculationEngine
{
  public struct IntCalculator : ICalculator<int>
  {
    public int? Add(int? a, int? b)
    {
      // Example: Add(null, 5) gives 5 and Add(null, null) gives null.
      if (a != null || b != null)
        return a.GetValueOrDefault() + b.GetValueOrDefault();
      return null;
    }

    public int? Sub(int? a, int? b)
    {
      if (a != null || b != null)
        return a.GetValueOrDefault() - b.GetValueOrDefault();
      return null;
    }

    public int? Mul(int? a, int? b)
    {
      if (a != null || b != null)
        return a.GetValueOrDefault() * b.GetValueOrDefault();
      return null;
    }

    public int? Div(int? a, int? b)
    {
      // Integer division truncates toward zero: Div(7, 2) gives 3 and Div(-7, 2) gives -3.
      if (a != null || b != null)
        return a.GetValueOrDefault() / b.GetValueOrDefault();
      return null;
    }

    public bool LT(int? a, int? b, double fault)
    {
      return Less(a.GetValueOrDefault(), b.GetValueOrDefault(), fault, false);
    }

    public bool GT(int? a, int? b, double fault)
    {
      return Greater(a.GetValueOrDefault(), b.GetValueOrDefault(), fault, false);
    }

    public bool LTE(int? a, int? b, double fault)
    {
      return Less(a.GetValueOrDefault(), b.GetValueOrDefault(), fault, true);
    }

    public bool GTE(int? a, int? b, double fault)
    {
      return Greater(a.GetValueOrDefault(), b.GetValueOrDefault(), fault, true);
    }

    public bool EQ(int? a, int? b, double fault)
    {
      // With fault 1, EQ(3, 4) is true and NE(3, 4) is false; nulls compare as 0.
      return Math.Abs(a.GetValueOrDefault() - b.GetValueOrDefault()) <= fault;
    }

    public bool NE(int? a, int? b, double fault)
    {
      return Math.Abs(a.GetValueOrDefault() - b.GetValueOrDefault()) > fault;
    }

    public int? Abs(int? a)
    {
      if (a == null)
        return a;
      return Math.Abs((int)a);
    }

    /// <summary>
    /// Integers are already whole, so the value is returned unchanged.
    /// </summary>
    public int? Floor(int? a)
    {
      return a;
    }

    public int? Round(int? a, int precision, int function)
    {
      if (a == null)
        return a;
      return (int?)Utils.Round(a.GetValueOrDefault(), precision, function);
    }

    public int? Nullif(int? a, int? b)
    {
      // Nulls compare as 0 here, so Nullif(null, 0) and Nullif(5, 5) give null while Nullif(5, 3)
      // gives 5.
      return a.GetValueOrDefault() != b.GetValueOrDefault() ? a : null;
    }

    public int? Isnull(int? a, int? b)
    {
      return a == null ? b : a;
    }

    private static bool Less(int left, int right, double epsilon, bool orequal)
    {
      // Example: Less(3, 4, 1, false) is false because the values fall within the tolerance, while
      // Less(3, 5, 1, false) is true.
      if (Math.Abs(left - right) <= epsilon) return orequal;
      return left < right;
    }

    private static bool Greater(int left, int right, double epsilon, bool orequal)
    {
      if (Math.Abs(left - right) <= epsilon) return orequal;
      return left > right;
    }
  }

}
