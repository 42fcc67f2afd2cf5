/*
 * Runs one rule text at a time, strictly, against the table Report.Table builds from Report.Cells
 * for period 2, and compares the RunResult. The worked numbers below rest on those cells: section
 * 1 column 1 holds 10, 4 and 6 in rows 1 to 3, column 2 row 1 holds 2.5, and rows 7 to 9 are
 * absent.
 */
using Xunit;

namespace Draveno.Cyrovel.Websbor.DalmeVia.Tests
{
    /// <summary>
    /// The rules' language, run strictly through Rule.Run against the example's table (period 2).
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// The false third argument selects strict mode, where a comparison over several cells
        /// holds only if it holds for each of them.
        /// </summary>
        private static RunResult Run(string rule)
        {
            return new Rule(rule, GrammarType.Control).Run(Report.Table(), null, false);
        }

        [Theory]
        [InlineData("{[1][1][1]} |>| 0", RunResult.True)]
        [InlineData("{[1][1][1]} |<| 0", RunResult.False)]
        [InlineData("{[1][1][1", RunResult.Invalid)]
        // Three rows against two: the shapes do not match.
        [InlineData("{[1][1-3][1]} |=| {[1][1,2][1]}", RunResult.Error)]
        public void RunGivesTrueFalseInvalidOrError(string rule, RunResult expected)
        {
            Assert.Equal(expected, Run(rule));
        }

        [Theory]
        // One missing operand counts as zero; two give a missing result, and two missing values
        // satisfy every comparison.
        [InlineData("{[1][9][1]} + 5 |=| 5")]
        [InlineData("{[1][9][1]} - {[1][8][1]} |<| {[1][7][1]}")]
        [InlineData("{[1][1][1]} / 0 |<| {[1][9][1]}")]
        public void MissingCellsInArithmetic(string rule)
        {
            // In the first case the absent row 9 counts as zero, so 0 + 5 = 5; in the second both
            // operands are absent, so the difference is absent and equals the absent row 7.
            Assert.Equal(RunResult.True, Run(rule));
        }

        [Theory]
        [InlineData("{[1][9][1]} |<>| 0", RunResult.False)]
        [InlineData("{[1][9][1]} |<| 1", RunResult.True)]
        [InlineData("{[1][9][1]} |=| 0", RunResult.True)]
        public void MissingCellComparesAsZeroAgainstAValue(string rule, RunResult expected)
        {
            // Against a literal the absent cell acts as 0: 0 <> 0 fails, while 0 < 1 and 0 = 0
            // hold.
            Assert.Equal(expected, Run(rule));
        }

        [Theory]
        [InlineData("1 |<| {[1][1][1]} |<| 20", RunResult.True)]
        [InlineData("1 |<| {[1][1][1]} |<| 5", RunResult.False)]
        [InlineData("20 |<| {[1][1][1]} |<| 30", RunResult.False)]
        [InlineData("0 |<=| {[1][*][1]} |<=| {[1][*][1]} + 1", RunResult.True)]
        public void ChainedComparisonsHoldOnlyWhenEveryLinkHolds(string rule, RunResult expected)
        {
            // With the cell at 10, the first chain holds on both links, the second fails at 10 <
            // 5, and the third at 20 < 10.
            Assert.Equal(expected, Run(rule));
        }

        [Theory]
        [InlineData("{[1][1][1]} |>| 0 and {[1][2][1]} |>| 100", RunResult.False)]
        [InlineData("{[1][1][1]} |>| 0 or {[1][2][1]} |>| 100", RunResult.True)]
        [InlineData("{[1][1][1]} |>| 0 and (&NP in (3,4))", RunResult.False)]
        [InlineData("&NP in (3,4) or &NP in (2)", RunResult.True)]
        [InlineData("({[1][1-3][1]} |>| 5 or {[1][1-3][1]} |=| 4) and 1 |=| 1", RunResult.True)]
        public void AndOr(string rule, RunResult expected)
        {
            // In the last case the or is taken row by row: 10 and 6 pass > 5 and 4 passes = 4, so
            // every row holds.
            Assert.Equal(expected, Run(rule));
        }

        [Theory]
        [InlineData("abs({[1][1][1]} - 20) |=| 10")]
        [InlineData("abs(-3) |=| 3")]
        [InlineData("floor({[1][1][2]}) |=| 2")]
        [InlineData("floor(2.7) |=| 2")]
        [InlineData("round({[1][1][1]} / 3, 1) |=| 3.3")]
        [InlineData("round(2.345, 2) |=| 2.35")]
        [InlineData("round(-2.57, 1, 1) |=| -2.5")]
        [InlineData("nullif({[1][1][1]}, 10) |<| {[1][9][1]}")]
        [InlineData("nullif({[1][1][1]}, 3) |=| 10")]
        [InlineData("nullif(5, 5) |<| {[1][9][1]}")]
        [InlineData("nullif(5, 3) |=| 5")]
        [InlineData("isnull({[1][9][1]}, 7) |=| 7")]
        [InlineData("isnull(2, {[1][1][1]}) |=| 2")]
        [InlineData("isnull({[1][1][1]}, {[1][2][1]}) |=| 10")]
        [InlineData("coalesce({[1][9][1]}, {[1][8][1]}, 5) |=| 5")]
        [InlineData("coalesce({[1][9][1]}, {[1][2][1]}, 5) |=| 4")]
        public void BuiltInFunctions(string rule)
        {
            // round's third argument cuts instead of rounding, so -2.57 gives -2.5. round of 10 /
            // 3 giving 3.3 shows a cell divides as a fractional number.
            Assert.Equal(RunResult.True, Run(rule));
        }

        [Theory]
        [InlineData("sum {[1][*][1]} |=| 20")]
        [InlineData("sum {[1][*][*]} |=| {[1][1][*]} + {[1][2][*]} + {[1][3][*]}")]
        [InlineData("sum ({[1][*][1]} * 2) |=| 40")]
        // Rows with specifics are summed per row code and first specific.
        [InlineData("sum {[3][1][1][*][*]} |=| {[3][1][1][*]}")]
        public void Sum(string rule)
        {
            // Column 1 sums to 10 + 4 + 6 = 20, or 40 doubled; in section 3, A adds 1 and 2 to 3
            // and B gives 4.
            Assert.Equal(RunResult.True, Run(rule));
        }

        [Theory]
        [InlineData("sum {[1][2-3][1]} |=| 10", RunResult.True)]
        [InlineData("sum {[1][1,3][1]} |=| 16", RunResult.True)]
        [InlineData("sum {[1][01][1]} |=| 10", RunResult.True)]
        [InlineData("{[1][1][1-2]} |>| 2", RunResult.True)]
        [InlineData("{[1][1][*]} |>| 5", RunResult.False)]
        [InlineData("{[2][1][1][B]} |=| 3", RunResult.True)]
        [InlineData("{[2][1][1][A-B]} |>=| 3", RunResult.True)]
        [InlineData("{[2][1][1][A,B]} |=| 5", RunResult.False)]
        [InlineData("{[2][*][1][*]} |>| 2", RunResult.False)]
        [InlineData("{[2][1][1]} |=| 8", RunResult.True)]
        public void RangesListsAndAllValues(string rule, RunResult expected)
        {
            // Rows 2-3 give 4 + 6 = 10 and rows 1,3 give 16; row 1 across columns holds 10 and
            // 2.5, above 2 but not both above 5. Section 2 row 1 without a specific adds A's 5 and
            // B's 3 to 8.
            Assert.Equal(expected, Run(rule));
        }

        [Theory]
        [InlineData("&NP |=| 2", RunResult.True)]
        [InlineData("&NP in (1,2)", RunResult.True)]
        [InlineData("&NP >= 3", RunResult.False)]
        [InlineData("{[1][1][1]} |=| &NP * 5", RunResult.True)]
        public void CurrentPeriodInARule(string rule, RunResult expected)
        {
            // With period 2, &NP * 5 gives 10, the value in row 1.
            Assert.Equal(expected, Run(rule));
        }

        [Theory]
        [InlineData("2.5 + 1 |=| 3.5")]
        [InlineData("1 + 2.5 * 2 |=| 6")]
        [InlineData("7 / 2 |=| 3")]
        [InlineData("7 / 2.0 |=| 3.5")]
        [InlineData("10 - 2 - 3 |=| 5")]
        [InlineData("(1 + 2) * 3 |=| 9")]
        [InlineData("{[1][1][2]} * 2 |=| 5")]
        public void IntAndDoubleMix(string rule)
        {
            // Two integer literals divide as integers, 7 / 2 = 3; one fractional operand gives
            // 3.5.
            Assert.Equal(RunResult.True, Run(rule));
        }
    }
}
