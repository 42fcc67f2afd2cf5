/*
 * Reads the report XML named by the first argument, wraps its root in a ReportTable that serves
 * cell values, and then checks each control under controls/control in document order. Each control
 * is printed with the errors of each part of its expression. Any control whose mode is not Blocked
 * is then run against the table and followed by its failing rows and the rows it read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Draveno.Cyrovel.Websbor.DalmeVia.Example
{
    /// <summary>
    /// Runs the controls of a report file against its cells: dotnet run --project example -- report.xml
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var report = new XmlDocument();
            report.Load(args[0]);
            var table = new ReportTable(report.DocumentElement);
            foreach (XmlNode controlNode in report.DocumentElement.SelectNodes("controls/control"))
            {
                var expression = new Expression(controlNode);
                Console.WriteLine("{0} {1}: Stage {2}, Mode {3}", expression.Id, expression.Name, expression.Stage, expression.Mode);
                foreach (var part in expression.Expr)
                {
                    foreach (var error in part.Value.Errors)
                    {
                        Console.WriteLine("  {0}: {1}", part.Key, error);
                    }
                }
                if (expression.Mode != Mode.Blocked)
                {
                    Console.WriteLine("  {0}", expression.Run(table) ? "passed" : "failed");
                    Print("ResultRows", expression.ResultRows);
                    Print("AffectedRows", expression.AffectedRows);
                }
            }
        }

        /// <summary>
        /// Keys are sorted by number and each is joined to its values, so {2: [a], 1: [b c]} prints
        /// as "1: b c; 2: a".
        /// </summary>
        private static void Print(string title, Dictionary<int, List<string>> rows)
        {
            Console.WriteLine("  {0}: {1}", title, string.Join("; ",
                rows.OrderBy(pair => pair.Key).Select(pair => pair.Key + ": " + string.Join(" ", pair.Value))));
        }
    }
}
