/*
 * Parses and runs console text. Init builds an ordered list of regex token definitions. Execute
 * splits the text into tokens with NextToken and feeds each statement through a small state
 * machine, then hands the command name and string arguments to RunCommand. RunCommand looks up the
 * method that Add registered, converts each argument with FConfigSystem.TryConvert and invokes it.
 * Output, Warning and Error write to the shared history when one exists and raise their events, so
 * command results and parse errors reach every listener the same way. Execute calls Init itself
 * when no token definitions exist yet.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

/// <summary>
/// The console: commands are the public static methods marked [ConsoleCommand] on the registered
/// classes. A line holds statements like Name(arg, arg) or Name arg arg, separated by ';' or new
/// lines; "//" starts a comment and a '\' at a line end joins the next line.
/// </summary>
public class FConsoleCore
{
	/// <summary>
	/// Used only when no history buffer exists yet at Init.
	/// </summary>
	public const int cDefaultCoreHistorySize = 256;

	/// <summary>
	/// When set, Init registers this type's commands.
	/// </summary>
	protected static Type mDerivedType;
	/// <summary>
	/// Null until Init runs; until then AddHistory drops entries, so messages reach only the
	/// events.
	/// </summary>
	protected static CircularBuffer<FConsoleHistoryEntry> mHistory;
	/// <summary>
	/// Keyed by method name alone with case ignored, so "set" and "Set" find the same command, and
	/// overloads of one name overwrite each other.
	/// </summary>
	protected static Dictionary<string, MethodInfo> mCommands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
	/// <summary>
	/// NextToken tries these in list order and takes the first that matches.
	/// </summary>
	protected static List<FConsoleTokenDef> mTokenDefs;

	public static event Action<string> OutputEvent;
	public static event Action<string> WarningEvent;
	public static event Action<string> ErrorEvent;
	public static event Action<string> CommandExecutedEvent;

	/// <summary>
	/// May be null before Init has run.
	/// </summary>
	public static CircularBuffer<FConsoleHistoryEntry> History
	{
		get { return mHistory; }
	}

	/// <summary>
	/// Keeps a history set up by the derived console, and registers the derived console's own
	/// commands.
	/// </summary>
	public static void Init()
	{
		// The order is significant because the Symbol pattern would also match "//..." and a lone
		// '\'. Comment and Backslash must therefore come before it, or comments and line joins
		// would be read as symbols.
		mTokenDefs = new List<FConsoleTokenDef>();
		mTokenDefs.Add(new FConsoleTokenDef(@"[ \t]+", FConsoleTokenType.Whitespace));
		mTokenDefs.Add(new FConsoleTokenDef(@"//[^\r\n]*", FConsoleTokenType.Comment));
		mTokenDefs.Add(new FConsoleTokenDef(@"\\[ \t]*(\r\n|\n|\r)", FConsoleTokenType.Backslash));
		mTokenDefs.Add(new FConsoleTokenDef(@"(;|\r\n|\n|\r)", FConsoleTokenType.EndOfStatement));
		mTokenDefs.Add(new FConsoleTokenDef(@"\(", FConsoleTokenType.OpenParen));
		mTokenDefs.Add(new FConsoleTokenDef(@"\)", FConsoleTokenType.CloseParen));
		mTokenDefs.Add(new FConsoleTokenDef(@",", FConsoleTokenType.Comma));
		mTokenDefs.Add(new FConsoleTokenDef(@"""(?<contents>([^""\\]|\\.)*)""", FConsoleTokenType.QuotedString, "contents"));
		mTokenDefs.Add(new FConsoleTokenDef(@"[^\s(),;""]+", FConsoleTokenType.Symbol));

		if (mHistory == null)
		{
			mHistory = new CircularBuffer<FConsoleHistoryEntry>(cDefaultCoreHistorySize);
		}

		if (mDerivedType != null)
		{
			Add(mDerivedType);
		}
	}

	/// <summary>
	/// Registers every [ConsoleCommand] method of the class; a later command of the same name
	/// replaces an earlier one.
	/// </summary>
	public static void Add(Type type)
	{
		// Without FlattenHierarchy, public static methods inherited from a base class are not
		// returned, so each class must be added itself.
		foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
		{
			if (method.GetCustomAttributes(typeof(ConsoleCommand), false).Length > 0)
			{
				mCommands[method.Name] = method;
			}
		}
	}

	public static void Output(string text)
	{
		// History is written before the event fires, so a listener that reads History already sees
		// this entry.
		AddHistory(FConsoleHistoryType.Output, text);
		if (OutputEvent != null)
		{
			OutputEvent(text);
		}
	}

	public static void Warning(string text)
	{
		AddHistory(FConsoleHistoryType.Warning, text);
		if (WarningEvent != null)
		{
			WarningEvent(text);
		}
	}

	public static void Error(string text)
	{
		AddHistory(FConsoleHistoryType.Error, text);
		if (ErrorEvent != null)
		{
			ErrorEvent(text);
		}
	}

	protected static void AddHistory(FConsoleHistoryType type, string text)
	{
		if (mHistory != null)
		{
			mHistory.Put(new FConsoleHistoryEntry(type, text));
		}
	}

	/// <summary>
	/// Runs every statement in the text. Typed input is kept in the history as a command, script
	/// text as a command from a save. Returns false if any statement failed.
	/// </summary>
	public static bool Execute(string text, bool typed)
	{
		if (string.IsNullOrEmpty(text))
		{
			return true;
		}
		if (mTokenDefs == null)
		{
			Init();
		}

		// Ends true only if every statement succeeded; an empty statement such as a blank line
		// counts as a success.
		bool success = true;
		FConsoleParserState state = FConsoleParserState.Command;
		string command = null;
		List<string> args = new List<string>();
		StringBuilder statement = new StringBuilder();
		bool failed = false;

		int pos = 0;
		// The extra pass at pos == text.Length keeps the default EndOfStatement, so a last
		// statement without a trailing ';' or newline still runs. For "Set a 1" the tokens are
		// Set, a and 1, then the end pass runs Set with args [a, 1].
		while (pos <= text.Length)
		{
			FConsoleTokenType tokenType = FConsoleTokenType.EndOfStatement;
			string contents = "";
			int length = 0;

			if (pos < text.Length)
			{
				length = NextToken(text, pos, out tokenType, out contents);
				if (length <= 0)
				{
					// Nothing matches (a stray quote): report it and drop the rest of the statement.
					length = 1;
					tokenType = FConsoleTokenType.Symbol;
					if (!failed)
					{
						Error("Unexpected character '" + text[pos] + "'");
					}
					// An Error is reported once per statement; further bad characters in the same
					// statement are skipped silently until the next end of statement.
					failed = true;
				}
				else if (tokenType != FConsoleTokenType.EndOfStatement && tokenType != FConsoleTokenType.Comment && tokenType != FConsoleTokenType.Backslash)
				{
					// Whitespace is kept so the history text reads as typed. Ends, comments and
					// joins are left out.
					statement.Append(text, pos, length);
				}
			}
			// At the end pass length is 0, so this step of 1 moves pos past the end and stops the
			// loop.
			pos += Math.Max(length, 1);

			if (tokenType == FConsoleTokenType.Whitespace || tokenType == FConsoleTokenType.Comment || tokenType == FConsoleTokenType.Backslash)
			{
				continue;
			}

			if (tokenType == FConsoleTokenType.EndOfStatement)
			{
				string statementText = statement.ToString().Trim();
				// A statement whose first token was not a Symbol has command == null and failed ==
				// true. It runs nothing and sets success to false, but it reports no error here.
				if (!failed && command != null)
				{
					// The text ended while inside brackets, e.g. "Set(a, b" with no closing ')'.
					if (state == FConsoleParserState.Param || state == FConsoleParserState.WaitForNextParam)
					{
						Error("Missing ')' in '" + statementText + "'");
						failed = true;
					}
					else
					{
						// The statement is added to the history before the command runs, so
						// anything the command prints follows it.
						AddHistory(typed ? FConsoleHistoryType.Command : FConsoleHistoryType.CommandFromSave, statementText);
						failed = !RunCommand(command, args);
						// CommandExecutedEvent fires whether the command succeeded or not.
						if (CommandExecutedEvent != null)
						{
							CommandExecutedEvent(statementText);
						}
					}
				}
				success &= !failed;

				// Every piece of parser state is reset so the next statement starts clean.
				state = FConsoleParserState.Command;
				command = null;
				args.Clear();
				statement.Length = 0;
				failed = false;
				continue;
			}

			if (failed)
			{
				continue;
			}

			bool isValue = tokenType == FConsoleTokenType.Symbol || tokenType == FConsoleTokenType.QuotedString;
			switch (state)
			{
				case FConsoleParserState.Command:
					if (tokenType == FConsoleTokenType.Symbol)
					{
						command = contents;
						state = FConsoleParserState.WaitForParams;
					}
					else
					{
						failed = true;
					}
					break;
				case FConsoleParserState.WaitForParams:
					// Name(a, b) or, without brackets, Name a b.
					if (tokenType == FConsoleTokenType.OpenParen)
					{
						state = FConsoleParserState.Param;
					}
					else if (isValue)
					{
						args.Add(contents);
					}
					else
					{
						failed = true;
					}
					break;
				case FConsoleParserState.Param:
					if (isValue)
					{
						args.Add(contents);
						state = FConsoleParserState.WaitForNextParam;
					}
					else if (tokenType == FConsoleTokenType.CloseParen && args.Count == 0)
					{
						state = FConsoleParserState.WaitForEnd;
					}
					else
					{
						failed = true;
					}
					break;
				case FConsoleParserState.WaitForNextParam:
					if (tokenType == FConsoleTokenType.Comma)
					{
						state = FConsoleParserState.Param;
					}
					else if (tokenType == FConsoleTokenType.CloseParen)
					{
						state = FConsoleParserState.WaitForEnd;
					}
					else
					{
						failed = true;
					}
					break;
				case FConsoleParserState.WaitForEnd:
					// Any token after the closing ')' other than an end of statement is a syntax
					// error.
					failed = true;
					break;
			}

			if (failed)
			{
				Error("Syntax error at '" + contents + "'");
			}
		}

		return success;
	}

	protected static int NextToken(string text, int pos, out FConsoleTokenType tokenType, out string contents)
	{
		// Returns the length of the first definition that matches at pos. A zero length means no
		// definition matched, for example at a lone '"' or at whitespace other than spaces, tabs
		// and line breaks.
		foreach (FConsoleTokenDef def in mTokenDefs)
		{
			int length = def.TryMatch(text, pos, out contents);
			if (length > 0)
			{
				tokenType = def.TokenType;
				if (tokenType == FConsoleTokenType.QuotedString)
				{
					// Only \" and \\ are unescaped. Any other backslash pair, such as \n, stays as
					// the two characters.
					contents = contents.Replace("\\\"", "\"").Replace("\\\\", "\\");
				}
				return length;
			}
		}

		tokenType = FConsoleTokenType.Symbol;
		contents = null;
		return 0;
	}

	/// <summary>
	/// Missing trailing arguments take the method's default values. A returned value is printed.
	/// </summary>
	protected static bool RunCommand(string name, List<string> args)
	{
		MethodInfo method;
		if (!mCommands.TryGetValue(name, out method))
		{
			Error("Unknown command '" + name + "'");
			return false;
		}

		ParameterInfo[] parameters = method.GetParameters();
		// Too many arguments fails before any conversion is attempted.
		if (args.Count > parameters.Length)
		{
			Error(string.Format("{0} takes at most {1} argument(s)", method.Name, parameters.Length));
			return false;
		}

		object[] values = new object[parameters.Length];
		for (int i = 0; i < parameters.Length; i++)
		{
			if (i >= args.Count)
			{
				if (!parameters[i].HasDefaultValue)
				{
					Error(string.Format("{0}: missing argument '{1}'", method.Name, parameters[i].Name));
					return false;
				}
				// For example, "List" with no arguments passes the empty default filter.
				values[i] = parameters[i].DefaultValue;
			}
			else if (!FConfigSystem.TryConvert(args[i], parameters[i].ParameterType, out values[i]))
			{
				Error(string.Format("{0}: '{1}' is not a valid {2}", method.Name, args[i], parameters[i].ParameterType.Name));
				return false;
			}
		}

		try
		{
			// The target is null because every registered method is static. A void method returns
			// null, so nothing is printed for it.
			object result = method.Invoke(null, values);
			if (result != null)
			{
				Output(Convert.ToString(result, CultureInfo.InvariantCulture));
			}
		}
		catch (TargetInvocationException e)
		{
			Exception inner = e.InnerException ?? e;
			Error(method.Name + " failed: " + inner.Message);
			return false;
		}
		return true;
	}
}
