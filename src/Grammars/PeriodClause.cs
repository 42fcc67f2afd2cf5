/*
 * Defines an Irony grammar for period conditions such as "(& NP >= 3 and NP in (1, 2))". Each
 * condition compares the current period NP with an integer, or tests it against a parenthesised
 * list, and conditions combine with and/or, optionally in brackets. Parsing builds AST nodes, and
 * evaluation uses the Period runtime.
 */
using System;
using Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Runtime;
using Irony.Ast;
using Irony.Interpreter;
using Irony.Parsing;
using Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Ast;

namespace Draveno.Cyrovel.Websbor.DalmeVia.Grammars
{
    internal class PeriodClause : BaseGrammar
    {
        public PeriodClause()
            : base()
        {

            // Literals are parsed only as Int32 integers.
            var number = new NumberLiteral("период", NumberOptions.IntOnly, typeof(LiteralValueNode));
            number.DefaultIntTypes = new TypeCode[] { TypeCode.Int32 };
            // убираем поддержку знака
            number.Options &= ~NumberOptions.AllowSign;

            var expression = new NonTerminal("логическое выражение");
            var logical = new NonTerminal("логическая операция", "operator");
            var comparison = new NonTerminal("сравнение", "operator");
            var factor = new NonTerminal("период");
            var conditionPeriod = new NonTerminal("условие на период");
            var periodCondition = new NonTerminal("выражение условия на период", typeof(Ast.PeriodClause.OperatorNode));
            var periodList = new NonTerminal("список периодов", typeof(Ast.PeriodClause.PeriodListNode));
            var also = new NonTerminal("синтаксическая уловка");
            var binaryPredicat = new NonTerminal("объединение", typeof(LogicalPredicatNode));
            var currentPeriodIdent = new NonTerminal("текущий период", typeof(Ast.PeriodClause.GetCurrentPeriodNode));

            Root = expression;

            logical.Rule = ToTerm("and") | "or";
            expression.Rule = ToTerm("(") + "&" + conditionPeriod + ")";
            conditionPeriod.Rule = binaryPredicat | ("(" + conditionPeriod + ")") | periodCondition;

            // Lets an optional "&" follow and/or, as in "NP = 1 and & NP = 2"; being punctuation
            // and transient, it leaves no AST node.
            also.Rule = ToTerm("&") | Empty;

            // This rule is left-recursive and ambiguous; the precedences registered below resolve
            // it, so "a or b and c" groups b and c first.
            binaryPredicat.Rule = conditionPeriod + logical + also + conditionPeriod;

            currentPeriodIdent.Rule = ToTerm("NP");


            periodCondition.Rule = currentPeriodIdent + comparison + number |
                currentPeriodIdent + "in" + "(" + periodList + ")";

            // One or more numbers separated by commas; commas are punctuation, so the list node
            // receives only the numbers.
            periodList.Rule = MakePlusRule(periodList, ToTerm(","), number);

            comparison.Rule = ToTerm("<") | "<=" | "=" | ">=" | ">" | "<>";


            RegisterOperators(1, "or");
            RegisterOperators(2, "and");
            RegisterOperators(3, "<", "<=", "=", ">=", ">", "<>");
            MarkPunctuation(",", "(", ")", "&");
            RegisterBracePair("(", ")");

            // Transient nonterminals are replaced by their single child in the tree, so the root
            // becomes the inner condition node rather than a wrapper for "(& ... )".
            MarkTransient(comparison, logical, factor, also, expression, conditionPeriod);

            LanguageFlags = LanguageFlags.CreateAst | LanguageFlags.AutoDetectTransient;
        }

        public override LanguageRuntime CreateRuntime(LanguageData data)
        {
            return new Runtime.Period(data);
        }
    }
}
