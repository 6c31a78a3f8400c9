using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using UnityEngine;
using Xunit;

/// <summary>
/// The update check runs alone: it sets the process-wide data folder and resets the engine stand-in.
/// </summary>
[CollectionDefinition("UpdateCheck", DisableParallelization = true)]
public class UpdateCheckCollection
{
}

/// <summary>
/// Game's update and news check against the stand-in update document (stubs/UpdateServer/updates.xml),
/// served on a free loopback port by the test itself. PlayerPrefs live in a fresh temporary folder.
/// </summary>
[Collection("UpdateCheck")]
public class UpdateCheckTests : IDisposable
{
	private readonly string previousDataPath;

	private readonly string dataPath;

	public UpdateCheckTests()
	{
		this.previousDataPath = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
		this.dataPath = Path.Combine(Path.GetTempPath(), "update-check-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(this.dataPath);
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", this.dataPath);
		EngineLoop.Reset();
	}

	public void Dispose()
	{
		EngineLoop.Reset();
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", this.previousDataPath);
		Directory.Delete(this.dataPath, true);
	}

	[Fact]
	public void NewerVersionIsReportedAndTheMessageIsNewsOnce()
	{
		using (UpdateServer server = new UpdateServer(FreeLoopbackPort()))
		{
			Game game = Singleton<Game>.Instance;
			SetField(game, "version", "1.0");
			SetField(game, "updateAddress", server.Address);

			Assert.True(Game.IsUpdateAvailable());
			Assert.Equal(DocumentText("version"), Game.LatestVersion);

			Assert.True(Game.IsNewsAvailable());
			Assert.Equal(DocumentText("message"), Game.ServerMessage);
			Assert.Equal(DocumentText("message"), PlayerPrefs.GetString("LastServerMessage", null));
			// The second call finds the message already seen.
			Assert.False(Game.IsNewsAvailable());
			Assert.True(Game.IsUpdateAvailable());

			// One successful load serves every later call.
			Assert.Equal(1, server.Requests);
		}
	}

	[Fact]
	public void UnreachableAddressGivesUpAfterThreeFailures()
	{
		int port = FreeLoopbackPort();
		Game game = Singleton<Game>.Instance;
		SetField(game, "version", "1.0");
		SetField(game, "updateAddress", "http://127.0.0.1:" + port + "/updates.xml");

		for (int i = 0; i < 4; i++)
		{
			Assert.False(Game.IsUpdateAvailable());
			Assert.False(Game.IsNewsAvailable());
		}
		Assert.Null(Game.LatestVersion);
		Assert.Null(Game.ServerMessage);
		Assert.Equal(3, (int)GetField(game, "serverCheckFailCount"));

		// Having given up, it does not ask again even once the server answers.
		using (UpdateServer server = new UpdateServer(port))
		{
			Assert.False(Game.IsUpdateAvailable());
			Assert.False(Game.IsNewsAvailable());
			Assert.Equal(0, server.Requests);
		}
		Assert.Null(PlayerPrefs.GetString("LastServerMessage", null));
	}

	[Fact]
	public void DemoBuildReportsNoUpdate()
	{
		using (UpdateServer server = new UpdateServer(FreeLoopbackPort()))
		{
			Game game = Singleton<Game>.Instance;
			SetField(game, "version", "1.0");
			SetField(game, "build", Game.Builds.Demo);
			SetField(game, "updateAddress", server.Address);

			Assert.False(Game.IsUpdateAvailable());
			Assert.Equal("1.0", Game.LatestVersion);
			Assert.Equal(0, server.Requests);
		}
	}

	// Sets a serialized field of Game, as the engine does from the scene.
	private static void SetField(Game game, string name, object value)
	{
		typeof(Game).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(game, value);
	}

	private static object GetField(Game game, string name)
	{
		return typeof(Game).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(game);
	}

	// A loopback port nobody listens on (until a test starts a server on it).
	private static int FreeLoopbackPort()
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		return port;
	}

	// stubs/UpdateServer/updates.xml, found by going up from the test's output folder.
	internal static string DocumentPath
	{
		get
		{
			for (DirectoryInfo folder = new DirectoryInfo(AppContext.BaseDirectory); folder != null; folder = folder.Parent)
			{
				string path = Path.Combine(folder.FullName, "stubs", "UpdateServer", "updates.xml");
				if (File.Exists(path))
				{
					return path;
				}
			}
			throw new FileNotFoundException("stubs/UpdateServer/updates.xml not found above " + AppContext.BaseDirectory);
		}
	}

	// The text of /application/<name> in the stand-in document.
	private static string DocumentText(string name)
	{
		XmlDocument document = new XmlDocument();
		document.Load(DocumentPath);
		return document.SelectSingleNode("/application/" + name).InnerText;
	}

	/// <summary>
	/// Serves the stand-in update document on 127.0.0.1 and counts the requests.
	/// </summary>
	private sealed class UpdateServer : IDisposable
	{
		private readonly HttpListener listener = new HttpListener();

		private readonly byte[] document = File.ReadAllBytes(DocumentPath);

		private int requests;

		public UpdateServer(int port)
		{
			this.Address = "http://127.0.0.1:" + port + "/updates.xml";
			this.listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			this.listener.Start();
			Task.Run(this.Serve);
		}

		public string Address { get; }

		public int Requests
		{
			get
			{
				return Volatile.Read(ref this.requests);
			}
		}

		private async Task Serve()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = await this.listener.GetContextAsync();
				}
				catch (Exception)
				{
					// Closed by Dispose.
					return;
				}
				// Counted before answering, so the count is in by the time the game has the document.
				Interlocked.Increment(ref this.requests);
				context.Response.ContentType = "text/xml";
				context.Response.ContentLength64 = this.document.Length;
				context.Response.OutputStream.Write(this.document, 0, this.document.Length);
				context.Response.Close();
			}
		}

		public void Dispose()
		{
			this.listener.Close();
		}
	}
}
