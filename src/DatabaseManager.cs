using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using UnityEngine;

/// <summary>
/// Hands out the connections to the game's three SQLite databases, which live as files under the
/// persistent data path. Core holds the game content and is rebuilt from the SQL shipped with the
/// game; User holds the player's crew roster and is worked on in memory, then written back to its
/// file; Session holds the campaign in progress.
/// </summary>
public static class DatabaseManager
{
	public enum Databases
	{
		Core,
		User,
		Session
	}

	// Guards the connection tables; the template loader asks for connections from its worker
	// thread while the main thread may be doing the same.
	static readonly object connectionLock = new object();

	// One connection object per database. Callers open and close it themselves, and the save code
	// fetches it again inside an open transaction, so it must always be the same object.
	static readonly Dictionary<Databases, SQLiteConnection> connections = new Dictionary<Databases, SQLiteConnection>();

	// An in-memory database lives only while a connection to it is open, so each one held in
	// memory keeps a connection of its own open between the callers' Open and Close.
	static readonly Dictionary<Databases, SQLiteConnection> inMemoryKeepers = new Dictionary<Databases, SQLiteConnection>();

	static string databaseDirectory;

	/// <summary>
	/// Called once at start-up, before any template is loaded: works out where the files live and
	/// makes sure all three databases exist with their schema. Core is built afresh from the
	/// shipped SQL every time; the roster and any session in progress are kept.
	/// </summary>
	public static void Initialise()
	{
		lock (connectionLock)
		{
			// Connections from an earlier start point at the old files, so they are dropped.
			foreach (Databases db in Enum.GetValues(typeof(Databases)))
			{
				ReleaseConnection(db);
			}

			databaseDirectory = Application.persistentDataPath;
			Directory.CreateDirectory(databaseDirectory);

			CreateDatabase(Databases.Core, true);
			CreateDatabase(Databases.User, false, true);
			CreateDatabase(Databases.Session, false);
		}
	}

	/// <summary>
	/// The connection for a database, created on first use and the same object on every later call.
	/// It is handed out closed the first time; callers open and close it.
	/// </summary>
	public static SQLiteConnection GetDatabaseConnection(Databases db = Databases.Core)
	{
		lock (connectionLock)
		{
			SQLiteConnection connection;
			if (!connections.TryGetValue(db, out connection))
			{
				connection = new SQLiteConnection(inMemoryKeepers.ContainsKey(db) ? GetInMemoryConnectionString(db) : GetFileConnectionString(db));
				connections.Add(db, connection);
			}
			return connection;
		}
	}

	/// <summary>
	/// Builds the database file from its schema (and, for Core, its content). An existing file is
	/// left alone unless replaceExisting is set, in which case it is thrown away first, so a
	/// replaced Session database is a fresh, empty one. A database held in memory is loaded from its
	/// file afterwards and written back by EncryptInMemoryDatabaseToFile.
	/// </summary>
	public static void CreateDatabase(Databases db, bool replaceExisting = true, bool inMemory = false)
	{
		lock (connectionLock)
		{
			string path = GetDatabasePath(db);

			if (replaceExisting || !File.Exists(path))
			{
				// The file is about to go, so nothing may still be reading it, nor the old copy in
				// memory.
				CloseConnection(db);
				if (File.Exists(path))
				{
					File.Delete(path);
				}

				using (SQLiteConnection fileConnection = new SQLiteConnection(GetFileConnectionString(db)))
				{
					fileConnection.Open();
					using (SQLiteTransaction trans = fileConnection.BeginTransaction())
					{
						using (SQLiteCommand cmd = fileConnection.CreateCommand())
						{
							cmd.Transaction = trans;
							cmd.CommandText = ReadSchema(db);
							cmd.ExecuteNonQuery();
						}
						trans.Commit();
					}
				}
				Debug.Log("DatabaseManager: created " + path);
			}

			// An in-memory copy already loaded is kept as it is, edits and all.
			if (inMemory && !inMemoryKeepers.ContainsKey(db))
			{
				SQLiteConnection keeper = new SQLiteConnection(GetInMemoryConnectionString(db));
				keeper.Open();
				using (SQLiteConnection fileConnection = new SQLiteConnection(GetFileConnectionString(db)))
				{
					fileConnection.Open();
					fileConnection.BackupDatabase(keeper, "main", "main", -1, null, 0);
				}
				inMemoryKeepers.Add(db, keeper);
			}
		}
	}

	/// <summary>
	/// Writes a database held in memory back to its file. Nothing is encrypted: no key exists, and
	/// the roster is the player's own. A database that is not held in memory is already on file.
	/// </summary>
	public static void EncryptInMemoryDatabaseToFile(Databases db)
	{
		lock (connectionLock)
		{
			SQLiteConnection keeper;
			if (!inMemoryKeepers.TryGetValue(db, out keeper))
			{
				return;
			}
			using (SQLiteConnection fileConnection = new SQLiteConnection(GetFileConnectionString(db)))
			{
				fileConnection.Open();
				keeper.BackupDatabase(fileConnection, "main", "main", -1, null, 0);
			}
		}
	}

	/// <summary>
	/// Closes the connection handed out for a database, which stays the same object for later use,
	/// and lets go of its in-memory copy.
	/// </summary>
	static void CloseConnection(Databases db)
	{
		SQLiteConnection connection;
		if (connections.TryGetValue(db, out connection))
		{
			connection.Close();
		}
		if (inMemoryKeepers.TryGetValue(db, out connection))
		{
			connection.Dispose();
			inMemoryKeepers.Remove(db);
		}
	}

	/// <summary>
	/// Closes and forgets the connection handed out for a database along with its in-memory copy;
	/// the next GetDatabaseConnection makes a new one.
	/// </summary>
	static void ReleaseConnection(Databases db)
	{
		CloseConnection(db);
		SQLiteConnection connection;
		if (connections.TryGetValue(db, out connection))
		{
			connection.Dispose();
			connections.Remove(db);
		}
	}

	static string GetDatabasePath(Databases db)
	{
		if (databaseDirectory == null)
		{
			throw new InvalidOperationException("DatabaseManager.Initialise must be called before the databases are used");
		}
		return Path.Combine(databaseDirectory, db + ".db");
	}

	static string GetFileConnectionString(Databases db)
	{
		return new SQLiteConnectionStringBuilder { DataSource = GetDatabasePath(db) }.ConnectionString;
	}

	// A named shared-cache memory database, so the keeper and the handed-out connection see the
	// same data.
	static string GetInMemoryConnectionString(Databases db)
	{
		return "FullUri=file:" + db + "?mode=memory&cache=shared";
	}

	/// <summary>
	/// The SQL that builds a database, shipped inside the game as Data/Core.sql, Data/User.sql and
	/// Data/Session.sql.
	/// </summary>
	static string ReadSchema(Databases db)
	{
		string resourceName = db + ".sql";
		using (Stream stream = typeof(DatabaseManager).Assembly.GetManifestResourceStream(resourceName))
		{
			if (stream == null)
			{
				throw new Exception("Could not find the SQL for the " + db + " database (" + resourceName + ")");
			}
			using (StreamReader reader = new StreamReader(stream))
			{
				return reader.ReadToEnd();
			}
		}
	}
}
