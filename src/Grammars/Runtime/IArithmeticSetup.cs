namespace Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Runtime
{
    /// <summary>
    /// Rounding and comparison tolerance settings shared by the calculations.
    /// </summary>
    public interface IArithmeticSetup
    {
        /// <summary>
        /// Количество знаков после запятой, значения округляются до заданного значения.
        /// </summary>
        int Precision { get; }
        /// <summary>
        /// Погрешность вычислений, т.е. вычисления производятся со значениями, по модулю различающимися не более чем на заданное значение
        /// </summary>
        double Fault { get; }
    }
}
