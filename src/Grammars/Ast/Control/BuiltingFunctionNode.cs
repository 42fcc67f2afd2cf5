/*
 * Evaluates a call to one of the grammar's built-in functions inside an Irony interpreter tree.
 * Init attaches the argument subtree and builds a name-to-handler table. Evaluate first evaluates
 * the arguments, which leaves their values on the evaluation data stack, then picks the handler by
 * the node's Name and pushes its single result back. Each handler pops its own arguments, last
 * argument first. Non-matrix values are handled as int or double, tables as Matrix<double,
 * DoubleCalculator>, and "{" / "{{" read cell values through the grammar's external runtime.
 */
using System;
using System.Collections.Generic;
using Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Runtime;
using Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Runtime.CalculationEngine;
using Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Runtime.Types;
using Irony.Ast;
using Irony.Interpreter;
using Irony.Parsing;

namespace Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Ast.Control
{
    public class BuiltingFunctionNode : BaseFunctionNode
    {
        //идентификатор "пустой" координаты для обозначения всех значений
        private static readonly ValueList AllValues = new ValueList { "*" };
        /// <summary>
        /// Argument subtree; its child count is the number of arguments in the call, which round
        /// and coalesce use to know how many values to pop.
        /// </summary>
        private AstNode Arguments;
        /// <summary>
        /// Keys are compared with the default string comparer, so a name must match exactly,
        /// including case.
        /// </summary>
        private Dictionary<string, BuiltingFunction> _functionTable;
        private delegate object BuiltingFunction(EvaluationContext context);
        public override void Init(ParsingContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            // The parse node's second child holds the argument list.
            Arguments = AddChild("Args", treeNode.ChildNodes[1]);

            _functionTable = new Dictionary<string, BuiltingFunction>
                {
                    {"{", GetCellValues},
                    {"{{", GetCellValues},
                    {"abs", FuncOneParam},
                    {"floor", FuncOneParam},
                    {"nullif", Nullif},
                    {"isnull", Isnull},
                    {"coalesce", Coalesce},
                    {"round", Round}
                };
        }

        public override void Evaluate(EvaluationContext context, AstMode mode)
        {
            // Reading the arguments leaves one value per argument on context.Data, the first
            // argument deepest, before the handler pops them.
            Arguments.Evaluate(context, AstMode.Read);

            if (_functionTable.ContainsKey(Name))
            {
                context.Data.Push(_functionTable[Name](context));
            }
            else
            {
                throw new NotSupportedException("Функция " + Name + " не поддерживается");
            }
        }

        /// <summary> Обработка встроенной функции округления
        /// </summary>
        private object Round(EvaluationContext context)
        {
            int function = 0; // округление
            // With three arguments the rounding type is on top, otherwise it stays 0; round(x, 2)
            // leaves x and 2, giving precision 2 and function 0.
            if (Arguments.ChildNodes.Count == 3) // задан тип округления
            {
                if (context.Data.Top is int)
                {
                    function = (int)context.Data.Pop();
                }
                else
                {
                    throw new NotSupportedException("Третьим параметром функции round может быть только целое число");
                }
            }

            int precision = 0;
            if (context.Data.Top is int) // precision
            {
                precision = (int)context.Data.Pop();
            }
            else
            {
                throw new NotSupportedException("Вторым параметром функции round может быть только целое число");
            }

            object obj = context.Data.Pop();

            if (obj is Matrix<double,DoubleCalculator>)
            {
                return Matrix<double,DoubleCalculator>.Round((Matrix<double, DoubleCalculator>)obj, precision, function);
            }

            // A double goes through unchanged; an int is widened to double by the conditional.
            return Utils.Round((obj is double ? (double)obj : (int)obj), precision, function);
        }

        private object Nullif(EvaluationContext context)
        {
            // Popped in reverse, so arg2 is the second argument.
            var arg2 = context.Data.Pop();
            var arg1 = context.Data.Pop();

            // Two scalars give the first one, or a null scalar matrix when they are equal as numbers,
            // e.g. nullif(5, 5.0) yields null and nullif(5, 3) yields 5.
            if (arg1 is ValueType && arg2 is ValueType)
            {
                return !Convert.ToDouble(arg1).Equals(Convert.ToDouble(arg2)) ? arg1 : Matrix<double, DoubleCalculator>.CreateScalarMatrix(null);
            }

            if (arg1 is Matrix<double,DoubleCalculator> && arg2 is Matrix<double,DoubleCalculator>)
            {
                return Matrix<double,DoubleCalculator>.Nullif((Matrix<double,DoubleCalculator>)arg1, (Matrix<double,DoubleCalculator>)arg2);
            }

            // Only mixed cases remain: a scalar second argument means the first is a matrix,
            // otherwise the first is the scalar.
            if (arg2 is ValueType)
            {
                return Matrix<double,DoubleCalculator>.Nullif((Matrix<double,DoubleCalculator>)arg1, arg2 is double ? (double)arg2 : (int)arg2);
            }

            return Matrix<double,DoubleCalculator>.Nullif(arg1 is double ? (double)arg1 : (int)arg1, (Matrix<double,DoubleCalculator>)arg2);
        }

        private object Isnull(EvaluationContext context)
        {
            var arg2 = context.Data.Pop();
            var arg1 = context.Data.Pop();
            return Isnull(arg1, arg2);
        }

        private object Isnull(object arg1, object arg2)
        {
            // Scalars here are value types and cannot be null, so the first one is returned and
            // the second ignored.
            if (arg1 is ValueType && arg2 is ValueType)
            {
                return arg1;
            }

            if (arg1 is Matrix<double,DoubleCalculator> && arg2 is Matrix<double,DoubleCalculator>)
            {
                return Matrix<double,DoubleCalculator>.Isnull((Matrix<double,DoubleCalculator>)arg1, (Matrix<double,DoubleCalculator>)arg2);
            }

            if (arg2 is ValueType)
            {
                return Matrix<double,DoubleCalculator>.Isnull((Matrix<double,DoubleCalculator>)arg1, arg2 is double ? (double)arg2 : (int)arg2);
            }

            return Matrix<double,DoubleCalculator>.Isnull(arg1 is double ? (double)arg1 : (int)arg1, (Matrix<double,DoubleCalculator>)arg2);
        }

        //Может иметь любое количество аргументов
        private object Coalesce(EvaluationContext context)
        {
            var stack = new Stack<object>();
            // Moves every argument into a local stack so the first argument ends up on top.
            for (int i = Arguments.ChildNodes.Count - 1; i >= 0; i--)
            {
                stack.Push(context.Data.Pop());
            }

            while (stack.Count > 1)
            {
                // Folds from the left: coalesce(a, b, c) computes isnull(isnull(a, b), c), the
                // second pop supplying the next argument.
                stack.Push(Isnull(stack.Pop(), stack.Pop()));
            }

            return stack.Peek();
        }

        private object FuncOneParam(EvaluationContext context)
        {
            Matrix<double,DoubleCalculator>.UnaryFunction calc = Name == "abs" ? new Matrix<double,DoubleCalculator>.UnaryFunction(Matrix<double,DoubleCalculator>.Abs) : new Matrix<double,DoubleCalculator>.UnaryFunction(Matrix<double,DoubleCalculator>.Floor);
            var arg = context.Data.Pop();
            if (arg is Matrix<double,DoubleCalculator>)
            {
                return calc((Matrix<double,DoubleCalculator>)arg);
            }
            // A double gets Math.Abs or Math.Floor; an int gets Math.Abs for abs and is returned
            // unchanged for floor, since it is already whole.
            return (arg is double) ? (Name == "abs" ? Math.Abs((double)arg) : Math.Floor((double)arg)) : ((Name == "abs" ? Math.Abs((Int32)arg):arg));
        }

        private object GetCellValues(EvaluationContext context)
        {
            var thisCoord = ChildNodes[0] as CoordinateNode;
            if (thisCoord != null)
            {
                object obj;
                var specifics = new List<ValueList>();
                // One value is popped per non-null entry of the coordinate's Specifics; inserting
                // at index 0 restores their written order, and any non-list value becomes the "*"
                // list meaning all values.
                foreach (var spec in thisCoord.Specifics)
                {
                    if (spec != null)
                    {
                        obj = context.Data.Pop();
                        specifics.Insert(0, obj is ValueList ? (ValueList)obj : AllValues);
                    }
                }

                // Below the specifications the stack holds the column, then the row, then the
                // section number, which must be an int.
                obj = context.Data.Pop();
                var col = obj is ValueList ? (ValueList)obj : AllValues;

                obj = context.Data.Pop();
                var row = obj is ValueList ? (ValueList)obj : AllValues;

                var section = (int)context.Data.Pop();

                var control = context.Runtime.Language.Grammar as Grammars.Control;
                if (control != null && control.ExternalRuntime != null)
                {
                    // "{" (one character) reads current values, "{{" reads previous ones; the same
                    // flag tells the gather source which kind it received.
                    var data = Name.Length == 1 ?
                        control.ExternalRuntime.GetCurrentValues(section, row, col, specifics) :
                        control.ExternalRuntime.GetPreviousValues(section, row, col, specifics);
                    if(control.GatherSource != null)
                    {
                        control.GatherSource.PutValues(section, data, Name.Length == 1);
                    }
                    var m = new Matrix<double,DoubleCalculator>();
                    // A result with no rows or no columns becomes a null scalar instead of an
                    // empty matrix.
                    if (data.RowCount == 0 || data.ColCount == 0)
                    {
                        m = Matrix<double,DoubleCalculator>.CreateScalarMatrix(null);
                    }
                    else
                    {
                        m.Matrixes.Add(data);
                    }
                    return m;
                }
                // Reading cells needs the grammar to be Grammars.Control with ExternalRuntime set.
                throw new InvalidOperationException("Не установлен внешний интерфейс для получения значений");
            }
            throw new InvalidOperationException("В функцию получения значения ячейки передан некорретный параметр");
        }
    }
}
