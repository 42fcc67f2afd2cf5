using System.ComponentModel;

namespace Draveno.Cyrovel.Websbor.DalmeVia
{
    /// <summary> Фаза / состояние парсинга оспаариваемого условия/правила
    /// </summary>
    public enum ParserStage
    {
        /// <summary>Идёт чтение атрибутов из базы</summary>
        Attributes = 0,
        /// <summary>Начался парсинг / Ошибка парсинга</summary>
        Parsing,
        /// <summary>Парсинг выполнен, происходит валидация</summary>
        Validate,
        /// <summary>Ошибок парсинга нет / Ошибок валидации нет</summary>
        Ok
    }

    /// <summary>
    /// Severity of a failed control rule; Blocked is -1, below Warning and Error.
    /// </summary>
    public enum Mode
    {
        [Description("Предупреждение")]
        Warning = 0,
        [Description("Ошибка")]
        Error = 1,
        [Description("Блокировка")]
        Blocked = -1,
        Default = Warning
    }

    /// <summary>
    /// Результат выполнения арифметического правила/условия
    /// </summary>
    public enum RunResult
    {
        /// <summary>
        /// False and True match 0 and 1; negative values mark a rule that failed to evaluate or is
        /// not valid.
        /// </summary>
        False = 0,
        True = 1,
        Error = -1,
        Invalid = -2
    }

    /// <summary>
    /// Тип грамматики на исполнение (контрольные соотношения или условия для подстановки значений в печатный документ)
    /// </summary>
    public enum GrammarType
    {
        /// <summary>
        /// Selects which grammar is run: control rules or period clauses for a print document.
        /// </summary>
        Control,
        PeriodClause
    }

    /// <summary>
    /// Для различения, а в соответствии с чем формируется выражение условия 
    /// выбора правил, периода, запроса значений.
    /// </summary>
    public enum ExpressionPart
    {
        Rule,
        Condition,
        PeriodClause
    }
}
