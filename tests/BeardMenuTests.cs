/*
 * Drives the beard scene with scripted taps, drags, waits and alert answers, then checks the text
 * it prints. That text holds one list of drawn textures and labels per screen command, plus tagged
 * log lines for alerts, billing, ads, analytics and URLs. Most tests build a SceneRun and seed its
 * prefs, uploads and likes on the local server. They then run the scene once with a command list,
 * or keep a Session open to take screens between steps. Assertions match lines by prefix or by
 * exact rectangle, so a changed layout or texture name breaks them. The paid-purchase test runs
 * the program in-process so it can switch billing to paid and capture the console itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>Beard scene, jobs 7-14: stats, gallery, unlocking, slot store, news, more apps, analytics, loading wheel.</summary>
public class BeardMenuTests
{
	/// <summary>
	/// Prefs that mark the tutorial as passed; tests seeding it tap no tutorial pages, while the
	/// fresh runs in the photo tests tap through two.
	/// </summary>
	const string Returning = "{\"tutorial_passed\":1}";
	/// <summary>
	/// A blank texture of the given size encoded as PNG; only its width and height matter, and the
	/// download test reads them back.
	/// </summary>
	static byte[] Png(int width, int height) { return new Texture2D(width, height).EncodeToPNG(); }
	/// <summary>
	/// Counts literal occurrences: Regex.Escape keeps the brackets in log tags from acting as a
	/// character class, so "[analytics] start session" matches only itself.
	/// </summary>
	static int Count(string output, string text) { return Regex.Matches(output, Regex.Escape(text)).Count; }
	/// <summary>
	/// The wheel's 128 px square sits at the middle of the 768 x 1280 mask: 320 + 64 = 384 and 576
	/// + 64 = 640.
	/// </summary>
	const string Wheel = "texture LoadingWheel.m_loadingWheel 320 576 128 128";
	const string Mask = "texture LoadingWheel.m_white 0 0 768 1280";

	[Fact]
	public void YourStatsShowsUnclaimedLikesAndCloses()
	{
		using (SceneRun run = new SceneRun())
		{
			// The user prefs set the player's id to u1, so the upload by u1 below is the player's
			// own photo and the other one belongs to someone else.
			run.SetPrefs(Returning, "{\"user_id\":\"u1\"}");
			string mine = run.Upload("u1", Png(20, 30));
			run.Upload("someone-else", Png(20, 30));
			for (int i = 0; i < 3; i++)
				run.Like(mine);

			// like the other user's photo (the newest, first in the gallery), then open the stats
			var screens = SceneRun.Screens(run.Run("beard", "tap 95 1145", "wait 1", "tap 640 1200", "tap 20 700", "wait 1",
				"tap 163 851", "wait 1", "screen", "tap 128 248", "wait 1", "screen", "tap 163 851", "wait 1", "tap 30 500", "wait 1", "screen"));
			// Only lines from the stats title onward are kept, so the labels "1" and "3" must come
			// from the stats view and not from the menu drawn beneath it.
			var stats = screens[0].SkipWhile(l => !l.StartsWith("label \"Your Stats\"")).ToList();

			// One like given, on the other user's photo.
			Assert.Contains(stats, l => l.StartsWith("label \"1\" "));
			// The three likes received on the player's own photo.
			Assert.Contains(stats, l => l.StartsWith("label \"3\" "));
			// Each of the two later screens follows a different way out of the open stats, and
			// neither may still show them.
			Assert.DoesNotContain(screens[1], l => l.StartsWith("label \"Your Stats\""));
			Assert.DoesNotContain(screens[2], l => l.StartsWith("label \"Your Stats\""));
		}
	}

	[Fact]
	public void PublicGalleryFocusesSwipesLikesSharesRemovesClosesAndRefreshes()
	{
		using (SceneRun run = new SceneRun())
		using (SceneRun.Session app = run.Start("beard", "--admin"))
		{
			// Empty user prefs, so neither upload belongs to the player.
			run.SetPrefs(Returning, "{}");
			run.Upload("other1", Png(20, 30));
			run.Upload("other2", Png(20, 30));
			app.Send("tap 95 1145", "wait 1");
			var focused = app.Screen();
			app.Send("drag 600 600 100 600", "wait 1");
			var swiped = app.Screen();
			app.Send("tap 640 1200", "wait 1");
			var liked = app.Screen();
			// Read right after the like, so the backend count is checked before any photo is
			// removed.
			string listAfterLike = run.Get("/apppweek/getimglist.php");
			// The answer dismisses the share success alert that is checked at the end.
			app.Send("tap 550 1215", "wait 2", "answer OK");
			app.Send("tap 95 1145", "wait 1", "drag 600 600 100 600", "wait 1", "tap 678 159", "wait 1", "tap 20 700", "wait 1");
			var closed = app.Screen();
			run.Upload("other3", Png(20, 30));
			// The refresh must fetch other3, uploaded after the gallery was loaded, as 3.jpg.
			app.Send("drag 100 1145 500 1145", "wait 1");
			var refreshed = app.Screen();
			app.Send("tap 95 1145", "wait 1", "key Escape", "wait 1");
			var back = app.Screen();
			// remove both photos left: the focused view closes on the menu with an empty gallery
			app.Send("tap 95 1145", "wait 1", "tap 678 159", "wait 1", "tap 678 159", "wait 1");
			var emptied = app.Screen();
			string output = app.Quit();

			// Uploads get ids in order, so other2's photo is 2.jpg; it shows first, and a left
			// swipe moves on to 1.jpg.
			Assert.Contains("texture 2.jpg 70 139 628 1006", focused);
			Assert.Contains("texture 1.jpg 70 139 628 1006", swiped);
			// like: one more on the photo and on the backend, and in the given likes
			Assert.Contains(liked, l => l.StartsWith("texture PublicGalleryView.m_likeSelectedButton "));
			// The like count label covers the same rectangle as the focused photo.
			Assert.Contains("label \"1\" 70 139 615 1006", liked);
			// List lines read id, name, address, likes and date, as in the photo tests, so this
			// requires photo 1 to have exactly one like.
			Assert.Matches("(^| )1 TestName \\S+ 1 ", listAfterLike);
			Assert.Contains("\"likes_given\":1", run.Prefs());
			// share: the post is kept; remove: out of the list
			Assert.Equal("A photo from the public beard gallery", File.ReadAllText(Path.Combine(run.DataDir, "facebook", "post_0.txt")));
			Assert.Contains("[alert] \"\" \"Photo successfully shared on your Facebook wall!\"", output);
			// Photo 1, removed in the focused view, is gone from the backend.
			Assert.DoesNotMatch("(^| )1 TestName ", run.Get("/apppweek/getimglist.php"));
			Assert.Contains("[analytics] event event/action \"public photo liked\" 0", output);
			Assert.DoesNotContain(closed, l => l.StartsWith("texture PublicGalleryView.m_closeButton "));
			Assert.DoesNotContain(closed, l => l.StartsWith("texture 1.jpg "));
			Assert.Contains(refreshed, l => l.StartsWith("texture 3.jpg "));
			Assert.DoesNotContain(back, l => l.StartsWith("texture PublicGalleryView.m_closeButton "));
			// After the two remaining photos are removed, the backend list is empty.
			Assert.Equal("", run.Get("/apppweek/getimglist.php").Trim());
			Assert.DoesNotContain(emptied, l => l.StartsWith("texture PublicGalleryView.m_closeButton ") || l.Contains(".jpg "));
			Assert.Contains(emptied, l => l.StartsWith("texture SlotsView.m_slotsBg "));
			Assert.DoesNotContain("Exception", output);
		}
	}

	[Fact]
	public void GalleryPhotoWithASecureAddressDownloads()
	{
		using (SceneRun run = new SceneRun())
		{
			// Points the app at this run's server; only that server holds 1.jpg, so a 20 x 30
			// image coming back shows the https address was fetched from it.
			Environment.SetEnvironmentVariable("APP_SERVER_URL", run.ServerUrl);
			run.Upload("other", Png(20, 30));
			DownloadedImageNode node = new DownloadedImageNode { imageurl = "https://gallery.example/images/1.jpg" };

			IEnumerator download = node.DownloadImage();
			// Steps the coroutine by hand until it ends, with no Unity player loop, so the image
			// is set once the loop exits.
			while (download.MoveNext()) { }

			Assert.Equal(new[] { 20, 30 }, new[] { node.image.width, node.image.height });
		}
	}

	[Fact]
	public void UnlockingAllBeardsUnpaidEndsInTheFailureAlertAndThePicker()
	{
		using (SceneRun run = new SceneRun())
		{
			run.SetPrefs(Returning, "{}");
			string output = run.Run("beard", "tap 190 450", "wait 1", "tap 199 1036", "answer Yes", "wait 1", "answer OK", "screen",
				"tap 199 1036", "answer No", "tap 60 180", "wait 1", "screen");
			var screens = SceneRun.Screens(output);

			Assert.Contains("[alert] \"Unlock all beards and remove Ads?\"", output);
			// Billing reports this purchase unpaid; the app must show the failure alert and keep
			// the beards locked.
			Assert.Contains("[billing] purchase mustache_unlock_gallery_01 unpaid", output);
			Assert.Contains("[alert] \"Error\" \"Product purchase failed: the purchase was not paid\" [OK]", output);
			Assert.Contains(screens[0], l => l.StartsWith("texture PatternSelectionView.m_lock "));
			// No loading wheel may be left over after the failed purchase.
			Assert.DoesNotContain(screens[0], l => l.StartsWith("texture LoadingWheel."));
			// after "No" the close button closes the picker
			Assert.DoesNotContain(screens[1], l => l.StartsWith("texture PatternSelectionView.m_bg "));
			// The unlock flag that the paid test finds in prefs must not be stored here.
			Assert.DoesNotContain("unlock_gallery_inapp", run.Prefs());
		}
	}

	[Fact]
	public void SlotStoreRefusesUnpaidPurchasesClosesAndPostsForFiveSlots()
	{
		using (SceneRun run = new SceneRun())
		{
			run.SetPrefs(Returning, "{}");
			string output = run.Run("beard", "tap 560 450", "wait 1", "screen",
				"tap 226 717", "wait 1", "answer OK", "tap 542 717", "wait 1", "answer OK", "tap 226 868", "wait 1", "answer OK", "screen",
				"tap 48 263", "wait 1", "screen", "tap 560 450", "wait 1", "tap 542 868", "wait 1", "screen");
			var screens = SceneRun.Screens(output);

			Assert.Contains(screens[0], l => l.StartsWith("label \"Slot Store\""));
			foreach (string product in new[] { "add_slots_min", "add_slots_med", "add_slots_max" })
				Assert.Contains("[billing] purchase " + product + " unpaid", output);
			// Exactly three failure alerts, one per refused pack; a fourth would mean an alert was
			// repeated or raised by the later post.
			Assert.Equal(3, Count(output, "[alert] \"Error\" \"Product purchase failed"));
			// The store stays open after the refusals.
			Assert.Contains(screens[1], l => l.StartsWith("label \"Slot Store\""));
			Assert.DoesNotContain(screens[2], l => l.StartsWith("label \"Slot Store\""));
			Assert.Contains("[facebook] dialog feed", output);
			Assert.DoesNotContain(screens[3], l => l.StartsWith("label \"Slot Store\""));
			// After the post through the fourth option, the counter reads 0/6, the same total the
			// paid test reaches with its smallest pack.
			Assert.Contains(screens[3], l => l.StartsWith("label \"0/6\" "));
		}
	}

	[Fact]
	public void PaidPurchasesUnlockAllBeardsRemoveAdsAndAddSlots()
	{
		using (SceneRun run = new SceneRun())
		{
			// Runs the program in this process rather than through run.Run, so the static paid
			// switch below applies; the console is captured to read the same tagged output.
			TextWriter console = Console.Out;
			StringWriter output = new StringWriter();
			try
			{
				// The data folder and server are set by hand for the in-process program.
				Environment.SetEnvironmentVariable("APP_DATA_DIR", run.DataDir);
				Environment.SetEnvironmentVariable("APP_SERVER_URL", run.ServerUrl);
				run.SetPrefs(Returning, "{}");
				Console.SetOut(output);
				GoogleIAB.PayForPurchases();
				Program.Start("beard", false);
				// Sends each comma-separated command, asks for a screen, and returns the newest
				// one parsed from all output captured so far.
				Func<string, List<string>> screen = (string commands) =>
				{
					foreach (string command in commands.Split(','))
						Program.Command(command);
					Program.Command("screen");
					return SceneRun.Screens(output.ToString()).Last();
				};
				// Finds the button on the given screen instead of tapping a fixed point. Skip(2)
				// drops "texture" and the name, leaving x, y, width and height. For 600 500 300
				// 100, the tap is (600 + 768) / 2 = 684, 500 + 100 / 2 = 550.
				Func<List<string>, string> tapMoreSlots = (List<string> s) =>
				{
					int[] r = s.Single(l => l.StartsWith("texture SlotsView.m_moreSlotsBigButton ")).Split(' ').Skip(2).Select(int.Parse).ToArray();
					// the middle of the part on screen
					return "tap " + (r[0] + Math.Min(r[0] + r[2], 768)) / 2 + " " + (r[1] + r[3] / 2);
				};

				List<string> picker = screen("tap 190 450,wait 1,tap 199 1036,answer Yes,wait 1");
				Assert.DoesNotContain(picker, l => l.StartsWith("texture PatternSelectionView.m_lock "));
				// The white strip kept for the banner at start-up is gone once ads are removed.
				Assert.DoesNotContain("texture MainController2.m_white 0 0 768 120", picker);
				Assert.Contains("\"unlock_gallery_inapp\":1", run.Prefs());

				List<string> menu = screen("tap 60 60,wait 1");
				// Each pair is a purchase tap and the counter expected after it; the totals build
				// on each other, since the same session keeps every pack.
				foreach (string[] buy in new[] { new[] { "tap 226 717", "0/6" }, new[] { "tap 542 717", "0/30" }, new[] { "tap 226 868", "0/80" } })
				{
					menu = screen(tapMoreSlots(menu) + ",wait 1," + buy[0] + ",wait 3,drag 700 400 100 400,drag 700 400 100 400,wait 1");
					Assert.Contains(menu, l => l.StartsWith("label \"" + buy[1] + "\" "));
				}
			}
			finally
			{
				// Restored even when an assertion fails, so later tests write to the real console.
				Console.SetOut(console);
			}
			// Checked after the console is restored, against the captured text.
			Assert.Contains("[ads] banner removed", output.ToString());
		}
	}

	[Fact]
	public void NewsShowsOnceOverTheMenuAndItsImageOpensItsAddress()
	{
		using (SceneRun run = new SceneRun())
		{
			run.SetPrefs(Returning, "{}");
			File.WriteAllBytes(Path.Combine(run.ServerDir, "news.png"), Png(200, 100));
			string news = "{\"id\": \"7\", \"message\": \"New beards are here!\", \"url\": \"https://news.example/more\", \"imageUrl\": \"news.example/news.png\"}";
			File.WriteAllText(Path.Combine(run.ServerDir, "news.json"), news);

			// The news image is drawn 614 x 307, the 2:1 shape of the 200 x 100 PNG, spanning y
			// 488 to 795; a tap at y 1000 lands outside it.
			string first = run.Run("beard", "screen", "tap 384 1000", "screen");
			// Same id 7 on a second launch: the news is not shown again.
			string again = run.Run("beard", "screen");
			// A new id makes the news show once more, and a tap at y 642, inside 488 to 795, opens
			// its url.
			File.WriteAllText(Path.Combine(run.ServerDir, "news.json"), news.Replace("\"7\"", "\"8\""));
			string next = run.Run("beard", "tap 384 642", "screen");

			var shown = SceneRun.Screens(first);
			Assert.Contains("texture news.png 77 488 614 307", shown[0]);
			Assert.Contains(shown[0], l => l.StartsWith("label \"New beards are here!\" "));
			// a tap elsewhere only closes it
			Assert.DoesNotContain(shown[1], l => l.StartsWith("texture news.png "));
			Assert.DoesNotContain("[url]", first);
			Assert.DoesNotContain(SceneRun.Screens(again).Last(), l => l.StartsWith("texture news.png "));
			Assert.Contains("[url] https://news.example/more", next);
			Assert.DoesNotContain(SceneRun.Screens(next).Last(), l => l.StartsWith("texture news.png "));
		}
	}

	[Fact]
	public void NewsWithAFieldMissingShowsNothing()
	{
		using (SceneRun run = new SceneRun())
		{
			run.SetPrefs(Returning, "{}");
			File.WriteAllBytes(Path.Combine(run.ServerDir, "news.png"), Png(200, 100));
			File.WriteAllText(Path.Combine(run.ServerDir, "news.json"), "{\"id\": \"7\", \"message\": \"New beards!\", \"imageUrl\": \"news.example/news.png\"}");
			string output = run.Run("beard", "screen");

			// The url field is left out of the JSON, so the message is rejected and nothing is
			// drawn.
			Assert.Contains("wrong message format returned: [no or corrupted 'url' field]", output);
			Assert.DoesNotContain(SceneRun.Screens(output).Last(), l => l.StartsWith("label \"New beards!\""));
		}
	}

	[Fact]
	public void MoreAppsListsTheOtherAppsOpensTheirStoreAndHoldsTheSceneBelow()
	{
		using (SceneRun run = new SceneRun())
		{
			run.SetPrefs(Returning, "{}");
			Directory.CreateDirectory(Path.Combine(run.ServerDir, "icons"));
			File.WriteAllBytes(Path.Combine(run.ServerDir, "icons", "other.png"), Png(64, 64));
			File.WriteAllBytes(Path.Combine(run.ServerDir, "icons", "third.png"), Png(64, 64));
			// A template filled three times; Replace is case-sensitive, so only ID and TITLE
			// change and the "?id=" query name stays.
			string app = "{\"bundleid\": \"com.example.ID\", \"title\": \"TITLE\", \"iconurl\": \"apps.example/icons/ID.png\", \"appurl_android\": \"https://store.example/apps/details?id=com.example.ID\"}";
			File.WriteAllText(Path.Combine(run.ServerDir, "apps.json"), "{\"apps\": [" + string.Join(",",
				app.Replace("ID", "beardbooth").Replace("TITLE", "This app"), app.Replace("ID", "other").Replace("TITLE", "Other app"), app.Replace("ID", "third").Replace("TITLE", "Third app")) + "]}");

			string output = run.Run("beard", "tap 717 1229", "wait 1", "screen", "tap 190 450", "wait 1", "tap 300 290", "tap 300 340", "tap 630 164", "wait 1", "screen");
			var screens = SceneRun.Screens(output);

			Assert.Contains(screens[0], l => l.StartsWith("label \"Other app\" "));
			Assert.Contains(screens[0], l => l.StartsWith("label \"Third app\" "));
			Assert.Contains(screens[0], l => l.StartsWith("texture other.png "));
			// The entry for this app itself is left out of the list.
			Assert.DoesNotContain(screens[0], l => l.StartsWith("label \"This app\" "));
			// A tap on the menu behind the open list must not open the pattern picker.
			Assert.DoesNotContain("[analytics] screen SELECT_PATTERN", output);
			Assert.Contains("[url] https://store.example/apps/details?id=com.example.other", output);
			// the upper part of the second entry opens that entry
			Assert.Contains("[url] https://store.example/apps/details?id=com.example.third", output);
			Assert.DoesNotContain(screens[1], l => l.StartsWith("label \"Other app\" "));
			// The button that opens the list is back after closing it.
			Assert.Contains(screens[1], l => l.StartsWith("texture MoreCoolApps.m_moreCoolAppsButton "));
		}
	}

	[Fact]
	public void AnalyticsReachTheWrapperAndSessionsFollowPauseAndQuit()
	{
		using (SceneRun run = new SceneRun())
		{
			string output = run.Run("beard", SceneRun.TakePhoto.Concat(new[] { "answer No", "answer OK", "tap 192 1100", "wait 1",
				"tap 560 400", "answer OK", "wait 1", "tap 199 315", "wait 1", "tap 384 1200", "wait 3", "answer No", "answer OK", "pause", "resume" }).ToArray());

			foreach (string screen in new[] { "SELECT_PATTERN", "MAKE_A_PHOTO", "ASK_IF_UPLOAD_PUBLIC", "REVIEW_PHOTO" })
				Assert.Contains("[analytics] screen " + screen, output);
			Assert.Contains("[analytics] event event/action \"photo taken\" 0", output);
			Assert.Contains("[analytics] event event/action \"make public result\" 0", output);
			Assert.Contains("[analytics] event event/action \"photo overwritten\" 0", output);
			// One pause gives one stop; the launch and the resume give two starts.
			Assert.Equal(1, Count(output, "[analytics] stop session"));
			Assert.Equal(2, Count(output, "[analytics] start session"));
			// The other analytics log starts twice and ends twice, at the pause and at quit, and
			// its end is the last line of output.
			Assert.Equal(2, Count(output, "[flurry] start session flurry-session-key"));
			Assert.Equal(2, Count(output, "[flurry] end session"));
			Assert.EndsWith("[flurry] end session", output.Trim());
		}
	}

	[Fact]
	public void LoadingWheelShowsWhileBusyAndIsGoneAfter()
	{
		using (SceneRun run = new SceneRun())
		{
			run.Upload("other", Png(20, 30));
			var screens = SceneRun.Screens(run.Run("beard", SceneRun.TakePhoto.Take(7).Concat(new[] { "screen", "wait 3", "answer No", "answer OK", "screen",
				"tap 576 1100", "screen", "wait 2", "answer OK", "screen",
				"tap 60 180", "wait 1", "tap 560 670", "answer Yes", "screen", "wait 2", "screen",
				"tap 190 450", "wait 1", "tap 199 1036", "answer Yes", "screen", "wait 1", "answer OK", "screen",
				"tap 60 180", "wait 1", "tap 95 1145", "wait 1", "tap 550 1215", "screen", "wait 2", "answer OK", "screen" }).ToArray()));

			// saving the photo, posting it, uploading from a slot, a purchase, posting from the gallery
			bool[][] expected = { new[] { true, false }, new[] { false, false }, new[] { true, false }, new[] { false, false }, new[] { true, true },
				new[] { false, false }, new[] { true, false }, new[] { false, false }, new[] { true, true }, new[] { false, false } };
			// One screen per screen command: ten here, taken in pairs as busy and then done for
			// each step.
			Assert.Equal(expected.Length, screens.Count);
			for (int i = 0; i < expected.Length; i++)
			{
				// Each entry is (wheel shown, mask shown); the mask is expected only on the fifth
				// and ninth screens, during the slot upload and the gallery post.
				Assert.True(expected[i][0] == screens[i].Any(l => l.StartsWith(Wheel)), "wheel on screen " + i);
				Assert.True(expected[i][1] == screens[i].Contains(Mask), "mask on screen " + i);
			}
		}
	}
}
