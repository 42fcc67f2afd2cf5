/*
 * Irony grammar for formulas and conditions. The root is a condition: conditions joined by and/or,
 * comparisons written with the operator between bars, arithmetic expressions, and clauses on the
 * current period. Arithmetic operands are constants, cell references in {…} or {{…}}, sum over an
 * operand, built-in functions and the &NP token. A cell reference is a section number, two
 * coordinates and up to three optional specifics, each in square brackets. Nonterminals given a
 * node type become AST nodes, while those marked transient are folded into their children.
 * CreateRuntime builds the runtime from settings that Run stores.
 */
namespace Draveno.Cyrovel.Websbor.DalmeVia.Grammars
{
    using System;
    using Ast;
    using Ast.Control;
    using Ast.PeriodClause;
    using Irony.Ast;
    using Irony.Interpreter;
    using Irony.Parsing;
    using Runtime;

    /// <summary>
    /// Грамматика для формул и условий
    /// </summary>
    internal class Control : BaseGrammar
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса Control.
        /// </summary>
        public Control()
            : base()
        {
            #region Константные типы термов

            // Терминалы, используемые в нескольких правилах
            var constant = new NumberLiteral("константа", NumberOptions.AllowStartEndDot | NumberOptions.AllowSign, typeof(LiteralValueNode))
            {
                DefaultIntTypes = new TypeCode[] { TypeCode.Int32 },
                DefaultFloatType = TypeCode.Double
            };
                
            // Идентификатор специфики: последовательность букв, цифр и точек, которая может начинаться с цифры
            var specificId = new IdentifierTerminal(
                "идентификатор специфики", ".", "0123456789") { AstNodeType = typeof(LiteralValueNode) };

            // An unsigned Int32 used for section numbers and positions. The sign option is removed
            // below so that in a range such as 3-5 the '-' goes to the range rule rather than
            // being read as the sign of 5.
            var number = new NumberLiteral("номер", NumberOptions.IntOnly, typeof(LiteralValueNode))
            {
                DefaultIntTypes = new TypeCode[] { TypeCode.Int32 }
            };
            number.Options &= ~NumberOptions.AllowSign;
            #endregion
            
            #region Типы нетерминальных символов

            var condition = new NonTerminal("условие");
            var logicalIdents = new NonTerminal("логическое выражение");
            // Built as LogicalPredicatNode, which lower-cases the operator. Since the grammar is
            // case-insensitive through base(false), 'AND' and 'and' reach the runtime as the same
            // operator name.
            var booleanUnionMethod = new NonTerminal("объединение", typeof(LogicalPredicatNode));
            var boolOps = new NonTerminal("логическая операция", "operator");
            var mathPrecedenceMethod = new NonTerminal("арифметическое выражение", typeof(BinaryOperationNode));
            var mathIdents = new NonTerminal("арифметическое выражение");
            var predicateMethod = new NonTerminal("сравнение", typeof(BinaryOperationNode));

            var comparisonOps = new NonTerminal("сравнение", "operator");
            var comparisonSugaredOps = new NonTerminal("сравнение (сахар)");
            var mathOps = new NonTerminal("арифметическая операция", "operator");

            // AllowAlphaAfterKeyword lets 'sum' be recognised as a keyword even when letters
            // follow it directly.
            var @sum = new KeyTerm("sum", "sum")
            {
                AllowAlphaAfterKeyword = true,
            };

            var sumMethod = new NonTerminal("сумма", typeof(SumNode));
            var sumWhatIdent = new NonTerminal("параметр суммы");
            var mathUnit = new NonTerminal("элемент");

            var builtinMethod = new NonTerminal("функция", typeof(BuiltingFunctionNode));
            var builtinMethodIdent = new NonTerminal("имя функции");
            var builtinMethodParams = new NonTerminal("список параметров функции", typeof(BuiltingFunctionParamListNode));

            #endregion
            #region Типы нетерминальных символов (часть 2)

            var currentPeriod = new NonTerminal("текущий период", typeof(BuiltingFunctionNode));
            var nearCurrentPeriod = new NonTerminal("предыдущий период", typeof(BuiltingFunctionNode));

            var firstLevelSelector = new NonTerminal("координаты", typeof(CoordinateNode));
            var coord = new NonTerminal("координата");
            var coordSelector = new NonTerminal("значения координат");
            var firstInMeasureIdent = new NonTerminal("раздел");

            var inMeasureSelection = new NonTerminal("специфика");
            var inMeasureSelector = new NonTerminal("значения специфики");
            // ValueListNode pops a position and a CoordSelector first, so both this list and the
            // position list below can only evaluate after those two values have been pushed.
            var inMeasureValueList = new NonTerminal("список значений специфики", typeof(ValueListNode));
            var inMeasureValue = new NonTerminal("значение специфики");
            var inMeasureRange = new NonTerminal("диапазон специфик", typeof(RangeNode));
            var posValueList = new NonTerminal("список позиций", typeof(ValueListNode));
            var posValue = new NonTerminal("позиция", typeof(IdentifierNode));
            var posRange = new NonTerminal("диапазон", typeof(RangeNode));
            // '*' selects all values of a coordinate or specific, in place of an explicit list.
            var allValuesSelector = new NonTerminal("все значения", typeof(AllValuesNode));

            #endregion

            // Every input must parse as a condition; a lone arithmetic expression still qualifies
            // through logicalIdents and mathIdents.
            this.Root = condition;

            #region Типы нетерминальных символов (часть 3)

            // &NP becomes a GetCurrentPeriodNode both in period clauses and in arithmetic, and it
            // pushes the current period at run time.
            var currentPeriodIdent = new NonTerminal("текущий период", typeof(GetCurrentPeriodNode));
            var periodClause = new NonTerminal("выражение условия на период", typeof(OperatorNode));
            var periodList = new NonTerminal("список периодов", typeof(PeriodListNode));
            var periodNumber = new NumberLiteral("период", NumberOptions.IntOnly, typeof(LiteralValueNode))
             {
                DefaultIntTypes = new TypeCode[] { TypeCode.Int32 }
             };

            // Period numbers are unsigned integers, like section numbers.
            periodNumber.Options &= ~NumberOptions.AllowSign;

            #endregion

            #region Правила грамматик

             currentPeriodIdent.Rule = ToTerm("&NP");

             // Two forms: &NP compared with one number without bars, as in &NP >= 3, or
             // membership, as in &NP in (1, 2, 3).
             periodClause.Rule = currentPeriodIdent + comparisonOps + periodNumber | 
                    currentPeriodIdent + "in" + "(" + periodList + ")";

             // One or more period numbers separated by commas; the commas are dropped as
             // punctuation.
             periodList.Rule = MakePlusRule(periodList, ToTerm(","), periodNumber);

            condition.Rule = booleanUnionMethod | 
                    "(" + condition + ")" |
                    logicalIdents;
            
            // The rule alone is ambiguous. The registered precedences make and bind tighter than
            // or, so a or b and c groups as a or (b and c).
            booleanUnionMethod.Rule = condition + boolOps + condition;

            boolOps.Rule = ToTerm("and") | "or";

            // Kept in variables so every parenthesised rule below shares the same two terms.
            var leftParen = ToTerm("(");
            var rightParen = ToTerm(")");

            // A logical expression is a comparison, an arithmetic expression, a period clause, or
            // one of these in parentheses.
            logicalIdents.Rule =
                predicateMethod |
                mathIdents |
                periodClause |
                leftParen + logicalIdents + rightParen;

            // In conditions the comparison operator sits between bars, as in {[1][1][1]} |>=| 0.
            // The bars are punctuation and their wrapper is transient, so BinaryOperationNode
            // receives only the two operands and the operator.
            predicateMethod.Rule = logicalIdents + comparisonSugaredOps + logicalIdents;

            comparisonSugaredOps.Rule = ToTerm("|") + comparisonOps + ToTerm("|");

            // The same six operators serve both barred comparisons and period clauses.
            comparisonOps.Rule =
                ToTerm("<") |
                "<=" |
                "=" |
                ">=" |
                ">" |
                "<>";

            // Арифметические операции
            mathOps.Rule = ToTerm("+") | "-" | "*" | "/";
            // Operands include &NP, so a formula can use the current period as a number.
            mathIdents.Rule =
                constant |
                mathUnit |
                sumMethod |
                currentPeriodIdent |
                builtinMethod |
                mathPrecedenceMethod |
                leftParen + mathIdents + rightParen;

            // Binary arithmetic, where the precedences make 1 + 2 * 3 group as 1 + (2 * 3).
            mathPrecedenceMethod.Rule = mathIdents + mathOps + mathIdents;

            // One or more comma-separated expressions; BuiltingFunctionParamListNode evaluates
            // each of them in read mode.
            builtinMethodParams.Rule = MakePlusRule(builtinMethodParams, ToTerm(","), mathIdents);
            // Only these six names are accepted as built-in functions. The name nonterminal is
            // transient, so the function node receives the keyword token itself.
            builtinMethodIdent.Rule = ToTerm("abs") | "coalesce" | "floor" | "isnull" | "nullif" | "round";
            builtinMethod.Rule = builtinMethodIdent + "(" + builtinMethodParams + ")";

            // A bare constant is not accepted as a sum operand and must be put in parentheses, as
            // in sum (5).
            sumWhatIdent.Rule = mathUnit | builtinMethod | leftParen + mathIdents + rightParen;

            sumMethod.Rule = sum + sumWhatIdent;

            mathUnit.Rule = currentPeriod | nearCurrentPeriod;

            // Single and double braces wrap the same selector and both yield BuiltingFunctionNode;
            // the closing braces are punctuation.
            currentPeriod.Rule = ToTerm("{") + firstLevelSelector + ToTerm("}");
            nearCurrentPeriod.Rule = ToTerm("{{") + firstLevelSelector + ToTerm("}}");

            allValuesSelector.Rule = ToTerm("*");

            // A section number, two coordinates, then three specific slots that may each be empty,
            // for example {[2][1,3-5][*]} or {[2][1][1][01.1][*]}.
            firstLevelSelector.Rule = firstInMeasureIdent + coord + coord + inMeasureSelection + inMeasureSelection + inMeasureSelection;
            
            // Empty lets any of the three specific slots be left out.
            inMeasureSelection.Rule = Empty | "[" + inMeasureSelector + "]";

            inMeasureSelector.Rule = allValuesSelector | inMeasureValueList;
            inMeasureValueList.Rule = MakePlusRule(inMeasureValueList, ToTerm(","), inMeasureValue);

            // A specific is an identifier, which may start with a digit and contain dots, or a
            // range of two identifiers joined by '-'.
            inMeasureValue.Rule = specificId | inMeasureRange;

            inMeasureRange.Rule = specificId + ToTerm("-") + specificId;
            // A section is a single unsigned integer, never a list or range.
            firstInMeasureIdent.Rule = "[" + number + "]";
            coord.Rule = "[" + coordSelector + "]";
            coordSelector.Rule = allValuesSelector | posValueList;
            // Positions are one or more numbers or ranges separated by commas, such as 1,3-5.
            posValueList.Rule = MakePlusRule(posValueList, ToTerm(","), posValue);
            
            posValue.Rule = number | posRange;
            posRange.Rule = number + ToTerm("-") + number;

            //Регистрируем в грамматике операторы и их приоритеты
            RegisterOperators(1, "or");
            // Higher numbers bind tighter: or is 1, and is 2, comparisons are 3, + and - are 4,
            // and * and / are 5.
            RegisterOperators(2, "and");
            RegisterOperators(3, "<", "<=", "=", ">=", ">", "<>");
            RegisterOperators(4, "+", "-");
            RegisterOperators(5, "*", "/");

            //Терминалы-знаки препинания, скобки		
            MarkPunctuation(",", "|", "(", ")", "}", "}}", "[", "]");
            // Brace pairs let the parser match each opener with its own closer, with {{ … }} kept
            // distinct from { … }.
            RegisterBracePair("(", ")");

            RegisterBracePair("{", "}");
            RegisterBracePair("{{", "}}");
            RegisterBracePair("[", "]");

            //Считаем нетерминалы 'временными' - они не должны попадать в финальное дерево разбора
            MarkTransient(mathOps, comparisonOps, mathUnit, coord, firstInMeasureIdent, posValue, builtinMethodIdent,
                inMeasureSelection, sumWhatIdent, logicalIdents, boolOps, condition, mathIdents, comparisonSugaredOps,
                coordSelector, inMeasureSelector, inMeasureValue);
            
            #endregion

            // CreateAst makes the parser build the node types named above. SupportsInterpreter
            // allows the tree to be run by ScriptInterpreter, as BaseGrammar.Run does.
            this.LanguageFlags = LanguageFlags.CreateAst | LanguageFlags.SupportsInterpreter;    
        }

        /// <summary>
        /// Перегрузка CreateRuntime
        /// </summary>
        /// <param name="data">Языковые данные</param>
        /// <returns>Возвращает среду выполнения</returns>
        public override LanguageRuntime CreateRuntime(LanguageData data)
        {
            // ArithmeticSetup and Weak are read at the moment the runtime is created;
            // BaseGrammar.Run assigns both before it builds its interpreter.
            return new Runtime.Control(data, ArithmeticSetup, Weak);
        }
    }
}
