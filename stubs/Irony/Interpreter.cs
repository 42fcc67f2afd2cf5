// Stand-in for the old Irony API (Irony.Interpreter): the interpreter, its data stack and the
// language runtime with its operator table, with only the members that src/ calls. Irony 1.5.3
// has no interpreter, so this part is the stub's own.
using System;
using System.Collections.Generic;
using Irony.Ast;
using Irony.Parsing;

namespace Irony.Interpreter
{
    public delegate object BinaryOperatorMethod(object arg1, object arg2);

    public delegate object TypeConverter(object value);

    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message)
        {
        }
    }

    public class DataStack : Stack<object>
    {
        public object Top
        {
            get { return Peek(); }
        }
    }

    public class EvaluationContext
    {
        public readonly LanguageRuntime Runtime;
        public readonly DataStack Data = new DataStack();
        public object LastResult;

        public EvaluationContext(LanguageRuntime runtime)
        {
            Runtime = runtime;
        }
    }

    public class ScriptInterpreter
    {
        private readonly LanguageRuntime _runtime;

        public EvaluationContext EvaluationContext { get; private set; }

        public ScriptInterpreter(Grammar grammar)
        {
            _runtime = grammar.CreateRuntime(new LanguageData(grammar));
        }

        /// <summary>Evaluates the root AST node on an empty stack; the value it leaves is LastResult.</summary>
        public void Evaluate(ParseTree parseTree)
        {
            EvaluationContext = new EvaluationContext(_runtime);
            ((AstNode)parseTree.Root.AstNode).Evaluate(EvaluationContext, AstMode.Read);
            EvaluationContext.LastResult = EvaluationContext.Data.Count > 0 ? EvaluationContext.Data.Pop() : null;
        }
    }

    public sealed record OperatorDispatchKey(string Op, Type Arg1Type, Type Arg2Type)
    {
        public static OperatorDispatchKey CreateFromTypes(string op, Type arg1Type, Type arg2Type)
        {
            return new OperatorDispatchKey(op, arg1Type, arg2Type);
        }
    }

    public class OperatorImplementation
    {
        public readonly OperatorDispatchKey Key;
        public readonly Type CommonType;
        public readonly BinaryOperatorMethod BaseMethod;
        public readonly TypeConverter Arg1Converter;
        public readonly TypeConverter Arg2Converter;
        public readonly TypeConverter ResultConverter;

        public OperatorImplementation(OperatorDispatchKey key, Type commonType, BinaryOperatorMethod baseMethod,
            TypeConverter arg1Converter, TypeConverter arg2Converter, TypeConverter resultConverter)
        {
            Key = key;
            CommonType = commonType;
            BaseMethod = baseMethod;
            Arg1Converter = arg1Converter;
            Arg2Converter = arg2Converter;
            ResultConverter = resultConverter;
        }

        /// <summary>A null converter leaves its value as it is.</summary>
        public object Evaluate(object arg1, object arg2)
        {
            var result = BaseMethod(Convert(Arg1Converter, arg1), Convert(Arg2Converter, arg2));
            return Convert(ResultConverter, result);
        }

        private static object Convert(TypeConverter converter, object value)
        {
            return converter == null ? value : converter(value);
        }
    }

    public class OperatorImplementationTable : Dictionary<OperatorDispatchKey, OperatorImplementation>
    {
    }

    public class TypeConverterTable : Dictionary<(Type From, Type To), TypeConverter>
    {
        public void Add(Type from, Type to, TypeConverter converter)
        {
            Add((from, to), converter);
        }
    }

    public class LanguageRuntime
    {
        public readonly LanguageData Language;
        public readonly List<Type> BaseTypeSequence = new List<Type>();
        public readonly TypeConverterTable TypeConverters = new TypeConverterTable();
        protected OperatorImplementationTable _baseOperatorImplementations = new OperatorImplementationTable();

        /// <summary>Comparison results are already what the language uses, so none is converted.</summary>
        protected readonly TypeConverter BoolResultConverter = null;

        public LanguageRuntime(LanguageData language)
        {
            Language = language;
            InitBaseTypeList();
            InitTypeConverters();
            InitOperatorImplementations();
        }

        /// <summary>
        /// The three Init methods are empty in this stub, so a runtime starts with no base types,
        /// converters or operators until a subclass adds them; Irony's own LanguageRuntime fills in
        /// default ones.
        /// </summary>
        public virtual void InitBaseTypeList()
        {
        }

        public virtual void InitTypeConverters()
        {
        }

        public virtual void InitOperatorImplementations()
        {
        }

        public static object ConvertAnyToString(object value)
        {
            return value == null ? string.Empty : value.ToString();
        }

        protected void AddImplementation(string op, Type commonType, BinaryOperatorMethod baseMethod)
        {
            AddImplementation(op, commonType, baseMethod, null);
        }

        /// <summary>Registers the operator for the same type on both sides.</summary>
        protected void AddImplementation(string op, Type commonType, BinaryOperatorMethod baseMethod, TypeConverter resultConverter)
        {
            var key = OperatorDispatchKey.CreateFromTypes(op, commonType, commonType);
            _baseOperatorImplementations.Add(key, new OperatorImplementation(key, commonType, baseMethod, null, null, resultConverter));
        }

        /// <summary>
        /// The implementation for the operands' exact types first; else the first type of
        /// BaseTypeSequence that both operands reach, as they are or through TypeConverters, and
        /// that has an implementation for itself on both sides.
        /// </summary>
        public object ExecuteBinaryOperator(string op, object arg1, object arg2)
        {
            Type type1 = arg1.GetType(), type2 = arg2.GetType();
            OperatorImplementation implementation;
            if (_baseOperatorImplementations.TryGetValue(OperatorDispatchKey.CreateFromTypes(op, type1, type2), out implementation))
            {
                return implementation.Evaluate(arg1, arg2);
            }
            foreach (var commonType in BaseTypeSequence)
            {
                TypeConverter arg1Converter, arg2Converter;
                if (_baseOperatorImplementations.TryGetValue(OperatorDispatchKey.CreateFromTypes(op, commonType, commonType), out implementation) &&
                    TryGetConverter(type1, commonType, out arg1Converter) && TryGetConverter(type2, commonType, out arg2Converter))
                {
                    return new OperatorImplementation(implementation.Key, commonType, implementation.BaseMethod,
                        arg1Converter, arg2Converter, implementation.ResultConverter).Evaluate(arg1, arg2);
                }
            }
            throw new RuntimeException(string.Format("Operator '{0}' is not defined for types {1} and {2}.", op, type1, type2));
        }

        private bool TryGetConverter(Type from, Type to, out TypeConverter converter)
        {
            converter = null;
            return from == to || TypeConverters.TryGetValue((from, to), out converter);
        }
    }
}
