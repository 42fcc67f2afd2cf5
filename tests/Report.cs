using System.Xml;
using Draveno.Cyrovel.Websbor.DalmeVia.Example;

namespace Draveno.Cyrovel.Websbor.DalmeVia.Tests
{
    /// <summary>
    /// The example's table and controls, each from a small XML text.
    /// </summary>
    internal static class Report
    {
        /// <summary>
        /// Section 1: rows 1-3 of column 1 and row 1 of column 2; section 2: specifics in s1;
        /// section 3: specifics in s1 and s2; one previous-period cell.
        /// </summary>
        public const string Cells =
            "<current>" +
            "<cell section='1' row='1' column='1' value='10'/>" +
            "<cell section='1' row='2' column='1' value='4'/>" +
            "<cell section='1' row='3' column='1' value='6'/>" +
            "<cell section='1' row='1' column='2' value='2.5'/>" +
            "<cell section='2' row='1' column='1' s1='A' value='5'/>" +
            "<cell section='2' row='1' column='1' s1='B' value='3'/>" +
            "<cell section='2' row='2' column='1' s1='A' value='1'/>" +
            "<cell section='3' row='1' column='1' s1='A' s2='x' value='1'/>" +
            "<cell section='3' row='1' column='1' s1='A' s2='y' value='2'/>" +
            "<cell section='3' row='1' column='1' s1='B' s2='x' value='4'/>" +
            "</current>" +
            "<previous>" +
            "<cell section='1' row='1' column='1' value='8'/>" +
            "<cell section='1' row='4' column='1' value='3'/>" +
            "</previous>";

        public static ReportTable Table(string cells = Cells, int period = 2)
        {
            var document = new XmlDocument();
            document.LoadXml("<report period='" + period + "'>" + cells + "</report>");
            return new ReportTable(document.DocumentElement);
        }

        /// <summary>A control node with id 1, a name, and the given attribute names and values.</summary>
        public static Expression Control(params string[] attributes)
        {
            var control = new XmlDocument().CreateElement("control");
            control.SetAttribute("id", "1");
            control.SetAttribute("name", "n");
            for (var i = 0; i < attributes.Length; i += 2)
            {
                control.SetAttribute(attributes[i], attributes[i + 1]);
            }
            return new Expression(control);
        }
    }
}
