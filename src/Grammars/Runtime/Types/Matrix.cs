/*
 * Holds a value as a list of raw submatrices, each with a section, row keys and column names, and
 * implements arithmetic, comparison and cell-wise functions over them, with null handling left to
 * the calculator type C. Arithmetic goes through DoOperation, which pairs every compatible left
 * and right submatrix and broadcasts the smaller one across the larger. Comparisons go through
 * DoCompare, which pairs them the same way but must then settle on one boolean result. It prefers
 * same-sized, then other non-scalar, then scalar pairings, and throws when the choice is ambiguous
 * or nothing fits. Abs, Floor and Round overwrite values in place.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Runtime.CalculationEngine;
using Irony.Interpreter;

namespace Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Runtime.Types
{
  public class Matrix<T, C>
    where T : struct
    where C : ICalculator<T>, new()
  {
    /// <summary>
    /// Static, so shared by every comparison on this closed generic type; when set, DoCompare
    /// rounds both operands to its Precision and uses its Fault as the equality tolerance.
    /// </summary>
    public static IArithmeticSetup ArithmeticSetup;
    /// <summary>
    /// Passed to every BooleanMatrix that DoCompare creates.
    /// </summary>
    public static bool Weak;
    protected delegate Boolean CompareOp(T? value1, T? value2, double fault);
    public delegate Matrix<T, C> UnaryFunction(Matrix<T, C> matrix);
    protected delegate T? ValueOp(T? value1, T? value2);
    /// <summary>
    /// One calculator instance per closed generic type; its methods serve as the ValueOp and
    /// CompareOp delegates in the operators.
    /// </summary>
    private static readonly C s_calculator = new C();

    /// <summary>
    /// Several entries are alternative candidates for the same value; comparisons must reduce them
    /// to one.
    /// </summary>
    public List<RawMatrix<T>> Matrixes = new List<RawMatrix<T>>();

    public Matrix()
    {
    }

    public Matrix(int section, IEnumerable<string[]> rows, IEnumerable<string> columns)
    {
      Matrixes.Add(new RawMatrix<T>(section, rows, columns));
    }

    public int Count
    {
      get { return Matrixes.Count; }
    }

    public static Matrix<T, C> CreateScalarMatrix(T? value)
    {
      return new Matrix<T, C> {Matrixes = {RawMatrix<T>.CreateScalarMatrix(value)}};
    }

    /// <summary>
    /// Returns every cell-wise combination of compatible left and right submatrices. Incompatible
    /// pairs are skipped, so if nothing fits the result is empty rather than an exception.
    /// </summary>
    protected static Matrix<T, C> DoOperation(Matrix<T, C> leftMatrix, Matrix<T, C> rightMatrix, ValueOp op)
    {
      var superMatrix = new Matrix<T, C>();
      var strongOnlyMatrix = new Matrix<T, C>();
      // When one side has a single submatrix and the other has several, the other side is narrowed
      // to submatrices with the same row and column counts, if any exist; otherwise it is left
      // whole.
      if (leftMatrix.Count > 1 || rightMatrix.Count > 1)
      {
        // Одна из матриц составная — надо составить все возможные комбинации,
        // если где-то будут несовпадения размерности подматриц, то просто продолжить
        var singleMatrix = new Matrix<T, C>();
        var multiMatrix = new Matrix<T, C>();
        // Records which side held the single submatrix, so the narrowed set replaces the other
        // side.
        var fromLeft = true;
        if (leftMatrix.Count == 1)
        {
          singleMatrix = leftMatrix;
          multiMatrix = rightMatrix;
        }
        if (rightMatrix.Count == 1)
        {
          fromLeft = false;
          singleMatrix = rightMatrix;
          multiMatrix = leftMatrix;
        }
        // If neither side has exactly one submatrix, singleMatrix stays empty and no narrowing
        // happens; a single scalar is also left to broadcast normally.
        if (singleMatrix.Count != 0 && !singleMatrix.Matrixes[0].IsScalar())
        {
          // Скалярные матрицы будут обработаны дальше
          var single = singleMatrix.Matrixes[0];
          var multi = new Matrix<T, C>();
          for (var i = 0; i < multiMatrix.Count; i++)
          {
            if (single.RowCount == multiMatrix.Matrixes[i].RowCount &&
                single.ColCount == multiMatrix.Matrixes[i].ColCount)
            {
              multi.Matrixes.Add(multiMatrix.Matrixes[i]);
            }
          }
          if (multi.Count > 0)
          {
            if (fromLeft)
              rightMatrix = multi;
            else
              leftMatrix = multi;
          }
        }
      }
      foreach (var leftRaw in leftMatrix.Matrixes)
      {
        foreach (var rightRaw in rightMatrix.Matrixes)
        {
          if (leftRaw.IsCompatible(rightRaw))
          {
            // The super side supplies the result's layout, and the sub side is read with indices
            // that advance only along a dimension longer than one.
            var leftSuper = leftRaw.IsSuper(rightRaw);

            // The result is built from the super submatrix, and each cell is then overwritten by
            // op.
            var raw = new RawMatrix<T>(leftSuper ? leftRaw : rightRaw);
            var superCount = leftSuper ? leftRaw.ColCount : rightRaw.ColCount;
            var superRowCount = leftSuper ? leftRaw.RowCount : rightRaw.RowCount;
            var subCount = leftSuper ? rightRaw.ColCount : leftRaw.ColCount;
            var subRowCount = leftSuper ? rightRaw.RowCount : leftRaw.RowCount;
            // Example: a 3x2 super with a 3x1 sub keeps subCol at 0, so each row's single sub
            // value meets both columns while subRow follows row; a 1x1 sub stays at [0,0] for
            // every cell.
            for (int row = 0, subRow = 0; row < superRowCount; row++)
            {
              for (int col = 0, subCol = 0; col < superCount; col++)
              {
                raw[row, col] = leftSuper ? op(leftRaw[row, col], rightRaw[subRow, subCol]) : op(leftRaw[subRow, subCol], rightRaw[row, col]);
                if (subCount > 1) subCol++;
              }
              if (subRowCount > 1) subRow++;
            }

            superMatrix.Matrixes.Add(raw);
            // Pairs that also pass IsStrongCompatible are collected separately for the shrink step
            // below.
            if (leftRaw.IsStrongCompatible(rightRaw))
              strongOnlyMatrix.Matrixes.Add(raw);
          }
        }
      }
      // When more than one combination was produced and some came from strongly compatible pairs,
      // only those are returned, and a trace line logs the operands and the discarded result.
      if (superMatrix.Count > 1 && strongOnlyMatrix.Count > 0)
      {
        Trace.WriteLine("shrink: " + op.Method.Name + "(" + leftMatrix + "," + rightMatrix + ") => " + superMatrix);
        superMatrix = strongOnlyMatrix;
      }
      return superMatrix;
    }

    internal static bool IsScalar(RawMatrix<T> matrix)
    {
      if (matrix.IsScalar())
        return true;
      return false;
    }

    private delegate BooleanMatrix<Matrix<T, C>> GetResult(int index);

    /// <summary>
    /// Compares every compatible left and right pair into resultTemp, then picks one BooleanMatrix
    /// and sets its LeftOperand to the left submatrix used, or to the whole left matrix when no
    /// index was chosen.
    /// </summary>
    protected static BooleanMatrix<Matrix<T, C>> DoCompare(Matrix<T, C> leftMatrix, Matrix<T, C> rightMatrix, CompareOp op)
    {
      // Cells stay null for incompatible pairs, which the selection steps below treat as
      // unavailable.
      var resultTemp = new BooleanMatrix<Matrix<T, C>>[leftMatrix.Matrixes.Count, rightMatrix.Matrixes.Count];
      var fault = 0d;
      // Round writes into the operands' submatrices, so rounding to Precision changes the caller's
      // matrices too; without a setup, the tolerance is 0 and nothing is rounded.
      if (ArithmeticSetup != null)
      {
        fault = ArithmeticSetup.Fault;
        Matrix<T, C>.Round(leftMatrix, ArithmeticSetup.Precision, 0);
        Matrix<T, C>.Round(rightMatrix, ArithmeticSetup.Precision, 0);
      }
      for (var il = 0; il < leftMatrix.Matrixes.Count; il++)
      {
        for (var ir = 0; ir < rightMatrix.Matrixes.Count; ir++)
        {
          var leftRaw = leftMatrix.Matrixes[il];
          var rightRaw = rightMatrix.Matrixes[ir];
          if (leftRaw.IsCompatible(rightRaw))
          {
            var leftSuper = leftRaw.IsSuper(rightRaw);

            var raw = leftSuper ? leftRaw : rightRaw;
            resultTemp[il, ir] = new BooleanMatrix<Matrix<T, C>>(raw.Section,
              raw.Rows, raw.Columns, Weak);
            var superCount = leftSuper ? leftRaw.ColCount : rightRaw.ColCount;
            var superRowCount = leftSuper ? leftRaw.RowCount : rightRaw.RowCount;
            var subCount = leftSuper ? rightRaw.ColCount : leftRaw.ColCount;
            var subRowCount = leftSuper ? rightRaw.RowCount : leftRaw.RowCount;
            for (int row = 0, subRow = 0; row < superRowCount; row++)
            {
              for (int col = 0, subCol = 0; col < superCount; col++)
              {
                resultTemp[il, ir][row, col] = leftSuper
                  ? op(leftRaw[row, col], rightRaw[subRow, subCol], fault)
                  : op(leftRaw[subRow, subCol], rightRaw[row, col], fault);
                if (subCount > 1) subCol++;
              }
              if (subRowCount > 1) subRow++;
            }
          }
        }
      }

      BooleanMatrix<Matrix<T, C>> result = null;
      var chosenIndex = -1;
      // Length is the product of the two counts, so this branch runs only when a side has several
      // submatrices.
      if (resultTemp.Length > 1)
      {
        // Было выбрано несколько вариантов обработки, ищем наилучший
        if (leftMatrix.Matrixes.Count == 1)
        {
          result = ChooseOne(leftMatrix.Matrixes[0], rightMatrix, index => resultTemp[0, index], out chosenIndex);
          // With a single left submatrix, ChooseOne's index points into the right matrix, so it is
          // replaced by 0, the only left index.
          chosenIndex = 0;   // всегда LEFT
        }
        if (rightMatrix.Matrixes.Count == 1)
        {
          // With a single right submatrix, the index from ChooseOne points into the left matrix
          // and is kept.
          result = ChooseOne(rightMatrix.Matrixes[0], leftMatrix, index => resultTemp[index, 0], out chosenIndex);
        }
        // Both sides have several submatrices: exactly one non-scalar pairing may succeed and a
        // second one throws; if none succeeds, the first scalar on each side is tried.
        if (leftMatrix.Matrixes.Count != 1 && rightMatrix.Matrixes.Count != 1)
        {
          for (var il = 0; il < leftMatrix.Matrixes.Count; il++)
          {
            if (!leftMatrix.Matrixes[il].IsScalar())
            {
              for (var ir = 0; ir < rightMatrix.Matrixes.Count; ir++)
              {
                if (!rightMatrix.Matrixes[ir].IsScalar() && resultTemp[il, ir] != null)
                {
                  if (result != null)
                    throw new RuntimeException("Выражение допускает несколько вариантов вычисления");
                  result = resultTemp[il, ir];
                  chosenIndex = il;
                }
              }
            }
          }
          if (result == null)
          {
            var ls = leftMatrix.Matrixes.FindIndex(IsScalar);
            var rs = rightMatrix.Matrixes.FindIndex(IsScalar);
            if (ls != -1 && rs != -1 && resultTemp[ls, rs] != null)
            {
              chosenIndex = ls;
              result = resultTemp[ls, rs];
            }
          }
        }
      }
      else
      {
        result = resultTemp[0, 0];
      }
      // Thrown when no pairing tried above produced a result.
      if (result == null)
        throw new RuntimeException(
          "Выражение не может быть вычислено из-за несовпадения числа строк или столбцов операндов выражения");
      if (chosenIndex < 0)
        result.LeftOperand = leftMatrix;
      else
      {
        result.LeftOperand = new Matrix<T, C>();
        result.LeftOperand.Matrixes.Add(leftMatrix.Matrixes[chosenIndex]);
      }
      return result;
    }

    /// <summary>
    /// Picks the result for one submatrix against several candidates: first those with the same row
    /// and column counts, then any non-scalar one, then the first scalar one, whose result may
    /// still be null. Two successes within one tier throw. A NoCollapsible matrix skips the first
    /// two tiers and can pair only with a scalar.
    /// </summary>
    private static BooleanMatrix<Matrix<T, C>> ChooseOne(RawMatrix<T> matrix, Matrix<T, C> matrixToTest, GetResult getResult, out int chosenIndex)
    {
      BooleanMatrix<Matrix<T, C>> result = null;
      chosenIndex = -1;
      if (matrix.Kind != MatrixKind.NoCollapsible)
      {
        for (var i = 0; i < matrixToTest.Matrixes.Count; i++)
        {
          if (!matrixToTest.Matrixes[i].IsScalar() &&
              matrix.RowCount == matrixToTest.Matrixes[i].RowCount &&
              matrix.ColCount == matrixToTest.Matrixes[i].ColCount)
          {
            // Более предпочтительный вариант - совпадающие по размерам матрицы
            var res = getResult(i);
            if (res != null)
            {
              if (result != null)
                throw new RuntimeException("Выражение допускает несколько вариантов вычисления");
              chosenIndex = i;
              result = res;
            }
          }
        }

        if (result != null)
          return result;

        for (var i = 0; i < matrixToTest.Matrixes.Count; i++)
        {
          if (!matrixToTest.Matrixes[i].IsScalar())
          {
            var res = getResult(i);
            if (res != null)
            {
              if (result != null)
                throw new RuntimeException("Выражение допускает несколько вариантов вычисления");
              chosenIndex = i;
              result = res;
            }
          }
        }
      }

      if (result == null)
      {
        var s = matrixToTest.Matrixes.FindIndex(IsScalar);
        if (s != -1)
        {
          // Матрицу, подходящую по размерам не выбрали, берем первую скалярную
          chosenIndex = s;
          result = getResult(s);
        }
      }

      return result;
    }

    /// <summary>
    /// Each overload with a bare T wraps it as a one-cell scalar matrix, so it broadcasts over the
    /// other operand through DoOperation.
    /// </summary>
    public static Matrix<T, C> operator +(Matrix<T, C> left, Matrix<T, C> right)
    {
      return DoOperation(left, right, s_calculator.Add);
    }

    public static Matrix<T, C> operator +(Matrix<T, C> left, T right)
    {
      return DoOperation(left, CreateScalarMatrix(right), s_calculator.Add);
    }

    public static Matrix<T, C> operator +(T left, Matrix<T, C> right)
    {
      return DoOperation(CreateScalarMatrix(left), right, s_calculator.Add);
    }

    public static Matrix<T, C> operator -(Matrix<T, C> left, Matrix<T, C> right)
    {
      return DoOperation(left, right, s_calculator.Sub);
    }

    public static Matrix<T, C> operator -(Matrix<T, C> left, T right)
    {
      return DoOperation(left, CreateScalarMatrix(right), s_calculator.Sub);
    }

    public static Matrix<T, C> operator -(T left, Matrix<T, C> right)
    {
      return DoOperation(CreateScalarMatrix(left), right, s_calculator.Sub);
    }

    public static Matrix<T, C> operator *(Matrix<T, C> left, Matrix<T, C> right)
    {
      return DoOperation(left, right, s_calculator.Mul);
    }

    public static Matrix<T, C> operator *(Matrix<T, C> left, T right)
    {
      return DoOperation(left, CreateScalarMatrix(right), s_calculator.Mul);
    }

    public static Matrix<T, C> operator *(T left, Matrix<T, C> right)
    {
      return DoOperation(CreateScalarMatrix(left), right, s_calculator.Mul);
    }

    public static Matrix<T, C> operator /(Matrix<T, C> left, Matrix<T, C> right)
    {
      return DoOperation(left, right, s_calculator.Div);
    }

    public static Matrix<T, C> operator /(Matrix<T, C> left, T right)
    {
      return DoOperation(left, CreateScalarMatrix(right), s_calculator.Div);
    }

    public static Matrix<T, C> operator /(T left, Matrix<T, C> right)
    {
      return DoOperation(CreateScalarMatrix(left), right, s_calculator.Div);
    }

    /// <summary>
    /// Comparison operators return a BooleanMatrix, not a bool, built from the calculator's
    /// tolerance-aware comparisons; == and != likewise compare cells, not references.
    /// </summary>
    public static BooleanMatrix<Matrix<T, C>> operator <(Matrix<T, C> left, Matrix<T, C> right)
    {
      return DoCompare(left, right, s_calculator.LT);
    }

    public static BooleanMatrix<Matrix<T, C>> operator <(Matrix<T, C> left, T right)
    {
      return DoCompare(left, CreateScalarMatrix(right), s_calculator.LT);
    }

    public static BooleanMatrix<Matrix<T, C>> operator <(T left, Matrix<T, C> right)
    {
      return DoCompare(CreateScalarMatrix(left), right, s_calculator.LT);
    }

    public static BooleanMatrix<Matrix<T, C>> operator >(Matrix<T, C> left, Matrix<T, C> right)
    {
      return DoCompare(left, right, s_calculator.GT);
    }

    public static BooleanMatrix<Matrix<T, C>> operator >(Matrix<T, C> left, T right)
    {
      return DoCompare(left, CreateScalarMatrix(right), s_calculator.GT);
    }

    public static BooleanMatrix<Matrix<T, C>> operator >(T left, Matrix<T, C> right)
    {
      return DoCompare(CreateScalarMatrix(left), right, s_calculator.GT);
    }

    public static BooleanMatrix<Matrix<T, C>> operator <=(Matrix<T, C> left, Matrix<T, C> right)
    {
      return DoCompare(left, right, s_calculator.LTE);
    }

    public static BooleanMatrix<Matrix<T, C>> operator <=(Matrix<T, C> left, T right)
    {
      return DoCompare(left, CreateScalarMatrix(right), s_calculator.LTE);
    }

    public static BooleanMatrix<Matrix<T, C>> operator <=(T left, Matrix<T, C> right)
    {
      return DoCompare(CreateScalarMatrix(left), right, s_calculator.LTE);
    }

    public static BooleanMatrix<Matrix<T, C>> operator >=(Matrix<T, C> left, Matrix<T, C> right)
    {
      return DoCompare(left, right, s_calculator.GTE);
    }

    public static BooleanMatrix<Matrix<T, C>> operator >=(Matrix<T, C> left, T right)
    {
      return DoCompare(left, CreateScalarMatrix(right), s_calculator.GTE);
    }

    public static BooleanMatrix<Matrix<T, C>> operator >=(T left, Matrix<T, C> right)
    {
      return DoCompare(CreateScalarMatrix(left), right, s_calculator.GTE);
    }

    public static BooleanMatrix<Matrix<T, C>> operator ==(Matrix<T, C> left, Matrix<T, C> right)
    {
      return DoCompare(left, right, s_calculator.EQ);
    }

    public static BooleanMatrix<Matrix<T, C>> operator ==(Matrix<T, C> left, T right)
    {
      return DoCompare(left, CreateScalarMatrix(right), s_calculator.EQ);
    }

    public static BooleanMatrix<Matrix<T, C>> operator ==(T left, Matrix<T, C> right)
    {
      return DoCompare(CreateScalarMatrix(left), right, s_calculator.EQ);
    }

    public static BooleanMatrix<Matrix<T, C>> operator !=(Matrix<T, C> left, Matrix<T, C> right)
    {
      return DoCompare(left, right, s_calculator.NE);
    }

    public static BooleanMatrix<Matrix<T, C>> operator !=(Matrix<T, C> left, T right)
    {
      return DoCompare(left, CreateScalarMatrix(right), s_calculator.NE);
    }

    public static BooleanMatrix<Matrix<T, C>> operator !=(T left, Matrix<T, C> right)
    {
      return DoCompare(CreateScalarMatrix(left), right, s_calculator.NE);
    }

    /// <summary>
    /// Nullif and Isnull apply the calculator's null functions cell by cell with the same pairing
    /// and broadcasting as arithmetic.
    /// </summary>
    public static Matrix<T, C> Nullif(Matrix<T, C> left, Matrix<T, C> right)
    {
      return DoOperation(left, right, s_calculator.Nullif);
    }

    public static Matrix<T, C> Nullif(Matrix<T, C> left, T right)
    {
      return DoOperation(left, CreateScalarMatrix(right), s_calculator.Nullif);
    }

    public static Matrix<T, C> Nullif(T left, Matrix<T, C> right)
    {
      return DoOperation(CreateScalarMatrix(left), right, s_calculator.Nullif);
    }

    public static Matrix<T, C> Isnull(Matrix<T, C> left, Matrix<T, C> right)
    {
      return DoOperation(left, right, s_calculator.Isnull);
    }

    public static Matrix<T, C> Isnull(Matrix<T, C> left, T right)
    {
      return DoOperation(left, CreateScalarMatrix(right), s_calculator.Isnull);
    }

    public static Matrix<T, C> Isnull(T left, Matrix<T, C> right)
    {
      return DoOperation(CreateScalarMatrix(left), right, s_calculator.Isnull);
    }

    /// <summary>
    /// Sums the rows of every submatrix per column; rows whose keys have specifics are summed per
    /// row code and first specific.
    /// </summary>
    public static Matrix<T, C> Sum(Matrix<T, C> matrix)
    {
      var result = new Matrix<T, C>();
      foreach (var raw in matrix.Matrixes)
      {
        result.Matrixes.Add(raw.ColSpec1Convolution(s_calculator.Add));
      }
      return result;
    }

    public override string ToString()
    {
      // Submatrices are appended one after another with no separator.
      var sb = new StringBuilder();
      for (var i = 0; i < Matrixes.Count; i++)
      {
        sb.AppendFormat("{0}", Matrixes[i]);
      }
      return sb.ToString();
    }

    /// <summary>
    /// Overwrites every cell of the given matrix and returns the same instance, so the argument
    /// itself changes.
    /// </summary>
    public static Matrix<T, C> Abs(Matrix<T, C> matrix)
    {
      foreach (var raw in matrix.Matrixes)
      {
        var colCount = raw.ColCount;
        var rowCount = raw.RowCount;
        for (var row = 0; row < rowCount; row++)
        {
          for (var col = 0; col < colCount; col++)
          {
            raw[row, col] = s_calculator.Abs(raw[row, col]);
          }
        }
      }
      return matrix;
    }

    public static Matrix<T, C> Floor(Matrix<T, C> matrix)
    {
      foreach (var raw in matrix.Matrixes)
      {
        var colCount = raw.ColCount;
        var rowCount = raw.RowCount;
        for (var row = 0; row < rowCount; row++)
        {
          for (var col = 0; col < colCount; col++)
          {
            raw[row, col] = s_calculator.Floor(raw[row, col]);
          }
        }
      }
      return matrix;
    }

    /// <summary>
    /// Also works in place; DoCompare calls it on both operands and ignores the return value.
    /// </summary>
    public static Matrix<T, C> Round(Matrix<T, C> matrix, int precision, int function)
    {
      foreach (var raw in matrix.Matrixes)
      {
        var colCount = raw.ColCount;
        var rowCount = raw.RowCount;
        for (var row = 0; row < rowCount; row++)
        {
          for (var col = 0; col < colCount; col++)
          {
            raw[row, col] = s_calculator.Round(raw[row, col], precision, function);
          }
        }
      }
      return matrix;
    }
  }

}
