/*
 * AST node for the sum function: Init builds its argument from the second parse child, and
 * Evaluate runs it, pops the result as a double matrix and pushes its column sum.
 */
using Irony.Ast;
using Irony.Interpreter;
using Irony.Parsing;
using Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Runtime.Types;
using Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Runtime.CalculationEngine;

namespace Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Ast.Control
{
  public class SumNode : BaseFunctionNode
  {
    protected AstNode Argument;

    public override void Init(ParsingContext context, ParseTreeNode treeNode)
    {
      base.Init(context, treeNode);
      Argument = AddChild("Arg", treeNode.ChildNodes[1]);
    }

    public override void Evaluate(EvaluationContext context, AstMode mode)
    {
      Argument.Evaluate(context, AstMode.Read);
      // The cast throws if the argument left anything other than a double matrix on the stack.
      context.Data.Push(Matrix<double, DoubleCalculator>.Sum((Matrix<double, DoubleCalculator>)context.Data.Pop()));
    }
  }
}
