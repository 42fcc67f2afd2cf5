/*
 * Tests int matrices computed cell by cell with IntCalculator on a three-row, one-column matrix
 * whose middle cell is null. Covers scalar and matrix arithmetic, comparison, division by zero and
 * the column sum.
 */
using System;
using Xunit;
using IntMatrix = Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Runtime.Types.Matrix<int, Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Runtime.CalculationEngine.IntCalculator>;

namespace Draveno.Cyrovel.Websbor.DalmeVia.Tests
{
    /// <summary>
    /// Matrix arithmetic over whole numbers, cell by cell with IntCalculator.
    /// </summary>
    public class MatrixTests
    {
        /// <summary>Rows 1-3 of one column: 7, missing, -4.</summary>
        private static IntMatrix Column()
        {
            var matrix = new IntMatrix(1, new[] { new[] { "1" }, new[] { "2" }, new[] { "3" } }, new[] { "1" });
            matrix.Matrixes[0][0, 0] = 7;
            matrix.Matrixes[0][2, 0] = -4;
            return matrix;
        }

        private static int?[] Cells(IntMatrix matrix)
        {
            var raw = Assert.Single(matrix.Matrixes);
            return new[] { raw[0, 0], raw[1, 0], raw[2, 0] };
        }

        [Fact]
        public void ArithmeticWithAScalarOrAMatrix()
        {
            // With a scalar, a missing cell counts as 0 (null + 3 is 3, 3 - null is 3, null / 2 is
            // 0), but multiplying two matrices leaves it null.
            Assert.Equal(new int?[] { 10, 3, -1 }, Cells(Column() + 3));
            Assert.Equal(new int?[] { -4, 3, 7 }, Cells(3 - Column()));
            Assert.Equal(new int?[] { 3, 0, -2 }, Cells(Column() / 2));
            Assert.Equal(new int?[] { 49, null, 16 }, Cells(Column() * Column()));
        }

        [Fact]
        public void ComparisonGivesACellByCellBooleanMatrix()
        {
            var result = Column() > 0;

            Assert.Equal(new bool?[] { true, false, false }, new[] { result[0, 0], result[1, 0], result[2, 0] });
            // The whole result converts to false even though one cell is true, while WeakValue is
            // true.
            Assert.False(result);
            Assert.True(result.WeakValue);
        }

        [Fact]
        public void DivisionByZeroThrows()
        {
            Assert.Throws<DivideByZeroException>(() => IntMatrix.CreateScalarMatrix(1) / 0);
        }

        [Fact]
        public void SumAddsTheRowsOfEachColumn()
        {
            // 7 + null + -4 sums to 3, and a matrix with no rows sums to one with no rows.
            Assert.Equal(3, Assert.Single(IntMatrix.Sum(Column()).Matrixes)[0, 0]);
            Assert.Empty(Assert.Single(IntMatrix.Sum(new IntMatrix(1, new string[0][], new[] { "1" })).Matrixes).Rows);
        }
    }
}
