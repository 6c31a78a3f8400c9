using System;
using System.Globalization;
using System.IO;
using System.Linq;
using StbImageSharp;
using StbImageWriteSharp;
using UnityEngine;
using Xunit;
using static EnginePart;

/// <summary>
/// Portraits imported on the crew roster screen through the file browser, kept by
/// UserResourcesManager.
/// </summary>
[EnginePart.NoExceptionLogged]
public class PortraitTests : IDisposable
{
	readonly CultureInfo culture = CultureInfo.CurrentCulture;

	[Fact]
	public void ImportedPngAndJpegPortraitsAreSavedAndACroppedSharedOneOutlivesAReplacedOrDeletedUse()
	{
		string dataPath = Path.Combine(Path.GetTempPath(), "portrait-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dataPath);
		string pictures = Path.Combine(dataPath, "Pictures");
		Directory.CreateDirectory(pictures);
		string png = Path.Combine(pictures, "red.png");
		string jpeg = Path.Combine(pictures, "green.jpg");
		string blue = Path.Combine(pictures, "blue.png");
		Write(png, 6, 4, 255, 0, 0);
		Write(jpeg, 8, 8, 0, 255, 0);
		Write(blue, 4, 4, 0, 0, 255);
		// The browser opens where the player last browsed.
		PlayerPrefs.SetString("LastFileBrowserPath", pictures);
		PlayerPrefs.Save();

		RosterScene scene = RosterScene.Load();
		// A valid character from an earlier session.
		CharacterGenerator kept = new CharacterGenerator();
		kept.DeadnautInProgress.FirstName = "Kit";
		kept.DeadnautInProgress.SecondName = "Hale";
		kept.DeadnautInProgress.age = 20;
		kept.AddOptionToCurrentPhase(kept.GetAvailableOptions().OfType<BackstoryTrainer>().First());
		kept.SaveToRoster();
		scene.EnterRoster();

		CharacterGenerator keptOnScreen = CrewBoxContainerViewControl.LinkedGenerators.Single();
		scene.Select(keptOnScreen);
		scene.ImportPortrait(png);
		string pngFile = Portrait(keptOnScreen);
		AssertSaved(dataPath, pngFile, 6, 4, 255, 0, 0);

		// Crop: one step of the wheel zooms in by half, kept alike under a comma-decimal culture.
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		Click(scene.Crop);
		Input.SetAxis("Mouse ScrollWheel", 1f);
		EngineLoop.RunFrame();
		CharacterGenerationWorldControl.PortraitPreviewViewControl.ProcessOnMouseOver(Input.mousePosition);
		Click(scene.Crop);
		Assert.Equal(pngFile + ",1.5,1.5,0,0", keptOnScreen.GetPortraitFilename());
		CharacterGenerationGameState.ParsePortraitFilename(keptOnScreen.GetPortraitFilename(), out _, out Vector4 crop);
		Assert.Equal(new Vector4(1.5f, 1.5f, 0f, 0f), crop);

		// A new character takes the JPEG, then the same PNG.
		Click(scene.CreateNew);
		CharacterGenerator other = CrewBoxContainerViewControl.LinkedGenerators.Single(c => c != keptOnScreen);
		scene.Select(other);
		scene.ImportPortrait(jpeg);
		AssertSaved(dataPath, Portrait(other), 8, 8, 0, 255, 0);
		scene.ImportPortrait(png);
		Assert.Equal(pngFile, Portrait(other));

		// A new picture for one of two characters sharing one leaves the other's picture.
		scene.ImportPortrait(blue);
		AssertSaved(dataPath, pngFile, 6, 4, 255, 0, 0);
		scene.ImportPortrait(png);
		// So does the delete button's two clicks on a third character sharing it.
		Click(scene.CreateNew);
		CharacterGenerator third = CrewBoxContainerViewControl.LinkedGenerators.Single(c => c != keptOnScreen && c != other);
		scene.Select(third);
		scene.ImportPortrait(png);
		Click(scene.Delete);
		Click(scene.Delete);
		Assert.DoesNotContain(third, CrewBoxContainerViewControl.LinkedGenerators);
		AssertSaved(dataPath, pngFile, 6, 4, 255, 0, 0);

		// Leaving deletes the unnamed character, but not the picture the kept one still shows.
		scene.LeaveRoster();
		Assert.Equal(new[] { "Kit Hale" }, Singleton<RootTemplateManager>.Instance.rosterManager.GetRoster().Select(d => d.FullName));
		AssertSaved(dataPath, pngFile, 6, 4, 255, 0, 0);
	}

	public void Dispose()
	{
		CultureInfo.CurrentCulture = culture;
		EngineLoop.Reset();
	}

	static string Portrait(CharacterGenerator character)
	{
		string file;
		Vector4 crop;
		CharacterGenerationGameState.ParsePortraitFilename(character.GetPortraitFilename(), out file, out crop);
		return file;
	}

	/// <summary>A picture of one colour, as a JPEG or a PNG after the file's extension.</summary>
	static void Write(string path, int width, int height, byte r, byte g, byte b)
	{
		byte[] pixels = new byte[width * height * 4];
		for (int i = 0; i < pixels.Length; i += 4)
		{
			pixels[i] = r;
			pixels[i + 1] = g;
			pixels[i + 2] = b;
			pixels[i + 3] = 255;
		}
		using (FileStream stream = File.Create(path))
		{
			if (path.EndsWith(".jpg"))
			{
				new ImageWriter().WriteJpg(pixels, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, 90);
			}
			else
			{
				new ImageWriter().WritePng(pixels, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
			}
		}
	}

	/// <summary>The saved picture, loaded by UserResourcesManager, has the size and colour.</summary>
	static void AssertSaved(string dataPath, string file, int width, int height, byte r, byte g, byte b)
	{
		Texture2D texture;
		Assert.True(UserResourcesManager.LoadResource(file, out texture));
		Assert.Equal(width, texture.width);
		Assert.Equal(height, texture.height);
		ImageResult image = ImageResult.FromMemory(File.ReadAllBytes(Path.Combine(dataPath, "UserResources", file)), StbImageSharp.ColorComponents.RedGreenBlueAlpha);
		Assert.InRange(image.Data[0], r - 8, r + 8);
		Assert.InRange(image.Data[1], g - 8, g + 8);
		Assert.InRange(image.Data[2], b - 8, b + 8);
	}
}
