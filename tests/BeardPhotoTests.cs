/*
 * Runs the beard scene from a fresh or seeded state and checks its printed screens, log lines,
 * saved prefs, data files and the local backend's photo lists. Fresh runs tap twice through the
 * tutorial before reaching the menu, and several tests build on the shared TakePhoto command list
 * to reach the review step. Some tests launch the scene a second time on the same run to show what
 * persists between launches: the user id, the tutorial flag and a slot's photo.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>Beard scene, jobs 1-6: start-up, tutorial, taking a photo, making it public, review, slots.</summary>
public class BeardPhotoTests
{
	/// <summary>
	/// Pulls the user id out of the stored prefs JSON; with no match, the group value is an empty
	/// string.
	/// </summary>
	static string UserId(SceneRun run) { return Regex.Match(run.Prefs(), "\"user_id\":\"([^\"]+)\"").Groups[1].Value; }

	[Fact]
	public void StartUpKeepsTheUserRequestsAdsAndAsksForReview()
	{
		using (SceneRun run = new SceneRun())
		{
			string output = run.Run("beard", "screen");
			string userId = UserId(run);

			Assert.Contains("[ads] banner 320x50 at Top", output);
			Assert.Contains("[ads] interstitial requested", output);
			Assert.Contains("[review] \"Enjoying our app?\"", output);
			Assert.Contains(">>> initializing webcam", output);
			Assert.Contains("[analytics] start session", output);
			// The first launch time stored here is the point the locked-beard countdowns run from.
			Assert.Contains("first_launch_time", run.Prefs());
			// the top of the screen is kept for the banner
			Assert.Contains("texture MainController2.m_white 0 0 768 120", SceneRun.Screens(output).Last());

			// A second launch on the same run must reuse the stored id rather than make a new one.
			run.Run("beard");
			Assert.Equal(userId, UserId(run));
		}
	}

	[Fact]
	public void TutorialShowsTwoPagesOnceThenTheMenu()
	{
		using (SceneRun run = new SceneRun())
		{
			// Each tap turns one page; the third screen is the menu.
			var screens = SceneRun.Screens(run.Run("beard", "screen", "tap 384 600", "screen", "tap 384 600", "screen"));

			Assert.Contains(screens[0], l => l.StartsWith("texture TutorialView.m_tutorial1 "));
			Assert.Contains(screens[1], l => l.StartsWith("texture TutorialView.m_tutorial2 "));
			Assert.DoesNotContain(screens[2], l => l.StartsWith("texture TutorialView."));
			Assert.Contains(screens[2], l => l.StartsWith("texture SlotsView.m_takePhotoTitle "));

			// The tutorial flag persists, so a second launch goes straight to the menu.
			Assert.DoesNotContain(SceneRun.Screens(run.Run("beard", "screen")).Last(), l => l.StartsWith("texture TutorialView."));
		}
	}

	[Fact]
	public void FormerPurchaserGetsTenSlotsAfterTheTutorial()
	{
		using (SceneRun run = new SceneRun())
		{
			// The prefs carry the unlock flag but no tutorial flag, so the tutorial still runs
			// before the bonus.
			run.SetPrefs("{\"unlock_gallery_inapp\":1}", "{}");
			string output = run.Run("beard", "tap 384 600", "tap 384 600", "wait 2", "screen");

			Assert.Contains("[alert] \"Congratulations!\"", output);
			// The counter reads 0/11 once the ten bonus slots are granted.
			Assert.Contains("label \"0/11\" 618 13 150 52", SceneRun.Screens(output).Last());
		}
	}

	[Fact]
	public void TakingAPhotoWithABeardSavesItIntoTheSlot()
	{
		using (SceneRun run = new SceneRun())
		using (SceneRun.Session app = run.Start("beard"))
		{
			app.Send("tap 384 600", "tap 384 600", "tap 190 450", "wait 1");
			var picker = app.Screen();
			app.Send("tap 199 315", "wait 1");
			var camera = app.Screen();
			app.Send("tap 384 1200", "wait 3", "answer No", "answer OK", "tap 192 1100", "wait 1");
			var menu = app.Screen();
			string output = app.Quit();

			// locked beards show the lock, the progress bar and the countdown
			Assert.Contains(picker, l => l.StartsWith("texture PatternSelectionView.m_lock "));
			Assert.Contains(picker, l => l.StartsWith("texture PatternSelectionView.m_progressBorder "));
			// The launch just set the first launch time, so beard 4 is a day away: exactly 1d 0h
			// 0m 0s, or 23h 59m and some seconds once a second has passed.
			Assert.Contains(picker, l => Regex.IsMatch(l, "^label \"(1d 0h 0m 0s|23h 59m \\d+s)\""));
			Assert.Contains("texture beard_0 184 490 400 300", camera);
			Assert.Contains(camera, l => l.StartsWith("texture MainController2.m_captureButton "));

			string photo = Directory.GetFiles(run.DataDir, "*.jpeg").Single();
			// Every JPEG file starts with the bytes FF D8.
			Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(photo).Take(2));
			// The saved photo also lands in the gallery folder, exactly once.
			Assert.Single(Directory.GetFiles(Path.Combine(run.DataDir, "gallery")));
			Assert.Contains("[alert] \"Success\" \"Photo successfully saved to your photo gallery!\"", output);
			// the thumbnail fills the slot, a new empty slot comes first, and the counter follows
			Assert.Contains("texture unnamed 413 179 298 447", menu);
			Assert.Contains(menu, l => l.StartsWith("texture SlotsView.m_takePhotoTitle 98 "));
			Assert.Contains(menu, l => l.StartsWith("label \"1/2\" "));
		}
	}

	[Fact]
	public void CameraViewSwipesToUnlockedBeardsFlipsAdjustsAndCloses()
	{
		using (SceneRun run = new SceneRun())
		{
			string[] swipeLeft = { "drag 600 600 100 600", "wait 1" };
			// The first pinch is centred on x 384, like the beard, so the 500 px wide result
			// starts at 384 - 250 = 134; the last two pinches move both fingers 50 px right
			// without spreading them.
			string output = run.Run("beard", new[] { "tap 384 600", "tap 384 600", "tap 190 450", "wait 1", "tap 199 315", "wait 1" }
				.Concat(swipeLeft).Concat(new[] { "screen" })
				.Concat(swipeLeft).Concat(swipeLeft).Concat(swipeLeft).Concat(new[] { "screen" })
				.Concat(new[] { "tap 698 190", "pinch 284 640 484 640 234 640 534 640", "wait 1", "screen" })
				.Concat(new[] { "pinch 284 640 484 640 334 640 534 640", "pinch 284 640 484 640 334 640 534 640", "wait 1", "screen", "tap 60 180", "wait 1", "screen" }).ToArray());
			var screens = SceneRun.Screens(output);

			Assert.Contains("texture beard_1 184 490 400 300", screens[0]);
			// beards 4 and later are locked: the swipe stops at beard 3
			Assert.Contains("texture beard_3 184 490 400 300", screens[1]);
			// The flip tap switches to the back camera.
			Assert.Contains(">>> initializing webcam: [index:0] [name:Back Camera]", output);
			// two fingers moving apart scale the beard by 150 / 100
			Assert.Contains("texture beard_3 134 452 500 375", screens[2]);
			// each two-finger move starts from where the last one left the beard: 50 px right, twice
			Assert.Contains("texture beard_3 234 452 500 375", screens[3]);
			Assert.Contains(screens[4], l => l.StartsWith("texture SlotsView.m_takePhotoTitle "));
		}
	}

	[Fact]
	public void MakingThePhotoPublicUploadsItAndMarksTheSlot()
	{
		using (SceneRun run = new SceneRun())
		{
			string output = run.Run("beard", SceneRun.TakePhoto.Concat(new[] { "answer Yes", "wait 1" }).ToArray());

			// The fields are public id 1, the player's name, the image address on the local
			// server, zero likes and a date.
			Assert.Matches("^1 TestName 127\\.0\\.0\\.1:\\d+/images/1\\.jpg 0 \\d{4}-\\d\\d-\\d\\d$", run.Get("/apppweek/getimglist.php"));
			Assert.Equal("1 0", run.Get("/apppweek/getuserimagedata.php?userid=" + UserId(run)));
			// Status 2 marks a public slot and 1 a private one, as the next test shows; the public
			// id ties the slot to backend photo 1.
			Assert.Contains("\"slot_status_0\":2", run.Prefs());
			Assert.Contains("\"slot_publicid_0\":\"1\"", run.Prefs());
			Assert.Contains("[analytics] screen REVIEW_PHOTO", output);
		}
	}

	[Fact]
	public void KeepingThePhotoPrivateSendsNothing()
	{
		using (SceneRun run = new SceneRun())
		{
			string output = run.Run("beard", SceneRun.TakePhoto.Concat(new[] { "answer No", "wait 1" }).ToArray());

			// Nothing is uploaded while the photo stays private.
			Assert.Equal(string.Empty, run.Get("/apppweek/getimglist.php"));
			Assert.Contains("\"slot_status_0\":1", run.Prefs());
			Assert.Contains("[analytics] screen REVIEW_PHOTO", output);

			// after a restart the slot's photo comes from storage, and its make-public button still uploads it
			run.Run("beard", "tap 560 670", "answer Yes", "wait 2");
			Assert.StartsWith("1 TestName ", run.Get("/apppweek/getimglist.php"));
			Assert.Contains("\"slot_status_0\":2", run.Prefs());
		}
	}

	[Fact]
	public void ReviewScreenGoesBackSharesAndMakesAnother()
	{
		using (SceneRun run = new SceneRun())
		{
			string[] capture = { "tap 384 1200", "wait 3", "answer No", "answer OK" };
			// capture retakes a photo and declines publishing, so the review screen is reached
			// again before each of the other two choices.
			string output = run.Run("beard", SceneRun.TakePhoto.Concat(new[] { "answer No", "answer OK", "key Escape", "wait 1", "screen" })
				.Concat(capture).Concat(new[] { "tap 576 1100", "wait 2", "screen" })
				.Concat(capture).Concat(new[] { "tap 192 1100", "wait 1", "screen" }).ToArray());
			var screens = SceneRun.Screens(output);

			// the back key returns to the camera
			Assert.Contains(screens[0], l => l.StartsWith("texture MainController2.m_captureButton "));
			// share: sign in, publish permissions, the post is kept, the success alert, back to the camera
			Assert.Contains("[facebook] login", output);
			Assert.Contains("[facebook] publish permissions publish_actions,publish_stream for EVERYONE", output);
			// The post text differs from the gallery share's, which tells the two paths apart.
			Assert.Equal("Made with the beard photo booth", File.ReadAllText(Path.Combine(run.DataDir, "facebook", "post_0.txt")));
			Assert.Contains("[alert] \"\" \"Photo successfully shared on your Facebook wall!\"", output);
			Assert.Contains(screens[1], l => l.StartsWith("texture MainController2.m_captureButton "));
			// make another: the interstitial, then the menu
			Assert.Contains("[ads] interstitial shown", output);
			Assert.Contains(screens[2], l => l.StartsWith("texture SlotsView.m_yourStatsButton "));
		}
	}

	[Fact]
	public void UsedSlotWarnsMakesPublicAndFollowsTheBackendsLikes()
	{
		using (SceneRun run = new SceneRun())
		using (SceneRun.Session app = run.Start("beard"))
		{
			app.Send(SceneRun.TakePhoto);
			// Going back to the used slot raises the overwrite warning, and then the picker opens.
			app.Send("answer No", "answer OK", "tap 192 1100", "wait 1", "tap 560 400", "wait 1");
			var picker = app.Screen();
			app.Send("tap 60 180", "wait 1", "tap 560 670", "answer Yes", "wait 2");
			var uploaded = app.Screen();
			run.Like("1");
			run.Like("1");
			// The wait gives the app time to show the two backend likes in the slot's label.
			app.Send("wait 5");
			var liked = app.Screen();
			app.Send("drag 600 400 100 400", "wait 1");
			var scrolled = app.Screen();
			string output = app.Quit();

			Assert.Contains("[alert] \"Overwrite?\" \"The selected photo will be overwritten!\" [OK]", output);
			Assert.Contains(picker, l => l.StartsWith("texture PatternSelectionView.m_bg "));
			Assert.Contains("[alert] \"Make picture public?\" \"Do you want to make this picture public?\" [No] [Yes]", output);
			Assert.StartsWith("1 TestName ", run.Get("/apppweek/getimglist.php"));
			Assert.Contains(uploaded, l => l.StartsWith("texture SlotsView.m_likeIcon "));
			Assert.Contains("label \"0\" 390 680 166 32", uploaded);
			Assert.Contains("label \"2\" 390 680 166 32", liked);
			// the list scrolls: the used slot moves left
			Assert.DoesNotContain("label \"2\" 390 680 166 32", scrolled);
		}
	}

	[Fact]
	public void LockedBeardCountdownShowsSmallerUnitsOnceALargerOneIsShown()
	{
		using (SceneRun run = new SceneRun())
		{
			// beard 4 unlocks after one day, beard 5 after two: 1 h and 1 d are left, plus a few seconds
			string launched = DateTime.Now.AddSeconds(-(86400 - 3600 - 30)).ToString(CultureInfo.InvariantCulture);
			run.SetPrefs("{\"tutorial_passed\":1}", "{\"first_launch_time\":\"" + launched + "\"}");
			var picker = SceneRun.Screens(run.Run("beard", "tap 190 450", "wait 1", "screen")).Last();

			// Beard 4 had 3600 + 30 s left at launch, so the label reads 1h 0m 30s less the
			// seconds the run takes; the pattern accepts 10 to 39.
			Assert.Contains(picker, l => Regex.IsMatch(l, "^label \"1h 0m [1-3]\\ds\" 100 "));
			// Beard 5 waits one more day: 86400 + 3630 s gives 1d 1h 0m 30s.
			Assert.Contains(picker, l => Regex.IsMatch(l, "^label \"1d 1h 0m [1-3]\\ds\" 468 "));
		}
	}
}
