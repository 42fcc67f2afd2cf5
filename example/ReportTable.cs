using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Runtime;
using Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Runtime.Types;

namespace Draveno.Cyrovel.Websbor.DalmeVia.Example
{
    /// <summary>
    /// The caller's part: the cells of a report's current and previous period, read from the
    /// report's XML, served to the rules. A cell's coordinates are its row, its column and up to
    /// three specifics.
    /// </summary>
    public class ReportTable : IExternalRuntime
    {
        private static readonly string[] Axes = { "row", "column", "s1", "s2", "s3" };
        private static readonly AlphanumComparator Comparator = new AlphanumComparator();

        private readonly int _period;
        private readonly List<Cell>[] _cells = { new List<Cell>(), new List<Cell>() };

        private class Cell
        {
            public int Section;
            public string[] Coordinates;
            public double? Value;
        }

        /// <summary>
        /// The root holds the current period in "period" and the cells in "current/cell" and
        /// "previous/cell".
        /// </summary>
        public ReportTable(XmlElement report)
        {
            _period = XmlConvert.ToInt32(report.GetAttribute("period"));
            var periods = new[] { "current", "previous" };
            for (var i = 0; i < periods.Length; i++)
            {
                foreach (XmlElement cell in report.SelectNodes(periods[i] + "/cell"))
                {
                    _cells[i].Add(new Cell
                    {
                        Section = XmlConvert.ToInt32(cell.GetAttribute("section")),
                        Coordinates = Axes.Select(cell.GetAttribute).ToArray(),
                        Value = cell.HasAttribute("value") ? XmlConvert.ToDouble(cell.GetAttribute("value")) : (double?)null
                    });
                }
            }
        }

        public int GetCurrentPeriod
        {
            get { return _period; }
        }

        public RawMatrix<double> GetCurrentValues(int section, ValueList rows, ValueList columns, List<ValueList> specifics)
        {
            return GetValues(_cells[0], section, rows, columns, specifics);
        }

        public RawMatrix<double> GetPreviousValues(int section, ValueList rows, ValueList columns, List<ValueList> specifics)
        {
            return GetValues(_cells[1], section, rows, columns, specifics);
        }

        public List<string> GetRange(CoordSelector coordSelector, int section, string fromValue, string toValue)
        {
            return GetFullRange(coordSelector, section)
                .Where(value => Comparator.Compare(fromValue, value) <= 0 && Comparator.Compare(value, toValue) <= 0)
                .ToList();
        }

        /// <summary>The axis' values that the section's cells use in either period, in order.</summary>
        public List<string> GetFullRange(CoordSelector coordSelector, int section)
        {
            return _cells.SelectMany(cells => cells)
                .Where(cell => cell.Section == section && cell.Coordinates[(int)coordSelector] != "")
                .Select(cell => cell.Coordinates[(int)coordSelector])
                .Distinct()
                .OrderBy(value => value, Comparator)
                .ToList();
        }

        /// <summary>
        /// One row a row code and combination of the selected specifics that the section has; a
        /// value sums the cells that match, and stays null where none has a value.
        /// </summary>
        private RawMatrix<double> GetValues(List<Cell> cells, int section, ValueList rows, ValueList columns, List<ValueList> specifics)
        {
            var columnCodes = Expand(columns, CoordSelector.Column, section);
            var specificValues = specifics.Select((list, i) => Expand(list, CoordSelector.Specific0 + i, section)).ToList();
            var keys = new List<string[]>();
            foreach (var row in Expand(rows, CoordSelector.Row, section))
            {
                var combinations = new List<string[]> { new[] { row } };
                foreach (var values in specificValues)
                {
                    combinations = combinations.SelectMany(key => values.Select(value => key.Concat(new[] { value }).ToArray())).ToList();
                }
                keys.AddRange(specifics.Count == 0 ? combinations : combinations.Where(key => _cells.Any(all => all.Any(cell => Matches(cell, section, key)))));
            }

            var matrix = new RawMatrix<double>(section, keys, columnCodes);
            for (var row = 0; row < keys.Count; row++)
            {
                for (var column = 0; column < columnCodes.Count; column++)
                {
                    foreach (var cell in cells.Where(cell => Matches(cell, section, keys[row]) && cell.Coordinates[1] == columnCodes[column] && cell.Value.HasValue))
                    {
                        matrix[row, column] = matrix[row, column].GetValueOrDefault() + cell.Value;
                    }
                }
            }
            return matrix;
        }

        /// <summary>The key is the row code followed by the selected specifics.</summary>
        private static bool Matches(Cell cell, int section, string[] key)
        {
            return cell.Section == section && cell.Coordinates[0] == key[0] &&
                   key.Skip(1).Select((value, i) => cell.Coordinates[2 + i] == value).All(match => match);
        }

        private List<string> Expand(ValueList list, CoordSelector coordSelector, int section)
        {
            return list.Count == 1 && list[0] == "*" ? GetFullRange(coordSelector, section) : list;
        }
    }
}
