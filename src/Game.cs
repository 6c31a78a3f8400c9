/*
 * Exposes the scene singleton's version string and build kind statically, along with a remote
 * version and news message fetched lazily. The first read of either goes through CheckWithServer,
 * which loads XML from updateAddress; later calls reuse the stored values once a load has
 * succeeded or three loads have failed. IsRetail is set only in Start, so it reads false before
 * then.
 */
using System;
using System.Xml;
using System.Net;
using UnityEngine;

public class Game : Singleton<Game>
{
	public enum Builds
	{
		Debug,
		Test,
		Marketing,
		TechDemo,
		Demo,
		Standalone,
		GOG,
		Steam,
		Desura
	}

	[TextArea(2, 4)]
	[SerializeField]
	private string version = "QA BUILD - NOT FOR DISTRIBUTION";

	[SerializeField]
	private Game.Builds build = Game.Builds.Test;

	/// <summary>
	/// Where CheckWithServer loads the latest version and the news message from.
	/// </summary>
	[SerializeField]
	private string updateAddress = "http://update.example/deadnaut/updates.xml";

	private static bool isRetail;

	private bool doneServerCheck;

	private int serverCheckFailCount;

	private string updateVersion;

	private string remoteMessage;

	public static bool IsRetail
	{
		get
		{
			return Game.isRetail;
		}
	}

	public static string Version
	{
		get
		{
			return Singleton<Game>.Instance.version;
		}
	}

	public static Game.Builds Build
	{
		get
		{
			return Singleton<Game>.Instance.build;
		}
	}

	public static string LatestVersion
	{
		get
		{
			if (Game.Build == Game.Builds.Demo)
			{
				return Game.Version;
			}
			Singleton<Game>.Instance.CheckWithServer();
			return Singleton<Game>.Instance.updateVersion;
		}
	}

	public static string ServerMessage
	{
		get
		{
			Singleton<Game>.Instance.CheckWithServer();
			return Singleton<Game>.Instance.remoteMessage;
		}
	}

	private void Start()
	{
		// Debug, Test and Marketing are non-retail; every other kind, TechDemo and Demo included,
		// counts as retail.
		Game.isRetail = Game.Build != Game.Builds.Debug && Game.Build != Game.Builds.Test && Game.Build != Game.Builds.Marketing;

	}

	public static bool IsNewsAvailable()
	{
		if (string.IsNullOrEmpty(Game.ServerMessage))
		{
			return false;
		}
		string text = PlayerPrefs.GetString("LastServerMessage", null);
		if (!string.IsNullOrEmpty(text) && text == Game.ServerMessage)
		{
			return false;
		}
		// Saving the message makes this return true only the first time a given non-empty message
		// is seen, across sessions.
		PlayerPrefs.SetString("LastServerMessage", Game.ServerMessage);
		PlayerPrefs.Save();
		return true;
	}

	public static bool IsUpdateAvailable()
	{
		if (Game.Build == Game.Builds.Demo)
		{
			return false;
		}
		Singleton<Game>.Instance.CheckWithServer();
		// With a failing server, one call makes two attempts: the one above and the one inside
		// LatestVersion, whose null result short-circuits the second read.
		return Game.LatestVersion != null && Game.LatestVersion != Game.Version;
	}

	private void CheckWithServer()
	{
		if (this.doneServerCheck)
		{
			return;
		}
		try
		{
			// DefaultWebProxy is static, so every later WebRequest in the process also goes out
			// without a proxy.
			WebRequest.DefaultWebProxy = null;
			XmlDocument xmlDocument = new XmlDocument();
			xmlDocument.XmlResolver = null;
			// The load is synchronous and blocks the caller until the document arrives or the
			// request fails.
			xmlDocument.Load(this.updateAddress);
			XmlNode xmlNode = xmlDocument.SelectSingleNode("/application/version");
			if (xmlNode != null)
			{
				this.updateVersion = xmlNode.InnerText;
			}
			XmlNode xmlNode2 = xmlDocument.SelectSingleNode("/application/message");
			if (xmlNode2 != null)
			{
				this.remoteMessage = xmlNode2.InnerText;
			}
			this.doneServerCheck = true;
		}
		catch (Exception exception)
		{
			Debug.Log("Online check for update failed.");
			Debug.Log(exception);
			this.serverCheckFailCount++;
			if (this.serverCheckFailCount >= 3)
			{
				this.doneServerCheck = true;
			}
		}
	}
}
