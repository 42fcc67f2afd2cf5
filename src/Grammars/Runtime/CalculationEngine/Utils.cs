namespace Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Runtime.CalculationEngine
{
    using System;

    /// <summary>
    /// Вспомогательные функции вычислений
    /// </summary>
    public sealed class Utils
    {
        /// <summary>
        /// Округление
        /// </summary>
        /// <param name="arg">Округляемое значение</param>
        /// <param name="precision">Точность округления</param>
        /// <param name="function">Вид округления: 0 - арифметическое, иначе - к нулю</param>
        /// <returns>Возвращает округленное значение</returns>
        public static Double Round(Double arg, Int32 precision, Int32 function)
        {
            // Any nonzero function truncates, for example Round(-2.57, 1, 1) gives -2.5 while
            // Round(-2.57, 1, 0) gives -2.6.
            return function == 0 ? SymmetricArithmeticRounding(arg, precision) : RoundTowardsZero(arg, precision);
        }
        
        /// <summary>
        /// SymmetricArithmeticRounding
        /// </summary>
        /// <param name="num">Число</param>
        /// <param name="place">Позиция</param>
        /// <returns>Возвращает вычисленное</returns>
        private static Double SymmetricArithmeticRounding(Double num, Int32 place)
        {
            // A negative place rounds to tens and above, for example place -1 turns 125 into 130.
            var power = Math.Pow(10, place);
            var numberToBeRounded = num * power;
            // Halves round away from zero on both sides, so 2.5 gives 3 and -2.5 gives -3, unlike
            // Math.Round's default banker's rounding; binary doubles such as 1.005 may already lie
            // just below the half.
            numberToBeRounded = Math.Sign(numberToBeRounded) * Math.Floor(Math.Abs(numberToBeRounded) + 0.5);
            
            return numberToBeRounded / power;
        }

        /// <summary>
        /// Round to Zero
        /// </summary>
        /// <param name="num">Число</param>
        /// <param name="place">Позиция</param>
        /// <returns>Возвращает округленное</returns>
        private static Double RoundTowardsZero(Double num, Int32 place)
        {
            var power = Math.Pow(10, place);
            var numberToBeRounded = num * power;

            // Truncate drops the fraction toward zero, for example 2.79 with place 1 gives 2.7 and
            // -2.79 gives -2.7.
            return Math.Truncate(numberToBeRounded) / power;
        }
    }
}
