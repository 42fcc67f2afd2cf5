/*
 * AST node for the current-period token. Init keeps the token text in lower case as the node's
 * name. Evaluation pushes the period supplied by the grammar's ExternalRuntime onto the data
 * stack.
 */
namespace Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Ast.PeriodClause
{
    using System;
    using System.Collections.Generic;
    using Irony.Ast;
    using Irony.Interpreter;
    using Irony.Parsing;
    using Runtime;

    /// <summary>
    /// Получение текущего периода
    /// </summary>
    internal class GetCurrentPeriodNode : AstNode
    {
        /// <summary>
        /// Название
        /// </summary>
        public string Name;

        /// <summary>
        /// Инициализация
        /// </summary>
        /// <param name="context">Контекст</param>
        /// <param name="treeNode">Элемент дерева</param>
        public override void Init(ParsingContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // For the token &NP the name becomes '&np'.
            Name = treeNode.ChildNodes[0].FindTokenAndGetText().ToLower();

            AsString = Name;
        }

        /// <summary>
        /// Вычисление
        /// </summary>
        /// <param name="context">Контекст вычисления</param>
        /// <param name="mode">Режим получения значения (чтения/записи)</param>
        public override void Evaluate(EvaluationContext context, AstMode mode)
        {
            // ExternalRuntime is assigned by BaseGrammar.Run. Evaluating under a grammar that is
            // not a BaseGrammar, or before Run has set a non-null runtime, throws instead of
            // pushing a value.
            var grammar = context.Runtime.Language.Grammar as BaseGrammar;

            if (grammar != null && grammar.ExternalRuntime != null)
            {
                context.Data.Push(grammar.ExternalRuntime.GetCurrentPeriod);
            }
            else
            {
                throw new InvalidOperationException("Не установлен внешний интерфейс для получения значений");
            }
        }
    }
}
