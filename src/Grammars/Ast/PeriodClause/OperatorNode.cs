namespace Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Ast.PeriodClause
{
    using Irony.Ast;
    using Irony.Parsing;

    /// <summary>
    /// Узел оператора
    /// </summary>
    public class OperatorNode : BinaryOperationNode
    {
        /// <summary>
        /// Инициализация
        /// </summary>
        /// <param name="context">Контекст</param>
        /// <param name="treeNode">Элемент дерева</param>
        public override void Init(ParsingContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // Lowercased so "AND", "In" and "in" all match the lowercase keys in the period
            // runtime's operator table.
            Op = Op.ToLower();
            AsString = Op + "(operator)";
        }
    }
}
