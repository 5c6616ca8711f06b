/*
 * Runs a paged grid picker for pattern images: it zooms in from a starting rect, fades in the
 * grid, and turns touches into page swipes, taps on patterns or a close press. The host calls
 * Initialize once, then UpdateUI and DrawUI each frame and FixedUpdateUI each physics step, and
 * reads GetState and GetSelectedImageIndex to react. Tapping a pattern that is still time-locked
 * asks whether to buy an unlock, and Android alert and in-app purchase events bring the view back
 * to browsing. Each lock test compares a pattern's timeUntilUnlocked with the seconds since first
 * launch, so patterns unlock over time without any call here.
 */
using UnityEngine;
using System;

[System.Serializable]
public class PatternSelectionView
{
#region Instance data.
	/// <summary>
	/// Items fill pages row by row; the pattern at index k sits on page k / m_itemsPerPage, in cell
	/// k % m_itemsPerPage.
	/// </summary>
	public PatternImage[] m_patterns;
	public Texture2D m_bg;
	public Texture2D m_closeButton;
	public Texture2D m_dotOn;
	public Texture2D m_dotOff;
	public Texture2D m_takePhotoLogo;
	public Texture2D m_lock;
	public Texture2D m_progressBorder;
	public Texture2D m_progressFiller;
	public Texture2D m_unlockNowButton;
	public Texture2D m_unlockDiscount;
	public Texture2D m_white;
	public Font m_titleFont;
	State m_state = State.IDLE;
	/// <summary>
	/// Ratio of screen width to a 768-pixel reference width, applied to every texture size; a
	/// 1536-wide screen gives 2.
	/// </summary>
	float m_scale;
	MonoBehaviour m_monoBehaviourInstance;
	float m_stateStartTime = 0.0f;
	float m_animationTime = 0.0f;
	/// <summary>
	/// Movement limit, in pixels, under which a press still counts as a tap; 2% of screen height,
	/// so 25.6 on a 1280-high screen.
	/// </summary>
	float m_maxDragForClick;
	
	/// <summary>
	/// Saved by DrawUI and read by _UpdateScroll for hit tests, so touches only line up once a
	/// frame has been drawn.
	/// </summary>
	Rect m_currentViewRect;
	/// <summary>
	/// Rect the dialog grows from during the IDLE zoom; set through SetInitialViewRect before
	/// drawing.
	/// </summary>
	Rect m_initialAnimationRect;
	
	int m_itemsPerPage;
	/// <summary>
	/// Index of the last page rather than a count, which is why page loops run up to and including
	/// it.
	/// </summary>
	int m_patternItemPageCount;
	int m_itemsHorizontally = 2;
	int m_itemsVertically = 3;
	
	bool m_scrollInProgress = false;
	Vector2 m_initialScrollTouchPosition = Vector2.zero;
	float m_scrollStartTime = 0.0f;
	
	/// <summary>
	/// m_scrollValue is the drawn horizontal offset; m_scrollValueDestination is the page-aligned
	/// offset FixedUpdateUI eases it toward.
	/// </summary>
	Vector2 m_scrollValue = Vector2.zero;
	Vector2 m_scrollValueDestination = Vector2.zero;
	Vector2 m_scrollPreviousValue = Vector2.zero;
	Vector2 m_scrollPreviousTouchPosition = Vector2.zero;
	
	Vector2 m_scrollAcceleration = Vector2.zero;
	
	/// <summary>
	/// Page the grid snaps to after a drag, kept between 0 and m_patternItemPageCount.
	/// </summary>
	int m_scrollPage = 0;
	
	/// <summary>
	/// Set once a drag moves past the tap limit and kept for the rest of that press, so dragging
	/// away and back never counts as a tap.
	/// </summary>
	bool m_scrollDragAppeared = false;
	
	float m_scrollDistanceScrolled = 0.0f;
	/// <summary>
	/// Stays -1 until an unlocked pattern is tapped.
	/// </summary>
	int m_selectedPattern = -1;
	
	/// <summary>
	/// Guards the purchase event handlers so that asking more than once does not add them twice.
	/// </summary>
	bool m_iapEventsAdded = false;
	
	/// <summary>
	/// After PATTERN_SELECTED or BACK_SELECTED, UpdateUI and DrawUI do nothing until Reset, so the
	/// caller must poll GetState and act.
	/// </summary>
	public enum State
	{
		IDLE,
		IDLE_FADEIN,
		PATTERN_SELECTED,
		BACK_SELECTED,
		QUESTION_IF_PROCEED_TO_IAP,
	}
#endregion // Instance data.
	
#region Methods.
	
	// Public methods.
	
	/// <summary>
	/// Initialize dialog.
	/// </summary>
	public void Initialize(MonoBehaviour monoBehaviourInstance)
	{
		// Every layout size scales from this factor, so the screen rect must be ready before
		// Initialize.
		m_scale = ScreenHelper.screen.width / 768.0f;
		m_maxDragForClick = Screen.height * 0.02f;
		
		m_monoBehaviourInstance = monoBehaviourInstance;
		
		m_itemsPerPage = m_itemsHorizontally * m_itemsVertically;
		// With 13 patterns and 6 per page this gives (13 - 1) / 6 = 2, so pages 0 to 2.
		m_patternItemPageCount = (m_patterns.Length - 1) / m_itemsPerPage;
		
		// Answers from the Android alert opened by _AskIfUnlock come back through this handler.
		EtceteraAndroidManager.alertButtonClickedEvent += _AlertButtonClicked;
		
		Reset();
		
		_SetupLocalNotifications();
	}
	
	/// <summary>
	/// Update logic of the dialog.
	/// </summary>
	public void UpdateUI()
	{
		switch (m_state)
		{
			case State.IDLE:
				// Multiplying by 3 makes each animation phase last a third of a second.
				m_animationTime = (Time.time - m_stateStartTime) * 3.0f;
				if (m_animationTime >= 1.0f)
				{
					_EnterState(State.IDLE_FADEIN);
				}
				break;
			case State.IDLE_FADEIN:
				m_animationTime = (Time.time - m_stateStartTime) * 3.0f;
				// Touches are only handled once the grid has fully faded in, and never while the
				// purchase question is open.
				if (m_animationTime > 1.0f)
				{
					_UpdateScroll();
				}
				break;
			case State.QUESTION_IF_PROCEED_TO_IAP:
				// Pins the grid at full opacity while the question is shown.
				m_animationTime = 1.0f;
				break;
		}
	}
	
	public void FixedUpdateUI()
	{	
		// Moves 20% of the remaining distance each step; a 720-pixel page change leaves about 576,
		// then 461 pixels, and so on, giving an ease-out snap.
		m_scrollValue = Vector2.Lerp(m_scrollValue, m_scrollValueDestination, 0.2f);
	}
	
	/// <summary>
	/// Draw the dialog.
	/// </summary>
	public void DrawUI(Rect viewRect)
	{
		m_currentViewRect = viewRect;
		
		switch (m_state)
		{
			case State.IDLE:
				if (m_animationTime > 1.0f)
				{
					m_animationTime = 1.0f;
				}
				// Sine easing maps 0..1 to 0..1, fast at first and slowing near the end.
				float currentAnimationTime = Mathf.Sin(Mathf.PI * m_animationTime * 0.5f);
				
				GUI.color = new Color(0.0f, 0.0f, 0.0f, currentAnimationTime * 0.4f);
				GUI.DrawTexture(ScreenHelper.screen, m_white);
				
				GUI.color = new Color(1.0f - 0.1f * currentAnimationTime, 1.0f - 0.12f * currentAnimationTime, 1.0f - 0.12f * currentAnimationTime, 1.0f);
				
				// Linear blend from the initial rect to the target rect by the eased time; at 0.5
				// each edge is halfway between them.
				viewRect = new Rect(
					m_initialAnimationRect.x + (viewRect.x - m_initialAnimationRect.x) * currentAnimationTime,
					m_initialAnimationRect.y + (viewRect.y - m_initialAnimationRect.y) * currentAnimationTime,
					m_initialAnimationRect.width + (viewRect.width - m_initialAnimationRect.width) * currentAnimationTime,
					m_initialAnimationRect.height + (viewRect.height - m_initialAnimationRect.height) * currentAnimationTime);
				
				PublicGalleryView._DrawTextureWithInsets(viewRect, new Vector2(m_bg.width * 0.5f, m_bg.height * 0.5f), m_bg);
				
				// Paper on top.
				
				Vector2 paperSize = new Vector2(viewRect.width * 0.9f, viewRect.width * 1.5f * 0.9f - viewRect.width * 0.05f);
				// Paper is 0.9 of the view width wide and 1.3 of it high; when that overflows a
				// short view it is shrunk to fit.
				if (paperSize.x > viewRect.width ||
					paperSize.y > viewRect.height)
				{
					paperSize = TextureResize.ResizeToMaxSize(new Vector2(viewRect.width, viewRect.height), new Vector2(viewRect.width * 0.9f, viewRect.width * 1.5f * 0.9f - viewRect.width * 0.05f));
				}
				
				// The paper and logo fade out as the zoom runs, leaving only the background when
				// IDLE ends.
				GUI.color = new Color(0.847058824f, 0.835294118f, 0.776470588f, 1.0f - m_animationTime);
				Rect paperRect = new Rect(viewRect.x + viewRect.width * 0.5f - paperSize.x * 0.5f, viewRect.y + viewRect.width * 0.05f, paperSize.x, paperSize.y);
				GUI.DrawTexture(paperRect, m_white);
				
				GUI.color = new Color(1.0f, 1.0f, 1.0f, 1.0f - m_animationTime);
				
				// The logo grows by the same ratio as the view width, so it keeps its size
				// relative to the zooming dialog.
				Vector2 logoSizeMul = new Vector2(viewRect.width / m_initialAnimationRect.width, viewRect.height / m_initialAnimationRect.height);
				
				Vector2 logoSize = new Vector2(m_takePhotoLogo.width * m_scale * logoSizeMul.x, m_takePhotoLogo.height * m_scale * logoSizeMul.x);
				if (logoSize.x > viewRect.width ||
					logoSize.y > viewRect.height)
				{
					logoSize = TextureResize.ResizeToMaxSize(new Vector2(viewRect.width, viewRect.height), new Vector2(m_takePhotoLogo.width * m_scale * logoSizeMul.x, m_takePhotoLogo.height * m_scale * logoSizeMul.x));
				}
				
				GUI.DrawTexture(new Rect(paperRect.x + paperRect.width * 0.5f - logoSize.x * 0.5f, paperRect.y + paperRect.height * 0.5f - logoSize.y * 0.5f, logoSize.x, logoSize.y), m_takePhotoLogo);
				
				GUI.color = Color.white;
				
				break;
			case State.IDLE_FADEIN:
			case State.QUESTION_IF_PROCEED_TO_IAP:
				if (m_animationTime > 1.0f)
				{
					m_animationTime = 1.0f;
				}
				float currentAnimationTime2 = Mathf.Sin(Mathf.PI * m_animationTime * 0.5f);
				
				// Same backdrop and background as at the end of the zoom, so the switch from IDLE
				// has no visible jump.
				GUI.color = new Color(0.0f, 0.0f, 0.0f, 0.4f);
				GUI.DrawTexture(ScreenHelper.screen, m_white);
				
				GUI.color = new Color(0.9f, 0.88f, 0.88f, 1.0f);
				PublicGalleryView._DrawTextureWithInsets(viewRect, new Vector2(m_bg.width * 0.5f, m_bg.height * 0.5f), m_bg);
				
				GUI.color = new Color(1.0f, 1.0f, 1.0f, currentAnimationTime2);
				// Close button.
				GUI.DrawTexture(new Rect(viewRect.x + m_closeButton.width * m_scale * 0.5f, viewRect.y + m_closeButton.height * m_scale * 0.5f, m_closeButton.width * m_scale, m_closeButton.height * m_scale), m_closeButton);
				
				// Inside the group, positions are relative to viewRect, so the list is laid out
				// from 0,0; the strip left out at the bottom is two dot heights for the page
				// indicator.
				GUI.BeginGroup(viewRect);
				_DrawPatternList(new Rect(0, 0, viewRect.width, viewRect.height - m_dotOn.height * m_scale * 2.0f), Screen.width * 0.05f, currentAnimationTime2);
				GUI.EndGroup();
				
				// Drawn after the list so countdowns and discount badges sit on top of the lock
				// icons.
				_DrawPatternUnlockTimers(new Rect(viewRect.x, viewRect.y, viewRect.width, viewRect.height - m_dotOn.height * m_scale * 2.0f), Screen.width * 0.05f, currentAnimationTime2);
				
				GUI.color = Color.white;
				break;
		}
	}
	
	/// <summary>
	/// Reset view.
	/// </summary>
	public void Reset()
	{
		m_scrollInProgress = false;
		// Returning to IDLE replays the zoom and fade from the start.
		_EnterState(State.IDLE);
	}
	
	/// <summary>
	/// Returns the state of the dialog.
	/// </summary>
	public State GetState()
	{
		return m_state;
	}
	
	public int GetSelectedImageIndex()
	{
		return m_selectedPattern;
	}
	
	public int GetUnlockedImageCount()
	{
		int unlockedImages = 0;
		// Counts time with DateTime against UserSettings.m_firstLaunchTime, while drawing and
		// selection use UserSettings.GetSecondsPassedAfterInitialLaunch.
		float totalTime = (float)DateTime.Now.Subtract(UserSettings.m_firstLaunchTime).TotalSeconds;
		for (int i = 0; i < m_patterns.Length; ++i)
		{
			bool locked = m_patterns[i].locked;
			
			if (locked)
			{
				// A locked pattern counts as unlocked once its wait has passed; with
				// timeUntilUnlocked 3600 and 4000 seconds elapsed it is counted.
				locked = m_patterns[i].timeUntilUnlocked > totalTime;
			}
			
			unlockedImages += locked ? 0 : 1;	
		}
		
		return unlockedImages;
	}
	
	public void SetInitialViewRect(Rect initialAnimationRect)
	{
		m_initialAnimationRect = initialAnimationRect;
	}
	
	// Private methods.
	
	void _EnterState(State newState)
	{
		// Analytics record the screen the app moves to after a pattern is picked.
		if (newState == State.PATTERN_SELECTED)
		{
			GeneralAnalytics.Instance().OnEnteredNewScreen(GeneralAnalytics.ScreenType.MAKE_A_PHOTO);
		}
		
		// Keeping the animation time when the question opens keeps the grid visible instead of
		// fading it in again.
		if (newState != State.QUESTION_IF_PROCEED_TO_IAP)
		{
			m_animationTime = 0.0f;
		}
		
		// Each phase of UpdateUI measures its time from this moment.
		m_stateStartTime = Time.time;
		m_state = newState;
	}
	
	void _DrawPatternList(Rect viewSize, float margin, float alpha)
	{	
		int secondsSinceInitialLaunch = UserSettings.GetSecondsPassedAfterInitialLaunch();
		
		// Each cell is the list area split into a 2 by 3 grid, less a margin on both sides; these
		// numbers must stay in step with _SelectPattern and _DrawPatternUnlockTimers.
		Vector2 viewItemSize = new Vector2(viewSize.width / m_itemsHorizontally - margin * 2.0f, viewSize.height / m_itemsVertically - margin * 2.0f);
		for (int p = 0; p <= m_patternItemPageCount; ++p)
		{
			// Pages sit one screen width apart; with the screen 720 wide and scrolled by 360, page
			// 0 is at -360 and page 1 at 360 and both are drawn, while page 2 at 1080 is skipped.
			float scrollOffset = p * Screen.width;
			
			// Early out if beyond screens.
			if (scrollOffset - m_scrollValue.x >= Screen.width ||
				scrollOffset - m_scrollValue.x + Screen.width <= 0.0f)
			{
				continue;
			}
			
			for (int i = 0; i < m_itemsPerPage; ++i)
			{
				int itemIndex = p * m_itemsPerPage + i;
				
				if (itemIndex >= m_patterns.Length)
				{
					break;
				}
				
				bool locked = m_patterns[itemIndex].locked;
				
				if (locked)
				{
					// Locked items are drawn at half alpha, and the color is set back to full
					// alpha just after the texture.
					locked = m_patterns[itemIndex].timeUntilUnlocked > secondsSinceInitialLaunch;
				}
				
				// Find position for item.
				Vector2 itemPosition = new Vector2(scrollOffset + viewSize.x + (i % m_itemsHorizontally) * (viewItemSize.x + margin * 2.0f) + margin - m_scrollValue.x + viewItemSize.x * 0.5f,
					+ viewSize.y + (i / m_itemsHorizontally) * (viewItemSize.y + margin * 2.0f) + margin + viewItemSize.y * 0.5f);
				
				if (locked)
				{
					GUI.color = new Color(1.0f, 1.0f, 1.0f, alpha * 0.5f);
				}
				
				// Draw pattern texture.
				Vector2 drawSize = TextureResize.ResizeToMaxSize(viewItemSize, new Vector2(m_patterns[itemIndex].texture.width, m_patterns[itemIndex].texture.height));
				GUI.DrawTexture(new Rect(itemPosition.x - drawSize.x * 0.5f, itemPosition.y - drawSize.y * 0.5f, drawSize.x, drawSize.y), m_patterns[itemIndex].texture);
				
				GUI.color = new Color(1.0f, 1.0f, 1.0f, alpha);
				
				// Draw lock on top and progress.
				if (locked)
				{
					GUI.DrawTexture(new Rect(itemPosition.x - m_lock.width * m_scale * 0.5f, itemPosition.y - m_lock.height * m_scale, m_lock.width * m_scale, m_lock.height * m_scale), m_lock);

					// Fraction of the wait that has passed; the filler's width and its texture
					// coordinates share it, so the fill image is cropped rather than squashed.
					float lockProgress = secondsSinceInitialLaunch / m_patterns[itemIndex].timeUntilUnlocked;

					GUI.DrawTextureWithTexCoords(new Rect(itemPosition.x - m_progressBorder.width * m_scale * 0.5f, itemPosition.y, m_progressBorder.width * m_scale * lockProgress, m_progressBorder.height * m_scale), m_progressFiller, new Rect(0, 0, lockProgress, 1));
					GUI.DrawTexture(new Rect(itemPosition.x - m_progressBorder.width * m_scale * 0.5f, itemPosition.y, m_progressBorder.width * m_scale, m_progressBorder.height * m_scale), m_progressBorder);
				}
			}
		}
		
		// Draw pattern page indicator.
		if (m_patternItemPageCount > 0)
		{
			// Centers the row of dots: with 3 pages, dots 20 pixels wide and a 36-pixel gap on a
			// 720 screen, it starts at 360 - 84 + 18 = 294 and ends at 426, centered on 360.
			float drawPosX = Screen.width * 0.5f - (m_patternItemPageCount + 1) * (m_dotOn.width * m_scale + Screen.width * 0.05f) * 0.5f + Screen.width * 0.025f;
			Texture2D tex = null;
			for (int p = 0; p <= m_patternItemPageCount; ++p)
			{
				if (p == m_scrollPage)
				{
					tex = m_dotOn;
				}
				else
				{
					tex = m_dotOff;
				}
				GUI.DrawTexture(new Rect(0 + drawPosX, viewSize.y + viewSize.height, tex.width * m_scale, tex.height * m_scale), tex);
				drawPosX += tex.width * m_scale + Screen.width * 0.05f;
			}
		}
	}
	
	void _DrawPatternUnlockTimers(Rect viewSize, float margin, float alpha)
	{
		float scale = m_scale;
		float invScale = 1.0f / scale;
		// Rects here are divided by m_scale because labels and badges are drawn under a GUI.matrix
		// that scales by m_scale, so text grows with the screen while positions still land on
		// screen pixels.
		GUI.BeginGroup(new Rect(viewSize.x * invScale, viewSize.y * invScale, viewSize.width * invScale, viewSize.height * invScale));
		int secondsSinceInitialLaunch = UserSettings.GetSecondsPassedAfterInitialLaunch();
		
		Vector2 viewItemSize = new Vector2(viewSize.width / m_itemsHorizontally - margin * 2.0f, viewSize.height / m_itemsVertically - margin * 2.0f);
		
		for (int p = 0; p <= m_patternItemPageCount; ++p)
		{
			float scrollOffset = p * Screen.width;
			
			// Early out if beyond screens.
			if (scrollOffset - m_scrollValue.x >= Screen.width ||
				scrollOffset - m_scrollValue.x + Screen.width <= 0.0f)
			{
				continue;
			}
			
			// Number of still-locked patterns on this page; it picks the discount badge placement
			// below.
			int patternsLocked = 0;
			for (int i = 0; i < m_itemsPerPage; ++i)
			{
				int itemIndex = p * m_itemsPerPage + i;
				
				if (itemIndex >= m_patterns.Length)
				{
					break;
				}
				
				bool locked = m_patterns[itemIndex].locked;
				
				if (locked)
				{
					locked = m_patterns[itemIndex].timeUntilUnlocked > secondsSinceInitialLaunch;
					
					if (locked)
					{
						patternsLocked++;
					}
					
				}
				
				if (locked)
				{
					// Find position for item.
					Vector2 itemPosition = new Vector2(scrollOffset + (i % m_itemsHorizontally) * (viewItemSize.x + margin * 2.0f) + margin - m_scrollValue.x + viewItemSize.x * 0.5f,
						(i / m_itemsHorizontally) * (viewItemSize.y + margin * 2.0f) + margin + viewItemSize.y * 0.5f);
						
					// Draw counter on timer.
					double totalSeconds = m_patterns[itemIndex].timeUntilUnlocked - secondsSinceInitialLaunch;
					string totalSecondsString = string.Empty;
					
					// Units above the first non-zero one are left out, and once one is shown every
					// smaller one is too; 3605 seconds gives "1h 0m 5s".
					int days = (int)(totalSeconds / (60 * 60 * 24));
					if (days > 0)
					{
						totalSecondsString += days.ToString() + "d ";
					}
					
					int hours = (int)((totalSeconds - days * (60 * 60 * 24)) / (60 * 60));
					if (days > 0 || hours > 0)
					{
						totalSecondsString += hours.ToString() + "h ";
					}
					
					int minutes = (int)((totalSeconds - days * (60 * 60 * 24) - hours * (60 * 60)) / 60);
					if (days > 0 || hours > 0 || minutes > 0)
					{
						totalSecondsString += minutes.ToString() + "m ";
					}
					
					int seconds = (int)(totalSeconds - days * (60 * 60 * 24) - hours * (60 * 60) - minutes * 60);
					if (days > 0 || hours > 0 || minutes > 0 || seconds > 0)
					{
						totalSecondsString += seconds.ToString() + "s";
					}
					
					GUI.color = new Color(0.0f, 0.0f, 0.0f, alpha);
					GUI.matrix = Matrix4x4.Scale(new Vector3(scale, scale, scale));
					GUI.skin.label.font = m_titleFont;
					GUI.skin.label.alignment = TextAnchor.MiddleCenter;
					GUI.Label(new Rect((itemPosition.x - m_progressBorder.width * m_scale * 0.5f) * invScale, itemPosition.y * invScale, m_progressBorder.width * m_scale * invScale, m_progressBorder.height * m_scale * invScale), totalSecondsString);
					GUI.color = new Color(1.0f, 1.0f, 1.0f, alpha);
					GUI.matrix = Matrix4x4.identity;
				}
			}
			// Draw unlock discount counter.
			GUI.matrix = Matrix4x4.Scale(new Vector3(scale, scale, scale));
			// More than four locked items centers the badge vertically; three or four put its top
			// edge at the middle.
			if (patternsLocked > 4)
			{
				// Scales the badge to the list width less the margins, keeping its aspect; a
				// 600-pixel badge in a 720 view with 36 margins gets 648 / 600 = 1.08.
				float resizeScale = (viewSize.width - margin * 2.0f) / m_unlockDiscount.width;
				GUI.DrawTexture(new Rect((scrollOffset + margin - m_scrollValue.x) * invScale, (viewSize.height * 0.5f - m_unlockDiscount.height * 0.5f * resizeScale) * invScale, m_unlockDiscount.width * resizeScale * invScale, m_unlockDiscount.height * resizeScale * invScale), m_unlockDiscount);
			}
			else if (patternsLocked > 2)
			{
				float resizeScale = (viewSize.width - margin * 2.0f) / m_unlockDiscount.width;
				GUI.DrawTexture(new Rect((scrollOffset + margin - m_scrollValue.x) * invScale, (viewSize.height * 0.5f) * invScale, m_unlockDiscount.width * resizeScale * invScale, m_unlockDiscount.height * resizeScale * invScale), m_unlockDiscount);
			}
			else if (patternsLocked > 0)
			{
				float resizeScale = (viewSize.width - margin * 2.0f) / m_unlockDiscount.width;
				
				// With one or two locked items, the badge goes near the top on the last page and
				// near the bottom on other pages.
				if (p == m_patternItemPageCount)
				{
					GUI.DrawTexture(new Rect((scrollOffset + margin - m_scrollValue.x) * invScale, (viewSize.height * 0.2f - m_unlockDiscount.height * 0.5f * resizeScale) * invScale, m_unlockDiscount.width * resizeScale * invScale, m_unlockDiscount.height * resizeScale * invScale), m_unlockDiscount);
				}
				else
				{
					GUI.DrawTexture(new Rect((scrollOffset + margin - m_scrollValue.x) * invScale, (viewSize.height * 0.8f - m_unlockDiscount.height * 0.5f * resizeScale) * invScale, m_unlockDiscount.width * resizeScale * invScale, m_unlockDiscount.height * resizeScale * invScale), m_unlockDiscount);
				}
			}
			// Restoring the matrix after each page keeps later GUI drawing unscaled.
			GUI.matrix = Matrix4x4.identity;
		}
		
		GUI.EndGroup();
	}
	
	void _UpdateScroll()
	{
		// Mouse positions count up from the bottom, GUI rects down from the top, so y is flipped.
		Vector2 touchPos = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
		
		if (!m_scrollInProgress)
		{
			if (Input.GetMouseButtonDown(0))
			{
				// The hit area is twice the button size from the view corner, covering the button
				// drawn half its size in from that corner.
				Rect closeButtonPosition = new Rect(m_currentViewRect.x, m_currentViewRect.y, m_closeButton.width * m_scale * 2.0f, m_closeButton.height * m_scale* 2.0f);
				if (closeButtonPosition.Contains(touchPos))
				{
					_EnterState(State.BACK_SELECTED);
					return;
				}
				
				// Presses outside the dialog are ignored and start no drag.
				if (m_currentViewRect.Contains(touchPos))
				{
					m_scrollStartTime = Time.time;
					
					m_initialScrollTouchPosition = touchPos;
					m_scrollInProgress = true;
					m_scrollDragAppeared = false;
				}
			}
		}
		else
		{
			// While the finger is down the grid follows it directly; setting the destination too
			// stops FixedUpdateUI from pulling it back toward the page.
			m_scrollValueDestination = m_scrollValue = m_initialScrollTouchPosition - touchPos + new Vector2(m_scrollPage * Screen.width, 0.0f);
			
			Vector2 dragVector = touchPos - m_initialScrollTouchPosition;
			
			if (Mathf.Abs(dragVector.x) > m_maxDragForClick)
			{
				// The flag is sticky, so a press that wandered past the limit cannot become a tap
				// on release.
				m_scrollDragAppeared = true;
			}
			
			// Dragging more than half a screen left moves to the next page, right to the previous
			// one.
			if (Input.GetMouseButtonUp(0))
			{
				// Start scroll.
				// The actual scroll has to appear between m_maxDragForClick limits.
				
				if ((touchPos - m_initialScrollTouchPosition).x < Screen.width * (-0.5f))
				{
					m_scrollPage++;
				}
				else if ((touchPos - m_initialScrollTouchPosition).x > Screen.width * 0.5f)
				{
					m_scrollPage--;
				}
				else
				{
					// A quick flick also turns the page: at most 0.2 seconds and more than six
					// times the tap limit, 153.6 pixels on a 1280-high screen, moving opposite to
					// the drag direction.
					float touchDuration = Time.time - m_scrollStartTime;
					
					if (touchDuration <= 0.2f &&
						Mathf.Abs((touchPos - m_initialScrollTouchPosition).x) > m_maxDragForClick * 6.0f)
					{
						int dragDirection = (int)Mathf.Sign((touchPos - m_initialScrollTouchPosition).x);
						m_scrollPage -= dragDirection;
					}
					else
					{
						// Check that there is no scrolling.
						if (Mathf.Abs((touchPos - m_initialScrollTouchPosition).x) <= m_maxDragForClick &&
							!m_scrollDragAppeared)
						{
							if (_SelectPattern(new Rect(m_currentViewRect.x, m_currentViewRect.y, m_currentViewRect.width, m_currentViewRect.height - m_dotOn.height * m_scale * 2.0f), Screen.width * 0.05f, touchPos))
							{
								_EnterState(State.PATTERN_SELECTED);
							}
							// The drag ends here; returning skips the page clamp and snap below.
							m_scrollInProgress = false;
							return;
						}
					}
				}
				
				// Page changes above can step past the first or last page, so the index is clamped
				// before snapping.
				if (m_scrollPage < 0)
				{
					m_scrollPage = 0;
				}
				if (m_scrollPage > m_patternItemPageCount)
				{
					m_scrollPage = m_patternItemPageCount;
				}
				
				// Only the destination is set; FixedUpdateUI eases the visible offset to it.
				m_scrollValueDestination = new Vector2(m_scrollPage * Screen.width, 0.0f);
				
				m_scrollInProgress = false;
			}
		}
	}
	
	bool _SelectPattern(Rect viewSize, float margin, Vector2 selectionPoint)
	{
		int secondsSinceInitialLaunch = UserSettings.GetSecondsPassedAfterInitialLaunch();
		
		Vector2 viewItemSize = new Vector2(viewSize.width / m_itemsHorizontally - margin * 2.0f, viewSize.height / m_itemsVertically - margin * 2.0f);
		// Length / m_itemsPerPage can be one page past the last, whose first index fails the
		// length check and ends that page's loop.
		for (int p = 0; p <= m_patterns.Length / m_itemsPerPage; ++p)
		{
			for (int i = 0; i < m_itemsPerPage; ++i)
			{
				
				float scrollOffset = p * Screen.width;
				int itemIndex = p * m_itemsPerPage + i;
				
				if (itemIndex >= m_patterns.Length)
				{
					break;
				}
				
				bool locked = m_patterns[itemIndex].locked;
				
				if (locked)
				{
					locked = m_patterns[itemIndex].timeUntilUnlocked > secondsSinceInitialLaunch;
				}
				
				// The hit area is the whole cell, not the fitted texture, shifted by the current
				// scroll so it matches what is on screen.
				if (new Rect(scrollOffset + viewSize.x + (i % m_itemsHorizontally) * (viewItemSize.x + margin * 2.0f) + margin - m_scrollValue.x, viewSize.y + (i / m_itemsHorizontally) * (viewItemSize.y + margin * 2.0f) + margin, viewItemSize.x, viewItemSize.y).Contains(selectionPoint))
				{
					if (!locked)
					{
						m_selectedPattern = itemIndex;
					}
					else
					{
						// A locked hit opens the purchase question and returns false, so the
						// caller does not enter PATTERN_SELECTED.
						_AskIfUnlock();
						return false;	
					}
					return true;
				}
			}	
		}
		
		return false;
	}
	
	void _AskIfUnlock()
	{
		GeneralAnalytics.Instance().OnEnteredNewScreen(GeneralAnalytics.ScreenType.IAP_UNLOCK);
		
		// In the macOS editor there is no alert, so the question state is entered first and then
		// answered Yes at once; _AlertButtonClicked ignores calls made outside that state.
		if (Application.platform == RuntimePlatform.OSXEditor)
		{
			m_scrollInProgress = false;
			_EnterState(State.QUESTION_IF_PROCEED_TO_IAP);
			_AlertButtonClicked("Yes");
		}
		else
		{
			// The answer arrives later through alertButtonClickedEvent, handled by
			// _AlertButtonClicked.
			EtceteraAndroid.showAlert("Unlock all beards and remove Ads?", 
				"You can unlock all beards instantly and remove the Ads for only $0.99! Proceed with the purchase?", "No", "Yes");
			_EnterState(State.QUESTION_IF_PROCEED_TO_IAP);
		}
	}
	
	void _SetupLocalNotifications()
	{
		// The PlayerPrefs flag keeps notifications from being scheduled again on later runs.
		if (!PlayerPrefs.HasKey("local_notifications_setup"))
		{
			foreach (PatternImage pi in m_patterns)
			{
				if (pi.notifyOnUnlock)
				{
					EtceteraAndroid.scheduleNotification((long)pi.timeUntilUnlocked, "New beard unlocked!", "Try out a new beard just unlocked in Beard PhotoBooth!", "New beard unlocked!", "");
				}
			}
			
			PlayerPrefs.SetInt("local_notifications_setup", 1);
			PlayerPrefs.Save();
		}
	}
	
	void _AlertButtonClicked(string buttonName)
	{
		if (m_state == State.QUESTION_IF_PROCEED_TO_IAP)
		{
			if (buttonName == "Yes")
			{
				InAppPurchaseView iapView = InAppPurchaseView.Instance();
				
				if (iapView != null)
				{
					// The state stays QUESTION_IF_PROCEED_TO_IAP while the purchase runs, which is
					// what both purchase handlers check.
					if (!m_iapEventsAdded)
					{
						InAppPurchaseView.purchaseSucceededEvent += _IAPPurchaseSucceeded;
						InAppPurchaseView.purchaseFailedEvent += _IAPPurchaseFailed;
						m_iapEventsAdded = true;
					}
					iapView.PurchaseIAP("mustache_unlock_gallery_01");
				}
			}
			else
			{
				// Set directly rather than through _EnterState, so the start time from opening the
				// question is kept and the fade-in is measured from then.
				m_state = State.IDLE_FADEIN;
			}
		}
	}
	
	void _IAPPurchaseSucceeded(string productId)
	{
		// Events for other products, or arriving while this view is not asking, are ignored.
		if (m_state == State.QUESTION_IF_PROCEED_TO_IAP &&
			productId == "mustache_unlock_gallery_01")
		{
			// Unlock all galleries.
			UserSettings.SetBeardsToUnlocked();
			m_state = State.IDLE_FADEIN;
			
			InAppPurchaseView iapView = InAppPurchaseView.Instance();
			if (iapView != null)
			{
				iapView.PurchaseValueExecuted();
				iapView.Reset();
			}
			
			// Remove Admob ads.
			GoogleAds.Remove();
			// The screen rect is refreshed after the ads are removed, and m_scale and later layout
			// are read from it.
			ScreenHelper.UpdateScreenRect();
			
		}
	}
	
	void _IAPPurchaseFailed()
	{
		// A failed purchase returns to browsing with patterns still locked and resets the purchase
		// view.
		if (m_state == State.QUESTION_IF_PROCEED_TO_IAP)
		{
			m_state = State.IDLE_FADEIN;
			
			InAppPurchaseView iapView = InAppPurchaseView.Instance();
			if (iapView != null)
			{
				iapView.Reset();
			}
		}
	}
	
#endregion // Methods.
}
