using System.Collections.Generic;
using Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Runtime.Types;

namespace Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Runtime
{
    /// <summary>
    /// Source of table data and period information for the rules. A ValueList of "*" in rows,
    /// columns or specifics means all values.
    /// </summary>
    public interface IExternalRuntime
    {
        /// <summary> Возвращает текущие значения
        /// </summary>
        RawMatrix<double> GetCurrentValues(int section, ValueList rows, ValueList columns,
            List<ValueList> specifics);
        /// <summary> Возвращает прошлые значения
        /// </summary>
        RawMatrix<double> GetPreviousValues(int section, ValueList rows, ValueList columns,
            List<ValueList> specifics);
         //Функция для получения значения текущего периода отчёта/квартала/года
        int GetCurrentPeriod{ get; }
        /// <summary> Возвращает значения ячеек отраслевой таблицы из заданного интервала
        /// </summary>
        List<string> GetRange(CoordSelector coordSelector, int section, string fromValue, string toValue);

        /// <summary> Функция возвращает полный список значений спецификации таблицы
        /// </summary>
        List<string> GetFullRange(CoordSelector coordSelector, int section);
    }
}
