/*
 * Loads one data control from an XML element or from plain values, parses its rule, condition and
 * period clause, and runs it against external data. Construction moves Stage through Attributes,
 * Parsing, Validate and Ok. A bad attribute, a parse error or a failed validation sets Mode to
 * Blocked and leaves Stage at the step reached. Run evaluates the period clause first, then the
 * condition and the rule, and compares them cell by cell, collecting the keys of failing rows per
 * section into _resultRows. PutValues adds row keys to _affectedRows under a lock, and ResultRows
 * and AffectedRows hand out sorted copies of both sets.
 */
using System;
using System.Collections.Generic;
using Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Runtime;
using Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Runtime.Types;
using Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Runtime.CalculationEngine;
using Irony.Parsing;
using System.Xml;
using Irony.Interpreter;

namespace Draveno.Cyrovel.Websbor.DalmeVia
{
  public class Expression : IArithmeticSetup, IGatherSource
  {
    public int Id { get; private set; }
    public string Name { get; private set; }
    public Dictionary<ExpressionPart, Rule> Expr { get; private set; }
    public int Precision { get; private set; }
    public double Fault { get; private set; }
    public Mode Mode { get; private set; }
    public ParserStage Stage { get; private set; }

    /// <summary>
    /// Computed from the parts alone: true when no entry in Expr has anything in Errors, whatever
    /// Mode says.
    /// </summary>
    public bool IsValid
    {
      get
      {
        foreach (KeyValuePair<ExpressionPart, Rule> pair in Expr)
        {
          if (pair.Value.Errors.Count > 0)
            return false;
        }
        return true;
      }
    }

    /// <summary>
    /// Cross-period if either the rule or the condition is; the period clause is not consulted.
    /// </summary>
    public bool IsCrossPeriod
    {
      get { return Expr[ExpressionPart.Rule].IsCrossPeriod || Expr[ExpressionPart.Condition].IsCrossPeriod; }
    }

    /// <summary>
    /// Section number mapped to the comma-joined keys of rows that failed in the last Run; being a
    /// set, a row failing in several columns is stored once.
    /// </summary>
    private readonly Dictionary<int, HashSet<string>> _resultRows = new Dictionary<int, HashSet<string>>();
    /// <summary>
    /// Section number mapped to comma-joined keys of rows passed to PutValues with current set;
    /// cleared at the start of each Run.
    /// </summary>
    private readonly Dictionary<int, HashSet<string>> _affectedRows = new Dictionary<int, HashSet<string>>();
    private readonly object _valuesLock = new Object();

    /// <summary>
    /// Bad numeric attributes do not throw: they set Mode to Blocked, which Init keeps.
    /// </summary>
    public Expression(XmlNode controlNode)
    {
      Stage = ParserStage.Attributes;

      // The id must be present and non-blank, while name below only has to exist, so an empty name
      // is accepted.
      if (!CheckAttributeValue(controlNode, "id"))
        // Отсутствует идентификатор контроля
        throw new Exception("Отсутствует идентификатор контроля");

      if (controlNode.Attributes["name"] == null)
        // Отсутствует описание контроля
        throw new Exception("Отсутствует описание контроля");

      if (!CheckAttributeValue(controlNode, "rule"))
        // Не задано правило контроля
        throw new Exception("Не задано правило контроля");

      // A missing condition or period clause becomes an empty string and is still handed to Rule
      // in Init.
      var condition = controlNode.Attributes["condition"] != null ? controlNode.Attributes["condition"].Value : "";

      var periodClause = controlNode.Attributes["periodClause"] != null
        ? controlNode.Attributes["periodClause"].Value
        : "";

      // Nullable so Init can tell an absent attribute, which gets a default, from a given one.
      int? precision = null;
      if (CheckAttributeValue(controlNode, "precision"))
      {
        try
        {
          precision = XmlConvert.ToInt32(controlNode.Attributes["precision"].Value);
        }
        catch
        {
          Mode = Mode.Blocked;
        }
      }

      double? fault = null;
      if (CheckAttributeValue(controlNode, "fault"))
      {
        try
        {
          fault = XmlConvert.ToDouble(controlNode.Attributes["fault"].Value);
        }
        catch
        {
          Mode = Mode.Blocked;
        }
      }

      Mode? mode = null;
      if (CheckAttributeValue(controlNode, "mode"))
      {
        try
        {
          // Any integer is cast to Mode, even one outside the declared members; only text that is
          // not an integer blocks the control.
          mode = (Mode) XmlConvert.ToInt32(controlNode.Attributes["mode"].Value);
        }
        catch
        {
          Mode = Mode.Blocked;
        }
      }

      // The id was checked for non-blank text above but can still fail to parse, which leaves Id
      // at 0 and blocks the control.
      var id = 0;
      try
      {
        id = XmlConvert.ToInt32(controlNode.Attributes["id"].Value);
      }
      catch
      {
        Mode = Mode.Blocked;
      }

      Init(
        id,
        controlNode.Attributes["name"].Value,
        controlNode.Attributes["rule"].Value,
        condition,
        periodClause,
        precision,
        fault,
        mode);
    }

    /// <summary>
    /// True when the attribute exists and its value has at least one non-whitespace character.
    /// </summary>
    private static bool CheckAttributeValue(XmlNode controlNode, string attrName)
    {
      return controlNode.Attributes[attrName] != null &&
             !string.IsNullOrEmpty(controlNode.Attributes[attrName].Value) &&
             controlNode.Attributes[attrName].Value.Trim() != String.Empty;
    }

    public Expression(
      int id, string name, string rule, string condition, string periodClause, int? precision, double? fault, Mode? mode)
    {
      Init(id, name, rule, condition, periodClause, precision, fault, mode);
    }

    private void Init(
      int id, string name, string rule, string condition, string periodClause, int? precision, double? fault,
      Mode? mode)
    {
      // Stage stays at Parsing if a parse tree has errors and at Validate if validation fails, so
      // it shows where setup stopped.
      Stage = ParserStage.Parsing;
      Expr = new Dictionary<ExpressionPart, Rule>();
      Id = id;
      Name = name;
      Expr[ExpressionPart.Rule] = new Rule(rule, GrammarType.Control);
      Expr[ExpressionPart.Condition] = new Rule(condition, GrammarType.Control);
      Expr[ExpressionPart.PeriodClause] = new Rule(periodClause, GrammarType.PeriodClause);
      // Defaults are two digits of precision and zero tolerance when the values are absent.
      Precision = precision ?? 2;
      Fault = fault ?? 0;
      // A Blocked mode set by the XML constructor is kept; otherwise the given mode, or Default,
      // applies.
      if (Mode != Mode.Blocked)
        Mode = mode ?? Mode.Default;
      // A part with no parse tree is skipped here; only a tree that has errors blocks.
      foreach (var pair in Expr)
      {
        if (pair.Value.ParseTree != null && pair.Value.ParseTree.HasErrors())
        {
          Mode = Mode.Blocked;
          return;
        }
      }
      Stage = ParserStage.Validate;
      // The condition is validated before the rule and the first failure returns, so the rule is
      // not validated when the condition fails; the period clause is never validated.
      if (!Expr[ExpressionPart.Condition].Validate())
      {
        Mode = Mode.Blocked;
        return;
      }
      if (!Expr[ExpressionPart.Rule].Validate())
      {
        Mode = Mode.Blocked;
        return;
      }
      Stage = ParserStage.Ok;
    }

    /// <summary>
    /// Builds new lists on each call, sorted with AlphanumComparator, so callers can change them
    /// without touching the collected sets.
    /// </summary>
    public Dictionary<int, List<string>> ResultRows
    {
      get
      {
        var list = new Dictionary<int, List<string>>();
        foreach (var pair in _resultRows)
        {
          list[pair.Key] = new List<string>();
          foreach (var row in pair.Value)
          {
            list[pair.Key].Add(row);
          }
          list[pair.Key].Sort(new AlphanumComparator());
        }
        return list;
      }
    }

    public bool Run(IExternalRuntime externalRuntime)
    {
      // Both sets are cleared first so rows from an earlier Run never appear in this one.
      _affectedRows.Clear();
      _resultRows.Clear();
      // A blocked control, or a period clause that does not evaluate to True, counts as passed:
      // nothing else is evaluated and the method returns true.
      if (Mode != Mode.Blocked &&
          Expr[ExpressionPart.PeriodClause].Run(externalRuntime, null, true) == RunResult.True)
      {
        var condition = Expr[ExpressionPart.Condition].Execute(externalRuntime, this, true);
        var result = Expr[ExpressionPart.Rule].Execute(externalRuntime, this, false, this);
        // Same shape: a cell fails when the condition cell is not false and the rule cell is
        // false. Example: a 2x3 pair with one such cell in row 1 returns false and records row 1's
        // key.
        if (condition.ColCount == result.ColCount && condition.RowCount == result.RowCount)
        {
          var ok = true;
          for (var row = 0; row < condition.RowCount; row++)
          {
            for (var col = 0; col < condition.ColCount; col++)
            {
              if (condition[row, col] != false && result[row, col] == false)
              {
                ok = false;
                // Keys are recorded only for a nonzero section whose first row key is not "_", and
                // rows keyed "_" are skipped one by one as well. A key {"10","2"} is stored as
                // "10,2".
                if (result.Section != 0 && result.Rows[0][0] != "_")
                {
                  if (!_resultRows.ContainsKey(result.Section))
                    _resultRows[result.Section] = new HashSet<string>();
                  if (result.Rows[row][0] != "_")
                    _resultRows[result.Section].Add(String.Join(",", result.Rows[row]));
                }
              }
            }
          }
          return ok;
        }
        else if (condition.WeakValue)
        {
          if (result.Section != 0 && result.Rows[0][0] != "_")
          {
            for (var row = 0; row < result.RowCount; row++)
            {
              for (var col = 0; col < result.ColCount; col++)
              {
                if (result[row, col] == false)
                {
                  if (!_resultRows.ContainsKey(result.Section))
                    _resultRows[result.Section] = new HashSet<string>();
                  if (result.Rows[row][0] != "_")
                    _resultRows[result.Section].Add(String.Join(",", result.Rows[row]));
                }
              }
            }
          }
          return result.StrongValue;
        }
      }
      return true;
    }

    public Dictionary<int, List<string>> AffectedRows
    {
      get
      {
        var list = new Dictionary<int, List<string>>();
        foreach (var pair in _affectedRows)
        {
          list[pair.Key] = new List<string>();
          foreach (var row in pair.Value)
          {
            list[pair.Key].Add(row);
          }
          list[pair.Key].Sort(new AlphanumComparator());
        }
        return list;
      }
    }

    /// <summary>
    /// Only calls with current set record rows; the lock serializes updates to _affectedRows when
    /// several callers add at once.
    /// </summary>
    public void PutValues(int section, RawMatrix<double> matrix, bool current)
    {
      if (current)
      {
        lock (_valuesLock)
        {
          if (!_affectedRows.ContainsKey(section))
            _affectedRows[section] = new HashSet<string>();
          foreach (var row in matrix.Rows)
            _affectedRows[section].Add(String.Join(",", row));
        }
      }
    }

  }

}
