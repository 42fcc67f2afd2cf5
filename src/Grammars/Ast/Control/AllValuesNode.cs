/*
 * Pops a coordinate selector and a section number from the data stack, asks the grammar's external
 * runtime for the full list of values for them, and pushes that list back as the result; it throws
 * when no such runtime is set.
 */
using System;
using System.Collections.Generic;

using Irony.Ast;
using Irony.Interpreter;
using Irony.Parsing;

using Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Runtime.Types;

namespace Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Ast.Control
{
    internal class AllValuesNode : AstNode
    {
        public override void Evaluate(EvaluationContext context, AstMode mode)
        {
            // The selector must be on top of the stack with the section beneath it; either cast
            // throws if the types differ.
            CoordSelector selector = (CoordSelector)context.Data.Pop();
            int section = (int)context.Data.Pop();
            Grammars.Control language = context.Runtime.Language.Grammar as Grammars.Control;
            if ((language != null) && (language.ExternalRuntime != null))
            {
                List<string> result = language.ExternalRuntime.GetFullRange(selector, section);
                context.Data.Push(result);
            }
            else
            {
                throw new InvalidOperationException("Не установлен внешний интерфейс для получения значений");
            }
        }
    }
}
