/*
 * Evaluates each child of the parse node in turn, converts the value it leaves on the stack to an
 * int, and pushes a PeriodList of them in child order.
 */
using Irony.Ast;
using Irony.Interpreter;
using Irony.Parsing;
using Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Runtime.Types;

namespace Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Ast.PeriodClause
{
    class PeriodListNode : AstNode
    {
        public override void Init(ParsingContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            foreach (ParseTreeNode child in treeNode.ChildNodes)
                AddChild("parameter", child);

            base.AsString = "Period list";
        }

        public override void EvaluateNode(EvaluationContext context, AstMode mode)
        {
            PeriodList resultList = new PeriodList();

            for (int i = 0; i < ChildNodes.Count; i++)
            {
                ChildNodes[i].Evaluate(context, AstMode.Read);
                // Each child must leave exactly one value; Convert.ToInt32 throws if it cannot be
                // converted.
                resultList.Add(System.Convert.ToInt32(context.Data.Pop()));
            }
            context.Data.Push(resultList);
        }
    }
}
