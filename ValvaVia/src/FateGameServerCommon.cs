/*
 * Turns launch settings for a separate game server executable into either a command line or an XML
 * game definition, and reads such a definition back. FateGameServerParameters holds the settings
 * and the client roster, and caches each built string on first use. GameServerClient describes one
 * connecting player and round-trips through XML attributes and a versioned binary record.
 * PrepareGameServerProcess takes a parameters object and uses its cached arguments and resolved
 * executable path to configure a Process. Every property, Clients included, must be set before the
 * first build call, because later changes are never picked up.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml;


public class FateGameServerCommon
{
	/// <summary>
	/// Only configures the Process; the caller must start it. Returns false with a null process if
	/// setup throws.
	/// </summary>
	public static bool PrepareGameServerProcess(FateGameServerParameters parameters, out Process gameServerProcess)
	{
		// This call sits outside the try, so an exception while building the arguments reaches the
		// caller instead of producing the false return.
		string arguments = parameters.GetOrBuildArguments();

		try
		{
			Process process = new Process();
			// ServerExe goes through Path.GetFullPath, which throws on a null or invalid path; the
			// catch below turns that into a false return.
			process.StartInfo.FileName = parameters.ServerExe;
			process.StartInfo.Arguments = arguments;

			gameServerProcess = process;
			FCoreUtil.Log("Spawned game server for game guid " + parameters.GameGuid + ": " + arguments);

		}
		catch (Exception ex)
		{
			FCoreUtil.Error("Failed to prepare game server process'" + parameters.ServerExe + " " + arguments + "':" + ex.ToString());
			gameServerProcess = null;
			return false;
		}

		return true;
	}


}

/// <summary>
/// BinWrite and BinRead share one field order; SecretlyARobot goes to XML only.
/// </summary>
public class GameServerClient : IBinReadWrite
{
	/// <summary>
	/// Only BinRead sets this. BinWrite writes cCurrentVersion rather than this value.
	/// </summary>
	public uint Version { get; protected set; }

	public Guid Guid { get; set; }
	public string Name { get; set; }
	public string GuildTag { get; set; }
	public string GuildName { get; set; }
	public int AvatarDBID { get; set; }
	public int CrystalDBID { get; set; }
	public int RankedScore { get; set; }
	public bool SecretlyARobot { get; set; }

	/// <summary>
	/// Written as the first field of every binary record.
	/// </summary>
	const uint cCurrentVersion = 0;

	public const string cNameAttrib = "Name";
	public const string cGuildTagAttrib = "GuildTag";
	public const string cGuildNameAttrib = "GuildName";

	const string cGuidAttrib = "Guid";
	const string cAvatarAttrib = "AvatarDBID";
	const string cCrystalAttrib = "Crystal";
	const string cRankedScoreAttrib = "RankedScore";
	const string cSecretRobotAttrib = "SecretlyARobot";

	public void WriteXml(XmlNode parent, string elementName)
	{
		// The parent may be the document itself, as in ToXmlString, whose OwnerDocument is null,
		// or an element inside a document.
		XmlDocument ownerDocument = parent as XmlDocument ?? parent.OwnerDocument;
		XmlElement clientSpawnElement = ownerDocument.CreateElement(elementName);
		parent.AppendChild(clientSpawnElement);

		// Guid.ToString gives the hyphenated form, which the Guid constructor in LoadXml accepts
		// again.
		clientSpawnElement.AddAttribute(cGuidAttrib, this.Guid.ToString());
		clientSpawnElement.AddAttribute(cNameAttrib, this.Name);
		clientSpawnElement.AddAttribute(cGuildTagAttrib, this.GuildTag);
		clientSpawnElement.AddAttribute(cGuildNameAttrib, this.GuildName);
		clientSpawnElement.AddAttribute(cAvatarAttrib, this.AvatarDBID);
		clientSpawnElement.AddAttribute(cCrystalAttrib, this.CrystalDBID);
		clientSpawnElement.AddAttribute(cRankedScoreAttrib, this.RankedScore);
		clientSpawnElement.AddAttribute(cSecretRobotAttrib, this.SecretlyARobot);
	}

	public void LoadXml(XmlElement clientElement)
	{
		if (clientElement == null)
		{
			return;
		}

		// new Guid throws on malformed text, and a missing attribute keeps the current Guid.
		string guidStr = clientElement.GetAttrib(cGuidAttrib, null);
		if (guidStr != null)
		{
			this.Guid = new Guid(guidStr);
		}
		this.Name = clientElement.GetAttrib(cNameAttrib, this.Name);
		this.GuildTag = clientElement.GetAttrib(cGuildTagAttrib, this.GuildTag);
		this.GuildName = clientElement.GetAttrib(cGuildNameAttrib, this.GuildName);
		// Numeric and flag attributes reset to 0 or false when absent, while the string ones keep
		// their current value.
		this.AvatarDBID = clientElement.GetAttrib(cAvatarAttrib, 0);
		this.CrystalDBID = clientElement.GetAttrib(cCrystalAttrib, 0);
		this.RankedScore = clientElement.GetAttrib(cRankedScoreAttrib, 0);
		this.SecretlyARobot = clientElement.GetAttrib(cSecretRobotAttrib, false);
	}

	public string ToXmlString()
	{
		XmlDocument doc = new XmlDocument();
		// The client becomes the document's root element named "Client".
		WriteXml(doc, "Client");
		return doc.OuterXml;
	}

	public static GameServerClient CreateFromXml(string xml)
	{
		// If the loader yields null, LoadXml returns early and the new client keeps its default
		// values.
		XmlElement element = FCoreUtil.LoadXmlString(xml);
		GameServerClient client = new GameServerClient();
		client.LoadXml(element);
		return client;
	}

	/// <summary>
	/// Reads fields in exactly the order BinWrite writes them. SecretlyARobot is not part of the
	/// binary record, so it keeps its previous value. The version is read but not checked.
	/// </summary>
	public bool BinRead(FBinReader reader)
	{
		this.Version = reader.ReadUInt();
		this.Guid = reader.ReadGuid();
		this.Name = reader.ReadNullableString();
		this.GuildTag = reader.ReadNullableString();
		this.GuildName = reader.ReadNullableString();
		this.AvatarDBID = reader.ReadInt();
		this.CrystalDBID = reader.ReadInt();
		this.RankedScore = reader.ReadInt();

		return true;
	}

	public void BinWrite(FBinWriter writer)
	{
		writer.Write(cCurrentVersion);
		writer.Write(this.Guid);
		writer.WriteNullableString(this.Name);
		writer.WriteNullableString(this.GuildTag);
		writer.WriteNullableString(this.GuildName);
		writer.Write(this.AvatarDBID);
		writer.Write(this.CrystalDBID);
		writer.Write(this.RankedScore);
	}
}

public class FateGameServerParameters
{
	const string cRootElement = "FateGame";
	const string cMapElement = "Map";
	const string cConnectionElement = "Connection";
	const string cClientsElement = "Clients";
	const string cClientElement = "Client";

	const string cGuidAttrib = "Guid";
	const string cNameAttrib = "Name";
	const string cBindIPAttrib = "BindIP";
	const string cPortAttrib = "Port";
	const string cDifficultyAttrib = "Difficulty";
	const string cRandomPlayerOrderAttrib = "RandomPlayerOrder";

	/// <summary>
	/// These caches are filled by GetOrBuildArguments and GetOrBuildGameDefinitionFile. Null means
	/// the string has not been built yet.
	/// </summary>
	protected string mArguments = null;
	protected string mConfig = null;
	protected string mGameDefinitionArguments;
	protected string mGameDefinitionFile = null;

	public string GameDefinitionFile{ get; set; }
	public string PathToGameServer { get; set; }
	public bool UseBuildNumber { get; set; }
	public int ClientBuildNumber { get; set; }
	public string MapName { get; set; }
	public string Difficulty { get; set; }
	public bool RandomPlayerOrder { get; set; }
	public int Port { get; set; }
	public string BindIP { get; set; }
	public Guid GameGuid { get; set; }
	public bool GameServerWaitOnExit { get; set; }
	public Dictionary<Guid, GameServerClient> Clients { get; set; }
	public string GameServerDataPath { get; set; }
	public string GameServerOutputPath { get; set; }
	public bool AllowCheats { get; set; }
	public int TurnTimerOverride { get; set; }
	public int MetaPort { get; set; }
	public bool PremadeGame { get; set; }
	public string StatusFilename { get; set; }

	/// <summary>
	/// A negative value leaves the option off the command line; 0 or more is passed as given.
	/// FirstConnectionTimeoutSeconds below works the same way.
	/// </summary>
	public int GameServerDelaySimExecuteMS = -1;

	public int FirstConnectionTimeoutSeconds = -1;

	/// <summary>
	/// Resolved against the working directory, so a relative PathToGameServer depends on where the
	/// client was started.
	/// </summary>
	public string ServerPath
	{
		get
		{
			// For example, PathToGameServer "Servers" with UseBuildNumber set and
			// ClientBuildNumber 512 becomes "Servers/512", which is then expanded to an absolute
			// path.
			string serverPath = this.PathToGameServer;
			if (this.UseBuildNumber)
			{
				serverPath = serverPath + "/" + this.ClientBuildNumber;
			}
			serverPath = Path.GetFullPath(serverPath);
			return serverPath;
		}
	}

	public string ServerExe
	{
		get
		{
			return this.ServerPath + "/FateGameServer.exe";
		}
	}

	// Quotes a single command line value so it stays one argument
	static string QuoteArgument(string value)
	{
		// A null or empty value yields no argument token at all, so the option name runs straight
		// into the next option on the command line.
		if (string.IsNullOrEmpty(value))
		{
			return value ?? string.Empty;
		}

		// Values without whitespace or double quotes pass through unchanged.
		if (value.IndexOfAny(new char[] { ' ', '\t', '\n', '\r', '"' }) < 0)
		{
			return value;
		}

		StringBuilder builder = new StringBuilder();
		builder.Append('"');
		int backslashes = 0;
		// Backslashes are counted rather than appended, because their meaning depends on what
		// follows. Before a double quote they are doubled and one more escapes the quote;
		// elsewhere they stay as they are. For example, a\"b becomes "a\\\"b".
		foreach (char ch in value)
		{
			if (ch == '\\')
			{
				backslashes++;
				continue;
			}

			if (ch == '"')
			{
				builder.Append('\\', backslashes * 2 + 1);
			}
			else
			{
				builder.Append('\\', backslashes);
			}
			backslashes = 0;
			builder.Append(ch);
		}
		// Trailing backslashes are doubled so they do not escape the closing quote.
		builder.Append('\\', backslashes * 2);
		builder.Append('"');
		return builder.ToString();
	}

	/// <summary>
	/// Built once and cached; properties changed after the first call are not reflected.
	/// </summary>
	public string GetOrBuildArguments()
	{
		if (mArguments == null)
		{
			// The Guid goes in its default hyphenated form, with no quoting needed.
			string arguments = "--GameGuid " + this.GameGuid;
			// A definition file replaces the map, difficulty, connection and client arguments.
			if (string.IsNullOrEmpty(this.GameDefinitionFile) == false)
			{
				arguments = arguments + " --GameDefinitionFile " + QuoteArgument(this.GameDefinitionFile);
			}
			else
			{
				// built in arguments
				arguments = arguments + " --MapName " + QuoteArgument(this.MapName);
				arguments = arguments + " --Difficulty " + QuoteArgument(this.Difficulty);
				arguments = arguments + " --BindIP " + QuoteArgument(this.BindIP);
				// Port is an int, so it needs no quoting.
				arguments = arguments + " --Port " + this.Port;

				// Clients must be non-null on this path. Each key becomes its own --ClientGuid
				// option, in dictionary enumeration order.
				foreach(var pair in this.Clients)
				{
					arguments = arguments + " --ClientGuid " + pair.Key;
				}
			}

			if(GameServerWaitOnExit)
			{
				arguments = arguments + " --WaitOnExit";
			}

			if(!string.IsNullOrEmpty(GameServerDataPath))
			{
				arguments = arguments + " --DataPath " + QuoteArgument(GameServerDataPath);
			}

			if (!string.IsNullOrEmpty(GameServerOutputPath))
			{
				string outputPath = GameServerOutputPath;

				// The output path gets the same build-number suffix as ServerPath, but it is not
				// made absolute.
				if (this.UseBuildNumber)
				{
					outputPath = outputPath + "/" + this.ClientBuildNumber;
				}

				arguments = arguments + " --OutputPath " + QuoteArgument(outputPath);
			}

			if (this.AllowCheats)
			{
				arguments += " --AllowCheats";
			}

			// A negative TurnTimerOverride leaves the server default in place.
			if (this.TurnTimerOverride >= 0)
			{
				arguments = arguments + " --TurnTimerOverride " + this.TurnTimerOverride;
			}

			// A status file and the meta address are alternatives; exactly one is passed.
			if(!string.IsNullOrEmpty(this.StatusFilename))
			{
				arguments = arguments + " --StatusFilename " + QuoteArgument(this.StatusFilename);
			}
			else
			{
				// With MetaPort never set, this passes port 0.
				arguments = arguments + " --MetaAddress http://localhost:" + this.MetaPort;
			}

			if(this.GameServerDelaySimExecuteMS >= 0)
			{
				arguments = arguments + " --DelaySimExecuteMS " + this.GameServerDelaySimExecuteMS;
			}

			if(this.PremadeGame)
			{
				arguments += " --PremadeGame";
			}

			if(this.RandomPlayerOrder)
			{
				arguments += " --RandomPlayerOrder";
			}

			if (this.FirstConnectionTimeoutSeconds >= 0)
			{
				arguments = arguments + " --FirstConnectionTimeoutSeconds " + this.FirstConnectionTimeoutSeconds;
			}

			this.mArguments = arguments;
		}
		return mArguments;
	}

	/// <summary>
	/// Cached after the first call like the arguments, and enumerates Clients, so it must be set by
	/// then.
	/// </summary>
	public string GetOrBuildGameDefinitionFile()
	{
		if(mGameDefinitionFile == null)
		{
			// The game Guid becomes an attribute of the root element, and LoadXml reads it back
			// from there.
			XmlElement root = FCoreUtil.CreateXmlDoc(cRootElement, cGuidAttrib, GameGuid);
			XmlElement mapElement = root.AddChild(FateGameServerParameters.cMapElement);
			mapElement.AddAttribute(cNameAttrib, MapName);
			mapElement.AddAttribute(cDifficultyAttrib, Difficulty);
			// In the definition file RandomPlayerOrder is an attribute; on the command line it is
			// a bare flag.
			mapElement.AddAttribute(cRandomPlayerOrderAttrib, RandomPlayerOrder);

			XmlElement connectionElement = root.AddChild(FateGameServerParameters.cConnectionElement);
			connectionElement.AddAttribute(cPortAttrib, this.Port);
			// BindIP is left out when empty, while Port is always written.
			if (!string.IsNullOrEmpty(this.BindIP))
			{
				connectionElement.AddAttribute(cBindIPAttrib, this.BindIP);
			}

			XmlElement clientsElement = root.AddChild(FateGameServerParameters.cClientsElement);
			foreach(var pair in Clients)
			{
				// Each client writes its own element through GameServerClient.WriteXml, so the
				// client attributes match what its LoadXml reads.
				pair.Value.WriteXml(clientsElement, FateGameServerParameters.cClientElement);
			}

			mGameDefinitionFile = root.ConvertDocToString(true);
		}

		return mGameDefinitionFile;
	}

	/// <summary>
	/// Loading does not clear the cached argument or definition strings. Anything built before this
	/// call stays stale.
	/// </summary>
	public void LoadXml(string path)
	{
		// File.ReadAllText throws if the file is missing, and nothing here catches that.
		XmlElement element = FCoreUtil.LoadXmlString(File.ReadAllText(path));
		if (element == null)
		{
			return;
		}

		string guidStr = element.GetAttrib(cGuidAttrib, null);
		if (guidStr != null)
		{
			// A malformed Guid string throws here and ends the load partway through.
			this.GameGuid = new Guid(guidStr);
		}

		XmlElement mapElement = element.GetChild(cMapElement);
		if (mapElement != null)
		{
			this.MapName = mapElement.GetAttrib(cNameAttrib, this.MapName);
			this.Difficulty = mapElement.GetAttrib(cDifficultyAttrib, this.Difficulty);
			this.RandomPlayerOrder = mapElement.GetAttrib(cRandomPlayerOrderAttrib, this.RandomPlayerOrder);
		}

		XmlElement connectionElement = element.GetChild(cConnectionElement);
		if (connectionElement != null)
		{
			this.BindIP = connectionElement.GetAttrib(cBindIPAttrib, this.BindIP);
			// Attributes that are absent keep the current property values, so the file only
			// overrides what it names.
			this.Port = connectionElement.GetAttrib(cPortAttrib, this.Port);
		}

		XmlElement clientsElement = element.GetChild(cClientsElement);
		if (clientsElement != null)
		{
			// The roster is replaced only when a Clients element exists; otherwise the previous
			// dictionary is kept.
			this.Clients = new Dictionary<Guid, GameServerClient>();
			foreach (XmlNode node in clientsElement.ChildNodes)
			{
				XmlElement clientElement = node as XmlElement;
				if (clientElement != null)
				{
					// Child elements with other names are skipped. A Client element without a Guid
					// attribute is keyed by Guid.Empty, so a second one like it collides on Add.
					if (clientElement.Name == cClientElement)
					{
						GameServerClient client = new GameServerClient();
						client.LoadXml(clientElement);
						// Add throws if two Client elements share a Guid.
						this.Clients.Add(client.Guid, client);
					}
				}
			}
		}
	}
}
