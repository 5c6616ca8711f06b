// Builds each scene the way the engine would load it: its objects and components, the controllers' serialized
// fields (Serializable views created, blank placeholder textures named after their owner and field).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static class Scenes
{
	// Sizes of the placeholder textures whose size the layout depends on; the others are 128x128.
	static readonly Dictionary<string, int[]> s_sizes = new Dictionary<string, int[]>
	{
		{ "m_white", new[] { 4, 4 } }, { "m_closeButton", new[] { 64, 64 } }, { "m_captureButton", new[] { 200, 200 } },
		{ "m_flipCameraButton", new[] { 100, 100 } }, { "m_lock", new[] { 64, 64 } }, { "m_shareOnFbButton", new[] { 300, 100 } },
		{ "m_makeAnotherPhotoButton", new[] { 300, 100 } }, { "m_pinchText", new[] { 600, 80 } }, { "m_counterBox", new[] { 150, 60 } },
		{ "m_tutorial1", new[] { 600, 800 } }, { "m_tutorial2", new[] { 600, 800 } }, { "m_takePhotoTitle", new[] { 200, 60 } },
		{ "m_moreSlotsBigButton", new[] { 200, 300 } }, { "m_yourStatsButton", new[] { 250, 80 } }, { "m_makePublic", new[] { 300, 80 } },
		{ "m_likeIcon", new[] { 64, 64 } }, { "m_purchaseSlotMinButton", new[] { 300, 150 } }, { "m_claimActive", new[] { 300, 300 } },
		{ "m_claimActiveLikes", new[] { 300, 300 } }, { "m_dotOn", new[] { 24, 24 } }, { "m_dotOff", new[] { 24, 24 } },
		{ "m_takePhotoLogo", new[] { 300, 100 } }, { "m_progressBorder", new[] { 200, 30 } }, { "m_progressFiller", new[] { 200, 30 } },
		{ "m_unlockDiscount", new[] { 600, 100 } }, { "m_title", new[] { 300, 60 } }, { "m_likeButton", new[] { 120, 120 } },
		{ "m_likeSelectedButton", new[] { 120, 120 } }, { "m_shareFBButton", new[] { 120, 120 } }, { "m_removeButton", new[] { 80, 80 } },
		{ "m_likeShadow", new[] { 100, 100 } }, { "m_loadingWheel", new[] { 256, 256 } }, { "m_moreCoolAppsButton", new[] { 120, 120 } },
		{ "m_moreCoolAppsButtonBlank", new[] { 400, 400 } }, { "m_topTitle", new[] { 400, 80 } },
		{ "m_mainBackground", new[] { 1536, 2048 } }, { "m_startButton", new[] { 600, 150 } }, { "m_headGuidelines", new[] { 1536, 2048 } },
		{ "m_analysingBackground", new[] { 1536, 2048 } }, { "m_resultBackground", new[] { 1536, 2048 } },
		{ "m_shareOnFacebookButton", new[] { 600, 150 } }, { "m_takeAnotherOneButton", new[] { 600, 150 } }, { "m_jesusPortrait", new[] { 400, 500 } },
		{ "m_background", new[] { 1536, 2048 } }, { "m_facePosition", new[] { 1000, 1200 } }, { "m_explainBackground", new[] { 1536, 2048 } },
		{ "m_inGameBackground", new[] { 1536, 2048 } }, { "m_finishBackground", new[] { 1536, 2048 } }, { "m_takeAPictureButton", new[] { 800, 200 } },
		{ "m_readyButton", new[] { 800, 200 } }, { "m_gameRing", new[] { 1000, 1000 } }, { "m_replayButton", new[] { 300, 150 } },
	};

	public const string g_packageName = "com.example.beardbooth";
	/// <summary>
	/// Both are compile-time constants; the store link appends the package name.
	/// </summary>
	public const string g_linkToStore = "https://store.example/apps/details?id=" + g_packageName;

	public static void Build(string scene, bool admin)
	{
		switch (scene)
		{
			case "beard": _BuildBeard(admin); break;
			case "lookalike": _BuildLookAlike(); break;
			case "wobble": _BuildWobble(); break;
			// Program.Start calls this outside Command's try, so an unknown scene name ends the
			// program with this exception.
			default: throw new ArgumentException("unknown scene " + scene + " (beard, lookalike or wobble)");
		}
	}

	static void _BuildBeard(bool admin)
	{
		_Fill(new GameObject("LoadingWheel").AddComponent<LoadingWheel>());
		// _Fill returns its argument with its own type, so fields can be set straight after
		// filling.
		MoreCoolApps moreCoolApps = _Fill(new GameObject("MoreCoolApps").AddComponent<MoreCoolApps>());
		moreCoolApps.m_packageName = g_packageName;
		// This component is not passed through _Fill, so none of its fields get placeholders.
		new GameObject("_CheckForNewStuff").AddComponent<_CheckForNewStuff>();
		GameObject analytics = new GameObject("GeneralAnalytics");
		analytics.AddComponent<GeneralAnalytics>();
		// The wrapper's googleAnalytics field points at the component added on the same object.
		analytics.AddComponent<GoogleAnalyticsWrapper>().googleAnalytics = analytics.AddComponent<GoogleAnalyticsV3>();
		new GameObject("FlurryAnalytics").AddComponent<FlurryAnalyticsWrapper>().m_sessionId = "flurry-session-key";

		GameObject camera = _Camera();
		// _Fill creates the controller's nested views, and the chained field accesses below depend
		// on it. If a nested view were not created, the lines below would throw a
		// NullReferenceException.
		MainController2 controller = _Fill(camera.AddComponent<MainController2>());
		controller.m_webcamController.m_3dQuad = _Quad("WebcamQuad");
		controller.m_webcamController.m_camera = camera.GetComponent<Camera>();
		// The chained assignments give the controller and the purchase view the same strings.
		controller.m_linkToStore = controller.m_slotsView.m_inAppPurchaseView.m_linkToStore = g_linkToStore;
		controller.m_linkToAppLogo = controller.m_slotsView.m_inAppPurchaseView.m_linkToAppLogo = "https://store.example/images/beardbooth-logo.png";
		controller.m_postImageText = controller.m_slotsView.m_inAppPurchaseView.m_postImageText = "Made with the beard photo booth";
		controller.m_postTitle = controller.m_slotsView.m_inAppPurchaseView.m_postTitle = "Beard photo booth";
		controller.m_postCaption = controller.m_slotsView.m_inAppPurchaseView.m_postCaption = "Try a beard on!";
		controller.m_postDescription = controller.m_slotsView.m_inAppPurchaseView.m_postDescription = "Take photos with beards and share them.";
		controller.m_slotsView.m_inAppPurchaseView.m_key = "billing-public-key";
		controller.m_publicGalleryView.m_photoShareText = "A photo from the public beard gallery";
		// Set from the --admin argument.
		controller.m_publicGalleryView.m_adminEnabled = admin;
		controller.m_slotsView.m_initialSlotCount = 1;

		// beards 0-3 are open; the others unlock 1, 2, 3, 7 and 14 days after the first launch
		int[] unlockDays = { 0, 0, 0, 0, 1, 2, 3, 7, 14 };
		// One pattern per entry of unlockDays, so 9 patterns.
		controller.m_patternSelectionView.m_patterns = new PatternImage[unlockDays.Length];
		for (int i = 0; i < unlockDays.Length; i++)
		{
			PatternImage pattern = new PatternImage();
			pattern.texture = _Texture("beard_" + i, 400, 300);
			// Both locked and notifyOnUnlock are true exactly when the unlock day is above 0.
			pattern.locked = pattern.notifyOnUnlock = unlockDays[i] > 0;
			// Days become seconds: 1 day is 86400, 7 days are 604800 and 14 days are 1209600.
			pattern.timeUntilUnlocked = unlockDays[i] * 24 * 60 * 60;
			controller.m_patternSelectionView.m_patterns[i] = pattern;
		}
	}

	static void _BuildLookAlike()
	{
		GameObject camera = _Camera();
		JesusLookAlike_MainController controller = _Fill(camera.AddComponent<JesusLookAlike_MainController>());
		// This scene gets no LoadingWheel, unlike the beard and wobble scenes.
		controller.m_3dQuad = _Quad("WebcamQuad");
		controller.m_linkToStore = "https://store.example/apps/details?id=com.example.lookalike";
		controller.m_linkToAppLogo = "https://store.example/images/lookalike-logo.png";
	}

	static void _BuildWobble()
	{
		_Fill(new GameObject("LoadingWheel").AddComponent<LoadingWheel>());
		GameObject camera = _Camera();
		Wobler_MainController controller = _Fill(camera.AddComponent<Wobler_MainController>());
		controller.m_3dQuad = _Quad("WebcamQuad");
		controller.m_3dQuadPrefab = _Quad("MaskQuad");
		// The mask quad starts inactive, so the "screen" command does not list it.
		controller.m_3dQuadPrefab.SetActive(false);
		// The controller gets the material of the mask quad's renderer.
		controller.m_3dMaskMaterial = controller.m_3dQuadPrefab.renderer.material;
		controller.m_maskCount = 5;
	}

	static GameObject _Camera()
	{
		GameObject camera = new GameObject("Main Camera");
		camera.AddComponent<Camera>();
		camera.AddComponent<AudioSource>();
		return camera;
	}

	static GameObject _Quad(string name)
	{
		GameObject quad = new GameObject(name);
		// Each quad gets its own material named after it, such as "WebcamQuadMaterial".
		quad.AddComponent<Renderer>().material = new Material(name + "Material");
		return quad;
	}

	static Texture2D _Texture(string name, int width, int height)
	{
		Texture2D texture = new Texture2D(width, height);
		texture.name = name;
		return texture;
	}

	/// <summary>Fills what the scene file would: placeholder textures and fonts, and the Serializable views.</summary>
	static T _Fill<T>(T target)
	{
		// Only public instance fields are visited; other fields stay as they are.
		foreach (FieldInfo field in target.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			// Fields already set are kept. Value-type fields are boxed when read, so they are
			// never null and are always skipped.
			if (field.GetValue(target) != null)
				continue;
			int[] size;
			if (field.FieldType == typeof(Texture2D))
				field.SetValue(target, _Texture(target.GetType().Name + "." + field.Name, s_sizes.TryGetValue(field.Name, out size) ? size[0] : 128, s_sizes.TryGetValue(field.Name, out size) ? size[1] : 128));
			else if (field.FieldType == typeof(Font))
				field.SetValue(target, new Font { name = field.Name });
			else if (field.FieldType.IsDefined(typeof(SerializableAttribute), false) && field.FieldType.Assembly == typeof(MainController2).Assembly && !field.FieldType.IsArray)
				field.SetValue(target, _Fill(Activator.CreateInstance(field.FieldType)));
		}
		// The same instance comes back, so callers can chain on it.
		return target;
	}
}
