/*
 * Builds controls from attribute name and value pairs through Report.Control, or bare rules
 * through Rule, and checks what parsing and validation leave: the ParserStage reached, the Mode,
 * each ExpressionPart's errors and the cross-period flag. A syntax error is expected to stop at
 * Parsing and a wrong argument count at Validate, both leaving the control Blocked.
 */
using System;
using Xunit;

namespace Draveno.Cyrovel.Websbor.DalmeVia.Tests
{
    /// <summary>
    /// Parsing and checking of a control's parts, through Expression and Rule.
    /// </summary>
    public class ParsingTests
    {
        [Fact]
        public void GoodControlReachesStageOk()
        {
            // The mode attribute "1" is expected to come out as Mode.Error, and the period clause
            // uses the ampersand form of NP, which the period-clause test shows is required.
            var expression = Report.Control("rule", "{[1][*][1]} |>=| 0", "condition", "{[1][*][1]} |<>| 0",
                "periodClause", "(&NP in (1,2))", "mode", "1");

            Assert.Equal(ParserStage.Ok, expression.Stage);
            Assert.Equal(Mode.Error, expression.Mode);
            Assert.True(expression.IsValid);
            // Neither part uses a double-braced coordinate, so the control stays within one
            // period.
            Assert.False(expression.IsCrossPeriod);
        }

        [Fact]
        public void SyntaxErrorBlocksTheControlWithItsPosition()
        {
            // The text breaks off after nine characters inside the third bracket, and the single
            // expected error names position 9.
            var expression = Report.Control("rule", "{[1][1][1");

            Assert.Equal(ParserStage.Parsing, expression.Stage);
            Assert.Equal(Mode.Blocked, expression.Mode);
            Assert.False(expression.IsValid);
            Assert.StartsWith("[Ошибка в позиции 9]", Assert.Single(expression.Expr[ExpressionPart.Rule].Errors));
            Assert.False(expression.Expr[ExpressionPart.Rule].Validate());
        }

        [Fact]
        public void SyntaxErrorInThePeriodClauseBlocksTheControl()
        {
            var expression = Report.Control("rule", "{[1][1][1]} |>| 0", "periodClause", "(NP in (1,2))");

            Assert.Equal(Mode.Blocked, expression.Mode);
            Assert.NotEmpty(expression.Expr[ExpressionPart.PeriodClause].Errors);
        }

        [Fact]
        public void WrongArgumentCountIsReportedWithTheExpectedCount()
        {
            var expression = Report.Control("rule", "abs(1, 2) |>| 0");
            // A Rule built on its own collects its errors the same way, with no Expression around
            // it.
            var round = new Rule("round(1, 2, 3, 4) |>| 0", GrammarType.Control);

            Assert.Equal(ParserStage.Validate, expression.Stage);
            Assert.Equal(Mode.Blocked, expression.Mode);
            // abs takes one argument and round two or three, so four arguments report the range
            // 2-3.
            Assert.EndsWith("(2, ожидается: 1)", Assert.Single(expression.Expr[ExpressionPart.Rule].Errors));
            Assert.False(round.Validate());
            Assert.EndsWith("(4, ожидается: 2-3)", Assert.Single(round.Errors));
        }

        [Fact]
        public void BadConditionBlocksBeforeTheRuleIsChecked()
        {
            var expression = Report.Control("rule", "abs(1, 2) |>| 0", "condition", "floor(1, 2) |>| 0");

            Assert.Equal(Mode.Blocked, expression.Mode);
            Assert.Single(expression.Expr[ExpressionPart.Condition].Errors);
            // The condition's error stops checking there, so the rule's own argument error is
            // never recorded.
            Assert.Empty(expression.Expr[ExpressionPart.Rule].Errors);
        }

        [Fact]
        public void NestedSumIsRefused()
        {
            var rule = new Rule("sum(1 + sum {[1][*][1]}) |=| 0", GrammarType.Control);

            Assert.False(rule.Validate());
            Assert.Contains("Вложенный оператор SUM не допускается", Assert.Single(rule.Errors));
            // Two sums side by side pass; only a sum inside another is refused.
            Assert.True(new Rule("sum {[1][*][1]} + sum {[1][*][2]} |=| 0", GrammarType.Control).Validate());
        }

        [Fact]
        public void PreviousPeriodCoordinateMakesTheControlCrossPeriod()
        {
            Assert.True(Report.Control("rule", "{[1][1][1]} |>=| {{[1][1][1]}}").IsCrossPeriod);
            // A double-braced coordinate in the condition alone is enough to make the control
            // cross-period.
            Assert.True(Report.Control("rule", "{[1][1][1]} |>| 0", "condition", "{{[1][1][1]}} |>| 0").IsCrossPeriod);
        }

        [Fact]
        public void BlankRuleIsAlwaysTrue()
        {
            var rule = new Rule("   ", GrammarType.Control);

            Assert.True(rule.Validate());
            // A blank rule validates and runs to True even against a full table.
            Assert.Equal(RunResult.True, rule.Run(Report.Table(), null, false));
        }

        [Fact]
        public void MissingRuleAttributeThrows()
        {
            var exception = Assert.Throws<Exception>(() => Report.Control("condition", "1 |=| 1"));

            Assert.Equal("Не задано правило контроля", exception.Message);
        }
    }
}
