/*
 * Runs the look-alike and wobble scenes with scripted input and checks their printed screens and
 * log lines. Each test is a single launch, with screens indexed in the order of the screen
 * commands. The wobble test reads its score from the six-digit label at 0 1088 to compare moments
 * of the game.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>Look-alike and wobble scenes, jobs 15 and 16.</summary>
public class OtherScenesTests
{
	[Fact]
	public void LookAlikeCapturesAnalysesShowsTheResultAndShares()
	{
		using (SceneRun run = new SceneRun())
		{
			// The waits after the capture tap fall on both sides of the analysis: screens 1 and 2
			// land inside it, and screen 3 after it.
			string output = run.Run("lookalike", "tap 384 1220", "wait 0.5", "screen", "tap 720 47", "tap 384 1230", "screen", "wait 2.5", "screen", "wait 1", "screen",
				"tap 384 1130", "wait 1", "tap 384 1210", "screen");
			var screens = SceneRun.Screens(output);

			Assert.Contains("texture JesusLookAlike_MainController.m_headGuidelines 0 128 768 1024", screens[0]);
			Assert.Contains(screens[0], l => l.StartsWith("texture JesusLookAlike_MainController.m_flipCameraButton "));
			Assert.Contains("quad WebcamQuad shown Front Camera", screens[1]);
			// three seconds of analysis, then the tilted photo and a percentage from 30 to 100
			Assert.Contains(screens[1], l => l.StartsWith("texture JesusLookAlike_MainController.m_analysingBackground "));
			Assert.Contains(screens[2], l => l.StartsWith("texture JesusLookAlike_MainController.m_analysingBackground "));
			Assert.Contains("texture unnamed 42 531 192 320 rotated -8", screens[3]);
			// The percentage is parsed from the joined screen text; if no label ends in %, the
			// group is empty and int.Parse throws.
			int percent = int.Parse(Regex.Match(string.Join("\n", screens[3]), "label \"(\\d+)%\"").Groups[1].Value);
			Assert.InRange(percent, 30, 100);
			Assert.Contains("[facebook] dialog feed link=https://store.example/apps/details?id=com.example.lookalike", output);
			Assert.Contains(screens[4], l => l.StartsWith("texture JesusLookAlike_MainController.m_headGuidelines "));
		}
	}

	[Fact]
	public void WobbleCutsMasksPlaysThirtySecondsByTiltAndReplays()
	{
		using (SceneRun run = new SceneRun())
		{
			string output = run.Run("wobble", "tap 384 500", "screen", "tap 384 1100", "screen", "tap 384 640", "wait 2", "screen",
				"tilt 2 0 -1", "wait 1.3", "screen", "wait 30", "screen", "tap 700 100", "screen");
			var screens = SceneRun.Screens(output);
			// Reads the six-digit score label at x 0, y 1088 of screen i; int.Parse drops leading
			// zeros, so 000120 gives 120.
			int score(int i) { return int.Parse(Regex.Match(string.Join("\n", screens[i]), "label \"(\\d{6})\" 0 1088").Groups[1].Value); }

			// a tap above the lower part takes no photo
			Assert.Contains(screens[0], l => l.StartsWith("texture Wobler_MainController.m_takeAPictureButton "));
			// Five mask quads exist before any photo is taken, none of them textured.
			Assert.Equal(5, screens[0].Count(l => l == "quad MaskQuad(Clone) hidden none"));
			// the masks are cut from the photo, smaller each
			Assert.Contains("quad MaskQuad(Clone) hidden unnamed offset 0.938 0.763 scale -0.875 -0.525", screens[1]);
			Assert.Contains("quad MaskQuad(Clone) hidden unnamed offset 0.688 0.613 scale -0.375 -0.225", screens[1]);
			Assert.Contains(screens[1], l => l.StartsWith("texture Wobler_MainController.m_explainBackground "));
			Assert.Equal(5, screens[2].Count(l => l.StartsWith("quad MaskQuad(Clone) shown unnamed")));
			Assert.Contains("label \"00:27\" 507 0 269 134", screens[2]);
			Assert.True(score(3) > score(2), "tilting swings the masks into the ring");
			Assert.Contains(screens[4], l => l.StartsWith("texture Wobler_MainController.m_finishBackground "));
			Assert.Contains("texture unnamed 154 192 461 768", screens[4]);
			// The finish screen keeps the score reached after the tilt.
			Assert.Equal(score(3), score(4));
			Assert.Contains(screens[5], l => l.StartsWith("texture Wobler_MainController.m_takeAPictureButton "));
		}
	}
}
