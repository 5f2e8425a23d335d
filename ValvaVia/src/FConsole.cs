/// <summary>
/// Wires FLog into the console. Warnings and errors are forwarded from Init on, while plain output
/// is forwarded only while FConfig.AllConsoleOutput is true. The forwarders pass on only messages
/// flagged as Unity log messages.
/// </summary>
public class FConsole : FConsoleCore
{
	public const int cDefaultHistorySize = 1024;

	protected static int ProcessingFromLog = 0;
	protected static int ProcessingOutput = 0;

	/// <summary>
	/// Creates a 1024-entry circular history before hooking events, so forwarded messages have
	/// somewhere to go.
	/// </summary>
	public static void Init()
	{
		mDerivedType = typeof(FConsole);
		mHistory = new CircularBuffer<FConsoleHistoryEntry>(cDefaultHistorySize);

		FLog.WarningEvent += WarningFromLog;
		FLog.ErrorEvent += ErrorFromLog;

		AllConsoleOutputChanged();
		
		OutputEvent += HandleOutput;
		WarningEvent += HandleWarning;
		ErrorEvent += HandleError;

		FConsoleCore.Init();

		// add sim console commands
		Add(typeof(FConsoleCommands));
		Add(typeof(FConsoleCommandsConfig));
	}

	/// <summary>
	/// ProcessingOutput blocks re-entry while this handler is changing subscriptions. The output
	/// forwarder is removed and re-added only if the flag is set.
	/// </summary>
	public static void HandleOutput(string str)
	{
		if (ProcessingOutput >= 1)
		{
			return;
		}

		ProcessingOutput++;
		FLog.OutputEvent -= OutputFromLog;
		
		if(FConfig.AllConsoleOutput)
		{
			FLog.OutputEvent += OutputFromLog;
		}
		ProcessingOutput--;
	}

	public static void HandleWarning(string str)
	{
		if (ProcessingOutput >= 1)
		{
			return;
		}
		
		ProcessingOutput++;
		// Removing before adding keeps an existing subscription from being doubled.
		FLog.WarningEvent -= WarningFromLog;
		FLog.WarningEvent += WarningFromLog;
		ProcessingOutput--;
	}

	public static void HandleError(string str)
	{
		if (ProcessingOutput >= 1)
		{
			return;
		}
		
		ProcessingOutput++;
		FLog.ErrorEvent -= ErrorFromLog;
		FLog.ErrorEvent += ErrorFromLog;
		ProcessingOutput--;
	}

	public static void OutputFromLog(string str, bool unityLog)
	{
		ProcessingFromLog++;
		if(unityLog)
		{
			Output(str);
		}
		ProcessingFromLog--;
	}

	public static void WarningFromLog(string str, bool unityLog)
	{
		ProcessingFromLog++;
		if(unityLog)
		{
			Warning(str);
		}
		ProcessingFromLog--;
	}

	public static void ErrorFromLog(string str, bool unityLog)
	{
		ProcessingFromLog++;
		if(unityLog)
		{
			Error(str);
		}
		ProcessingFromLog--;
	}

	public static void AllConsoleOutputChanged()
	{
		FLog.OutputEvent -= OutputFromLog;

		if (FConfig.AllConsoleOutput)
		{
			FLog.OutputEvent += OutputFromLog;
		}
	}
}
