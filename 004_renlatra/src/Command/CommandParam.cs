/*
 * Takes one option and its values from a CommandLineArgs list, and records whether it was found,
 * under what name and with which values. Each constructor asks args.PopArgs for either a
 * positional run or a named option of up to maxValues tokens, runs Parse on the result and then
 * decides which outcome throws. Positional forms throw only when both limits are given. Named
 * forms throw when the option is present with too few values, and required forms also throw when
 * it is absent. The array forms try each alias in turn and keep the first one that parses.
 */
using System;

namespace renlatra.Command
{
  internal class CommandParam
  {
    /// <summary>
    /// Outcome of Parse: NotExists when PopArgs returned null, and NotEnoughValues when the
    /// returned list is too short.
    /// </summary>
    private enum ParseResult
    {
      Ok,
      NotExists,
      NotEnoughValues
    }

    /// <summary>
    /// Set to true only by a successful Parse; otherwise it stays false, which is how callers
    /// detect an absent optional parameter.
    /// </summary>
    public bool Exists { get; protected set; }
    /// <summary>
    /// Filled only when the first returned token passes CommandLineArgs.IsParam, so the positional
    /// forms can leave it empty.
    /// </summary>
    public string ParamName { get; protected set; } = String.Empty;
    public string OptionValue { get; protected set; } = String.Empty;
    /// <summary>
    /// Starts as an empty array so callers can test Values.Length even when Parse never succeeded.
    /// </summary>
    public string[] Values { get; protected set; } = new string[0];

    public CommandParam(CommandLineArgs args)
    {
      // The Parse result is ignored, so a missing positional value leaves Exists false instead of
      // throwing.
      var subargs = args.PopArgs(1);
      Parse(subargs, 1);
    }

    public CommandParam(CommandLineArgs args, int maxValues)
    {
      var subargs = args.PopArgs(maxValues);
      Parse(subargs, 1);
    }

    public CommandParam(CommandLineArgs args, int minValues, int maxValues)
    {
      var subargs = args.PopArgs(maxValues);
      // Unlike the named forms, NotExists also throws here, so this form makes the positional
      // value mandatory.
      if (Parse(subargs, minValues) != ParseResult.Ok)
        throw new Exception("missing command value");
    }

    public CommandParam(CommandLineArgs args, string paramName)
    {
      var subargs = args.PopArgs(paramName, 1);
      if (Parse(subargs, 1) == ParseResult.NotEnoughValues)
        throw new Exception("missing -" + paramName + " value.");
    }

    public CommandParam(CommandLineArgs args, string paramName, int maxValues)
    {
      var subargs = args.PopArgs(paramName, maxValues);
      if (Parse(subargs, 1) == ParseResult.NotEnoughValues)
        throw new Exception("missing -" + paramName + " value.");
    }

    public CommandParam(CommandLineArgs args, string paramName, int minValues, int maxValues)
    {
      var subargs = args.PopArgs(paramName, maxValues);
      if (Parse(subargs, minValues) == ParseResult.NotEnoughValues)
        throw new Exception("missing -" + paramName + " value.");
    }

    public CommandParam(CommandLineArgs args, string paramName, int minValues, int maxValues, bool required)
    {
      var subargs = args.PopArgs(paramName, maxValues);
      var r = Parse(subargs, minValues);
      if (r == ParseResult.NotEnoughValues)
        throw new Exception("missing -" + paramName + " value.");
      // Absence is an error only when required is true; a present but short option has already
      // thrown above.
      if (r == ParseResult.NotExists && required)
        throw new Exception("missing -" + paramName + " param.");
    }

    public CommandParam(CommandLineArgs args, string[] paramNames)
    {
      // Aliases are tried in array order and the first that parses wins, so PopArgs is never
      // called for later aliases. A short value under any alias throws at once.
      foreach (var paramName in paramNames)
      {
        var subargs = args.PopArgs(paramName, 1);
        var r = Parse(subargs, 1);
        if (r == ParseResult.NotEnoughValues)
          throw new Exception("missing -" + paramName + " value.");
        if (r == ParseResult.Ok)
          break;
      }
    }

    public CommandParam(CommandLineArgs args, string[] paramNames, int maxValues)
    {
      foreach (var paramName in paramNames)
      {
        var subargs = args.PopArgs(paramName, maxValues);
        var r = Parse(subargs, 1);
        if (r == ParseResult.NotEnoughValues)
          throw new Exception("missing -" + paramName + " value.");
        if (r == ParseResult.Ok)
          break;
      }
    }

    public CommandParam(CommandLineArgs args, string[] paramNames, int minValues, int maxValues)
    {
      foreach (var paramName in paramNames)
      {
        var subargs = args.PopArgs(paramName, maxValues);
        var r = Parse(subargs, minValues);
        if (r == ParseResult.NotEnoughValues)
          throw new Exception("missing -" + paramName + " value.");
        if (r == ParseResult.Ok)
          break;
      }
    }

    public CommandParam(CommandLineArgs args, string[] paramNames, int minValues, int maxValues, bool required)
    {
      bool eq = false;
      foreach (var paramName in paramNames)
      {
        var subargs = args.PopArgs(paramName, maxValues);
        // In this loop each alias is parsed with a minimum of one value.
        var r = Parse(subargs, 1);
        if (r == ParseResult.NotEnoughValues)
          throw new Exception("missing -" + paramName + " value.");
        if (r == ParseResult.Ok)
        {
          eq = true;
          break;
        }
      }

      // When no alias was found and required is set, the message names paramNames[0], the first
      // alias.
      if (!eq && required)
        throw new Exception("missing -" + paramNames[0] + " param.");
    }

    private ParseResult Parse(CommandLineArgs args, int minValues)
    {
      // The list must hold more tokens than minValues. With minValues 1, a two-token list gives
      // Ok, a one-token list gives NotEnoughValues and a null list gives NotExists.
      if (args != null)
      {
        if (args.Length > minValues)
        {
          if (CommandLineArgs.IsParam(args[0]))
            ParamName = args[0];
          Exists = true;
          Values = args.GetParamValues(0, 0);
          return ParseResult.Ok;
        }
        else
          return ParseResult.NotEnoughValues;
      }
      else
        return ParseResult.NotExists;
    }
  }
}
