/*
 * Parses an expression with the grammar picked by GrammarType, recording each parser message as a
 * formatted error string. Validate checks that an AST was built, then walks it checking function
 * argument counts and nested sum, and sets IsCrossPeriod when a "{{" function is found. Run and
 * Execute evaluate only when no errors are recorded: an empty expression counts as true and
 * recorded errors give Invalid. Validate should come before Run, because the errors it adds are
 * what keep Run from evaluating a bad rule.
 */
using System.Collections.Generic;
using Draveno.Cyrovel.Websbor.DalmeVia.Grammars;
using Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Ast.Control;
using Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Runtime;
using Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Runtime.CalculationEngine;
using Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Runtime.Types;
using Irony.Ast;
using Irony.Interpreter;
using Irony.Parsing;

namespace Draveno.Cyrovel.Websbor.DalmeVia
{
    public class Rule
    {
        public string Expr;

        public bool IsCrossPeriod { get; set; }
        internal ParseTree ParseTree;

        internal GrammarType GrammarType { get; set; }

        /// <summary>
        /// Ошибки
        /// </summary>
        public List<string> Errors = new List<string>();

        /// <summary>
        /// Дружелюбные имена уровней ошибок
        /// </summary>
        private readonly Dictionary<ParserErrorLevel, string> _friendlyLevel =
            new Dictionary<ParserErrorLevel, string>
            {
                {ParserErrorLevel.Error, "Ошибка"},
                {ParserErrorLevel.Warning, "Предупреждение"},
                {ParserErrorLevel.Info, "Инфо"}
            };


        /// <summary>
        /// Grammar instances are static and shared by every Rule; each constructor builds a new
        /// Parser over the shared grammar.
        /// </summary>
        private static readonly Dictionary<GrammarType, BaseGrammar> Grammars = new Dictionary
            <GrammarType, BaseGrammar>
            {
                {GrammarType.Control, new Grammars.Control()},
                {GrammarType.PeriodClause, new PeriodClause()}
            };

        /// <summary>
        /// Each entry is the minimum and maximum argument count; a minimum of -1 turns the count
        /// check off, as for coalesce and sum. CheckFunctions looks up every function name it
        /// reaches here, so each needs an entry.
        /// </summary>
        static readonly Dictionary<string, int[]> ExpectedParams = new Dictionary<string, int[]>
                     {
                         {"{", new[]{3, 6}},
                         {"{{", new[]{3, 6}},
                         {"abs", new[]{1, 1}},
                         {"floor", new[]{1, 1}},
                         {"isnull", new[]{2, 2}},
                         {"nullif", new[]{2, 2}},
                         {"round", new[]{2, 3}},
                         {"coalesce", new[]{-1, -1}}, 
                         {"sum", new[]{-1, -1}}, 
                     };



        public Rule(string expr, GrammarType grammarType)
        {
            GrammarType = grammarType;
            var parser = new Parser(Grammars[GrammarType]);
            Expr = expr;
            // A null or whitespace-only expression leaves ParseTree null, so Validate adds nothing
            // and Run returns True.
            if (!string.IsNullOrEmpty(Expr))
            {
                Expr = Expr.Trim();
                if (Expr != string.Empty)
                {
                    ParseTree = parser.Parse(Expr);
                    // Messages are copied only when the tree has errors, but then every message is
                    // copied, warnings included.
                    if (ParseTree.HasErrors())
                    {
                        foreach (var parserMessage in ParseTree.ParserMessages)
                        {
                            AddError(parserMessage.Level, parserMessage.Location.Position, parserMessage.Message);
                        }
                    }
                }
            }
        }


        private void AddError(ParserErrorLevel level, int position, string message)
        {
            // The result reads like "[Ошибка в позиции 5] text", the position being the character
            // offset in the trimmed expression.
            Errors.Add(string.Format("[{0} в позиции {1}] {2}", _friendlyLevel[level], position, message));
        }

        public bool Validate()
        {
            // Errors accumulate over calls, so running Validate twice on a bad rule records each
            // function error twice.
            if (ParseTree != null && ParseTree.Root != null)
            {
                if (ParseTree.Root.AstNode == null)
                {
                    AddError(ParserErrorLevel.Error, 0, "Не удалось создать AST дерево");
                    return false;
                }
                CheckFunctions(ParseTree.Root.AstNode as IBrowsableAstNode);
                if (Errors.Count > 0)
                {
                    return false;
                }
            }
            return Errors.Count == 0;
        }

        private void CheckFunctions(IBrowsableAstNode astNode)
        {
            if (astNode != null)
            {
                var childNodes = astNode.GetChildNodes();
                // Arguments are expected under the first child of the function node, and its
                // children are what gets counted.
                if (astNode is BaseFunctionNode && childNodes is AstNodeList)
                {
                    var funcName = (astNode as BaseFunctionNode).Name;
                    var param = ((childNodes as AstNodeList)[0] as IBrowsableAstNode).GetChildNodes();
                    string title = "Функция \"" + funcName + "\"";
                    // Brace coordinate functions use the term name as their title; the double
                    // brace form marks the rule as cross-period.
                    if (funcName.StartsWith("{"))
                    {
                        title = (astNode as AstNode).Term.Name;
                        if (funcName == "{{")
                            IsCrossPeriod = true;
                    }

                    SourceLocation sourceLocation;
                    // FindSum searches only the argument subtree, so one sum alone passes, and a
                    // sum inside a sum reports the inner one's position.
                    if (funcName == "sum" && FindSum((childNodes as AstNodeList)[0], out sourceLocation))
                    {
                        AddError(ParserErrorLevel.Error, astNode.Location.Position, "Вложенный оператор SUM не допускается (позиция: " + sourceLocation.Position + ")");
                    }

                    // Round with four arguments yields "(4, ожидается: 2-3)", while abs with two
                    // yields "(2, ожидается: 1)", since equal bounds print one number.
                    if (ExpectedParams[funcName][0] >= 0 && param is AstNodeList)
                    {
                        // проверим количество параметров 
                        if ((param as AstNodeList).Count < ExpectedParams[funcName][0] || (param as AstNodeList).Count > ExpectedParams[funcName][1])
                        {
                            AddError(ParserErrorLevel.Error, astNode.Location.Position,
                                    title + " имеет некорректное количество параметров (" + (param as AstNodeList).Count + ", ожидается: " + ExpectedParams[funcName][0] +
                                                (ExpectedParams[funcName][0] != ExpectedParams[funcName][1] ? "-" + ExpectedParams[funcName][1] : "") + ")");
                        }
                    }
                }
                // The walk continues into children even after an error, so every nested call is
                // checked.
                foreach (var item in childNodes)
                {
                    CheckFunctions(item as IBrowsableAstNode);
                }
            }
        }

        private static bool FindSum(IBrowsableAstNode astNode, out SourceLocation location)
        {
            // Stays the default location when no sum is found.
            location = new SourceLocation();
            var childNodes = astNode.GetChildNodes() as AstNodeList;
            if (astNode is BaseFunctionNode && (astNode as BaseFunctionNode).Name == "sum")
            {
                location = astNode.Location;
                return true;
            }
            foreach (var item in childNodes)
            {
                if (FindSum(item, out location)) return true;
            }
            return false;
        }


        /// <summary>
        /// Weak mode reads WeakValue from the matrix; strict mode converts the matrix to bool. Only
        /// RuntimeException is turned into Error, and other exceptions propagate.
        /// </summary>
        public RunResult Run(IExternalRuntime externalRuntime, IArithmeticSetup arithmeticSetup, bool weak)
        {
            if (Errors.Count == 0)
            {
                if (!string.IsNullOrEmpty(Expr))
                {
                    try
                    {
                        var result = Execute(externalRuntime, arithmeticSetup, weak, null);
                        return weak ? (result.WeakValue ? RunResult.True : RunResult.False) :
                            ((bool)result ? RunResult.True : RunResult.False);
                    }
                    catch (RuntimeException)
                    {
                        return RunResult.Error;
                    }
                }
                return RunResult.True;
            }
            return RunResult.Invalid;
        }

        internal BooleanMatrix<Matrix<double, DoubleCalculator>> Execute(IExternalRuntime externalRuntime, IArithmeticSetup arithmeticSetup, bool weak, IGatherSource gatherSource = null)
        {
            if (Errors.Count == 0)
            {
                if (!string.IsNullOrEmpty(Expr))
                {
                    // The grammar returns either a boolean matrix, passed back as is, or a bool
                    // wrapped here into a scalar matrix.
                    var executionResult = Grammars[GrammarType].Run(ParseTree, externalRuntime, arithmeticSetup, weak, gatherSource);
                    if (executionResult is BooleanMatrix<Matrix<double, DoubleCalculator>>)
                        return executionResult as BooleanMatrix<Matrix<double, DoubleCalculator>>;
                    else
                    {
                        return BooleanMatrix<Matrix<double, DoubleCalculator>>.CreateScalarMatrix((bool)executionResult, weak);
                    }
                }
                return BooleanMatrix<Matrix<double, DoubleCalculator>>.CreateScalarMatrix(true, weak);
            }
            // A scalar matrix holding null stands for a rule with recorded errors.
            return BooleanMatrix<Matrix<double, DoubleCalculator>>.CreateScalarMatrix(null, weak);
        }
    }
}
