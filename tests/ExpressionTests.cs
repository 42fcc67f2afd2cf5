/*
 * Builds controls with Report.Control and tables with Report.Table, runs each control through
 * Expression.Run, and checks the pass or fail result. It also checks ResultRows, which holds the
 * failing row keys, and AffectedRows, which holds the rows read in the current period. Each test
 * makes its own expression and tables, except one that runs the same expression twice to show that
 * a run's result sets are reset.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Draveno.Cyrovel.Websbor.DalmeVia.Tests
{
    /// <summary>
    /// Running controls against the example's table, through Expression as a caller does.
    /// </summary>
    public class ExpressionTests
    {
        [Fact]
        public void ControlPasses()
        {
            var expression = Report.Control("rule", "{[1][1][1]} |=| sum {[1][2-3][1]}");

            Assert.True(expression.Run(Report.Table()));
            Assert.Empty(expression.ResultRows);
        }

        [Fact]
        public void ControlFailsAndNamesItsFailingRowsSorted()
        {
            var table = Report.Table(
                "<current>" +
                "<cell section='1' row='10' column='1' value='1'/>" +
                "<cell section='1' row='2' column='1' value='2'/>" +
                "<cell section='1' row='3' column='1' value='9'/>" +
                "</current>");
            var expression = Report.Control("rule", "{[1][*][1]} |>| 5");

            Assert.False(expression.Run(table));
            // Rows 10, 2 and 3 hold 1, 2 and 9, and only 9 exceeds 5, so rows 10 and 2 fail. They
            // come back as 2 before 10 because the table orders wildcard rows with
            // AlphanumComparator, not as plain text.
            Assert.Equal(new List<string> { "2", "10" }, expression.ResultRows[1]);
        }

        [Fact]
        public void FailingRowsWithSpecificsAreJoinedKeys()
        {
            var expression = Report.Control("rule", "{[2][*][1][*]} |>| 2");

            Assert.False(expression.Run(Report.Table()));
            // A failing key joins the row code and the specific with a comma, under the number in
            // the rule's first brackets.
            Assert.Equal(new List<string> { "2,A" }, expression.ResultRows[2]);
        }

        [Fact]
        public void AffectedRowsHoldTheRowsReadInTheCurrentPeriodOnly()
        {
            var expression = Report.Control("rule", "{[1][1,2][1]} |>=| {{[1][1,4][1]}}");

            Assert.True(expression.Run(Report.Table()));
            // Only rows 1 and 2 of the single-braced part are listed; rows 1 and 4 of the
            // double-braced part are not, and Assert.Single requires exactly one entry.
            Assert.Equal(new List<string> { "1", "2" }, Assert.Single(expression.AffectedRows).Value);
        }

        [Fact]
        public void ResultsOfAnEarlierRunDoNotCarryOver()
        {
            var expression = Report.Control("rule", "{[1][*][1]} |>| 5");

            Assert.False(expression.Run(Report.Table()));
            // The second table's only row holds 9 and passes, so an empty ResultRows and an
            // AffectedRows of just row 1 show that nothing from the failing first run remains.
            Assert.True(expression.Run(Report.Table("<current><cell section='1' row='1' column='1' value='9'/></current>")));
            Assert.Empty(expression.ResultRows);
            Assert.Equal(new List<string> { "1" }, expression.AffectedRows[1]);
        }

        [Theory]
        [InlineData("", false)]
        [InlineData("{[1][1-3][1]} |<>| 4", true)]
        // A condition of another shape excuses nothing when it holds somewhere, and everything when it holds nowhere.
        [InlineData("&NP |=| 2", false)]
        [InlineData("&NP |=| 3", true)]
        public void ConditionExcusesCells(string condition, bool passes)
        {
            var expression = Report.Control("rule", "{[1][1-3][1]} |>| 5", "condition", condition);

            Assert.Equal(passes, expression.Run(Report.Table()));
            // With no excusing condition, row 2 is the only one of rows 1-3 on which the rule
            // fails.
            Assert.Equal(passes ? new string[0] : new[] { "2" }, expression.ResultRows.SelectMany(pair => pair.Value));
        }

        [Theory]
        [InlineData("(&NP in (1,2))", 2, false)]
        [InlineData("(&NP in (1,2))", 3, true)]
        [InlineData("(&NP >= 3 and NP < 6)", 4, false)]
        [InlineData("(&NP >= 3 and NP < 6)", 6, true)]
        [InlineData("(&NP = 1 or &NP = 4)", 4, false)]
        public void PeriodClauseDecidesWhetherTheControlRuns(string periodClause, int period, bool passes)
        {
            // The rule fails whenever it runs, so a pass and an empty AffectedRows both mean that
            // the period clause kept it from running in that period.
            var expression = Report.Control("rule", "{[1][1][1]} |<| 0", "periodClause", periodClause);

            Assert.Equal(passes, expression.Run(Report.Table(period: period)));
            Assert.Equal(passes, expression.AffectedRows.Count == 0);
        }

        [Fact]
        public void PreviousPeriodValuesAreRead()
        {
            Assert.True(Report.Control("rule", "{{[1][1][1]}} |=| 8").Run(Report.Table()));
            Assert.False(Report.Control("rule", "{[1][1][1]} |<| {{[1][1][1]}}").Run(Report.Table()));
        }

        [Fact]
        public void BlockedControlPassesWithoutRunning()
        {
            // The two-argument abs is expected to block the control, so Run gives true and reads
            // no rows.
            var expression = Report.Control("rule", "abs(1, 2) |<| 0");

            Assert.True(expression.Run(Report.Table()));
            Assert.Empty(expression.AffectedRows);
        }

        [Theory]
        [InlineData("", "", "{[1][1][2]} |=| 3", false)]
        [InlineData("0", "", "{[1][1][2]} |=| 3", true)]
        [InlineData("", "0.5", "{[1][1][1]} |=| 10.4", true)]
        [InlineData("", "0.5", "{[1][1][1]} |<| 10.4", false)]
        [InlineData("", "0.5", "{[1][1][1]} |<=| 9.6", true)]
        public void PrecisionAndFaultApplyToComparisons(string precision, string fault, string rule, bool passes)
        {
            // With a fault of 0.5, the same cell gives true for |=| 10.4 and |<=| 9.6 but false
            // for |<| 10.4, and a precision of 0 turns the failing |=| 3 into a pass.
            var expression = Report.Control("rule", rule, "precision", precision, "fault", fault);

            Assert.Equal(passes, expression.Run(Report.Table()));
        }
    }
}
