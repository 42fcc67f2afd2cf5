using System;
using System.Collections.Generic;
using System.Text;

namespace Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Runtime.Types
{
    /// <summary>
    /// Результат раскрытия словаря/выборки
    /// </summary>
    public class RawMatrix<T>
        where T : struct
    {
        /// <summary>
        /// Jagged array of nullable cells; a null cell means no value, and every row has
        /// Columns.Count entries.
        /// </summary>
        protected T?[][] Values;                // Матрица значений
        public List<string[]> Rows;            // Перечень названий строк
        public List<string> Columns;            // Перечень названий столбцов
        public int Section = 0;                 // СУ AKA Раздел
        public bool BySpecificFilter;

        /// <summary>
        /// Установить/получить значение ячейки
        /// </summary>
        /// <param name="row">Номер строки</param>
        /// <param name="column">Номер столбца</param>
        /// <returns>Значение ячейки</returns>
        public T? this[int row, int column]
        {
            get { return Values[row][column]; }
            set { Values[row][column] = value; }
        }

        /// <summary>
        /// Конструктор копии
        /// </summary>
        /// <param name="other">Копируемый объект</param>
        public RawMatrix(RawMatrix<T> other)
        {
            // Shares the other matrix's Rows and Columns lists rather than copying them, but the
            // values start as all null.
            Init(other.Section, other.Rows, other.Columns);
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="section"></param>
        /// <param name="rows">Перечень имён строк</param>
        /// <param name="columns">Перечень имён столбцов</param>
        public RawMatrix(int section, IEnumerable<string[]> rows, IEnumerable<string> columns)
        {
            // Copies the incoming sequences into new lists, so later changes to the caller's
            // collections do not reach this matrix.
            Init(section, new List<string[]>(rows), new List<string>(columns));
        }

        /// <summary>
        /// Вспомогательный конструктор
        /// </summary>
        /// <param name="section">Выбранный раздел</param>
        /// <param name="rows">Перечень имён строк</param>
        /// <param name="columns">Перечень имён столбцов</param>
        private void Init(int section, List<string[]> rows, List<string> columns)
        {
            Section = section;
            Rows = rows;
            Columns = columns;

            // Матрица значений
            Values = new T?[Rows.Count][];
            int cc = Columns.Count;
            for (int ri = 0; ri < Values.Length; ri++)
            {
                Values[ri] = new T?[cc];
            }
        }

        /// <summary>
        /// Количество строк в матрице
        /// </summary>
        public int RowCount { get { return Rows.Count; } }

        /// <summary>
        /// Количество столбцов в матрице
        /// </summary>
        public int ColCount { get { return Columns.Count; } }

        /// <summary>
        /// Является ли эта матрица скаляром (1x1)
        /// </summary>
        /// <returns>true/false</returns>
        public bool IsScalar()
        {
            return (ColCount == 1) && (RowCount == 1);
        }

        /// <summary>
        /// Является ли эта матрица вектором
        /// </summary>
        /// <returns>true/false</returns>
        public bool IsVector()
        {
            // A 1x1 matrix is a scalar, not a vector, so equal counts are excluded; a 0x1 or 1x0
            // matrix counts as a vector.
            return ((ColCount == 1) || (RowCount == 1)) && (ColCount != RowCount);
        }

        /// <summary>
        /// Получить тип матрицы
        /// </summary>
        /// <returns>Тип</returns>
        public MatrixKind Kind
        {
            get
            {
                // Scalar is checked first because a 1x1 matrix also has one row and one column.
                if (IsScalar())
                    return MatrixKind.Scalar;
                if (!IsVector())
                    return MatrixKind.Matrix;
                else              /* IsVector */
                    return MatrixKind.Vector;
            }
        }

        /// <summary>
        /// Совместимы ли эти матрицы
        /// </summary>
        /// <param name="other">Матрица, на совместимость с которой проверяется текущая матрица</param>
        /// <returns>true; если они совместимы для матричных операций</returns>
        public bool IsCompatible(RawMatrix<T> other)
        {
            // Compatible means broadcastable: same shape, a single row against equal column
            // counts, a single column against equal row counts, or either side scalar.
            if ((RowCount == other.RowCount) && (ColCount == other.ColCount))      // Одинаковой размерности
                return true;
            if ((RowCount == 1 || other.RowCount == 1) && (ColCount == other.ColCount))     // Количество строк одинаково
                return true;
            if ((ColCount == 1 || other.ColCount == 1) && (RowCount == other.RowCount))     // Количество столбцов одинаково
                return true;
            if (IsScalar() || other.IsScalar())
                return true;
            return false;
        }

        /// <summary>
        /// Сильно совместимы ли эти матрицы
        /// </summary>
        /// <param name="other">Матрица, на совместимость с которой проверяется текущая матрица</param>
        /// <returns></returns>
        public bool IsStrongCompatible(RawMatrix<T> other)
        {
            // Names matter here, not just sizes: equal row keys or equal column names are enough
            // on their own.
            if (RowsCompare(this.Rows, other.Rows))
                return true;
            if (ListCompare(this.Columns, other.Columns))
                return true;
            return false;
        }

        /// <summary>
        /// Сравнить два списка на удовлетворение условию I длина списков больше 1 и совпадают II длина списков равна и значения совпадают
        /// </summary>
        /// <param name="list1">Список 1</param>
        /// <param name="list2">Список 2</param>
        /// <returns>True, I==true или II==true, иначе false</returns>
        private static bool ListCompare(List<string> list1, List<string> list2)
        {
            // A one-element list never counts as a match, even against an identical list, so
            // single rows or columns never give strong compatibility by themselves.
            if (list1.Count != 1 && list1.Count == list2.Count)
            {
                int count = list1.Count;
                for (int i = 0; i < count; i++)
                {
                    if (list1[i] != list2[i])
                        return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same rule as ListCompare for row keys, but each key is compared only up to the shorter
        /// length, so {"a"} matches {"a","b"}.
        /// </summary>
        private static bool RowsCompare(List<string[]> list1, List<string[]> list2)
        {
            if (list1.Count != 1 && list1.Count == list2.Count)
            {
                int count = list1.Count;
                for (int i = 0; i < count; i++)
                {
                    int m = Math.Min(list1[i].Length, list2[i].Length);
                    for (int j = 0; j < m; j++)
                    {
                        if (list1[i][j] != list2[i][j])
                            return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Является ли вторая матрица такой же или более общей, отталкиваясь от размерности первой. Используется при матричных операциях.
        /// </summary>
        /// <param name="other">Матрица, являющаяся подматрицей или равной по отношению к вызывающей (текущей) матрице</param>
        /// <returns>true/false</returns>
        /// <exception cref="InvalidOperationException">если передаваемая матрица не совместима со стандартными правилами матричных операций</exception>
        public bool IsSuper(RawMatrix<T> other)
        {
            if (IsCompatible(other))
            {
                // The second test already covers the equal-shape case. For example, 3x4 against
                // 1x4 is true, and 1x4 against 3x4 is false.
                if (((RowCount == other.RowCount) && (ColCount == other.ColCount)) ||
                    ((RowCount >= other.RowCount) && (ColCount >= other.ColCount)))
                    return true;
                return false;
            }
            else
                throw new InvalidOperationException("Неправильное использование метода IsSuper");
        }

        /// <summary>
        /// Создать скалярную матрицу
        /// </summary>
        /// <param name="value">Значение</param>
        /// <returns>Созданная матрица</returns>
        public static RawMatrix<T> CreateScalarMatrix(T? value)
        {
            // The "_" name marks a folded or scalar axis; section 0 is always used here.
            RawMatrix<T> result = new RawMatrix<T>(0, new[] { new[] {"_"} }, new[] { "_" });
            result[0, 0] = value;
            return result;
        }

        /// <summary>
        /// Пустая матрица
        /// </summary>
        public static readonly RawMatrix<T> Empty = new RawMatrix<T>(0, new string[0][], new string[0]);

        /// <summary>
        /// Fold step: the first argument is the running result, which starts as null.
        /// </summary>
        public delegate T? ValueOp(T? value1, T? value2);

        /// <summary>
        /// Свернуть матрицу в скаляр. Результат свёртки - всегда матрица размера 1x1
        /// </summary>
        /// <param name="op">Функция-делегат рассчитывающая свёртку на данный момент</param>
        /// <returns>Матрица 1x1</returns>
        public RawMatrix<T> ToScalar(ValueOp op)
        {
            // The fold starts from null, so op decides how a missing accumulator is treated. An
            // empty matrix gives a 1x1 null.
            T? result = default(T?);
            int lc = ColCount;
            int la = RowCount;
            for (int ri = 0; ri < la; ri++)
            {
                for (int ci = 0; ci < lc; ci++)
                {
                    result = op(result, Values[ri][ci]);
                }
            }
            return CreateScalarMatrix(result);
        }

        /// <summary>
        /// Свернуть все строки в матрицу 1 на X
        /// </summary>
        /// <param name="op">Функция-делегат рассчитывающая свёртку на данный момент</param>
        /// <returns>Матрица 1 на X-столбцов</returns>
        public RawMatrix<T> RowConvolution(ValueOp op)
        {
            // Reuses this matrix's Rows list instance for the result; both matrices share it
            // afterwards.
            RawMatrix<T> result = new RawMatrix<T>(Section, Rows, new[] { "_" });
            int lc = ColCount;
            int la = RowCount;
            for (int ri = 0; ri < la; ri++)
            {
                // default(T) converts to a non-null zero value, unlike ToScalar, which starts from
                // null. For bool this is false.
                T? temp = default(T);
                for (int ci = 0; ci < lc; ci++)
                {
                    temp = op(temp, Values[ri][ci]);
                }
                result[ri, 0] = temp;
            }
            return result;
        }

        /// <summary>
        /// Свернуть все столбцы в матрицу X на 1
        /// </summary>
        /// <param name="op">Функция-делегат рассчитывающая свёртку на данный момент</param>
        /// <returns>Матрица X на 1-строки</returns>
        public RawMatrix<T> ColConvolution(ValueOp op)
        {
            RawMatrix<T> result = new RawMatrix<T>(Section, new[] { new[] { "_" } }, Columns);
            int lc = ColCount;
            int la = RowCount;
            for (int ci = 0; ci < lc; ci++)
            {
                // Starts from the non-null default value, as in RowConvolution.
                T? temp = default(T);
                for (int ri = 0; ri < la; ri++)
                {
                    temp = op(temp, Values[ri][ci]);
                }
                result[0, ci] = temp;
            }
            return result;
        }

        /// <summary>
        /// Свернуть столбец с учётом первого уровня. Если матрица представляет новую выборку/словарь - версии сходастей будут склеены
        /// </summary>
        /// <param name="op">Функция-делегат рассчитывающая свёртку на данный момент</param>
        /// <returns>Матрица X на Y-строки в зависимости от наполнения матрицы</returns>
        public RawMatrix<T> ColSpec1Convolution(ValueOp op)
        {
            // Row keys with one level fold like ColConvolution. Otherwise rows are grouped by
            // their first two key parts, and every key must have at least two parts; a matrix
            // without rows gives a result without rows.
            if (RowCount > 0 && Rows[0].Length <= 1)
                return ColConvolution(op);
            int lc = ColCount;
            int la = RowCount;
            string row1 = string.Empty;
            string row2 = string.Empty;

            var rows = new List<string[]>();

            for (int ri = 0; ri < la; ri++)
            {
                // Only adjacent equal keys merge; the rows must already be sorted by the first two
                // parts, or a group shows up more than once.
                if (Rows[ri][0] != row1 || Rows[ri][1] != row2)
                {
                    row1 = Rows[ri][0];
                    row2 = Rows[ri][1];

                    rows.Add(new[] {Rows[ri][0], Rows[ri][1]});
                }
            }

            var result = new RawMatrix<T>(Section, rows, Columns);

            for (int ci = 0; ci < lc; ci++)
            {
                T? temp = default(T);
                row1 = string.Empty;
                row2 = string.Empty;
                int cri = 0;
                for (int ri = 0; ri < la; ri++)
                {
                    if (Rows[ri][0] != row1 || Rows[ri][1] != row2)
                    {
                        // An empty first part is treated as "no group yet", so a key that really
                        // starts with an empty string does not flush the previous group.
                        if (row1 != string.Empty)
                        {
                            result[cri++, ci] = temp;
                            temp = default(T);
                        }
                        row1 = Rows[ri][0];
                        row2 = Rows[ri][1];
                    }
                    temp = op(temp, Values[ri][ci]);
                }
                // Flushes the last group; an empty matrix has none.
                if (la > 0)
                    result[cri, ci] = temp;
            }
            return result;
        }

        /// <summary>
        /// Получить строковое представление матрицы
        /// </summary>
        /// <returns>Строка</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            int lc = ColCount;
            int la = RowCount;
            sb.Append('[');
            for (int ri = 0; ri < la; ri++)
            {
                // Multi-part row keys are shown comma-joined.
                sb.AppendFormat("{0}: | ", string.Join(",", Rows[ri]));
                for (int ci = 0; ci < lc; ci++)
                {
                    sb.AppendFormat("{0}=>{1} ", Columns[ci], Values[ri][ci]);
                }
                sb.AppendFormat("| ");
            }
            sb.Append(']');
            return sb.ToString();
        }
    }
}
