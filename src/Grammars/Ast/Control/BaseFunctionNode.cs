/*
 * Base AST node for function calls: the function name comes from the first child's token text,
 * lowercased, and also serves as the node's display string.
 */
using System;
using Irony.Ast;
using Irony.Interpreter;
using Irony.Parsing;

namespace Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Ast.Control
{
  public class BaseFunctionNode : AstNode
  {
    public string Name;

    public override void Init(ParsingContext context, ParseTreeNode treeNode)
    {
      base.Init(context, treeNode);
      Name = treeNode.ChildNodes[0].FindTokenAndGetText().ToLower();
      AsString = Name;
    }
  }
}
