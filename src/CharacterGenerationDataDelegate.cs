/*
 * Supplies the character generation screen with text values and a small image file browser, all
 * read by name through the base data delegate. InitialiseDataDelegates registers the getters and
 * stores the instance that the static browser members use. GetFiles lists drives, or
 * subdirectories followed by .jpg and .png files, as FileObjectWrapper entries. Each entry carries
 * a closure that changes the current path or file when its Select method is called. A stack of
 * visited directories, mirrored by a set so that no path is pushed twice, drives
 * FileBrowserGoBack. The last listed path is stored in PlayerPrefs, and listing errors are kept
 * until the next selection.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using UnityEngine;

public partial class CharacterGenerationDataDelegate : DataDelegate
{
	#region Fields

	/// <summary>
	/// Set by InitialiseDataDelegates, and read by the static browser members and by
	/// FileObjectWrapper.Select, so initialisation must come before any of them.
	/// </summary>
	private static CharacterGenerationDataDelegate instance;

	/// <summary>
	/// Holds the same paths as previousFilePaths, so a directory already in the history is not
	/// pushed again; a path is removed from here when it is popped.
	/// </summary>
	private HashSet<string> previousFilePathSet = new HashSet<string>(StringComparer.Ordinal);
	/// <summary>
	/// Directory being listed, or FileBrowserRoot for the drive list; when empty, the next listing
	/// or go back resolves it from the saved path.
	/// </summary>
	private string currentFilePath;
	/// <summary>
	/// Selection shown by GetFileName; after any navigation it equals currentFilePath, and only
	/// choosing a file entry makes it differ.
	/// </summary>
	private string currentFile;
	/// <summary>
	/// While set, GetFileName shows this instead of the selection; FileObjectWrapper.Select clears
	/// it.
	/// </summary>
	private string lastError;
	private Stack<string> previousFilePaths = new Stack<string> (32);
	/// <summary>
	/// Last listing returned by GetFiles, returned again when a later listing throws.
	/// </summary>
	private FileObjectWrapper[] previousFileObjects;


	#endregion // Fields

	#region Methods

	/// <summary>
	/// Registers every value of the character generation screen under its data name. None is
	/// static, so each is read again on every update of the delegate.
	/// </summary>
	public override void InitialiseDataDelegates()
	{
		// The static file browser methods work on the delegate initialised last.
		instance = this;

		CreateDataDelegate<string>("charGenPoints", GetCharacterPoints);
		CreateDataDelegate<string>("charGenSkillHelp", GetSkillHelpString);
		CreateDataDelegate<string>("charGenMessage", GetGenerationMessage);
		CreateDataDelegate<string>("charGenVigor", GetStatVigor);
		CreateDataDelegate<string>("charGenAcuity", GetStatAcuity);
		CreateDataDelegate<string>("charGenWits", GetStatWits);
		CreateDataDelegate<string>("charGenGrit", GetStatGrit);
		CreateDataDelegate<string>("charGenAge", GetStateAge);
		CreateDataDelegate<string>("charGenStats", GetStatLabel);
		CreateDataDelegate<string>("charGenValidState", GetIsValidCharacterState);
		CreateDataDelegate<string>("charGenSkills", GetSkillsAndAbilities);
		CreateDataDelegate<string>("charGenFlawsAndRelationships", GetFlawsAndRelationships);
		CreateDataDelegate<string>("charGenGender", GetGender);
		CreateDataDelegate<string>("charGenName", GetName);
		CreateDataDelegate<string>("charGenRequirements", GetRequirements);
		CreateDataDelegate<object[]>("charGenOptions", CharacterGenerationGameState.GetCurrentPhaseOptions);
		// Not static, so the current directory is read from disk on every update while the
		// delegate is not suspended.
		CreateDataDelegate<object[]>("charGenFiles", GetFiles);
		CreateDataDelegate<string>("charGenFileName", GetFileName);
	}

	/// <summary>
	/// Moves to the last checked directory (stored in the stack). If the stack is empty, move to the parent directory of 
	/// the current one. If the current path is empty, the last browsed path is used, or the directory the game is being 
	/// run from if that is invalid. If the directory has no parent, move to the root path, displaying the drives.
	/// </summary>
	public static void FileBrowserGoBack()
	{
		// At the drive list nothing happens, even when the history stack still holds entries.
		if (instance.currentFilePath == FileBrowserRoot)
		{
			return;
		}

		if (instance.previousFilePaths.Count > 0)
		{
			instance.currentFilePath = instance.previousFilePaths.Pop();
			// Removing it from the set lets the same path be pushed again by a later navigation.
			instance.previousFilePathSet.Remove(instance.currentFilePath);

			// With currentFile on a directory, FileBrowserHasValidFile returns false until a file
			// is chosen again.
			instance.currentFile = instance.currentFilePath;
		}
		else
		{
			if (String.IsNullOrEmpty(instance.currentFilePath))
			{
				var defaultSearchDirectory = PlayerPrefs.GetString(CharacterGenerationDataDelegate.PrefsFileType_LastPath, null);

				if (String.IsNullOrEmpty(defaultSearchDirectory) ||
					Directory.Exists(defaultSearchDirectory) == false)
				{
					defaultSearchDirectory = Directory.GetCurrentDirectory();
				}

				instance.currentFilePath = defaultSearchDirectory;
			}

			// A folder such as C:\Games goes to C:\, while C:\ itself has no parent and leads to
			// the drive list.
			var parent = new DirectoryInfo(instance.currentFilePath).Parent;
			if (parent == null)
			{
				instance.currentFilePath = FileBrowserRoot;
			}
			else
			{
				instance.currentFilePath = parent.FullName;
			}

			instance.currentFile = instance.currentFilePath;
		}
	}

	/// <summary>
	/// As the name states, the currently selected file, that is, the fullpath and filename of the currently selected 
	/// filename.
	/// </summary>
	public static string FileBrowserCurrentFile
	{
		get
		{
			return instance.currentFile;
		}
	}

	/// <summary>
	/// Pseudo-constant to indicate that it is the virtual root of the path system, from which all the drives branch.
	/// </summary>
	private const string FileBrowserRoot = ":root:";

	private const string PrefsFileType_LastPath = "LastFileBrowserPath";

	/// <summary>
	/// Returns true only when currentFile names an existing file; the root marker, an empty value
	/// and directories all give false, since File.Exists is false for a directory.
	/// </summary>
	public static bool FileBrowserHasValidFile()
	{
		var path = instance.currentFile;

		if (path == FileBrowserRoot)
		{
			return false;
		}

		if (String.IsNullOrEmpty(path))
		{
			return false;
		}

		if (File.Exists(path) == false)
		{
			return false;
		}

		return true;
	}
	
	static string GetCharacterPoints()
	{
		return String.Format("Points: {0}", CharacterGenerationGameState.GetPointsRemaining());
	}

	static string GetSkillHelpString()
	{
		return CharacterGenerationGameState.CurrentOptionText;
	}

	static string GetGenerationMessage()
	{
		return CharacterGenerationGameState.GenerationMessage;
	}

	static string GetStatVigor()
	{
		return CharacterGenerationGameState.GetStat(CharacterGenerationGameState.Stats.Vigor).ToString();
	}

	static string GetStatAcuity()
	{
		return CharacterGenerationGameState.GetStat(CharacterGenerationGameState.Stats.Acuity).ToString();
	}

	static string GetStatWits()
	{
		return CharacterGenerationGameState.GetStat(CharacterGenerationGameState.Stats.Wits).ToString();
	}
	
	static string GetStatGrit()
	{
		return CharacterGenerationGameState.GetStat(CharacterGenerationGameState.Stats.Grit).ToString();
	}

	static string GetStateAge()
	{
		return CharacterGenerationGameState.GetAge().ToString();
	}

	static string GetStatLabel()
	{
		var vigor = CharacterGenerationGameState.GetStat(CharacterGenerationGameState.Stats.Vigor);
		var acuity = CharacterGenerationGameState.GetStat(CharacterGenerationGameState.Stats.Acuity);
		var wits = CharacterGenerationGameState.GetStat(CharacterGenerationGameState.Stats.Wits);
		var grit = CharacterGenerationGameState.GetStat(CharacterGenerationGameState.Stats.Grit);

		// The line break splits the four stats over two lines, two per line.
		return String.Format("Vigor: {0}, Acuity: {1},\nWits: {2}, Grit: {3}",
			vigor, acuity,
			wits, grit);
	}

	static string GetIsValidCharacterState()
	{
		// The label text depends only on IsValidCharacter.
		if (CharacterGenerationGameState.IsValidCharacter())
		{
			return "SAVED\n(COMPLETE)";
		}
		else
		{
			return "UNSAVED\n(INCOMPLETE)";
		}
	}

	static string GetSkillsAndAbilities()
	{
		return CharacterGenerationGameState.GetSkills();
	}

	static string GetFlawsAndRelationships()
	{
		return CharacterGenerationGameState.GetFlawsAndRelationships();
	}

	static string GetGender()
	{
		return CharacterGenerationGameState.GetGender();
	}

	static string GetName()
	{
		return CharacterGenerationGameState.GetName();
	}

	static string GetRequirements()
	{
		return CharacterGenerationGameState.GetRequirements();
	}

	// File functions follows

	object[] GetFiles()
	{
		// Same fallback as FileBrowserGoBack: the saved path if that directory still exists, else
		// the working directory.
		if (String.IsNullOrEmpty(currentFilePath))
		{
			var defaultSearchDirectory = PlayerPrefs.GetString(CharacterGenerationDataDelegate.PrefsFileType_LastPath, null);

			if (String.IsNullOrEmpty(defaultSearchDirectory) ||
				Directory.Exists(defaultSearchDirectory) == false)
			{
				defaultSearchDirectory = Directory.GetCurrentDirectory();
			}

			currentFilePath = defaultSearchDirectory;
			// Also setting currentFile makes GetFileName show the directory instead of "No file
			// selected.".
			currentFile = currentFilePath;
		}

		if (currentFilePath == FileBrowserRoot)
		{
			var drives = Directory.GetLogicalDrives().Select((x) =>
				{
					return new FileObjectWrapper()
					{
						AbsoluteFileAndPath = x,
						IsDrive = true,
						SetPathDelegate = () =>
						{
							// The path being left (here the root marker) becomes the place that go
							// back returns to.
							if (previousFilePathSet.Contains(currentFilePath) == false)
							{
								previousFilePaths.Push(currentFilePath);
								previousFilePathSet.Add(currentFilePath);
							}
							currentFilePath = x;
							currentFile = x;
						}
					};
				});

			previousFileObjects = drives.ToArray();

			// The root marker is saved too; since it is not a real directory, the next resolution
			// of an empty path falls back to the working directory.
			PlayerPrefs.SetString(CharacterGenerationDataDelegate.PrefsFileType_LastPath, currentFilePath);
			PlayerPrefs.Save();

			return previousFileObjects;
		}

		try
		{
			// GetDirectories and GetFiles throw on missing or inaccessible paths, which the catch
			// below turns into lastError.
			var directories = Directory.GetDirectories(currentFilePath).Select((x) =>
				{
					return new FileObjectWrapper() {
						AbsoluteFileAndPath = x,
						IsDirectory = true,
						SetPathDelegate = () =>
						{
							if (previousFilePathSet.Contains(currentFilePath) == false)
							{
								previousFilePaths.Push(currentFilePath);
								previousFilePathSet.Add(currentFilePath);
							}
							currentFilePath = x;
							currentFile = x;
						}
					};
				});

			var files = Directory.GetFiles(currentFilePath, "*.*").
				Where((x) =>
				{
					// The extension test ignores case, so "photo.PNG" is listed while "photo.jpeg"
					// is not.
					return (x.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) ||
							x.EndsWith(".png", StringComparison.OrdinalIgnoreCase));
				}).
				Select((x) =>
				{
					return new FileObjectWrapper() {
						AbsoluteFileAndPath = x,
						SetPathDelegate = () =>
						{
							// Choosing a file changes only the selection, not the listed directory
							// or the history.
							currentFile = x;
						}
					};
				});

			// The wrappers are fresh objects compared by reference, so Union drops none of them;
			// directories come before files.
			var directoriesAndFiles = directories.
				Union(files);

			previousFileObjects = directoriesAndFiles.ToArray();

			PlayerPrefs.SetString(CharacterGenerationDataDelegate.PrefsFileType_LastPath, currentFilePath);
			PlayerPrefs.Save();

			return previousFileObjects;
		}
		catch (Exception e)
		{
			Debug.LogWarning("Caught file system exception, attempting to use previous FSOs.");

			var exceptionString = e.GetType().Name;

			// DirectoryNotFoundException derives from IOException, so it has to be tested first to
			// get its own message.
			if (e is DirectoryNotFoundException)
			{
				exceptionString = "Path does not exist";
			}
			else if (e is IOException)
			{
				exceptionString = "Could not read or access path";
			}
			else if (e is UnauthorizedAccessException || e is System.Security.SecurityException)
			{
				exceptionString = "Insufficient user permissions";
			}

			lastError = String.Format("File system error: {0}", exceptionString);

			if (previousFileObjects != null)
			{
				// Steps back to the previous history entry, which is listed on the next call,
				// while the earlier listing is returned now.
				if (previousFilePaths.Count > 0)
				{
					instance.currentFilePath = instance.previousFilePaths.Pop();
					instance.previousFilePathSet.Remove(instance.currentFilePath);

					instance.currentFile = instance.currentFilePath;
				}

				return previousFileObjects;
			}

			// With no earlier listing, the drives are shown, but currentFilePath is left as it is,
			// so the next call tries that path again.
			var drives = Directory.GetLogicalDrives().Select((x) =>
				{
					return new FileObjectWrapper()
					{
						AbsoluteFileAndPath = x,
						IsDrive = true,
						SetPathDelegate = () =>
						{
							if (previousFilePathSet.Contains(currentFilePath) == false)
							{
								previousFilePaths.Push(currentFilePath);
								previousFilePathSet.Add(currentFilePath);
							}
							currentFilePath = x;
							currentFile = x;
						}
					};
				});

			previousFileObjects = drives.ToArray();

			return previousFileObjects;
		}
	}

	/// <summary>
	/// Checks in order: error, empty selection, root marker, existing file, and then the bare path,
	/// which is shown for directories.
	/// </summary>
	string GetFileName()
	{
		if (String.IsNullOrEmpty(lastError) == false)
		{
			// The error is wrapped in a colour tag for rich text display.
			return String.Format("<#ff8888>{0}</color>", lastError);
		}

		if (String.IsNullOrEmpty(currentFile))
		{
			return "No file selected.";
		}

		if (currentFile == FileBrowserRoot)
		{
			return "Computer";
		}

		if (File.Exists(currentFile))
		{
			return String.Format("Selected: {0}", Path.GetFileName(currentFile));
		}

		return currentFile;
	}

	#endregion // Methods
	
	/// <summary>
	/// One entry of a listing: a drive, a directory or an image file, with the action to run when
	/// the entry is chosen.
	/// </summary>
	public class FileObjectWrapper
	{
		public string AbsoluteFileAndPath;
		public bool IsDirectory;
		public bool IsDrive;
		public System.Action SetPathDelegate;

		private string toString;

		public void Select()
		{
			if (SetPathDelegate != null)
			{
				SetPathDelegate();
			}
			// Clearing the error lets GetFileName show the selection again.
			CharacterGenerationDataDelegate.instance.lastError = null;
		}

		public override string ToString()
		{
			// Built on first use and reused afterwards; a directory such as /home/user/Pictures
			// shows as "[Pictures]", and a file shows by its name only.
			if (String.IsNullOrEmpty(toString))
			{
				if (IsDrive)
				{
					toString = string.Format("[{0}]", AbsoluteFileAndPath);
				}
				else if (IsDirectory)
				{
					toString = string.Format("[{0}]", new System.IO.DirectoryInfo(AbsoluteFileAndPath).Name);
				}
				else
				{
					toString = string.Format("{0}", Path.GetFileName(AbsoluteFileAndPath));
				}
			}
			return toString;
		}
	}
}
