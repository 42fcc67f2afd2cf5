using System.Collections.Generic;

namespace Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Runtime.Types
{
    /// <summary>
    /// Boolean matrix whose collapse to one bool depends on Weak: strong means no cell is false,
    /// weak means some cell is true.
    /// </summary>
    public class BooleanMatrix<T> : RawMatrix<bool>
        where T : class, new()
    {
        public bool Weak;  // Тип матрицы: строгая или нестрогая
        public T LeftOperand = new T(); // левый опреанд, только для ограничений 

        public BooleanMatrix(int section, IEnumerable<string[]> rows, IEnumerable<string> columns, bool weak)
            : base(section, rows, columns)
        {
            Weak = weak;
        }

        /// <summary>
        /// Конструктор копии
        /// </summary>
        /// <param name="other">Копируемый объект</param>
        public BooleanMatrix(BooleanMatrix<T> other)
            : base (other)
        {
            Weak = other.Weak;
        }

        /// <summary>
        /// Создать скалярную матрицу
        /// </summary>
        /// <param name="value">Значение</param>
        /// <param name="weak">Тип матрицы: строгая или нестрогая</param>
        /// <returns>Созданная матрица</returns>
        public static BooleanMatrix<T> CreateScalarMatrix(bool? value, bool weak)
        {
            BooleanMatrix<T> result = new BooleanMatrix<T>(0, new[] { new[] { "_" } }, new[] { "_" }, weak);
            result.Values[0][0] = value;
            return result;
        }

        /// <summary>
        /// Логическое И (Null -> false)
        /// </summary>
        /// <param name="a">Значение 1</param>
        /// <param name="b">значение 2</param>
        /// <returns>true; есль оба значения true</returns>
        private static bool? And(bool? a, bool? b)
        {
            // Null operands count as false, so And(null, true) is false and the result is never
            // null.
            return (a ?? false) && (b ?? false);
        }

        /// <summary>
        /// Логическое ИЛИ (Null -> false)
        /// </summary>
        /// <param name="a">Значение 1</param>
        /// <param name="b">значение 2</param>
        /// <returns>true; есль хотябы одно значение true</returns>
        private static bool? Or(bool? a, bool? b)
        {
            return (a ?? false) || (b ?? false);
        }

        /// <summary>
        /// For compatible shapes, works element-wise on the larger matrix's shape and copies its
        /// names and Weak flag. Otherwise each side is collapsed to a bool first.
        /// </summary>
        protected static BooleanMatrix<T> DoOperation(BooleanMatrix<T> leftMatrix, BooleanMatrix<T> rightMatrix, ValueOp op)
        {
            BooleanMatrix<T> result;
            if (leftMatrix.IsCompatible(rightMatrix))
            {
                bool isLeftSuper = leftMatrix.IsSuper(rightMatrix);
                // The copy constructor keeps Rows and Columns but clears the values; every cell is
                // written below.
                result = new BooleanMatrix<T>(isLeftSuper ? leftMatrix : rightMatrix);
                int lc = isLeftSuper ? leftMatrix.ColCount : rightMatrix.ColCount;
                int la = isLeftSuper ? leftMatrix.RowCount : rightMatrix.RowCount;
                int hc = isLeftSuper ? rightMatrix.ColCount : leftMatrix.ColCount;
                int ha = isLeftSuper ? rightMatrix.RowCount : leftMatrix.RowCount;
                for (int i = 0, j = 0; i < la; i++)
                {
                    for (int ci = 0, hci = 0; ci < lc; ci++)
                    {
                        result[i, ci] = isLeftSuper ? op(leftMatrix[i, ci], rightMatrix[j, hci]) : op(leftMatrix[j, hci], rightMatrix[i, ci]);
                        // A single-column operand is broadcast by keeping its column index at 0.
                        // For example, 3x4 with 3x1 reads column 0 for all four.
                        if (hc > 1)
                            hci++;
                    }
                    // A single-row operand is broadcast the same way by keeping its row index at
                    // 0.
                    if (ha > 1)
                        j++;
                }
            }
            else
            {
                // Each side is collapsed with its own mode, but the scalar result takes the left
                // side's mode.
                bool leftSide = leftMatrix.Weak ? leftMatrix.WeakValue : leftMatrix.StrongValue;
                bool rightSide = rightMatrix.Weak ? rightMatrix.WeakValue : rightMatrix.StrongValue;
                result = CreateScalarMatrix(op(leftSide, rightSide), leftMatrix.Weak);
            }
            return result;
        }

        /// <summary>
        /// Логическое И. Используется для вычисления условий разных стадий
        /// </summary>
        /// <param name="matrix1">Левый опреанд</param>
        /// <param name="matrix2">Правый опреанд</param>
        /// <returns>Итоговая матрица</returns>
        public static BooleanMatrix<T> operator &(BooleanMatrix<T> matrix1, BooleanMatrix<T> matrix2)
        {
            return DoOperation(matrix1, matrix2, And);
        }

        /// <summary>
        /// Логическое И. Используется для вычисления условий разных стадий
        /// </summary>
        /// <param name="matrix1">Левый опреанд</param>
        /// <param name="value">Правый опреанд</param>
        /// <returns>Итоговая матрица</returns>
        public static BooleanMatrix<T> operator &(BooleanMatrix<T> matrix1, bool value)
        {
            // The bool is wrapped as a 1x1 matrix with the same mode as the matrix, so it
            // broadcasts over every cell.
            return DoOperation(matrix1, CreateScalarMatrix(value, matrix1.Weak), And);
        }

        /// <summary>
        /// Логическое И. Используется для вычисления условий разных стадий
        /// </summary>
        /// <param name="value">Левый опреанд</param>
        /// <param name="matrix2">Правый опреанд</param>
        /// <returns>Итоговая матрица</returns>
        public static BooleanMatrix<T> operator &(bool value, BooleanMatrix<T> matrix2)
        {
            return DoOperation(CreateScalarMatrix(value, matrix2.Weak), matrix2, And);
        }

        /// <summary>
        /// Логическое ИЛИ. Используется для вычисления условий разных стадий
        /// </summary>
        /// <param name="matrix1">Левый опреанд</param>
        /// <param name="matrix2">Правый опреанд</param>
        /// <returns>Итоговая матрица</returns>
        public static BooleanMatrix<T> operator |(BooleanMatrix<T> matrix1, BooleanMatrix<T> matrix2)
        {
            return DoOperation(matrix1, matrix2, Or);
        }

        /// <summary>
        /// Логическое ИЛИ. Используется для вычисления условий разных стадий
        /// </summary>
        /// <param name="matrix1">Левый опреанд</param>
        /// <param name="value">Правый опреанд</param>
        /// <returns>Итоговая матрица</returns>
        public static BooleanMatrix<T> operator |(BooleanMatrix<T> matrix1, bool value)
        {
            return DoOperation(matrix1, CreateScalarMatrix(value, matrix1.Weak), Or);
        }

        /// <summary>
        /// Логическое ИЛИ. Используется для вычисления условий разных стадий
        /// </summary>
        /// <param name="value">Левый опреанд</param>
        /// <param name="matrix2">Правый опреанд</param>
        /// <returns>Итоговая матрица</returns>
        public static BooleanMatrix<T> operator |(bool value, BooleanMatrix<T> matrix2)
        {
            return DoOperation(CreateScalarMatrix(value, matrix2.Weak), matrix2, Or);
        }

        /// <summary>
        /// Получить строгое условие по матрице
        /// </summary>
        public bool StrongValue
        {
            get
            {
                int lc = ColCount;
                int la = RowCount;
                for (int ri = 0; ri < la; ri++)
                {
                    for (int ci = 0; ci < lc; ci++)
                    {
                        // Null cells do not fail the strong condition. An empty matrix is strongly
                        // true.
                        if (!(Values[ri][ci] ?? true))
                            return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Получить слабое условие по матрице
        /// </summary>
        public bool WeakValue
        {
            get
            {
                int lc = this.ColCount;
                int la = this.RowCount;
                for (int ri = 0; ri < la; ri++)
                {
                    for (int ci = 0; ci < lc; ci++)
                    {
                        // Null cells do not satisfy the weak condition. An empty matrix is weakly
                        // false.
                        if (Values[ri][ci] ?? false)
                            return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Преобразовать булеву матрицу в bool значение с учётом её типа. Необходимо по положению элемента на стеке
        /// </summary>
        /// <param name="matrix">Матрица</param>
        /// <returns>Значение</returns>
        public static implicit operator bool(BooleanMatrix<T> matrix)
        {
            if (matrix.Weak)
                return matrix.WeakValue;
            return matrix.StrongValue;
        }
    }
}
