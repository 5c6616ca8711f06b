/*
 * Shows a corner button that, when tapped, animates open into a panel listing other apps fetched
 * as JSON, and opens an entry's Android link when that row is tapped. Start publishes the static
 * instance, fixes the screen scale, enters IDLE and starts the list download, which fills
 * m_appInfoList and starts one icon download per entry. Update handles input for each state, while
 * OnGUI draws the matching view and itself moves EXPANDING to EXPANDED. FixedUpdate eases the
 * scroll offset. Update recomputes its hit rectangles separately from the rectangles OnGUI draws,
 * so the two must be changed together.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

public class MoreCoolApps : MonoBehaviour
{
	/// <summary>
	/// EXPANDING lasts half a second and is advanced by OnGUI. EXPANDED_EXITING lasts one Update
	/// and then returns to IDLE, drawing nothing.
	/// </summary>
	public enum State {
		IDLE,
		EXPANDING,
		EXPANDED,
		EXPANDED_EXITING
	}

	/// <summary>
	/// Row height in GUI pixels; unlike the button, it is not multiplied by m_scale.
	/// </summary>
	private const float m_listElementHeight = 80.0f;

	public string m_packageName;
	public Texture2D m_moreCoolAppsButton;
	public Texture2D m_moreCoolAppsButtonBlank;
	public Texture2D m_closeButton;
	public Texture2D m_elementBackground;
	public Texture2D m_listBackground;
	public Texture2D m_topTitle;
	public Texture2D m_white;

	public Font m_font;

	/// <summary>
	/// Multiplies m_scale for the corner button only; the expanded panel sizes from screen
	/// fractions and texture sizes.
	/// </summary>
	public float m_localSize = 1.25f;

	public class AppInfo {
		public string title;
		public string iconUrl;
		public Texture2D icon;
		public string appUrl_android;
		
		public IEnumerator DownloadIcon() {
			if (!iconUrl.StartsWith("http")) {
				iconUrl = "http://" + iconUrl;
			}
			iconUrl = iconUrl.Replace(" ", "%20");
			WWW request = new WWW(iconUrl);
			yield return request;            
			
			if (request.error != null) {
				Debug.LogError("MoreCoolApps::AppInfo::DownloadIcon -> failed to load '" + iconUrl + "': " + request.error);
			} else {
				icon = request.texture;
			}
		}
	}

	private ArrayList m_appInfoList = new ArrayList();

	/// <summary>
	/// Also true during EXPANDED_EXITING, which lasts a single frame.
	/// </summary>
	public static bool IsVisible()
	{
		if (m_moreCoolAppsInstance != null) {
			return m_moreCoolAppsInstance.GetState() != State.IDLE;
		}
		return false;
	}

	/// <summary>
	/// While the object is inactive, Update and OnGUI don't run, so the button is neither drawn nor
	/// clickable.
	/// </summary>
	public static void Enable( bool enable )
	{
		if( m_moreCoolAppsInstance != null ) {
			m_moreCoolAppsInstance.gameObject.SetActive( enable );
		}
	}

	// Static
	public static MoreCoolApps m_moreCoolAppsInstance = null;

	// Use this for initialization
	void Start()
	{
		m_moreCoolAppsInstance = this;

		// Starts the 8-second wiggle countdown from load time.
		m_lastWigglePlayed = Time.time;

		// Reference width 1536: on a 768-pixel-wide screen m_scale is 0.5, so with m_localSize
		// 1.25 the button is drawn at 0.625 of its texture size.
		m_scale = Screen.width / 1536.0f;
		_EnterState(State.IDLE);

		StartCoroutine(_DownloadAppList());
	}
	
	// Update is called once per frame
	void Update()
	{
		switch(m_state) {
		case State.IDLE:
			// Wiggle turns on 8 s after the last reset and the timer resets at 8.5 s, giving a
			// half-second wiggle every 8.5 s.
			float deltaWiggleTime = Time.time - m_lastWigglePlayed;
			if (deltaWiggleTime > 8.0f) {
				m_playWiggle = true;
				if (deltaWiggleTime > 8.5f) {
					m_lastWigglePlayed = Time.time;
				}
			} else {
				m_playWiggle = false;
			}

			if (Input.GetMouseButtonDown(0)) {
				// Input.mousePosition has its origin at the bottom left while GUI rects start at
				// the top left, so y is flipped.
				Vector2 pos = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
				// This hit area is 10 scaled pixels larger on every side than the texture drawn in
				// OnGUI, e.g. its right edge is Screen.width - 10*s rather than - 20*s.
				Rect r = new Rect(Screen.width - (m_moreCoolAppsButton.width + 30) * m_scale * m_localSize, Screen.height - (m_moreCoolAppsButton.height + 30) * m_scale * m_localSize, (m_moreCoolAppsButton.width + 20) * m_scale * m_localSize, (m_moreCoolAppsButton.height + 20) * m_scale * m_localSize);
				if (r.Contains(pos)) {
					_EnterState(State.EXPANDING);
				}
			}
			break;
		
		case State.EXPANDED:
			// Uses the list rect that OnGUI saved on an earlier frame.
			_Update_ListInput(m_savedListViewRect);

			if (Input.GetMouseButtonDown(0)) {
				Vector2 pos = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
				Vector2 buttonBlankSize = new Vector2(m_moreCoolAppsButtonBlank.width, m_moreCoolAppsButtonBlank.height);
				// Repeats the bounds and close-button rect from _OnGUI_Expanded at full expansion;
				// the close button is half the blank texture's width and keeps its aspect ratio.
				Rect bounds = new Rect(Screen.width * 0.05f, Screen.height * 0.05f, Screen.width * 0.9f, Screen.height * 0.9f);
				Rect r = new Rect(bounds.x + bounds.width - buttonBlankSize.x * 0.5f, bounds.y, buttonBlankSize.x * 0.5f, m_closeButton.height * (buttonBlankSize.x * 0.5f / m_closeButton.width));
				if( r.Contains( pos ) ) {
					_EnterState(State.EXPANDED_EXITING);
				}
			}
			break;
			
		case State.EXPANDED_EXITING:
			_EnterState(State.IDLE);
			break;
		}
	}

	void FixedUpdate()
	{
		// Lerp to the scrolling destination.
		m_currentScrollOffset = Vector2.Lerp(m_currentScrollOffset, m_currentScrollOffsetDestination, 0.2f);
	}
	
	void OnGUI()
	{	
		// Lower depth draws on top of GUI code using a higher value.
		GUI.depth = -2;
		switch(m_state) {
		case State.IDLE:
            // Rotates by up to 10 degrees at 5 Hz around the button's center while wiggling. The
            // matrix is reset right after so later GUI drawing is not rotated.
            GUIUtility.RotateAroundPivot(m_playWiggle?Mathf.Sin(Mathf.PI * Time.time * 10.0f) * 10.0f:0, new Vector2(Screen.width - (m_moreCoolAppsButton.width * 0.5f + 20) * m_scale * m_localSize, Screen.height - (m_moreCoolAppsButton.height * 0.5f + 20) * m_scale * m_localSize));
			GUI.DrawTexture(new Rect(Screen.width - (m_moreCoolAppsButton.width + 20) * m_scale * m_localSize, Screen.height - (m_moreCoolAppsButton.height + 20) * m_scale * m_localSize, m_moreCoolAppsButton.width * m_scale * m_localSize, m_moreCoolAppsButton.height * m_scale * m_localSize), m_moreCoolAppsButton);
			GUI.matrix = Matrix4x4.identity;
			break;
		case State.EXPANDING:
			// Doubled so the animation runs from 0 to 1 in 0.5 s. The final frame is clamped to 1,
			// so the list is also drawn on that frame.
			float deltaTime = (Time.time - m_stateTimeStart) * 2;
			if (deltaTime > 1.0f) {
				_EnterState(State.EXPANDED);
				deltaTime = 1.0f;
			}
			
			// Animate towards the expanded form.
			_OnGUI_Expanded(deltaTime);
			
			break;
			
		case State.EXPANDED:
			_OnGUI_Expanded(1.0f);

			break;
		}
	}

	/// <summary>
	/// animationVal 0 to 1 is the opening progress. Below 1 it eases with a sine, e.g. 0.5 becomes
	/// about 0.707, and the panel grows out of the button rect.
	/// </summary>
	private void _OnGUI_Expanded(float animationVal)
	{
		// Darken the screen.
		GUI.color = new Color(0, 0, 0, 0.2f * animationVal);
		GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), m_white);
		GUI.color = Color.white;
		
		Vector2 buttonBlankSize = new Vector2(m_moreCoolAppsButtonBlank.width, m_moreCoolAppsButtonBlank.height);
		Rect bounds = new Rect(Screen.width * 0.05f, Screen.height * 0.05f, Screen.width * 0.9f, Screen.height * 0.9f);
		
		if (animationVal < 1.0f) {
			animationVal = Mathf.Sin(animationVal * Mathf.PI * 0.5f);
			Rect buttonRect = new Rect(Screen.width - (m_moreCoolAppsButton.width + 20) * m_scale * m_localSize, Screen.height - (m_moreCoolAppsButton.height + 20) * m_scale * m_localSize, m_moreCoolAppsButton.width * m_scale * m_localSize, m_moreCoolAppsButton.height * m_scale * m_localSize);
			// Pushes the panel up and left by up to 40% of the screen mid-animation; sin is zero
			// at both ends, so it starts and finishes in place.
			Vector2 motionOffset = new Vector2(Mathf.Sin (animationVal * Mathf.PI) * -Screen.width * 0.4f, Mathf.Sin (animationVal * Mathf.PI) * -Screen.height * 0.4f);
			
			// Interpolate between the two rects, for the full screen rect.
			bounds.x = motionOffset.x + buttonRect.x - (buttonRect.x - bounds.x) * animationVal;
			bounds.y = motionOffset.y + buttonRect.y - (buttonRect.y - bounds.y) * animationVal;
			bounds.width = buttonRect.width - (buttonRect.width - bounds.width) * animationVal;
			bounds.height = buttonRect.height - (buttonRect.height - bounds.height) * animationVal;
			
			buttonBlankSize.x = buttonRect.width + (buttonBlankSize.x - buttonRect.width) * animationVal;
			buttonBlankSize.y = buttonRect.height + (buttonBlankSize.y - buttonRect.height) * animationVal;
			
			// Two full turns over the animation. This matrix stays in force for the panel, title
			// and close button until the reset below.
			GUIUtility.RotateAroundPivot(animationVal * 360.0f * 2.0f, new Vector2(bounds.x + bounds.width * 0.5f, bounds.y + bounds.height * 0.5f));       
			
			GUI.DrawTexture(bounds, m_moreCoolAppsButton);
			
			GUI.color = new Color(1,1,1, Mathf.Min(1.0f, animationVal * 6.0f));
		}
		
		// Draw the full screen content.
		_DrawTextureWithInsets(bounds, buttonBlankSize, m_moreCoolAppsButtonBlank);
		
		// Draw the list.
		GUI.color = new Color(0.9f, 0.9f, 0.9f, 1.0f);
		_DrawTextureWithInsets(new Rect(bounds.x + bounds.width * 0.01f, bounds.y + bounds.height * 0.15f, bounds.width * 0.98f, bounds.height * 0.84f), new Vector2(m_listBackground.width, m_listBackground.height), m_listBackground);
		GUI.color = Color.white;
		
		// Draw the 'top title'.
		Vector2 topTitleSize = new Vector2(m_topTitle.width * animationVal * 1.1f, m_topTitle.height * animationVal * 1.1f);
		GUI.DrawTexture(new Rect(bounds.x + bounds.width * 0.5f - topTitleSize.x * 0.47f, bounds.y + bounds.height * 0.15f - topTitleSize.y, topTitleSize.x, topTitleSize.y), m_topTitle);
		
		if (animationVal < 1.0f) {
			GUI.color = new Color(1,1,1, Mathf.Min(1.0f, animationVal * 3.0f));
		}
		
		
		// Draw close button.
		m_savedCloseButtonHeight = m_closeButton.height * (buttonBlankSize.x * 0.5f / m_closeButton.width);
		GUI.DrawTexture(new Rect(bounds.x + bounds.width - buttonBlankSize.x * 0.5f, bounds.y, buttonBlankSize.x * 0.5f, m_savedCloseButtonHeight), m_closeButton);
		GUI.color = Color.white;
		
		
		GUI.matrix = Matrix4x4.identity;
		

		// Only at full expansion, so the scrollable list never spins with the panel.
		if (animationVal == 1.0f) {
			_OnGUI_AppList(new Rect(bounds.x + bounds.width * 0.02f, bounds.y + bounds.height * 0.15f, bounds.width * 0.96f, bounds.height * 0.84f));
		}
	}

	public State GetState()
	{
		return m_state;
	}
	
	
	/// <summary>
	/// Called on a tap. Rows are laid out as in _OnGUI_AppList but without the scroll offset, since
	/// a tap needs the offset under 10 pixels. Row i starts at 10 + 85*i; the first row containing
	/// the pointer opens its URL.
	/// </summary>
	private void _Update_AppList()
	{
		Vector2 pos = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);

		// Check for clicks on the app links.
		float currentOffset = 10.0f;
		foreach (AppInfo appInfo in m_appInfoList) {
			Rect r = new Rect(m_savedListViewRect.x, m_savedListViewRect.y + currentOffset, m_savedListViewRect.width, m_listElementHeight);
			if (r.Contains(pos)) {
				Application.OpenURL(appInfo.appUrl_android);
                            return;
			}
			
			currentOffset += m_listElementHeight + 5.0f;
		}
	}

	// App List Scrolling.
	bool m_scrollInProgress;
	Vector2 m_initialScrollMousePos = Vector2.zero;
	/// <summary>
	/// Target that FixedUpdate eases m_currentScrollOffset toward.
	/// </summary>
	Vector2 m_currentScrollOffsetDestination = Vector2.zero;
	Vector2 m_currentScrollOffset = Vector2.zero;
	/// <summary>
	/// A press inside the list starts a drag. While the button is held, the offset follows the
	/// pointer exactly, without easing. On release, a drag shorter than 10 pixels counts as a tap,
	/// and the destination returns to zero.
	/// </summary>
	void _Update_ListInput(Rect viewRect)
	{
		if(Input.GetMouseButtonDown(0) && !m_scrollInProgress) {
			Vector2 pos = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
			if(viewRect.Contains(pos)) {
				m_scrollInProgress = true;
				m_initialScrollMousePos = pos;
			}
		} 
		else if(m_scrollInProgress) {
			if(Input.GetMouseButtonUp(0)) {

				// If the mouse and finger haven't moved much, then its a 'tap'.
				if (m_currentScrollOffset.magnitude < 10.0f) {
					_Update_AppList();
				}

				// End scrolling.
				m_scrollInProgress = false;
				m_currentScrollOffsetDestination = Vector2.zero;
			} else {

				// Record position so we can move our scrolling list.
				m_currentScrollOffset = m_currentScrollOffsetDestination = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y) - m_initialScrollMousePos;
			}
		}
	}
	
	// Draws all the 'other apps'.
	Rect m_savedListViewRect = new Rect(0, 0, 0, 0);
	void _OnGUI_AppList(Rect viewRect)
	{	
		// Saved for the input code, which runs in Update.
		m_savedListViewRect = viewRect;

		// The group clips to viewRect and makes the row coordinates below relative to its corner.
		GUI.BeginGroup(viewRect);
		
		// Apply scroll offset.
		float currentOffsetY = 10.0f + m_currentScrollOffset.y;
		
		// Draw each 'other app'.
		foreach (AppInfo appInfo in m_appInfoList) {
			GUI.color = new Color(1, 1, 1, 0.2f);
			GUI.DrawTexture(new Rect(1, currentOffsetY, viewRect.width - 2.0f, m_listElementHeight), m_elementBackground);
			GUI.color = Color.white;
			
			if (appInfo.icon != null) {
				GUI.DrawTexture(new Rect(5, currentOffsetY, m_listElementHeight, m_listElementHeight), appInfo.icon);
			}
			// Changes the shared skin's label settings, which also applies to other labels drawn
			// with this skin.
			GUI.skin.label.alignment = TextAnchor.MiddleLeft;
			GUI.skin.label.font = m_font;
			GUI.Label(new Rect(105, currentOffsetY, viewRect.width, m_listElementHeight), appInfo.title);
			
			currentOffsetY += m_listElementHeight + 5.0f;		
		}
		
		GUI.EndGroup();
	}
	
	// Helper function for drawing textures as full screen size centered resizable size with borders.
	private void _DrawTextureWithInsets(Rect r, Vector2 s, Texture2D t)
	{
		// Top left corner.
		GUI.DrawTextureWithTexCoords(new Rect(r.x, r.y, s.x * 0.5f, s.y * 0.5f), t, new Rect(0, 0.5f, 0.5f, 0.5f));
		// Top middle.
		GUI.DrawTextureWithTexCoords(new Rect(r.x + s.x * 0.5f, r.y, r.width - s.x, s.y * 0.5f), t, new Rect(0.5f, 0.5f, 0, 0.5f));
		// Top right corner.
		GUI.DrawTextureWithTexCoords(new Rect(r.x + r.width - s.x * 0.5f, r.y, s.x * 0.5f, s.y * 0.5f), t, new Rect(0.5f, 0.5f, 0.5f, 0.5f));
		// Right.
		GUI.DrawTextureWithTexCoords(new Rect(r.x + r.width - s.x * 0.5f, r.y + s.y * 0.5f, s.x * 0.5f, r.height - s.y), t, new Rect(0.5f, 0.5f, 0.5f, 0));
		// Bottom right corner.
		GUI.DrawTextureWithTexCoords(new Rect(r.x + r.width - s.x * 0.5f, r.y + r.height - s.y * 0.5f, s.x * 0.5f, s.y * 0.5f), t, new Rect(0.5f, 0, 0.5f, 0.5f));
		// Bottom middle.
		GUI.DrawTextureWithTexCoords(new Rect(r.x + s.x * 0.5f, r.y + r.height - s.y * 0.5f, r.width - s.x, s.y * 0.5f), t, new Rect(0.5f, 0, 0, 0.5f));
		// Bottom left corner.
		GUI.DrawTextureWithTexCoords(new Rect(r.x, r.y + r.height - s.y * 0.5f, s.x * 0.5f, s.y * 0.5f), t, new Rect(0, 0, 0.5f, 0.5f));
		// Left.
		GUI.DrawTextureWithTexCoords(new Rect(r.x, r.y + s.y * 0.5f, s.x * 0.5f, r.height - s.y), t, new Rect(0, 0.5f, 0.5f, 0));
		// Center.
		GUI.DrawTextureWithTexCoords(new Rect(r.x + s.x * 0.5f, r.y + s.y * 0.5f, r.width - s.x, r.height - s.y), t, new Rect(0.5f, 0.5f, 0, 0));
	}
	
	private void _EnterState(State newState)
	{
		m_state = newState;
		// The EXPANDING animation measures its progress from this time.
		m_stateTimeStart = Time.time;
	}
	
	/// <summary>
	/// Fetches JSON with an "apps" array. Entries without a bundleid, or whose bundleid equals
	/// m_packageName, are skipped. Missing title or URL keys leave those fields null. On any error,
	/// the list stays empty and the panel shows no rows.
	/// </summary>
	IEnumerator _DownloadAppList() {		
		// Request MD.
		WWW request = new WWW("http://moreapps.example/apppweek/apps.php");       
		yield return request;
		if (request.error != null) {
			Debug.LogError("MoreCoolApps::_DownloadAppList -> failed to retrieve message: " + request.error);
		} else {
			if (!string.IsNullOrEmpty(request.text)) {
				IDictionary root = (IDictionary) Json.Deserialize(request.text);

				IList appList = (IList)root["apps"];

				foreach (IDictionary appEntry in appList) {

					object bundleId = appEntry["bundleid"];
					if (bundleId != null && bundleId.ToString() != m_packageName) {
						AppInfo newApp = new AppInfo();
						
						object title = appEntry["title"];
						if (title != null) {
							newApp.title = title.ToString();
						}
						object iconUrl = appEntry["iconurl"];
						if (iconUrl != null) {
							newApp.iconUrl = iconUrl.ToString();
							// Icons load concurrently; each row shows its icon once its download
							// finishes.
							StartCoroutine(newApp.DownloadIcon());
						}

						object appUrl_android = appEntry["appurl_android"];
						if (appUrl_android != null) {
							newApp.appUrl_android = appUrl_android.ToString();
						}

						
						m_appInfoList.Add(newApp);
					}
				}
			} else {
				Debug.LogError("MoreCoolApps::_DownloadAppList -> retrieved message is empty!");
			}
		}
	}

	// Wiggle
	float m_lastWigglePlayed;
	/// <summary>
	/// Written by Update and read by OnGUI.
	/// </summary>
	bool m_playWiggle;

	// State
	float m_scale;
	bool m_initiallyDisabled;
	/// <summary>
	/// Zero, which is IDLE, until Start calls _EnterState.
	/// </summary>
	State m_state;
	float m_stateTimeStart;
	float m_savedCloseButtonHeight;
}
