using System;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;

/// <summary>
/// Keeps the player's own images, such as imported portraits, as PNG files in a folder under the
/// application's persistent data path. A file is named after its content, so saving the same
/// picture twice gives the same file.
/// </summary>
public static class UserResourcesManager
{
	private const string ResourcesFolderName = "UserResources";

	private static string ResourcesFolder
	{
		get
		{
			return Path.Combine(Application.persistentDataPath, ResourcesFolderName);
		}
	}

	/// <summary>
	/// Saves the texture as a PNG and returns its file name. alreadyExists tells whether a file
	/// with the same picture was there already, in which case it is left as it is.
	/// </summary>
	public static string SaveResource(Texture2D texture, out bool alreadyExists)
	{
		byte[] bytes = texture.EncodeToPNG();
		string filename;
		using (SHA1 sha1 = SHA1.Create())
		{
			filename = BitConverter.ToString(sha1.ComputeHash(bytes)).Replace("-", string.Empty).ToLowerInvariant() + ".png";
		}
		string path = Path.Combine(ResourcesFolder, filename);
		alreadyExists = File.Exists(path);
		if (!alreadyExists)
		{
			Directory.CreateDirectory(ResourcesFolder);
			File.WriteAllBytes(path, bytes);
		}
		return filename;
	}

	/// <summary>
	/// Loads a saved file into a new texture. False, with no texture, when the file is missing or
	/// is not an image.
	/// </summary>
	public static bool LoadResource(string filename, out Texture2D texture)
	{
		texture = null;
		string path = Path.Combine(ResourcesFolder, filename);
		if (!File.Exists(path))
		{
			return false;
		}
		byte[] bytes = File.ReadAllBytes(path);
		// The size is a placeholder; loading the image resizes the texture to the file's.
		Texture2D loaded = new Texture2D(2, 2);
		if (!loaded.LoadImage(bytes))
		{
			UnityEngine.Object.Destroy(loaded);
			return false;
		}
		texture = loaded;
		return true;
	}

	/// <summary>
	/// Deletes a saved file; a missing file is no error.
	/// </summary>
	public static void DeleteResource(string filename)
	{
		string path = Path.Combine(ResourcesFolder, filename);
		if (File.Exists(path))
		{
			File.Delete(path);
		}
	}
}
