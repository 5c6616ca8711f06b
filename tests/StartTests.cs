/*
 * Starts each scene once, each with its own SceneRun backend, and sends a single "screen" command.
 * Each test checks that the last printed screen shows the scene's first elements.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void BeardStartsOnTheMenuWithTheGalleryFromTheBackend()
	{
		using (SceneRun run = new SceneRun())
		{
			Texture2D photo = new Texture2D(20, 30);
			// An upload by another user gives the gallery an entry, and that entry is expected to
			// appear as 1.jpg.
			run.Upload("someone-else", photo.EncodeToPNG());

			// Run sends "screen" and then quits, and Last takes the screen printed last.
			var screen = SceneRun.Screens(run.Run("beard", "screen")).Last();

			Assert.Contains(screen, l => l.StartsWith("texture SlotsView.m_takePhotoTitle "));
			Assert.Contains(screen, l => l.StartsWith("label \"0/1\" "));
			Assert.Contains(screen, l => l.StartsWith("texture 1.jpg "));
		}
	}

	[Fact]
	public void LookAlikeStartsOnItsStartScreen()
	{
		using (SceneRun run = new SceneRun())
		{
			var screen = SceneRun.Screens(run.Run("lookalike", "screen")).Last();

			// This exact line fixes the background's position and size, so any layout change
			// breaks it.
			Assert.Contains("texture JesusLookAlike_MainController.m_mainBackground -96 0 960 1280", screen);
			Assert.Contains(screen, l => l.StartsWith("texture JesusLookAlike_MainController.m_startButton "));
		}
	}

	[Fact]
	public void WobbleStartsOnTheCameraScreen()
	{
		using (SceneRun run = new SceneRun())
		{
			var screen = SceneRun.Screens(run.Run("wobble", "screen")).Last();

			Assert.Contains("quad WebcamQuad shown Back Camera", screen);
			Assert.Contains(screen, l => l.StartsWith("texture Wobler_MainController.m_takeAPictureButton "));
		}
	}
}
