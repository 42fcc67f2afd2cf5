/*
 * Irony runtime for conditions on the period. It knows only int, PeriodList and bool, and converts
 * each of them to string. It dispatches and/or on bools, the six comparisons on ints, and in
 * between an int and a PeriodList. Operator names are registered in lower case, which matches the
 * names OperatorNode and LogicalPredicatNode produce.
 */
namespace Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Runtime
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Irony.Interpreter;
    using Irony.Parsing;
    using Types;

    /// <summary>
    /// Среда выполнения условий на период
    /// </summary>
    internal class Period : LanguageRuntime
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="language">Языковые данные (грамматика)</param>
        public Period(LanguageData language) : base(language)
        {
        }

        /// <summary>
        /// Инициализация
        /// </summary>
        public override void InitBaseTypeList()
        {
            // Clearing first replaces the default list, so only these three types take part in
            // dispatch.
            BaseTypeSequence.Clear();
            BaseTypeSequence.AddRange(new[] { typeof(int), typeof(PeriodList), typeof(bool) });
        }
        
        /// <summary>
        /// Инициализация конвертеров типов
        /// </summary>
        public override void InitTypeConverters()
        {
            Type toTypeString = typeof(string);

            // string is not in the list, so all three types get a converter to string.
            foreach (Type fromType in BaseTypeSequence.Where(fromType => fromType != toTypeString))
            {
                TypeConverters.Add(fromType, toTypeString, LanguageRuntime.ConvertAnyToString);
            }
        }

        /// <summary>
        /// Both operands arrive already evaluated, so &amp;&amp; here skips no evaluation. A
        /// non-bool operand fails the cast with InvalidCastException.
        /// </summary>
        private static Object BoolAnd(object x, object y)
        {
            return (bool)x && (bool)y;
        }

        private static Object BoolOr(object x, object y)
        {
            return (bool)x || (bool)y;
        }

        /// <summary>
        /// Comparisons unbox both sides as int; with a current period of 3, &amp;NP &lt; 4 gives
        /// true. A value boxed as any other type fails the unboxing.
        /// </summary>
        private static Object PeriodLess(object x, object y)
        {
            return (int)x < (int)y;
        }
        
        private static Object PeriodGreat(object x, object y)
        {
            return (int)x > (int)y;
        }
        
        private static Object PeriodLesseq(object x, object y)
        {
            return (int)x <= (int)y;
        }
        
        private static Object PeriodGreateq(object x, object y)
        {
            return (int)x >= (int)y;
        }
        
        private static Object PeriodEquals(object x, object y)
        {
            return (int)x == (int)y;
        }
        
        private static Object PeriodNotequals(object x, object y)
        {
            return (int)x != (int)y;
        }

        /// <summary>
        /// x is the current period and y is the parenthesised list of periods; membership is
        /// decided by PeriodList.Contains.
        /// </summary>
        private static Object InOpPeriod(object x, object y)
        {
            return ((PeriodList)y).Contains((int)x);
        }

        /// <summary>
        /// Инициализация конкретных реализаций
        /// </summary>
        public override void InitOperatorImplementations()
        {
            // A new table discards any implementations registered before.
            _baseOperatorImplementations = new OperatorImplementationTable();

            AddImplementation("and", typeof(bool), new BinaryOperatorMethod(Period.BoolAnd));
            AddImplementation("or", typeof(bool), new BinaryOperatorMethod(Period.BoolOr));
            // Uses the same-type overload from the base runtime, with both operands int and the
            // result passed through BoolResultConverter.
            AddImplementation("<", typeof(int), new BinaryOperatorMethod(Period.PeriodLess), BoolResultConverter);
            AddImplementation(">", typeof(int), new BinaryOperatorMethod(Period.PeriodGreat), BoolResultConverter);
            AddImplementation("<=", typeof(int), new BinaryOperatorMethod(Period.PeriodLesseq), BoolResultConverter);
            AddImplementation(">=", typeof(int), new BinaryOperatorMethod(Period.PeriodGreateq), BoolResultConverter);
            AddImplementation("=", typeof(int), new BinaryOperatorMethod(Period.PeriodEquals), BoolResultConverter);
            AddImplementation("<>", typeof(int), new BinaryOperatorMethod(Period.PeriodNotequals), BoolResultConverter);
            // in takes two different operand types, so it goes through the local overload below
            // rather than the same-type one.
            AddImplementation("in", typeof(int), typeof(PeriodList), new BinaryOperatorMethod(Period.InOpPeriod), BoolResultConverter);
        }

        /// <summary>
        /// Добавление конкретной реализации
        /// </summary>
        /// <param name="op">Строковое представление операции</param>
        /// <param name="arg1Type">Тип 1-го операнда</param>
        /// <param name="arg2Type">Тип 2-го операнда</param>
        /// <param name="baseMethod">Делегат вызова соответствующей функции</param>
        /// <param name="resultConverter">Конвертер результата</param>
        protected void AddImplementation(string op, Type arg1Type, Type arg2Type, BinaryOperatorMethod baseMethod, TypeConverter resultConverter)
        {
            // The key combines the operator with both operand types, so in matches only an int on
            // the left and a PeriodList on the right.
            var key = OperatorDispatchKey.CreateFromTypes(op, arg1Type, arg2Type);
            // No argument converters are given, so operands reach the method unchanged and must
            // already be of the keyed types.
            var imp = new OperatorImplementation(key, arg1Type, baseMethod, null, null, resultConverter);
            _baseOperatorImplementations.Add(key, imp);
        }
    }
}
