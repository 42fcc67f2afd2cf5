// Stand-in for the old Irony API (Irony.Ast): the AST node classes that src/ derives from or names,
// with only the members it calls. Nodes are made by the stub's Parser when the grammar asks for an
// AST, and evaluated by the stub's ScriptInterpreter.
extern alias IronyCore;

using System.Collections;
using System.Collections.Generic;
using Irony.Interpreter;
using Irony.Parsing;
using Core = IronyCore::Irony.Parsing;

namespace Irony.Ast
{
    public enum AstMode
    {
        Read
    }

    public interface IBrowsableAstNode
    {
        SourceLocation Location { get; }

        IEnumerable GetChildNodes();
    }

    public class AstNodeList : List<AstNode>
    {
    }

    public class AstNode : IBrowsableAstNode
    {
        public Core.BnfTerm Term;
        public string AsString;
        public readonly AstNodeList ChildNodes = new AstNodeList();

        public SourceLocation Location { get; private set; }

        public virtual void Init(ParsingContext context, ParseTreeNode treeNode)
        {
            Term = treeNode.Term;
            Location = treeNode.Location;
            AsString = Term.Name;
        }

        /// <summary>
        /// A child without an AST node (an empty optional part) is not added, and null is returned.
        /// </summary>
        protected AstNode AddChild(string role, ParseTreeNode childNode)
        {
            var child = childNode.AstNode as AstNode;
            if (child != null)
            {
                ChildNodes.Add(child);
            }
            return child;
        }

        public virtual void Evaluate(EvaluationContext context, AstMode mode)
        {
            EvaluateNode(context, mode);
        }

        public virtual void EvaluateNode(EvaluationContext context, AstMode mode)
        {
        }

        public IEnumerable GetChildNodes()
        {
            return ChildNodes;
        }
    }

    /// <summary>Pushes its token's value: an int or a double for a number, the text for an identifier.</summary>
    public class LiteralValueNode : AstNode
    {
        public object Value;

        public override void Init(ParsingContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            Value = treeNode.Token.Value;
        }

        public override void EvaluateNode(EvaluationContext context, AstMode mode)
        {
            context.Data.Push(Value);
        }
    }

    /// <summary>Left operand, operator, right operand; pushes what the runtime gives for the operator.</summary>
    public class BinaryOperationNode : AstNode
    {
        public AstNode Left;
        public string Op;
        public AstNode Right;

        public override void Init(ParsingContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            Left = AddChild("Arg", treeNode.ChildNodes[0]);
            Op = treeNode.ChildNodes[1].FindTokenAndGetText();
            Right = AddChild("Arg", treeNode.ChildNodes[2]);
        }

        public override void EvaluateNode(EvaluationContext context, AstMode mode)
        {
            Left.Evaluate(context, AstMode.Read);
            Right.Evaluate(context, AstMode.Read);
            var right = context.Data.Pop();
            var left = context.Data.Pop();
            context.Data.Push(context.Runtime.ExecuteBinaryOperator(Op, left, right));
        }
    }

    public class IdentifierNode : AstNode
    {
    }
}
