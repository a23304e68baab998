// Stand-in for the business-object framework's validation rules, which are not in this repository
// and not served by any package registry. Only the members that the library calls, written from
// those callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Csla.Validation
{
  /// <summary>
  /// A rule: returns false, with a description in <paramref name="e"/>, when it is broken.
  /// </summary>
  public delegate bool RuleHandler(object target, RuleArgs e);

  public class RuleArgs
  {
    public RuleArgs(string propertyName)
    {
      PropertyName = propertyName;
    }

    public string PropertyName { get; private set; }

    public string Description { get; set; }
  }

  [Serializable]
  public class ValidationException : Exception
  {
    public ValidationException(string message) : base(message) { }

    protected ValidationException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
      : base(info, context) { }
  }

  /// <summary>
  /// The rules of one object and which of them are broken.
  /// </summary>
  public class ValidationRules
  {
    private readonly object _target;
    private readonly List<KeyValuePair<RuleHandler, RuleArgs>> _rules = new List<KeyValuePair<RuleHandler, RuleArgs>>();
    private readonly List<RuleArgs> _broken = new List<RuleArgs>();

    internal ValidationRules(object target)
    {
      _target = target;
    }

    public void AddRule(RuleHandler handler, string propertyName)
    {
      AddRule(handler, new RuleArgs(propertyName));
    }

    public void AddRule(RuleHandler handler, RuleArgs args)
    {
      _rules.Add(new KeyValuePair<RuleHandler, RuleArgs>(handler, args));
    }

    /// <summary>
    /// In this stub an instance rule goes into the same per-object list as any other rule, whereas
    /// in the framework AddRule registers a rule shared by every object of the type and only
    /// AddInstanceRule keeps a rule for this one object.
    /// </summary>
    public void AddInstanceRule(RuleHandler handler, RuleArgs args)
    {
      AddRule(handler, args);
    }

    public void CheckRules()
    {
      foreach (var rule in _rules)
        Check(rule);
    }

    internal void CheckRules(string propertyName)
    {
      foreach (var rule in _rules.Where(r => r.Value.PropertyName == propertyName))
        Check(rule);
    }

    internal bool IsValid
    {
      get { return _broken.Count == 0; }
    }

    internal string BrokenRulesText
    {
      get { return string.Join("; ", _broken.Select(args => args.Description)); }
    }

    private void Check(KeyValuePair<RuleHandler, RuleArgs> rule)
    {
      _broken.Remove(rule.Value);
      if (!rule.Key(_target, rule.Value))
        _broken.Add(rule.Value);
    }
  }

  public static class CommonRules
  {
    public enum RegExPatterns
    {
      True_Or_False
    }

    public class MaxLengthRuleArgs : RuleArgs
    {
      public MaxLengthRuleArgs(string propertyName, int maxLength)
        : base(propertyName)
      {
        MaxLength = maxLength;
      }

      public int MaxLength { get; private set; }
    }

    public class RegExRuleArgs : RuleArgs
    {
      public RegExRuleArgs(string propertyName, RegExPatterns pattern)
        : base(propertyName)
      {
        switch (pattern)
        {
          case RegExPatterns.True_Or_False:
            Regex = new Regex("^(?i:true|false)$");
            break;
        }
      }

      public Regex Regex { get; private set; }
    }

    public static bool StringRequired(object target, RuleArgs e)
    {
      if (PropertyText(target, e).Length > 0)
        return true;
      e.Description = e.PropertyName + " required";
      return false;
    }

    public static bool StringMaxLength(object target, RuleArgs e)
    {
      int max = ((MaxLengthRuleArgs)e).MaxLength;
      if (PropertyText(target, e).Length <= max)
        return true;
      e.Description = e.PropertyName + " can not exceed " + max + " characters";
      return false;
    }

    public static bool RegExMatch(object target, RuleArgs e)
    {
      if (((RegExRuleArgs)e).Regex.IsMatch(PropertyText(target, e)))
        return true;
      e.Description = e.PropertyName + " does not match the required pattern";
      return false;
    }

    private static string PropertyText(object target, RuleArgs e)
    {
      object value = target.GetType().GetProperty(e.PropertyName).GetValue(target, null);
      return value == null ? string.Empty : value.ToString();
    }
  }
}
