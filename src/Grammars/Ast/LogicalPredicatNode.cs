namespace Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Ast
{
    using Irony.Ast;
    using Irony.Parsing;

    /// <summary>
    /// Логический предикат
    /// </summary>
    public class LogicalPredicatNode : BinaryOperationNode
    {
        /// <summary>
        /// Инициализация
        /// </summary>
        /// <param name="context">Контекст</param>
        /// <param name="treeNode">Элемент дерева</param>
        public override void Init(ParsingContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            // Lowercased so "AND" and "Or" dispatch to the lowercase "and" and "or"
            // implementations.
            Op = Op.ToLower();
            AsString = Op + "(operator)";
        }
    }
}
