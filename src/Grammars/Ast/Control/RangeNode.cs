/*
 * Evaluates a range between two bounds into a list of strings through the external runtime of the
 * Control grammar. Left and right are evaluated, then popped in reverse order, followed by the
 * selector and section pushed earlier by the enclosing coordinate, and the list is pushed as the
 * result. Without a Control grammar that has an external runtime set, evaluation throws
 * InvalidOperationException.
 */
using Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Runtime.Types;
using Irony.Ast;
using Irony.Interpreter;
using Irony.Parsing;
using System.Collections.Generic;

namespace Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Ast.Control
{
    internal class RangeNode : BinaryOperationNode
    {
        public override void Init(ParsingContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            Op = "#";
            AsString = "-";
        }
        public override void EvaluateNode(EvaluationContext context, AstMode mode)
        {
            Left.Evaluate(context, AstMode.Read);
            Right.Evaluate(context, AstMode.Read);
            var range = new List<string>();
            // Right was evaluated last, so the first pop is the upper bound; both bounds become
            // strings whatever their evaluated type.
            var to = context.Data.Pop().ToString();
            var from = context.Data.Pop().ToString();
            var selector = (CoordSelector)context.Data.Pop();
            var section = (int)context.Data.Pop();
            var controlGrammar = context.Runtime.Language.Grammar as Grammars.Control;
            if (controlGrammar != null && controlGrammar.ExternalRuntime != null)
            {
                range = controlGrammar.ExternalRuntime.GetRange(selector, section, from, to);
            }
            else
            {
                throw new System.InvalidOperationException("Не установлен внешний интерфейс для получения значений");
            }
            context.Data.Push(range);
        }
    }
}
