namespace Draveno.Cyrovel.Websbor.DalmeVia.Grammars
{
    using Irony.Interpreter;
    using Irony.Parsing;
    using Runtime;
    using Runtime.Types;

    /// <summary>
    /// Базовый класс грамматики
    /// </summary>
    internal class BaseGrammar : Grammar
    {
        /// <summary>
        /// Внешний интерфейс для получения значений
        /// </summary>
        internal IExternalRuntime ExternalRuntime;

        /// <summary>
        /// Интерфейс для установки арифметической функции
        /// </summary>
        internal IArithmeticSetup ArithmeticSetup;

        /// <summary>
        /// Интерфейс для получения аггрегированного результата
        /// </summary>
        internal IGatherSource GatherSource;

        /// <summary>
        /// Использовать слабую проверку
        /// </summary>
        internal bool Weak;

        /// <summary>
        /// Интерпретатор
        /// </summary>
        private ScriptInterpreter _interpreter;

        /// <summary>
        /// Конструктор грамматики
        /// </summary>
        public BaseGrammar() : base(false)
        {                    
        }

        /// <summary>
        /// Выполняет скрипт
        /// </summary>
        /// <param name="parsedTree">Дерево анализа</param>
        /// <param name="externalRuntime">Внешний интерфейс для получения значений в других видах управлений</param>
        /// <param name="arithmeticSetup">Интерфейс для установки арифметической функции</param>
        /// <param name="weak">слабый - true или строгий - false режим проверки логических условий</param>
        /// <param name="gatherSource">Интерфейс для получения аггрегированного результата</param>
        /// <returns>Возвращает результат</returns>
        public virtual object Run(ParseTree parsedTree, IExternalRuntime externalRuntime, IArithmeticSetup arithmeticSetup, bool weak, IGatherSource gatherSource)
        {
            // These settings are stored on the shared grammar before each run; evaluation nodes
            // and the runtime read them from here.
            this.ExternalRuntime = externalRuntime;
            this.ArithmeticSetup = arithmeticSetup;
            this.GatherSource = gatherSource;
            // These are static fields, so they affect every Matrix calculation in the process, and
            // the last Run wins when grammars run concurrently.
            Matrix<double, Runtime.CalculationEngine.DoubleCalculator>.ArithmeticSetup = arithmeticSetup;
            Matrix<double, Runtime.CalculationEngine.DoubleCalculator>.Weak = weak;
            this.Weak = weak;

            // The interpreter is created once and reused; later runs with a different weak flag or
            // arithmetic setup rely on the fields set above, not on a new runtime.
            if (_interpreter == null)
            {
                _interpreter = new ScriptInterpreter(this);
            }

            _interpreter.Evaluate(parsedTree);
            // The result of the last evaluated statement is returned; it may be null if nothing
            // produced a value.
            return _interpreter.EvaluationContext.LastResult;
        }
    }
}
