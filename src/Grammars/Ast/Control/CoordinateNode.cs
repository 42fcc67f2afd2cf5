/*
 * Builds a coordinate from a parse node of at least three children (section, row, column) plus
 * optional extra children, and evaluates them in that order onto the evaluation stack. Section is
 * evaluated first, and its value is read from the top of the stack without popping. Before a row,
 * column or extra child that is a value list or all-values node is evaluated, the section and a
 * selector are pushed so that child can pop them, the order RangeNode pops them in.
 */
using Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Runtime.Types;
using Irony.Ast;
using Irony.Interpreter;
using Irony.Parsing;

namespace Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Ast.Control
{
    internal class CoordinateNode : AstNode
    {

        /// <summary>
        /// Holds the fourth to sixth children; Init writes child i at index i - 3, so the slots
        /// cover six children in total.
        /// </summary>
        internal AstNode[] Specifics = new AstNode[3];
        internal AstNode Section;

        internal AstNode Row;

        internal AstNode Col;


        public override void Init(ParsingContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            // Fewer than three children are a parser error, and the node is left unfilled.
            if (treeNode.ChildNodes.Count < 3)
            {
                context.AddParserError("Координаты должны задаваться тройкой (секция, строка, графа)");
                return;
            }
            Section = AddChild("section", treeNode.ChildNodes[0]);
            Row = AddChild("row", treeNode.ChildNodes[1]);
            Col = AddChild("col", treeNode.ChildNodes[2]);
            for (var i = 3; i < treeNode.ChildNodes.Count; i++)
            {
                Specifics[i - 3] = AddChild("specific", treeNode.ChildNodes[i]);
            }
            AsString = "Coordinates";
        }


        public override void EvaluateNode(EvaluationContext context, AstMode mode)
        {
            Section.Evaluate(context, AstMode.Read);
            // Top is read, not popped, so the section value stays on the stack beneath the row and
            // column results.
            var section = (int)context.Data.Top;
            // The section and selector pushed here sit under the list child's own values; the
            // child pops the selector first, then the section.
            if (Row is ValueListNode || Row is AllValuesNode)
            {
                // запомнили секцию и тип координаты для обработки списка значений
                context.Data.Push(section); // секцию
                context.Data.Push(CoordSelector.Row); // строку
            }
            Row.Evaluate(context, AstMode.Read);
            if (Col is ValueListNode || Col is AllValuesNode)
            {
                context.Data.Push(section);
                context.Data.Push(CoordSelector.Column);
            }
            Col.Evaluate(context, AstMode.Read);
            // Empty slots are skipped, so a plain triple evaluates only section, row and column.
            for (int i = 0; i < Specifics.Length; i++)
            {
                if (Specifics[i] != null)
                {
                    if (Specifics[i] is ValueListNode || Specifics[i] is AllValuesNode)
                    {
                        context.Data.Push(section);
                        // Extra coordinates use the specific selectors in order, from Specific0.
                        context.Data.Push(CoordSelector.Specific0 + i);
                    }
                    Specifics[i].Evaluate(context, AstMode.Read);
                }
            }
        }
    }
}
