namespace Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Runtime.CalculationEngine
{
    /// <summary>
    /// Arithmetic over nullable values, so null cells can pass through calculations. Comparisons
    /// take a tolerance instead of testing exact equality.
    /// </summary>
    public interface ICalculator<T> where T : struct
    {
        /// <summary>Оператор сложения.</summary>
        T? Add(T? a, T? b);
        /// <summary>Оператор вычитания.</summary>
        T? Sub(T? a, T? b);
        /// <summary>Оператор умножения.</summary>
        T? Mul(T? a, T? b);
        /// <summary>Оператор деления.</summary>
        T? Div(T? a, T? b);
        /// <summary>Меньше.</summary>
        bool LT(T? a, T? b, double fault);
        /// <summary>Больше.</summary>
        bool GT(T? a, T? b, double fault);
        /// <summary>Меньше или равно.</summary>
        bool LTE(T? a, T? b, double fault);
        /// <summary>Больше или равно.</summary>
        bool GTE(T? a, T? b, double fault);
        /// <summary>Равно.</summary>
        bool EQ(T? a, T? b, double fault);
        /// <summary>Не равно.</summary>
        bool NE(T? a, T? b, double fault);
        /// <summary>Абсолютное значение.</summary>
        T? Abs(T? a);
        /// <summary>Округление "вниз".</summary>
        T? Floor(T? a);
        /// <summary>Округление до "ближайшего".</summary>
        T? Round(T? a, int precision, int function);
        /// <summary>
        /// Returns null when a equals b, otherwise a.
        /// </summary>
        T? Nullif(T? a, T? b);

        /// <summary>
        /// Returns a unless it is null, in which case b is returned.
        /// </summary>
        T? Isnull(T? a, T? b);
    }
}
