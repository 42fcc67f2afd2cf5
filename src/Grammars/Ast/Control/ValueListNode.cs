/*
 * Evaluates a comma-separated list of values into a ValueList and pushes it on the data stack. The
 * caller must first push an int position and then a CoordSelector. This node pops both and passes
 * them on only to range children, which turn them into lists of strings. Plain values are popped
 * and stored as their ToString text.
 */
namespace Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Ast.Control
{
    using System;
    using System.Collections.Generic;
    using Irony.Ast;
    using Irony.Interpreter;
    using Irony.Parsing;
    using Runtime.Types;

    /// <summary>
    /// Список значений (для measure входит в операцию in в измерения)
    /// </summary>
    internal class ValueListNode : AstNode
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
                AddChild("value", child);
            }

            AsString = "Value list";
        }

        /// <summary>
        /// Вычисление
        /// </summary>
        /// <param name="context">Контекст вычисления</param>
        /// <param name="mode">Режим получения значения (чтения/записи)</param>
        public override void EvaluateNode(EvaluationContext context, AstMode mode)
        {
            var list = new ValueList();
            // Pop order is the reverse of push order: the CoordSelector is on top with the
            // position beneath it, and any other stack shape fails the casts with
            // InvalidCastException.
            var coordSelector = (CoordSelector)context.Data.Pop();
            var position = (int)context.Data.Pop();

            for (var i = 0; i < ChildNodes.Count; i++)
            {
                if (ChildNodes[i] is RangeNode)
                {
                    // Both values are pushed again before every range, in the original order, so
                    // each RangeNode finds them on top of the stack.
                    context.Data.Push(position);
                    context.Data.Push(coordSelector);
                }

                ChildNodes[i].Evaluate(context, AstMode.Read);

                if (ChildNodes[i] is RangeNode)
                {
                    // A range child must leave a List<string> on top; anything else stops
                    // evaluation with an exception.
                    if (context.Data.Top is List<string>)
                    {
                        list.AddRange((List<string>)context.Data.Pop());
                    }
                    else
                    {
                        throw new InvalidOperationException("Внутренняя ошибка: не удалось получить диапазон значений");
                    }
                }
                else
                {
                    // A non-range child leaves exactly one value, so a literal 5 is stored as '5'.
                    list.Add(context.Data.Pop().ToString());
                }
            }

            context.Data.Push(list);
        }
    }
}
