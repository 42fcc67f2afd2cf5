/*
 * Sets up an Irony interpreter runtime whose values are doubles, ints, bools, DoubleMatrix values,
 * boolean matrices and PeriodList values. The constructor stores the arithmetic setup and weak
 * flag as static settings on DoubleMatrix, so every matrix and every Control instance shares them.
 * InitBaseTypeList fixes the base types. InitTypeConverters adds conversions to string and one
 * from int to double. InitOperatorImplementations fills a fresh dispatch table keyed by operator
 * symbol and the exact pair of operand types. Every comparison has a DoubleMatrix operand, and a
 * boolean-matrix result can be fed into a further comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Irony.Interpreter;
using Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Runtime.Types;
using DoubleMatrix = Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Runtime.Types.Matrix<double, Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Runtime.CalculationEngine.DoubleCalculator>;
using Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Runtime.CalculationEngine;

namespace Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Runtime
{
    /// <summary>
    /// Runtime for the grammar: its three Init overrides supply the types, converters and binary
    /// operators the interpreter dispatches on.
    /// </summary>
    class Control : LanguageRuntime
    {
        /// <summary>
        /// The weak flag and arithmetic setup go to static members of DoubleMatrix rather than to
        /// this instance. Constructing a second Control with other arguments therefore changes them
        /// for matrices created under the first one as well.
        /// </summary>
        public Control(Irony.Parsing.LanguageData language, IArithmeticSetup arithmeticSetup, bool weak) : base(language) {
            DoubleMatrix.ArithmeticSetup = arithmeticSetup;
            DoubleMatrix.Weak = weak;
        }

        /// <summary>
        /// Replaces the base type list so the runtime knows exactly these six types.
        /// </summary>
        public override void InitBaseTypeList() {
            // Clearing first drops any types put there before this override ran. The list then
            // holds only the entries below, in the order given.
            BaseTypeSequence.Clear();
            // Ints and doubles are listed next to DoubleMatrix because the operator table below
            // mixes all three freely. Bool sits next to BooleanMatrix because "and" and "or"
            // accept either.
            BaseTypeSequence.AddRange(new Type[] { 
                typeof(double),
                typeof(int),
                typeof(DoubleMatrix),
                typeof(bool),
                typeof(BooleanMatrix<DoubleMatrix>),
                typeof(PeriodList)
            });
        }

        /// <summary>
        /// Adds a to-string converter for each base type, plus a single widening conversion from
        /// int to double.
        /// </summary>
        public override void InitTypeConverters() {
            Type strType = typeof(string);
            // Iterates the list built by InitBaseTypeList, so that method's result decides which
            // types get a string converter.
            foreach (var type in BaseTypeSequence) {
                // Skipping string avoids registering a string-to-string converter if string is
                // ever added to the base list.
                if (type == strType)
                    continue;
                // ConvertAnyToString comes from the base runtime and is shared by all six types.
                TypeConverters.Add(type, strType, ConvertAnyToString);
            }
            // The value arrives boxed, so it is unboxed as int before widening. A boxed 3 becomes
            // 3.0, and a boxed value of any other type would throw InvalidCastException here.
            TypeConverters.Add(typeof(int), typeof(double),
                delegate(object value) { return (double)(int)value; });
        }

        #region InitOperatorImplementations

        /// <summary>
        /// Builds the operator table from scratch. Any operator and type pair not registered below
        /// has no implementation in this runtime; for example, there is no "+" for bool or
        /// BooleanMatrix operands.
        /// </summary>
        public override void InitOperatorImplementations()
        {
            // A new table replaces whatever the base class held, so only the entries added after
            // this line exist.
            _baseOperatorImplementations =
              new OperatorImplementationTable();

            // Both operands are already evaluated before this delegate runs, so && only combines
            // two bools and skips no evaluation.
            AddImplementation("and", typeof(bool), typeof(bool),
              (x, y) => (bool)x && (bool)y);
            // Any pairing of bool and BooleanMatrix uses the & operator defined on BooleanMatrix.
            // A plain bool can therefore combine with a matrix result in either order.
            AddImplementation("and", typeof(BooleanMatrix<DoubleMatrix>), typeof(BooleanMatrix<DoubleMatrix>),
              (x, y) => (BooleanMatrix<DoubleMatrix>)x & (BooleanMatrix<DoubleMatrix>)y);
            AddImplementation("and", typeof(bool), typeof(BooleanMatrix<DoubleMatrix>),
              (x, y) => (bool)x & (BooleanMatrix<DoubleMatrix>)y);
            AddImplementation("and", typeof(BooleanMatrix<DoubleMatrix>), typeof(bool),
              (x, y) => (BooleanMatrix<DoubleMatrix>)x & (bool)y);
            
            // Same pattern as "and": plain || for two bools, and BooleanMatrix's | operator
            // whenever either side is a matrix.
            AddImplementation("or", typeof(bool), typeof(bool),
              (x, y) => (bool)x || (bool)y);
            AddImplementation("or", typeof(BooleanMatrix<DoubleMatrix>), typeof(BooleanMatrix<DoubleMatrix>),
              (x, y) => (BooleanMatrix<DoubleMatrix>)x | (BooleanMatrix<DoubleMatrix>)y);
            AddImplementation("or", typeof(bool), typeof(BooleanMatrix<DoubleMatrix>),
              (x, y) => (bool)x | (BooleanMatrix<DoubleMatrix>)y);
            AddImplementation("or", typeof(BooleanMatrix<DoubleMatrix>), typeof(bool),
              (x, y) => (BooleanMatrix<DoubleMatrix>)x | (bool)y);

            // Int operands are not compared directly. The left one is wrapped in a scalar
            // DoubleMatrix so the result is whatever DoubleMatrix's < returns, the same kind of
            // result as every other comparison here. BoolResultConverter is then applied to it.
            AddImplementation("<", typeof(int), typeof(int),
              (x, y) => DoubleMatrix.CreateScalarMatrix((int)x) < (int)y, BoolResultConverter);
            // Two doubles take the same scalar-matrix route as two ints, so 2.0 < 3.0 goes through
            // DoubleMatrix's operator instead of the built-in double comparison.
            AddImplementation("<", typeof(double), typeof(double),
              (x, y) => DoubleMatrix.CreateScalarMatrix((double)x) < (double)y, BoolResultConverter);
            // Matrix-to-matrix comparison is left entirely to DoubleMatrix's < operator.
            AddImplementation("<", typeof(DoubleMatrix), typeof(DoubleMatrix),
              (x, y) => (DoubleMatrix)x < (DoubleMatrix)y, BoolResultConverter);
            // With one scalar side, the double is passed straight to DoubleMatrix's mixed-type
            // operator. No scalar matrix is created here.
            AddImplementation("<", typeof(double), typeof(DoubleMatrix),
              (x, y) => (double)x < (DoubleMatrix)y, BoolResultConverter);
            AddImplementation("<", typeof(DoubleMatrix), typeof(double),
              (x, y) => (DoubleMatrix)x < (double)y, BoolResultConverter);
            // An int is first unboxed and widened to double, so 2 < m is evaluated as 2.0 < m.
            AddImplementation("<", typeof(int), typeof(DoubleMatrix),
              (x, y) => (double)(int)x < (DoubleMatrix)y, BoolResultConverter);
            AddImplementation("<", typeof(DoubleMatrix), typeof(int),
              (x, y) => (DoubleMatrix)x < (double)(int)y, BoolResultConverter);
            // Handles a BooleanMatrix on the right, as in a chained comparison. If y casts to
            // true, x is compared with y's LeftOperand. If y is false, y is returned unchanged, so
            // a false result passes through without a new comparison.
            AddImplementation("<", typeof(DoubleMatrix), typeof(BooleanMatrix<DoubleMatrix>),
              (x, y) => (bool)(BooleanMatrix<DoubleMatrix>)y ? (DoubleMatrix)x < ((BooleanMatrix<DoubleMatrix>)y).LeftOperand : y, BoolResultConverter);
            // A double left operand is wrapped as a scalar matrix before being compared with y's
            // LeftOperand, keeping both sides DoubleMatrix.
            AddImplementation("<", typeof(double), typeof(BooleanMatrix<DoubleMatrix>),
              (x, y) => (bool)(BooleanMatrix<DoubleMatrix>)y ? DoubleMatrix.CreateScalarMatrix((double)x) < ((BooleanMatrix<DoubleMatrix>)y).LeftOperand : y, BoolResultConverter);
            AddImplementation("<", typeof(int), typeof(BooleanMatrix<DoubleMatrix>),
              (x, y) => (bool)(BooleanMatrix<DoubleMatrix>)y ? DoubleMatrix.CreateScalarMatrix((double)(int)x) < ((BooleanMatrix<DoubleMatrix>)y).LeftOperand : y, BoolResultConverter);
            // Mirror case with the BooleanMatrix on the left. When x is true, its LeftOperand is
            // compared with y; when x is false, x itself is the result.
            AddImplementation("<", typeof(BooleanMatrix<DoubleMatrix>), typeof(DoubleMatrix),
              (x, y) => (bool)(BooleanMatrix<DoubleMatrix>)x ? ((BooleanMatrix<DoubleMatrix>)x).LeftOperand < (DoubleMatrix)y : x, BoolResultConverter);
            // The scalar right operand becomes a scalar matrix so the comparison is matrix against
            // matrix, as on the true branch of the cases above.
            AddImplementation("<", typeof(BooleanMatrix<DoubleMatrix>), typeof(double),
              (x, y) => (bool)(BooleanMatrix<DoubleMatrix>)x ? ((BooleanMatrix<DoubleMatrix>)x).LeftOperand < DoubleMatrix.CreateScalarMatrix((double)y) : x, BoolResultConverter);
            AddImplementation("<", typeof(BooleanMatrix<DoubleMatrix>), typeof(int),
              (x, y) => (bool)(BooleanMatrix<DoubleMatrix>)x ? ((BooleanMatrix<DoubleMatrix>)x).LeftOperand < DoubleMatrix.CreateScalarMatrix((double)(int)y) : x, BoolResultConverter);

            // ">" repeats the thirteen "<" entries operand pair for operand pair, including the
            // pass-through of a false BooleanMatrix.
            AddImplementation(">", typeof(int), typeof(int),
              (x, y) => DoubleMatrix.CreateScalarMatrix((int)x) > (int)y, BoolResultConverter);
            AddImplementation(">", typeof(double), typeof(double), 
              (x, y) => DoubleMatrix.CreateScalarMatrix((double)x) > (double)y, BoolResultConverter);
            AddImplementation(">", typeof(DoubleMatrix), typeof(DoubleMatrix), 
              (x, y) => (DoubleMatrix)x > (DoubleMatrix)y, BoolResultConverter);
            AddImplementation(">", typeof(double), typeof(DoubleMatrix), 
              (x, y) => (double)x > (DoubleMatrix)y, BoolResultConverter);
            AddImplementation(">", typeof(DoubleMatrix), typeof(double), 
              (x, y) => (DoubleMatrix)x > (double)y, BoolResultConverter);
            AddImplementation(">", typeof(int), typeof(DoubleMatrix), 
              (x, y) => (double)(int)x > (DoubleMatrix)y, BoolResultConverter);
            AddImplementation(">", typeof(DoubleMatrix), typeof(int), 
              (x, y) => (DoubleMatrix)x > (double)(int)y, BoolResultConverter);
            // When y is true, x is compared with y's LeftOperand; otherwise y is returned
            // unchanged.
            AddImplementation(">", typeof(DoubleMatrix), typeof(BooleanMatrix<DoubleMatrix>),
              (x, y) => (bool)(BooleanMatrix<DoubleMatrix>)y ? (DoubleMatrix)x > ((BooleanMatrix<DoubleMatrix>)y).LeftOperand : y, BoolResultConverter);
            AddImplementation(">", typeof(double), typeof(BooleanMatrix<DoubleMatrix>),
              (x, y) => (bool)(BooleanMatrix<DoubleMatrix>)y ? DoubleMatrix.CreateScalarMatrix((double)x) > ((BooleanMatrix<DoubleMatrix>)y).LeftOperand : y, BoolResultConverter);
            AddImplementation(">", typeof(int), typeof(BooleanMatrix<DoubleMatrix>),
              (x, y) => (bool)(BooleanMatrix<DoubleMatrix>)y ? DoubleMatrix.CreateScalarMatrix((double)(int)x) > ((BooleanMatrix<DoubleMatrix>)y).LeftOperand : y, BoolResultConverter);
            AddImplementation(">", typeof(BooleanMatrix<DoubleMatrix>), typeof(DoubleMatrix),
              (x, y) => (bool)(BooleanMatrix<DoubleMatrix>)x ? ((BooleanMatrix<DoubleMatrix>)x).LeftOperand > (DoubleMatrix)y : x, BoolResultConverter);
            AddImplementation(">", typeof(BooleanMatrix<DoubleMatrix>), typeof(double),
              (x, y) => (bool)(BooleanMatrix<DoubleMatrix>)x ? ((BooleanMatrix<DoubleMatrix>)x).LeftOperand > DoubleMatrix.CreateScalarMatrix((double)y) : x, BoolResultConverter);
            AddImplementation(">", typeof(BooleanMatrix<DoubleMatrix>), typeof(int),
              (x, y) => (bool)(BooleanMatrix<DoubleMatrix>)x ? ((BooleanMatrix<DoubleMatrix>)x).LeftOperand > DoubleMatrix.CreateScalarMatrix((double)(int)y) : x, BoolResultConverter);
            
            // "<=" follows the same thirteen-entry layout: scalar matrices for int and double
            // pairs, direct matrix operators for matrix pairs, and the true-or-pass-through rule
            // for BooleanMatrix operands.
            AddImplementation("<=", typeof(int), typeof(int),
              (x, y) => DoubleMatrix.CreateScalarMatrix((int)x) <= (int)y, BoolResultConverter);
            AddImplementation("<=", typeof(double), typeof(double),
              (x, y) => DoubleMatrix.CreateScalarMatrix((double)x) <= (double)y, BoolResultConverter);
            AddImplementation("<=", typeof(DoubleMatrix), typeof(DoubleMatrix),
              (x, y) => (DoubleMatrix)x <= (DoubleMatrix)y, BoolResultConverter);
            AddImplementation("<=", typeof(double), typeof(DoubleMatrix),
              (x, y) => (double)x <= (DoubleMatrix)y, BoolResultConverter);
            AddImplementation("<=", typeof(DoubleMatrix), typeof(double),
              (x, y) => (DoubleMatrix)x <= (double)y, BoolResultConverter);
            AddImplementation("<=", typeof(int), typeof(DoubleMatrix),
              (x, y) => (double)(int)x <= (DoubleMatrix)y, BoolResultConverter);
            AddImplementation("<=", typeof(DoubleMatrix), typeof(int),
              (x, y) => (DoubleMatrix)x <= (double)(int)y, BoolResultConverter);
            AddImplementation("<=", typeof(DoubleMatrix), typeof(BooleanMatrix<DoubleMatrix>),
              (x, y) => (bool)(BooleanMatrix<DoubleMatrix>)y ? (DoubleMatrix)x <= ((BooleanMatrix<DoubleMatrix>)y).LeftOperand : y, BoolResultConverter);
            AddImplementation("<=", typeof(double), typeof(BooleanMatrix<DoubleMatrix>),
              (x, y) => (bool)(BooleanMatrix<DoubleMatrix>)y ? DoubleMatrix.CreateScalarMatrix((double)x) <= ((BooleanMatrix<DoubleMatrix>)y).LeftOperand : y, BoolResultConverter);
            AddImplementation("<=", typeof(int), typeof(BooleanMatrix<DoubleMatrix>),
              (x, y) => (bool)(BooleanMatrix<DoubleMatrix>)y ? DoubleMatrix.CreateScalarMatrix((double)(int)x) <= ((BooleanMatrix<DoubleMatrix>)y).LeftOperand : y, BoolResultConverter);
            AddImplementation("<=", typeof(BooleanMatrix<DoubleMatrix>), typeof(DoubleMatrix),
              (x, y) => (bool)(BooleanMatrix<DoubleMatrix>)x ? ((BooleanMatrix<DoubleMatrix>)x).LeftOperand <= (DoubleMatrix)y : x, BoolResultConverter);
            AddImplementation("<=", typeof(BooleanMatrix<DoubleMatrix>), typeof(double),
              (x, y) => (bool)(BooleanMatrix<DoubleMatrix>)x ? ((BooleanMatrix<DoubleMatrix>)x).LeftOperand <= DoubleMatrix.CreateScalarMatrix((double)y) : x, BoolResultConverter);
            AddImplementation("<=", typeof(BooleanMatrix<DoubleMatrix>), typeof(int),
              (x, y) => (bool)(BooleanMatrix<DoubleMatrix>)x ? ((BooleanMatrix<DoubleMatrix>)x).LeftOperand <= DoubleMatrix.CreateScalarMatrix((double)(int)y) : x, BoolResultConverter);
            
            // ">=" uses the same layout again; only the DoubleMatrix operator called differs.
            AddImplementation(">=", typeof(int), typeof(int),
              (x, y) => DoubleMatrix.CreateScalarMatrix((int)x) >= (int)y, BoolResultConverter);
            AddImplementation(">=", typeof(double), typeof(double),
              (x, y) => DoubleMatrix.CreateScalarMatrix((double)x) >= (double)y, BoolResultConverter);
            AddImplementation(">=", typeof(DoubleMatrix), typeof(DoubleMatrix),
              (x, y) => (DoubleMatrix)x >= (DoubleMatrix)y, BoolResultConverter);
            AddImplementation(">=", typeof(double), typeof(DoubleMatrix),
              (x, y) => (double)x >= (DoubleMatrix)y, BoolResultConverter);
            AddImplementation(">=", typeof(DoubleMatrix), typeof(double),
              (x, y) => (DoubleMatrix)x >= (double)y, BoolResultConverter);
            AddImplementation(">=", typeof(int), typeof(DoubleMatrix),
              (x, y) => (double)(int)x >= (DoubleMatrix)y, BoolResultConverter);
            AddImplementation(">=", typeof(DoubleMatrix), typeof(int),
              (x, y) => (DoubleMatrix)x >= (double)(int)y, BoolResultConverter);
            AddImplementation(">=", typeof(DoubleMatrix), typeof(BooleanMatrix<DoubleMatrix>),
              (x, y) => (bool)(BooleanMatrix<DoubleMatrix>)y ? (DoubleMatrix)x >= ((BooleanMatrix<DoubleMatrix>)y).LeftOperand : y, BoolResultConverter);
            AddImplementation(">=", typeof(double), typeof(BooleanMatrix<DoubleMatrix>),
              (x, y) => (bool)(BooleanMatrix<DoubleMatrix>)y ? DoubleMatrix.CreateScalarMatrix((double)x) >= ((BooleanMatrix<DoubleMatrix>)y).LeftOperand : y, BoolResultConverter);
            AddImplementation(">=", typeof(int), typeof(BooleanMatrix<DoubleMatrix>),
              (x, y) => (bool)(BooleanMatrix<DoubleMatrix>)y ? DoubleMatrix.CreateScalarMatrix((double)(int)x) >= ((BooleanMatrix<DoubleMatrix>)y).LeftOperand : y, BoolResultConverter);
            AddImplementation(">=", typeof(BooleanMatrix<DoubleMatrix>), typeof(DoubleMatrix),
              (x, y) => (bool)(BooleanMatrix<DoubleMatrix>)x ? ((BooleanMatrix<DoubleMatrix>)x).LeftOperand >= (DoubleMatrix)y : x, BoolResultConverter);
            AddImplementation(">=", typeof(BooleanMatrix<DoubleMatrix>), typeof(double),
              (x, y) => (bool)(BooleanMatrix<DoubleMatrix>)x ? ((BooleanMatrix<DoubleMatrix>)x).LeftOperand >= DoubleMatrix.CreateScalarMatrix((double)y) : x, BoolResultConverter);
            AddImplementation(">=", typeof(BooleanMatrix<DoubleMatrix>), typeof(int),
              (x, y) => (bool)(BooleanMatrix<DoubleMatrix>)x ? ((BooleanMatrix<DoubleMatrix>)x).LeftOperand >= DoubleMatrix.CreateScalarMatrix((double)(int)y) : x, BoolResultConverter);

            // The grammar's "=" maps to DoubleMatrix's == operator, so equality results have the
            // same form as the ordering comparisons and can be chained the same way.
            AddImplementation("=", typeof(int), typeof(int),
              (x, y) => DoubleMatrix.CreateScalarMatrix((int)x) == (int)y, BoolResultConverter);
            // Two doubles are compared through a scalar matrix, so any tolerance or rule inside
            // DoubleMatrix's == applies to them rather than exact double equality.
            AddImplementation("=", typeof(double), typeof(double), 
              (x, y) => DoubleMatrix.CreateScalarMatrix((double)x) == (double)y, BoolResultConverter);
            AddImplementation("=", typeof(DoubleMatrix), typeof(DoubleMatrix), 
              (x, y) => (DoubleMatrix)x == (DoubleMatrix)y, BoolResultConverter);
            AddImplementation("=", typeof(double), typeof(DoubleMatrix), 
              (x, y) => (double)x == (DoubleMatrix)y, BoolResultConverter);
            AddImplementation("=", typeof(DoubleMatrix), typeof(double), 
              (x, y) => (DoubleMatrix)x == (double)y, BoolResultConverter);
            AddImplementation("=", typeof(int), typeof(DoubleMatrix),
              (x, y) => (double)(int)x == (DoubleMatrix)y, BoolResultConverter);
            AddImplementation("=", typeof(DoubleMatrix), typeof(int),
              (x, y) => (DoubleMatrix)x == (double)(int)y, BoolResultConverter);
            // When y is true, x is tested against y's LeftOperand; a false y is returned as is.
            AddImplementation("=", typeof(DoubleMatrix), typeof(BooleanMatrix<DoubleMatrix>),
              (x, y) => (bool)(BooleanMatrix<DoubleMatrix>)y ? (DoubleMatrix)x == ((BooleanMatrix<DoubleMatrix>)y).LeftOperand : y, BoolResultConverter);
            AddImplementation("=", typeof(double), typeof(BooleanMatrix<DoubleMatrix>),
              (x, y) => (bool)(BooleanMatrix<DoubleMatrix>)y ? DoubleMatrix.CreateScalarMatrix((double)x) == ((BooleanMatrix<DoubleMatrix>)y).LeftOperand : y, BoolResultConverter);
            AddImplementation("=", typeof(int), typeof(BooleanMatrix<DoubleMatrix>),
              (x, y) => (bool)(BooleanMatrix<DoubleMatrix>)y ? DoubleMatrix.CreateScalarMatrix((double)(int)x) == ((BooleanMatrix<DoubleMatrix>)y).LeftOperand : y, BoolResultConverter);
            AddImplementation("=", typeof(BooleanMatrix<DoubleMatrix>), typeof(DoubleMatrix),
              (x, y) => (bool)(BooleanMatrix<DoubleMatrix>)x ? ((BooleanMatrix<DoubleMatrix>)x).LeftOperand == (DoubleMatrix)y : x, BoolResultConverter);
            AddImplementation("=", typeof(BooleanMatrix<DoubleMatrix>), typeof(double),
              (x, y) => (bool)(BooleanMatrix<DoubleMatrix>)x ? ((BooleanMatrix<DoubleMatrix>)x).LeftOperand == DoubleMatrix.CreateScalarMatrix((double)y) : x, BoolResultConverter);
            AddImplementation("=", typeof(BooleanMatrix<DoubleMatrix>), typeof(int),
              (x, y) => (bool)(BooleanMatrix<DoubleMatrix>)x ? ((BooleanMatrix<DoubleMatrix>)x).LeftOperand == DoubleMatrix.CreateScalarMatrix((double)(int)y) : x, BoolResultConverter);
            
            // The grammar's "<>" maps to DoubleMatrix's != operator, with the same thirteen
            // operand pairs as "=".
            AddImplementation("<>", typeof(int), typeof(int),
              (x, y) => DoubleMatrix.CreateScalarMatrix((int)x) != (int)y, BoolResultConverter);
            AddImplementation("<>", typeof(double), typeof(double), 
              (x, y) => DoubleMatrix.CreateScalarMatrix((double)x) != (double)y, BoolResultConverter);
            AddImplementation("<>", typeof(DoubleMatrix), typeof(DoubleMatrix), 
              (x, y) => (DoubleMatrix)x != (DoubleMatrix)y, BoolResultConverter);
            AddImplementation("<>", typeof(double), typeof(DoubleMatrix), 
              (x, y) => (double)x != (DoubleMatrix)y, BoolResultConverter);
            AddImplementation("<>", typeof(DoubleMatrix), typeof(double), 
              (x, y) => (DoubleMatrix)x != (double)y, BoolResultConverter);
            AddImplementation("<>", typeof(int), typeof(DoubleMatrix),
              (x, y) => (double)(int)x != (DoubleMatrix)y, BoolResultConverter);
            AddImplementation("<>", typeof(DoubleMatrix), typeof(int),
              (x, y) => (DoubleMatrix)x != (double)(int)y, BoolResultConverter);
            // When y is true, x is compared with y's LeftOperand; a false y passes through.
            AddImplementation("<>", typeof(DoubleMatrix), typeof(BooleanMatrix<DoubleMatrix>),
              (x, y) => (bool)(BooleanMatrix<DoubleMatrix>)y ? (DoubleMatrix)x != ((BooleanMatrix<DoubleMatrix>)y).LeftOperand : y, BoolResultConverter);
            AddImplementation("<>", typeof(double), typeof(BooleanMatrix<DoubleMatrix>),
              (x, y) => (bool)(BooleanMatrix<DoubleMatrix>)y ? DoubleMatrix.CreateScalarMatrix((double)x) != ((BooleanMatrix<DoubleMatrix>)y).LeftOperand : y, BoolResultConverter);
            AddImplementation("<>", typeof(int), typeof(BooleanMatrix<DoubleMatrix>),
              (x, y) => (bool)(BooleanMatrix<DoubleMatrix>)y ? DoubleMatrix.CreateScalarMatrix((double)(int)x) != ((BooleanMatrix<DoubleMatrix>)y).LeftOperand : y, BoolResultConverter);
            AddImplementation("<>", typeof(BooleanMatrix<DoubleMatrix>), typeof(DoubleMatrix),
              (x, y) => (bool)(BooleanMatrix<DoubleMatrix>)x ? ((BooleanMatrix<DoubleMatrix>)x).LeftOperand != (DoubleMatrix)y : x, BoolResultConverter);
            AddImplementation("<>", typeof(BooleanMatrix<DoubleMatrix>), typeof(double),
              (x, y) => (bool)(BooleanMatrix<DoubleMatrix>)x ? ((BooleanMatrix<DoubleMatrix>)x).LeftOperand != DoubleMatrix.CreateScalarMatrix((double)y) : x, BoolResultConverter);
            AddImplementation("<>", typeof(BooleanMatrix<DoubleMatrix>), typeof(int),
              (x, y) => (bool)(BooleanMatrix<DoubleMatrix>)x ? ((BooleanMatrix<DoubleMatrix>)x).LeftOperand != DoubleMatrix.CreateScalarMatrix((double)(int)y) : x, BoolResultConverter);

            // Int addition is checked, so int.MaxValue + 1 throws OverflowException instead of
            // wrapping to int.MinValue.
            AddImplementation("+", typeof(int), typeof(int), (x, y) => checked((int)x + (int)y));
            // Double addition is unchecked by nature; overflow yields infinity rather than an
            // exception.
            AddImplementation("+", typeof(double), typeof(double), (x, y) => (double)x + (double)y);
            // Matrix arithmetic is delegated to DoubleMatrix's operators. Mixed scalar cases pass
            // the scalar as a double, and ints are widened first, so 2 + m becomes 2.0 + m.
            AddImplementation("+", typeof(DoubleMatrix), typeof(DoubleMatrix), (x, y) => (DoubleMatrix)x + (DoubleMatrix)y);
            AddImplementation("+", typeof(double), typeof(DoubleMatrix), (x, y) => (double)x + (DoubleMatrix)y);
            AddImplementation("+", typeof(DoubleMatrix), typeof(double), (x, y) => (DoubleMatrix)x + (double)y);
            AddImplementation("+", typeof(int), typeof(DoubleMatrix), (x, y) => (double)(int)x + (DoubleMatrix)y);
            AddImplementation("+", typeof(DoubleMatrix), typeof(int), (x, y) => (DoubleMatrix)x + (double)(int)y);

            // Checked like addition: int.MinValue - 1 throws OverflowException.
            AddImplementation("-", typeof(int), typeof(int), (x, y) => checked((int)x - (int)y));
            AddImplementation("-", typeof(double), typeof(double), (x, y) => (double)x - (double)y);
            AddImplementation("-", typeof(DoubleMatrix), typeof(DoubleMatrix), (x, y) => (DoubleMatrix)x - (DoubleMatrix)y);
            AddImplementation("-", typeof(double), typeof(DoubleMatrix), (x, y) => (double)x - (DoubleMatrix)y);
            AddImplementation("-", typeof(DoubleMatrix), typeof(double), (x, y) => (DoubleMatrix)x - (double)y);
            AddImplementation("-", typeof(int), typeof(DoubleMatrix), (x, y) => (double)(int)x - (DoubleMatrix)y);
            AddImplementation("-", typeof(DoubleMatrix), typeof(int), (x, y) => (DoubleMatrix)x - (double)(int)y);

            // Checked multiplication: 65536 * 65536 exceeds int range and throws OverflowException
            // rather than returning 0.
            AddImplementation("*", typeof(int), typeof(int), (x, y) => checked((int)x * (int)y));
            AddImplementation("*", typeof(double), typeof(double), (x, y) => (double)x * (double)y);
            AddImplementation("*", typeof(DoubleMatrix), typeof(DoubleMatrix), (x, y) => (DoubleMatrix)x * (DoubleMatrix)y);
            AddImplementation("*", typeof(double), typeof(DoubleMatrix), (x, y) => (double)x * (DoubleMatrix)y);
            AddImplementation("*", typeof(DoubleMatrix), typeof(double), (x, y) => (DoubleMatrix)x * (double)y);
            AddImplementation("*", typeof(int), typeof(DoubleMatrix), (x, y) => (double)(int)x * (DoubleMatrix)y);
            AddImplementation("*", typeof(DoubleMatrix), typeof(int), (x, y) => (DoubleMatrix)x * (double)(int)y);
            
            // Integer division truncates toward zero, so 7 / 2 gives 3 and -7 / 2 gives -3. A zero
            // divisor throws DivideByZeroException, while double division by zero gives infinity
            // or NaN.
            AddImplementation("/", typeof(int), typeof(int), (x, y) => (int)x / (int)y);
            AddImplementation("/", typeof(double), typeof(double), (x, y) => (double)x / (double)y);
            // Division involving a matrix is whatever DoubleMatrix's / operator defines. An int
            // operand is widened to double first, as in the other arithmetic groups.
            AddImplementation("/", typeof(DoubleMatrix), typeof(DoubleMatrix), (x, y) => (DoubleMatrix)x / (DoubleMatrix)y);
            AddImplementation("/", typeof(double), typeof(DoubleMatrix), (x, y) => (double)x / (DoubleMatrix)y);
            AddImplementation("/", typeof(DoubleMatrix), typeof(double), (x, y) => (DoubleMatrix)x / (double)y);
            AddImplementation("/", typeof(int), typeof(DoubleMatrix), (x, y) => (double)(int)x / (DoubleMatrix)y);
            AddImplementation("/", typeof(DoubleMatrix), typeof(int), (x, y) => (DoubleMatrix)x / (double)(int)y);

            // Membership is registered only for an int on the left and a PeriodList on the right.
            // A double or matrix left operand has no "in" implementation. The bool from Contains
            // also goes through BoolResultConverter.
            AddImplementation("in", typeof(int), typeof(PeriodList), (x, y) => ((PeriodList)y).Contains((int)x), BoolResultConverter);
        }

        #endregion

        /// <summary>
        /// Overload for operators whose raw result needs no conversion; it passes a null result
        /// converter to the full overload.
        /// </summary>
        protected void AddImplementation(string op, Type arg1Type, Type arg2Type, BinaryOperatorMethod baseMethod) {
            AddImplementation(op, arg1Type, arg2Type, baseMethod, null);
        }

        /// <summary>
        /// Registers one implementation under the dispatch key for this operator and exact operand
        /// type pair.
        /// </summary>
        protected void AddImplementation(string op, Type arg1Type, Type arg2Type, BinaryOperatorMethod baseMethod, TypeConverter resultConverter) {
            // The key combines the operator symbol with both operand types, so "<" on (int,
            // double) and "<" on (double, int) are separate entries.
            var key = OperatorDispatchKey.CreateFromTypes(op, arg1Type, arg2Type);
            // arg1Type is passed as the common type, and both argument converters are null. The
            // delegate therefore receives the operands as they are and does its own casts, as the
            // lambdas above do.
            var opInfo = new OperatorImplementation(key, arg1Type, baseMethod, null, null, resultConverter);
            // Each operator and type pair is registered exactly once in
            // InitOperatorImplementations, so every key added here is new to the fresh table.
            _baseOperatorImplementations.Add(key, opInfo);
        }
    }
}
