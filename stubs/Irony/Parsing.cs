// Stand-in for the old Irony API (Irony.Parsing): only the members that src/ calls. The grammar
// terms derive from Irony 1.5.3's, which does the parsing; its tree is copied into the old
// ParseTree, and the AST is built on it when the grammar asks for one.
extern alias IronyCore;

using System;
using System.Collections.Generic;
using Irony.Ast;
using Irony.Interpreter;
using Core = IronyCore::Irony.Parsing;

namespace Irony.Parsing
{
    /// <summary>The old language flags; only CreateAst changes what the parser does.</summary>
    [Flags]
    public enum LanguageFlags
    {
        CreateAst = 1,
        SupportsInterpreter = 2,
        AutoDetectTransient = 4
    }

    /// <summary>The number options src/ uses, with the values of Irony 1.5.3's NumberOptions.</summary>
    [Flags]
    public enum NumberOptions
    {
        AllowStartEndDot = 1,
        IntOnly = 2,
        AllowSign = 8
    }

    /// <summary>Severity of a parser message, in the order of Irony 1.5.3's ErrorLevel.</summary>
    public enum ParserErrorLevel
    {
        Info,
        Warning,
        Error
    }

    public struct SourceLocation
    {
        /// <summary>
        /// Only the character position is kept; Irony's SourceLocation also carries a line and a
        /// column.
        /// </summary>
        public int Position;

        public SourceLocation(int position)
        {
            Position = position;
        }
    }

    public class Grammar : Core.Grammar
    {
        /// <summary>
        /// This field hides Irony 1.5.3's own LanguageFlags, so flags set here reach only this
        /// stub's Parser and not the core parser.
        /// </summary>
        public new LanguageFlags LanguageFlags;
        private Core.LanguageData _coreLanguage;

        public Grammar(bool caseSensitive) : base(caseSensitive)
        {
        }

        public virtual LanguageRuntime CreateRuntime(LanguageData data)
        {
            return new LanguageRuntime(data);
        }

        /// <summary>Irony 1.5.3's parser tables, built once per grammar.</summary>
        internal Core.LanguageData CoreLanguage
        {
            get
            {
                lock (this)
                {
                    return _coreLanguage ??= new Core.LanguageData(this);
                }
            }
        }
    }

    public class LanguageData
    {
        public readonly Grammar Grammar;

        public LanguageData(Grammar grammar)
        {
            Grammar = grammar;
        }
    }

    public class NonTerminal : Core.NonTerminal
    {
        public NonTerminal(string name) : base(name)
        {
        }

        public NonTerminal(string name, Type nodeType) : base(name, nodeType)
        {
        }

        public NonTerminal(string name, string errorAlias) : base(name, errorAlias)
        {
        }
    }

    public class KeyTerm : Core.KeyTerm
    {
        public KeyTerm(string text, string name) : base(text, name)
        {
        }
    }

    public class NumberLiteral : Core.NumberLiteral
    {
        public NumberLiteral(string name, NumberOptions options, Type astNodeType)
            : base(name, (Core.NumberOptions)options, astNodeType)
        {
        }

        public new NumberOptions Options
        {
            get { return (NumberOptions)base.Options; }
            set { base.Options = (Core.NumberOptions)value; }
        }
    }

    public class IdentifierTerminal : Core.IdentifierTerminal
    {
        public IdentifierTerminal(string name, string extraChars, string extraFirstChars)
            : base(name, extraChars, extraFirstChars)
        {
        }

        public Type AstNodeType
        {
            get { return AstConfig.NodeType; }
            set { AstConfig.NodeType = value; }
        }
    }

    public class ParserMessage
    {
        public readonly ParserErrorLevel Level;
        public readonly SourceLocation Location;
        public readonly string Message;

        public ParserMessage(ParserErrorLevel level, SourceLocation location, string message)
        {
            Level = level;
            Location = location;
            Message = message;
        }
    }

    public class ParseTreeNode
    {
        private readonly Core.ParseTreeNode _node;
        public readonly List<ParseTreeNode> ChildNodes = new List<ParseTreeNode>();
        public object AstNode;

        internal ParseTreeNode(Core.ParseTreeNode node)
        {
            _node = node;
            foreach (var child in node.ChildNodes)
            {
                ChildNodes.Add(new ParseTreeNode(child));
            }
        }

        internal Core.BnfTerm Term
        {
            get { return _node.Term; }
        }

        internal Core.Token Token
        {
            get { return _node.Token; }
        }

        internal SourceLocation Location
        {
            get { return new SourceLocation(_node.Span.Location.Position); }
        }

        public string FindTokenAndGetText()
        {
            return _node.FindTokenAndGetText();
        }
    }

    public class ParseTree
    {
        public ParseTreeNode Root;
        public readonly List<ParserMessage> ParserMessages = new List<ParserMessage>();

        public bool HasErrors()
        {
            return ParserMessages.Exists(message => message.Level == ParserErrorLevel.Error);
        }
    }

    /// <summary>What an AST node's Init may report to while the AST is built.</summary>
    public class ParsingContext
    {
        private readonly ParseTree _tree;
        internal ParseTreeNode CurrentNode;

        internal ParsingContext(ParseTree tree)
        {
            _tree = tree;
        }

        public void AddParserError(string message)
        {
            _tree.ParserMessages.Add(new ParserMessage(ParserErrorLevel.Error, CurrentNode.Location, message));
        }
    }

    public class Parser
    {
        private readonly Grammar _grammar;

        public Parser(Grammar grammar)
        {
            _grammar = grammar;
        }

        public ParseTree Parse(string sourceText)
        {
            var coreTree = new Core.Parser(_grammar.CoreLanguage).Parse(sourceText);
            var tree = new ParseTree();
            foreach (var message in coreTree.ParserMessages)
            {
                tree.ParserMessages.Add(new ParserMessage((ParserErrorLevel)message.Level,
                    new SourceLocation(message.Location.Position), message.Message));
            }
            if (coreTree.Root != null)
            {
                tree.Root = new ParseTreeNode(coreTree.Root);
                if (!tree.HasErrors() && (_grammar.LanguageFlags & LanguageFlags.CreateAst) != 0)
                {
                    CreateAst(new ParsingContext(tree), tree.Root);
                }
            }
            return tree;
        }

        /// <summary>Children first, so that a node's Init finds its children's AST nodes.</summary>
        private static void CreateAst(ParsingContext context, ParseTreeNode node)
        {
            foreach (var child in node.ChildNodes)
            {
                CreateAst(context, child);
            }
            var nodeType = node.Term.AstConfig.NodeType;
            if (nodeType != null)
            {
                var astNode = (AstNode)Activator.CreateInstance(nodeType);
                node.AstNode = astNode;
                context.CurrentNode = node;
                astNode.Init(context, node);
            }
        }
    }
}
