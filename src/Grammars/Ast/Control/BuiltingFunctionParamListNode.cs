namespace Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Ast.Control
{
    using System.Collections.Generic;
    using Irony.Ast;
    using Irony.Interpreter;
    using Irony.Parsing;

    /// <summary>
    /// Список параметров встроенной функции
    /// </summary>
    public class BuiltingFunctionParamListNode : AstNode
    {
        /// <summary>
        /// Инициализация
        /// </summary>
        /// <param name="context">Контекст</param>
        /// <param name="treeNode">Элемент дерева</param>
        public override void Init(ParsingContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            foreach (ParseTreeNode child in treeNode.ChildNodes)
            {
                AddChild("parameter", child);
            }

            AsString = "Param list";
        }

        /// <summary>
        /// Вычисление
        /// </summary>
        /// <param name="context">Контекст вычисления</param>
        /// <param name="mode">Режим получения значения (чтения/записи)</param>
        public override void EvaluateNode(EvaluationContext context, AstMode mode)
        {
            // Each parameter stays on the data stack in source order; nothing is popped here, so
            // the function node must pop exactly ChildNodes.Count values, last parameter first.
            for (var i = 0; i < ChildNodes.Count; i++)
            {
                ChildNodes[i].Evaluate(context, AstMode.Read);
            }
        }
    }
}
