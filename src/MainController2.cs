using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Prime31;

public class MainController2 : MonoBehaviour {

	// abstract properties and material
	public WebCamController m_webcamController;
	public TutorialView m_tutorialView;
	public SlotsView m_slotsView;
	public PatternSelectionView m_patternSelectionView;
	public PublicGalleryView m_publicGalleryView;

	public string m_linkToStore;
	public string m_linkToAppLogo;
	public string m_postImageText;
	public string m_postTitle;
	public string m_postCaption;
	public string m_postDescription;
	public string m_postTitle_IOS;
	
	public Texture2D m_unlockAllButton;
	public Texture2D m_lock;
	public Texture2D m_closeButton;
	public Texture2D m_captureButton;
	public Texture2D m_flipCameraButton;
	public Texture2D m_unlockThisButton;
	public Texture2D m_shareOnFbButton;
	public Texture2D m_makeAnotherPhotoButton;
	public Texture2D m_voteButton;
	public Texture2D m_votedButton;
	public Texture2D m_removeButton;
	public Texture2D m_loadingWheel;
	public Texture2D m_pinchText;

	public Texture2D m_counterBox;
	public Texture2D m_white;

	public Font m_publicGalleryFont;

	// iphone specific for encoding
	private JPGEncoder m_jpgEncoder;

	// state
	private enum State {
		TUTORIAL = 0,
		MENU,
		PATTERN_SELECTION,

		PRE_PHOTO,
		PHOTO,
		PRE_TAKING_PHOTO,
		TAKING_PHOTO,
		PHOTO_TAKEN_ASK_IF_UPLOAD_TO_PUBLIC,
		PHOTO_TAKEN,

		SHARING_ON_FB,
		UNLOCK_BY_POSTING_ON_FB,
	};

	private State m_state;
	private float m_stateTimeStart;

	// scale adjustment
	private float m_scale = 1.0f;

	// gui properties
	private float m_maxDragForClick;

	private Rect m_itemListView = new Rect(Screen.width * 0.05f, Screen.width * 0.05f, Screen.width - Screen.width * 0.1f, (Screen.width - Screen.width * 0.1f) * 0.666f);

	private bool m_scrollInProgress;
	private float m_scrollStartTime;
	private Vector2 m_initialScrollTouchPosition = Vector2.zero;
	private Vector2 m_scrollValue = Vector2.zero;
	private Vector2 m_scrollValueDestination = Vector2.zero;
	private Vector2 m_scrollPreviousValue = Vector2.zero;
	private Vector2 m_scrollPreviousTouchPosition = Vector2.zero;
	private Vector2 m_scrollAcceleration = Vector2.zero;
	private int m_scrollPage;

	private bool m_scrollDragAppeared;
	private float m_scrollDistanceScrolled;

	//multitouch adjusting
	private float m_initialAverageTouchDistance;
	private float m_initial2TouchAngle;
	private bool m_pinchInProgress;
	private Vector2 m_initialAverageTouchPoint = Vector2.zero;
	private int m_pinchDirection;
	private Vector2 m_patternLastOffset;
	private float m_patternLastScale;
	private float m_patternLastAngle;

	// GUITextures
	private int m_itemsHorizontally = 3;
	private int m_itemsVertically = 2;
	private int m_itemsPerPage;
	private int m_patternItemPageCount;

	private bool m_inAppsEnabled = true;

	// selected image data
	private int m_selectedPattern;
	private string m_stringCapturedFramePath = string.Empty;
	private bool m_bSaveCapturedFrameToDisk;
	private Texture2D m_texCapturedFrame;
	private Vector2 m_maxPhotoStorageSize = new Vector2(400.0f, 600.0f);

	// news message shown over the current screen
	private string m_messageText;
	private string m_messageUrl;
	private Texture2D m_messageImage;

	
	// Use this for initialization
	void Start () {

		// calculate the screen scale
		m_scale = Screen.width / 768.0f;
		m_maxDragForClick = Screen.height * 0.02f;

		// initialize the user settings system
		UserSettings.Initialize(this);
		GoogleAds.Initialize();
		
		// initialize the screen helper
		ScreenHelper.Initialize();
		
		// start the Facbook system if available
		FacebookAndroid.init(true);

		// add event handlers
		FacebookManager.sessionOpenedEvent += _loggedInToFacebookEvent;
		FacebookManager.reauthorizationSucceededEvent += _reauthorizationToFacebookSucceededEvent;
		FacebookManager.loginFailedEvent += _loginToFacebookFailedEvent;
		FacebookManager.dialogCompletedWithUrlEvent += _dialogCompletedWithUrlEvent;
		FacebookManager.dialogFailedEvent += _dialogFailedEvent;

		EtceteraAndroidManager.alertButtonClickedEvent += _AlertButtonClicked;

		// initialize webcam
		m_webcamController.Init();
		m_webcamController.InitializeWebcam(1);

		m_itemsPerPage = m_itemsHorizontally * m_itemsVertically;
		m_patternItemPageCount = (m_patternSelectionView.m_patterns.Length - 1) / m_itemsPerPage;

		// check unlocked patterns
		if (m_inAppsEnabled)
		{
			_CheckUnlockedPatterns();
		}

		m_tutorialView.Initialize(this);

		m_slotsView.Initialize(this);
		m_patternSelectionView.Initialize(this);
		m_publicGalleryView.Initialize(this);

		// the tutorial is shown until it has been passed once
		_EnterState(PlayerPrefs.GetInt("tutorial_passed", 0) == 1 ? State.MENU : State.TUTORIAL);

		// ask for more reviews
		_AskForReview();
	}

	private void Update()
	{
		if (m_bSaveCapturedFrameToDisk == true)
		{
			m_bSaveCapturedFrameToDisk = false;
			if (Application.platform == RuntimePlatform.Android)
			{
				StartCoroutine(_SaveCapturedFrame_Android());
			}
			else if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				// the captured frame is not saved on this platform
			}
			else
			{
				StartCoroutine(_SaveCapturedFrame_Android());
			}
		}

		if (m_messageImage != null)
		{
			_Update_Message();
			return;
		}

		if (MoreCoolApps.IsVisible() == true)
		{
			return;
		}

		if (m_slotsView.IsInAppViewEnabled() == true)
		{
			m_slotsView.ProcessInAppPurchaseStates();
			return;
		}

		switch(m_state)
		{
		case State.TUTORIAL:
			m_tutorialView.UpdateUI();

			if (m_tutorialView.GetState() == TutorialView.State.CLOSE_SELECTED)
			{
				PlayerPrefs.SetInt("tutorial_passed", 1);
				PlayerPrefs.Save();

				// give 10 free slots if it was purchase before
				if(PlayerPrefs.GetInt("unlock_gallery_inapp", 0) == 1)
				{
					EtceteraAndroid.showAlert("Congratulations!", "As a token of our gratitude for your previous purchase - we give you 10 additional photo slots for free!", "OK");
					m_slotsView.AddSlots(10);
				}

				_EnterState(State.MENU);
			}
			break;

		case State.MENU:
			if (m_publicGalleryView.GetState() != PublicGalleryView.State.FOCUSED)
			{
				m_slotsView.UpdateUI(); 
				
				if (m_slotsView.GetState() == SlotsView.State.SLOT_SELECTED)
				{
					_EnterState(State.PATTERN_SELECTION);
					m_patternSelectionView.Reset();
					m_slotsView.Reset();
					m_patternSelectionView.SetInitialViewRect(m_slotsView.GetSelectedImageRect());
					break;
				}
				else if(m_slotsView.IsYourStatsViewEnabled() == true)
				{
					// do not touch the public gallery if someone is touching button in the 'myStats' view
					break;
				}
			}

			m_publicGalleryView.UpdateUI();
			break;

		case State.PATTERN_SELECTION:
			m_patternSelectionView.UpdateUI();
			
			if (m_patternSelectionView.GetState() == PatternSelectionView.State.BACK_SELECTED)
			{
				_EnterState(State.MENU);
			}
			else if (m_patternSelectionView.GetState() == PatternSelectionView.State.PATTERN_SELECTED)
			{
				m_selectedPattern = m_patternSelectionView.GetSelectedImageIndex();
				_EnterState(State.PRE_PHOTO);
			}
			
			if (m_patternSelectionView.GetState() != PatternSelectionView.State.IDLE &&
				m_patternSelectionView.GetState() != PatternSelectionView.State.IDLE_FADEIN &&
			    m_patternSelectionView.GetState() != PatternSelectionView.State.QUESTION_IF_PROCEED_TO_IAP)
			{
				m_patternSelectionView.Reset();
			}
			break;
			
		case State.PRE_PHOTO:
			_EnterState(State.PHOTO);
			break;
			
		case State.PHOTO:
			m_webcamController.UpdateAspect();
			_Update_Photo(m_scrollValue.x);
			_Update_MultitouchAdjuster();
			break;
			
		case State.TAKING_PHOTO:
		case State.PHOTO_TAKEN:
		case State.UNLOCK_BY_POSTING_ON_FB:
			_Update_PhotoTakenUI();
			break;
		}
	}

	private void FixedUpdate()
	{
		// always advance to the current scroll value.
		m_scrollValue = Vector2.Lerp(m_scrollValue, m_scrollValueDestination, 0.2f);

		m_slotsView.FixedUpdateUI();
		m_patternSelectionView.FixedUpdateUI();
		m_publicGalleryView.FixedUpdateUI();
	}
	
	private void OnGUI()
	{
		if(Event.current.type != EventType.Repaint)
			return;

		Rect screen = ScreenHelper.screen;

		// draw up if not purchased
		if (PlayerPrefs.GetInt("unlock_gallery_inapp") == 0)
		{
			GUI.color = Color.black;
			GUI.DrawTexture(new Rect(0.0f, 0.0f, Screen.width, screen.y), m_white);
			GUI.color = Color.white;
		}

		switch(m_state)
		{
		case State.TUTORIAL:
		case State.MENU:

			if (m_slotsView.GetState() != SlotsView.State.YOUR_STATS)
			{
				m_slotsView.DrawUI(new Rect(screen.x + 0.0f, screen.y, screen.width, screen.height * 0.7f));
			}

			m_publicGalleryView.DrawUI(new Rect(screen.x + 0.0f, screen.y + screen.height * 0.7f, screen.width, screen.height * 0.3f));

			// 'my stats' view should draw over public gallery view
			if (m_slotsView.GetState() == SlotsView.State.YOUR_STATS)
			{
				m_slotsView.DrawUI(new Rect(screen.x + 0.0f, screen.y, screen.width, screen.height * 0.7f));
			}

			_DrawCounterBox(screen);

			if(m_state == State.TUTORIAL)
			{
				m_tutorialView.DrawUI();
			}

			break;

		case State.PATTERN_SELECTION:
			m_slotsView.DrawUI(new Rect(screen.x + 0.0f, screen.y, screen.width, screen.height * 0.7f));
			m_publicGalleryView.DrawUI(new Rect(screen.x + 0.0f, screen.y + screen.height * 0.7f, screen.width, screen.height * 0.3f));
			m_patternSelectionView.DrawUI(new Rect(screen.x + screen.width * 0.02f, screen.y + screen.width * 0.02f, screen.width - screen.width * 0.04f, screen.height - screen.width * 0.04f));
			_DrawCounterBox(screen);
			break;

		case State.PRE_PHOTO:

			GUI.color = Color.black;
			GUI.DrawTexture(screen, m_white);
			GUI.color = Color.white;
		
			_DrawPattern(m_scrollValue.x);
			_DrawPhotoUI(screen);
			break;

		case State.PHOTO:
			_DrawPattern(m_scrollValue.x);
			_DrawPhotoUI(screen);
			break;

		case State.PRE_TAKING_PHOTO:
			_DrawPattern(m_scrollValue.x);
			break;

		case State.TAKING_PHOTO:
			_DrawPattern(m_scrollValue.x);
			_DrawFullScreenMask(0.8f);
			_DrawPhotoTakenUI(screen);
			float stateDuration = Time.time - m_stateTimeStart;
			if (stateDuration < 0.5f)
			{
				GUI.color = new Color(1.0f, 1.0f, 1.0f, 1.0f - stateDuration * 2.0f);
				GUI.DrawTexture(screen, m_white);
				GUI.color = Color.white;
			}
			break;

		case State.PHOTO_TAKEN_ASK_IF_UPLOAD_TO_PUBLIC:
		case State.PHOTO_TAKEN:
		case State.UNLOCK_BY_POSTING_ON_FB:
			_DrawPattern(m_scrollValue.x);
			_DrawFullScreenMask(0.8f);
			_DrawPhotoTakenUI(screen);
			break;
		}

		if (m_slotsView.IsInAppViewEnabled() == true)
		{
			m_slotsView.m_inAppPurchaseView.DrawUI();
			_DrawCounterBox(screen);
		}

		if (m_messageImage != null)
		{
			_DrawMessage();
		}
	}

	//
	// news message
	//

	public void ShowMessage(string message, string url, Texture2D image)
	{
		m_messageText = message;
		m_messageUrl = url;
		m_messageImage = image;

		MoreCoolApps.Enable(false);
	}

	private void _Update_Message()
	{
		// the next tap closes the message, and opens its url if it lands on the image
		if (Input.GetMouseButtonDown(0))
		{
			Vector2 touchPosition = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
			if (_GetMessageImageRect().Contains(touchPosition) == true)
			{
				Application.OpenURL(m_messageUrl);
			}

			m_messageImage = null;
			MoreCoolApps.Enable(true);
		}
	}

	private Rect _GetMessageImageRect()
	{
		Rect screen = ScreenHelper.screen;
		Vector2 size = TextureResize.ResizeToMaxSize(new Vector2(screen.width * 0.8f, screen.height * 0.6f), new Vector2(m_messageImage.width, m_messageImage.height));
		return new Rect(screen.x + screen.width * 0.5f - size.x * 0.5f, screen.y + screen.height * 0.45f - size.y * 0.5f, size.x, size.y);
	}

	private void _DrawMessage()
	{
		_DrawFullScreenMask(0.8f);

		Rect imageRect = _GetMessageImageRect();
		GUI.DrawTexture(imageRect, m_messageImage);

		GUI.skin.label.alignment = TextAnchor.MiddleCenter;
		GUI.Label(new Rect(ScreenHelper.screen.x, imageRect.y + imageRect.height, ScreenHelper.screen.width, ScreenHelper.screen.height * 0.1f), m_messageText);
	}

	//
	// update
	//

	private void _Update_ProcessScroll()
	{
		Vector2 touchPosition = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
		
		// drag horizontally
		if(!m_scrollInProgress)
		{
			if(Input.GetMouseButtonDown(0) &&  
				m_itemListView.Contains(touchPosition))
			{
				m_scrollStartTime = Time.time;
				m_initialScrollTouchPosition = touchPosition;
				m_scrollInProgress = true;
				m_scrollDragAppeared = false;
			}
		}
		else
		{
			// process scroll
			m_scrollValue = m_scrollValueDestination = m_initialScrollTouchPosition - touchPosition + new Vector2(m_scrollPage * Screen.width, 0.0f);
			
			Vector2 distanceScrolled = touchPosition - m_initialScrollTouchPosition;
			if(Mathf.Abs(distanceScrolled.x) > m_maxDragForClick)
			{
				m_scrollDragAppeared = true;
			}

			
			// touch release
			if(Input.GetMouseButtonUp(0))
			{
				if ((touchPosition - m_initialScrollTouchPosition).x < Screen.width * -0.5f)
				{
					m_scrollPage++;
				}
				else if ((touchPosition - m_initialScrollTouchPosition).x > Screen.width * 0.5f)
				{
					m_scrollPage--;
				}
				else if (Time.time - m_scrollStartTime <= 0.2f && Mathf.Abs((touchPosition - m_initialScrollTouchPosition).x) > m_maxDragForClick * 6.0f)
				{
					int i = (int)Mathf.Sign((touchPosition - m_initialScrollTouchPosition).x);
					m_scrollPage -= i;
				}
				else if (Mathf.Abs((touchPosition - m_initialScrollTouchPosition).x) <= m_maxDragForClick && m_scrollDragAppeared == false)
				{
					_SelectPattern(m_itemListView, Screen.width * 0.025f, m_scrollValue.x, touchPosition);
					return;
				}
				
				if (m_scrollPage < 0)
				{
					m_scrollPage = 0;
				}
				if (m_scrollPage > m_patternItemPageCount)
				{
					m_scrollPage = m_patternItemPageCount;
				}
				
				m_scrollValueDestination = new Vector2(m_scrollPage * Screen.width, 0.0f);
				m_scrollInProgress = false;
			}
		}
	}

	void _Update_Photo(float scrollOffset)
	{
		int unlockedImageCount = m_patternSelectionView.GetUnlockedImageCount();

		if (Application.platform == RuntimePlatform.Android)
		{
			// Check if Back was pressed this frame
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				_EnterState(State.MENU);
				return;
			}
		}
		
		// drag horizontally
		Vector2 touchPosition = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
		if(!m_scrollInProgress)
		{
			// lets check buttons
			if(Input.GetMouseButtonDown(0) && Input.touchCount == 1)
			{
				Rect closeButton = new Rect(0.0f, ScreenHelper.screen.y, m_closeButton.width * m_scale * 4.0f, m_closeButton.height * m_scale * 4.0f);
				if(closeButton.Contains(touchPosition) == true)
				{
					_EnterState(State.MENU);
					return;
				}

				float buttonScale =  1.0f;
				Rect flipCamButton = new Rect(Screen.width - (m_flipCameraButton.width + 20.0f) * m_scale * buttonScale, ScreenHelper.screen.y + 20.0f * m_scale * buttonScale, m_flipCameraButton.width * m_scale * buttonScale, m_flipCameraButton.height * m_scale * buttonScale);
				if(flipCamButton.Contains(touchPosition) == true)
				{
					m_webcamController.InitializeWebcam(m_webcamController.GetNextDeviceIndex());
					return;
				}

				buttonScale =  1.5f;
				Rect captureButton = new Rect(Screen.width * 0.5f - m_captureButton.width * 0.5f * m_scale * buttonScale, Screen.height - m_captureButton.height * m_scale * buttonScale, m_captureButton.width * m_scale * buttonScale, m_captureButton.height * m_scale * buttonScale);
				if(captureButton.Contains(touchPosition))
				{
					_EnterState(State.PRE_TAKING_PHOTO);
					return;
				}

				// initiate drag
				m_scrollStartTime = Time.time;
				m_initialScrollTouchPosition = touchPosition;
				m_scrollInProgress = true;
				m_scrollDragAppeared = false;
			}
		}
		else
		{
			// process scroll
			m_scrollValue = m_scrollValueDestination = m_initialScrollTouchPosition - touchPosition + new Vector2(m_selectedPattern * Screen.width, 0.0f);
			
			Vector2 distanceScrolled = touchPosition - m_initialScrollTouchPosition;
			if(Mathf.Abs(distanceScrolled.x) > m_maxDragForClick * 2.0f)
			{
				m_scrollDragAppeared = true;
			}
			
			// touch release
			if(Input.GetMouseButtonUp(0))
			{
				if ((touchPosition - m_initialScrollTouchPosition).x < Screen.width * -0.5f)
				{
					m_selectedPattern ++;
				}
				else if ((touchPosition - m_initialScrollTouchPosition).x > Screen.width * 0.5f)
				{
					m_selectedPattern --;
				}
				else if (Time.time - m_scrollStartTime <= 0.2f && Mathf.Abs((touchPosition - m_initialScrollTouchPosition).x) > m_maxDragForClick * 6.0f)
				{
					int i = (int)Mathf.Sign((touchPosition - m_initialScrollTouchPosition).x);
					m_selectedPattern -= i;
				}
				
				if (m_selectedPattern < 0)
				{
					m_selectedPattern = 0;
				}
				if (m_selectedPattern > unlockedImageCount - 1)
				{
					m_selectedPattern = unlockedImageCount - 1;
				}
				
				m_scrollValueDestination = new Vector2(m_selectedPattern * Screen.width, 0.0f);
				m_scrollInProgress = false;
			}
		}
	}


	void _Update_PhotoTakenUI()
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			// Check the back button
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				_EnterState(State.PHOTO);
				return;
			}
		}

		if(Input.GetMouseButtonDown(0))
		{
			Vector2 touchPosition = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);

			float buttonScale =  1.1f;
			Rect makeAnotherPhotoButton = new Rect(Screen.width * 0.25f - m_makeAnotherPhotoButton.width * 0.5f * m_scale * buttonScale, Screen.height - m_makeAnotherPhotoButton.height * 3.0f * m_scale * buttonScale, m_makeAnotherPhotoButton.width * m_scale * buttonScale, m_makeAnotherPhotoButton.height * m_scale * buttonScale * 2.0f);
			if(makeAnotherPhotoButton.Contains(touchPosition) == true)
			{
				if(PlayerPrefs.GetInt("unlock_gallery_inapp", 0) == 0)
				{
					GoogleAds.ShowFullscreenAd();
				}
				_EnterState(State.MENU);
				return;
			}

			buttonScale =  1.1f;
			Rect publishToFbButton = new Rect(Screen.width * 0.75f - m_shareOnFbButton.width * 0.5f * m_scale * buttonScale, Screen.height - m_shareOnFbButton.height * 3.0f * m_scale * buttonScale, m_shareOnFbButton.width * m_scale * buttonScale, m_shareOnFbButton.height * m_scale * buttonScale * 2.0f);
			if(publishToFbButton.Contains(touchPosition) == true)
			{
				_EnterState(State.SHARING_ON_FB);

				if(!FacebookAndroid.isSessionValid())
				{
					FacebookAndroid.login();
				}
				else
				{
					_loggedInToFacebookEvent();
				}
			}
		}
	}

	private void _Update_MultitouchAdjuster()
	{
		// process pattern adjusing (if multi touch occured)
		if (Input.touchCount == 2)
		{
			m_scrollValueDestination = new Vector2(m_selectedPattern * Screen.width, 0.0f);
			m_scrollInProgress = false;
			
			if (!m_pinchInProgress)
			{
				m_patternLastOffset = m_patternSelectionView.m_patterns[m_selectedPattern].offset;
				m_patternLastScale = m_patternSelectionView.m_patterns[m_selectedPattern].scale;
				m_patternLastAngle = m_patternSelectionView.m_patterns[m_selectedPattern].angle;
				m_initialAverageTouchPoint = _GetTouchesAverageCenterPoint();
				m_initialAverageTouchDistance = _GetTouchesAverageDistanceFromCenter();
				m_initial2TouchAngle = _GetTouchesAngle();
				m_pinchInProgress = true;
			}
			else
			{
				Vector2 currentAverageTouchPoint = _GetTouchesAverageCenterPoint();
				m_patternSelectionView.m_patterns[m_selectedPattern].offset = m_patternLastOffset + (m_initialAverageTouchPoint - currentAverageTouchPoint);
				m_patternSelectionView.m_patterns[m_selectedPattern].scale = m_patternLastScale - (m_initialAverageTouchDistance - _GetTouchesAverageDistanceFromCenter()) / (m_patternSelectionView.m_patterns[m_selectedPattern].texture.width * 0.5f);
				m_patternSelectionView.m_patterns[m_selectedPattern].angle = m_patternLastAngle + (m_initial2TouchAngle - _GetTouchesAngle());
				
				foreach (Touch touch in Input.touches)
				{
					if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
					{
						float currentTouchDistance = _GetTouchesAverageDistanceFromCenter();
						if (Mathf.Abs(currentTouchDistance - m_initialAverageTouchDistance) > 16.0f)
						{
							m_pinchDirection = (int)Mathf.Sign(currentTouchDistance - m_initialAverageTouchDistance);
						}
						m_pinchInProgress = false;
					}
				}
			}
		}
	}


	//
	// helpers
	//

	Vector2 _GetTouchesAverageCenterPoint()
	{
		Vector2 v = Vector2.zero;
		foreach (Touch t in Input.touches)
			v += t.position;
		v = v / Input.touchCount;
		return v;
	}
	
	float _GetTouchesAverageDistanceFromCenter()
	{
		Vector2 center = _GetTouchesAverageCenterPoint();
		float distance = 0.0f;
		foreach (Touch t in Input.touches)
			distance += (t.position - center).magnitude;
		distance /= Input.touchCount;
		return distance;
	}
	
	float _GetTouchesAngle()
	{
		if (Input.touchCount >= 2)
		{
			return Mathf.Atan2(Input.touches[1].position.y - Input.touches[0].position.y, Input.touches[1].position.x - Input.touches[0].position.x);
		}
		return 0.0f;
	}
	
	private void _DrawPattern(float scrollOffset)
	{
		for (int i = 0; i < m_patternSelectionView.m_patterns.Length; i++)
		{
			// set the rotation at which the image will be displayed
			GUIUtility.RotateAroundPivot(m_patternSelectionView.m_patterns[i].angle * Mathf.Rad2Deg, new Vector2(Screen.width * 0.5f + Screen.width * i - scrollOffset - m_patternSelectionView.m_patterns[i].offset.x, Screen.height * 0.5f + m_patternSelectionView.m_patterns[i].offset.y));

			// draw image with a scale and offset
			GUI.DrawTexture(new Rect(Screen.width * 0.5f - m_patternSelectionView.m_patterns[i].texture.width * 0.5f * m_scale * m_patternSelectionView.m_patterns[i].scale + Screen.width * i - scrollOffset - m_patternSelectionView.m_patterns[i].offset.x,
			                         Screen.height * 0.5f - m_patternSelectionView.m_patterns[i].texture.height * 0.5f * m_scale * m_patternSelectionView.m_patterns[i].scale + m_patternSelectionView.m_patterns[i].offset.y,
			                         m_patternSelectionView.m_patterns[i].texture.width * m_scale * m_patternSelectionView.m_patterns[i].scale,
			                         m_patternSelectionView.m_patterns[i].texture.height * m_scale * m_patternSelectionView.m_patterns[i].scale), m_patternSelectionView.m_patterns[i].texture);

			// restore rotation matrix
			GUI.matrix = Matrix4x4.identity;

			if (m_patternSelectionView.m_patterns[i].IsLocked() == true)
			{
				float lockScale = m_scale * 4.0f;
				GUI.DrawTexture(new Rect(Screen.width * 0.5f - m_lock.width * 0.5f * lockScale + Screen.width * i - scrollOffset - m_patternSelectionView.m_patterns[i].offset.x, Screen.height * 0.5f - m_lock.height * 0.5f * lockScale + m_patternSelectionView.m_patterns[i].offset.y, m_lock.width * lockScale, m_lock.height * lockScale), m_lock);
			}
		}
	}
	
	private void _DrawPhotoUI(Rect screen)
	{
		GUI.DrawTexture(new Rect(screen.x + m_closeButton.width * 0.5f * m_scale, screen.y + m_closeButton.height * 0.5f * m_scale, m_closeButton.width * m_scale, m_closeButton.height * m_scale), m_closeButton);

		float scale =  m_scale * 0.75f;
		GUI.color = new Color(1.0f, 1.0f, 1.0f, 0.75f);
		GUI.DrawTexture(new Rect(screen.x + screen.width * 0.5f - m_pinchText.width * 0.5f * scale, screen.y + screen.height * 0.01f, m_pinchText.width * scale, m_pinchText.height * scale), m_pinchText);
		GUI.color = Color.white;

		scale =  1.5f;
		GUI.DrawTexture(new Rect(screen.x + screen.width * 0.5f - m_captureButton.width * 0.5f * m_scale * scale, screen.y + screen.height - m_captureButton.height * m_scale * scale, m_captureButton.width * m_scale * scale, m_captureButton.height * m_scale * scale), m_captureButton);


		if(m_webcamController.DeviceCount > 1)
		{
			scale =  1.0f;
			GUI.DrawTexture(new Rect(screen.x + screen.width - (m_flipCameraButton.width + 20.0f) * m_scale * scale, screen.y + 20.0f * m_scale * scale, m_flipCameraButton.width * m_scale * scale, m_flipCameraButton.height * m_scale * scale), m_flipCameraButton);
		}
	}
	
	private void _DrawPhotoTakenUI(Rect screen)
	{
		float scale = 0.85f;
		Vector2 newSize = TextureResize.ResizeToMaxSize(new Vector2(screen.width, screen.height), new Vector2(m_texCapturedFrame.width, m_texCapturedFrame.height));

		GUI.DrawTexture(new Rect(screen.x + screen.width * 0.5f - (newSize.x + screen.width * 0.05f) * 0.5f * m_scale * scale, screen.y + screen.height * 0.5f - (newSize.y + screen.width * 0.05f) * 0.5f * m_scale * scale, (newSize.x + screen.width * 0.05f) * m_scale * scale, (newSize.y + screen.width * 0.05f) * m_scale * scale), m_white);
		GUI.DrawTexture(new Rect(screen.x + screen.width * 0.5f - newSize.x * 0.5f * m_scale * scale, screen.y + screen.height * 0.5f - newSize.y * 0.5f * m_scale * scale, newSize.x * m_scale * scale, newSize.y * m_scale * scale), m_texCapturedFrame);

		if (m_state == State.PHOTO_TAKEN || m_state == State.UNLOCK_BY_POSTING_ON_FB)
		{
			scale = 0.75f;
			GUI.DrawTexture(new Rect(screen.x + screen.width * 0.25f - m_makeAnotherPhotoButton.width * 0.5f * m_scale * scale,
			                         screen.y + screen.height - m_makeAnotherPhotoButton.height * 2.5f * m_scale * scale,
			                         m_makeAnotherPhotoButton.width * m_scale * scale,
			                         m_makeAnotherPhotoButton.height * m_scale * scale), m_makeAnotherPhotoButton);


			GUI.DrawTexture(new Rect(screen.x + screen.width * 0.75f - m_shareOnFbButton.width * 0.5f * m_scale * scale,
			                         screen.y + screen.height - m_shareOnFbButton.height * 2.5f * m_scale * scale,
			                         m_shareOnFbButton.width * m_scale * scale,
			                         m_shareOnFbButton.height * m_scale * scale), m_shareOnFbButton);
		}
	}

	private void _DrawCounterBox(Rect screen)
	{
		// slots filled counter
		GUI.DrawTexture(new Rect(screen.x + screen.width - m_counterBox.width * m_scale, screen.y + screen.height * 0.01f, m_counterBox.width * m_scale, m_counterBox.height * m_scale), m_counterBox);

		// draw box
		float scale =  m_scale;
		GUI.color = Color.black;
		GUI.skin.label.alignment = TextAnchor.MiddleCenter;
		
		float scaleOverOne = 1.0f / scale;
		
		GUI.matrix = Matrix4x4.Scale(new Vector3(scale, scale, scale));
		GUI.Label(new Rect(screen.x + (screen.width - m_counterBox.width * scale) * scaleOverOne, screen.y * scaleOverOne + screen.height * 0.01f, m_counterBox.width, m_counterBox.height * 0.86f), m_slotsView.GetUsedSlotCount().ToString() + "/" + m_slotsView.GetAvailableSlotCount().ToString());
		GUI.matrix = Matrix4x4.identity;

		GUI.color = Color.white;
	}

	private void _DrawFullScreenMask(float alpha)
	{
		GUI.color = new Color(0.0f, 0.0f, 0.0f, alpha);
		GUI.DrawTexture(new Rect(0.0f, 0.0f, Screen.width, Screen.height), m_white);
		GUI.color = Color.white;
	}
	
	private void _DrawCenteredHor(Vector2 v, float height, Texture2D t)
	{
		GUI.DrawTexture(new Rect(Screen.width * 0.5f - v.x * 0.5f, height, v.x, v.y), t);
	}
	
	private void _DrawTextureWithInsets(Rect r, Vector2 s, Texture2D t)
	{
		GUI.DrawTextureWithTexCoords(new Rect(r.x, r.y, s.x * 0.5f, s.y * 0.5f), t, new Rect(0.0f, 0.5f, 0.5f, 0.5f));
		GUI.DrawTextureWithTexCoords(new Rect(r.x + s.x * 0.5f, r.y, r.width - s.x, s.y * 0.5f), t, new Rect(0.5f, 0.5f, 0.0f, 0.5f));
		GUI.DrawTextureWithTexCoords(new Rect(r.x + r.width - s.x * 0.5f, r.y, s.x * 0.5f, s.y * 0.5f), t, new Rect(0.5f, 0.5f, 0.5f, 0.5f));
		GUI.DrawTextureWithTexCoords(new Rect(r.x + r.width - s.x * 0.5f, r.y + s.y * 0.5f, s.x * 0.5f, r.height - s.y), t, new Rect(0.5f, 0.5f, 0.5f, 0.0f));
		GUI.DrawTextureWithTexCoords(new Rect(r.x + r.width - s.x * 0.5f, r.y + r.height - s.y * 0.5f, s.x * 0.5f, s.y * 0.5f), t, new Rect(0.5f, 0.0f, 0.5f, 0.5f));
		GUI.DrawTextureWithTexCoords(new Rect(r.x + s.x * 0.5f, r.y + r.height - s.y * 0.5f, r.width - s.x, s.y * 0.5f), t, new Rect(0.5f, 0.0f, 0.0f, 0.5f));
		GUI.DrawTextureWithTexCoords(new Rect(r.x, r.y + r.height - s.y * 0.5f, s.x * 0.5f, s.y * 0.5f), t, new Rect(0.0f, 0.0f, 0.5f, 0.5f));
		GUI.DrawTextureWithTexCoords(new Rect(r.x, r.y + s.y * 0.5f, s.x * 0.5f, r.height - s.y), t, new Rect(0.0f, 0.5f, 0.5f, 0.0f));
		GUI.DrawTextureWithTexCoords(new Rect(r.x + s.x * 0.5f, r.y + s.y * 0.5f, r.width - s.x, r.height - s.y), t, new Rect(0.5f, 0.5f, 0.0f, 0.0f));
	}

	private bool _IsInCenteredHor(Vector2 v, float height, Vector2 clickPosition)
	{
		return (new Rect(Screen.width * 0.5f - v.x * 0.5f, height, v.x, v.y).Contains(clickPosition));
	}

	private bool _SelectPattern(Rect viewSize, float margin, float scrollOffset, Vector2 selectionPoint)
	{
		Vector2 size = new Vector2(viewSize.width / m_itemsHorizontally - margin * 2.0f, viewSize.height / m_itemsVertically - margin * 2.0f);
		
		for (int j = 0; j <= m_patternSelectionView.m_patterns.Length / m_itemsPerPage; j++)
		{
			for (int i = 0; i < m_itemsPerPage; i++)
			{
				float scrOffset = j * Screen.width;
				int index = j * m_itemsPerPage + i;
				
				if (index >= m_patternSelectionView.m_patterns.Length)
				{
					break;
				}
				
				Rect itemRect = new Rect(scrOffset + viewSize.x + (i % m_itemsHorizontally) * (size.x + margin * 2.0f) + margin - scrollOffset, 
				                         viewSize.y + (i / m_itemsHorizontally) * (size.y + margin * 2.0f) + margin, 
				                         size.x, 
				                         size.y);
				
				if (itemRect.Contains(selectionPoint) == true)
				{
					m_selectedPattern = index;
					_EnterState(State.PRE_PHOTO);
					return true;
				}
			}
		}
		return false;
	}

	//
	// jpg encoder for iphone
	//
	private IEnumerator _SaveCapturedFrame_iPhone()
	{
		m_jpgEncoder = new JPGEncoder(m_texCapturedFrame, 100.0f);
		// Wait till the encoder has finished
		while (!m_jpgEncoder.isDone)
		{
			yield return new WaitForSeconds(1.0f);
		}
		// save full image
		m_stringCapturedFramePath = MainController2.ScreenShotName(false);
		File.WriteAllBytes(m_stringCapturedFramePath, m_jpgEncoder.GetBytes());

		while (GoogleAds.IsAdVisible() == true)
		{
			yield return new WaitForSeconds(1.0f);
		}

		// save thumbnail image
		Vector2 newSize = TextureResize.ResizeToMaxSize(m_maxPhotoStorageSize, new Vector2(m_texCapturedFrame.width, m_texCapturedFrame.height));
		TextureScale.Bilinear(m_texCapturedFrame, (int)newSize.x, (int)newSize.y);
		m_jpgEncoder = new JPGEncoder(m_texCapturedFrame, 100.0f);
		// Wait till the encoder has finished
		while (!m_jpgEncoder.isDone)
		{
			yield return new WaitForSeconds(1.0f);
		}
		m_stringCapturedFramePath = MainController2.ScreenShotName(true);
		File.WriteAllBytes(m_stringCapturedFramePath, m_jpgEncoder.GetBytes());
		m_slotsView.SetSelectedImage(m_stringCapturedFramePath, m_texCapturedFrame);

		_EnterState(State.PHOTO_TAKEN_ASK_IF_UPLOAD_TO_PUBLIC);
		
		yield return null;
	}

	//
	// jpg encoder for android
	//
	private IEnumerator _SaveCapturedFrame_Android()
	{
		m_jpgEncoder = new JPGEncoder(m_texCapturedFrame, 100.0f);
		// Wait till the encoder has finished
		while (!m_jpgEncoder.isDone)
		{
			yield return new WaitForSeconds(1.0f);
		}
		// save full image
		m_stringCapturedFramePath = MainController2.ScreenShotName(false);
		File.WriteAllBytes(m_stringCapturedFramePath, m_jpgEncoder.GetBytes());

		// save to gallery
		bool bResult = EtceteraAndroid.saveImageToGallery(m_stringCapturedFramePath, "Beard PhotoBooth " + System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
		if (bResult == true)
		{
			EtceteraAndroid.showAlert("Success", "Photo successfully saved to your photo gallery!", "OK");
		}
		else
		{
			EtceteraAndroid.showAlert("Error", "Problem occured while saving the photo to the photo gallery!", "OK");
		}

		// save thumbnail image
		Vector2 newSize = TextureResize.ResizeToMaxSize(m_maxPhotoStorageSize, new Vector2(m_texCapturedFrame.width, m_texCapturedFrame.height));
		TextureScale.Bilinear(m_texCapturedFrame, (int)newSize.x, (int)newSize.y);
		m_jpgEncoder = new JPGEncoder(m_texCapturedFrame, 100.0f);
		// Wait till the encoder has finished
		while (!m_jpgEncoder.isDone)
		{
			yield return new WaitForSeconds(1.0f);
		}
		m_slotsView.SetSelectedImage(m_stringCapturedFramePath, m_texCapturedFrame);
		
		_EnterState(State.PHOTO_TAKEN_ASK_IF_UPLOAD_TO_PUBLIC);
		
		yield return null;
	}
	
	public static string ScreenShotName(bool isThumbnail)
	{
		return System.IO.Path.Combine(Application.persistentDataPath, "myTextureName_" + System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".jpeg");
	}
	
	private IEnumerator _Capture()
	{
		// Wait for screen rendering to complete
		yield return new WaitForEndOfFrame();
		
		// Take screenshot
		m_texCapturedFrame = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
		m_texCapturedFrame.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
		m_texCapturedFrame.Apply();
		m_bSaveCapturedFrameToDisk = true;
		
		_EnterState(State.TAKING_PHOTO);
	}

	//
	// server communication
	//
	private IEnumerator _UploadToServer()
	{
		WWWForm form = new WWWForm();
		form.AddField("name", "TestName");
		form.AddField("type", "0");
		form.AddField("userid", UserSettings.m_userId);

		#if UNITY_IPHONE
		form.AddField("platform", "ios");
		#elif UNITY_ANDROID
		form.AddField("platform", "android");
		#endif

		form.AddBinaryData("fileUpload", m_jpgEncoder.GetBytes());
		WWW www = new WWW("http://photobooth.example/uploadimg.php", form);
		yield return www;
		
		if (www.error != null)
		{
			Debug.LogError("Got the error: " + www.error + ", time: " + Time.time);
		}
		else
		{
			Debug.Log("Success. Data received: " + www.text + ", time: " + Time.time);
			m_slotsView.SetSelecteImageUploadedToServer(www.text);
		}

		_EnterState(State.PHOTO_TAKEN);

		yield return null;
	}

	//
	// event handling
	//

	void _EnterState(State newState)
	{
		// state return checks
		switch(newState)
		{
		case State.MENU:
			m_webcamController.Pause(true);

			m_scrollValue = m_scrollValueDestination = new Vector2(m_scrollPage * Screen.width, 0.0f);
			m_scrollInProgress = false;
			break;

		case State.PRE_PHOTO:
			m_scrollValue = m_scrollValueDestination = new Vector2(m_selectedPattern * Screen.width, 0.0f);
			m_scrollInProgress = false;
			break;
			
		case State.PHOTO:

			LoadingWheel.Enable(false);
			m_webcamController.Pause(false);

			m_scrollValue = m_scrollValueDestination = new Vector2(m_selectedPattern * Screen.width, 0.0f);
			m_scrollInProgress = false;
			break;
			
		case State.PRE_TAKING_PHOTO:
			MoreCoolApps.Enable(false);

			GeneralAnalytics.Instance().OnPhotoTaken(m_selectedPattern);
			
			audio.Play();
			StartCoroutine(_Capture());
			break;
			
		case State.TAKING_PHOTO:
			m_webcamController.Pause(true);
			MoreCoolApps.Enable(true);
			LoadingWheel.Enable(true);
			break;
			
		case State.PHOTO_TAKEN:
			m_webcamController.Pause(false);
			LoadingWheel.Enable(false);

			GeneralAnalytics.Instance().OnEnteredNewScreen(GeneralAnalytics.ScreenType.REVIEW_PHOTO);
			break;

		case State.SHARING_ON_FB:
			LoadingWheel.Enable(true);
			break;
		}
		
		m_state = newState;
		m_stateTimeStart = Time.time;

		switch(newState)
		{
		case State.PHOTO_TAKEN_ASK_IF_UPLOAD_TO_PUBLIC:
			GeneralAnalytics.Instance().OnEnteredNewScreen(GeneralAnalytics.ScreenType.ASK_IF_UPLOAD_PUBLIC);
			EtceteraAndroid.showAlert("Make picture public?", "Do you want to make this picture public?", "No", "Yes");
			break;
		}
	}

	private void _AlertButtonClicked(string buttonName)
	{
		if (m_state == State.UNLOCK_BY_POSTING_ON_FB)
		{
			if (buttonName == "Yes")
			{
				Dictionary<string, string> parameters = new Dictionary<string, string>();
				parameters.Add("link", m_linkToStore);
				parameters.Add("picture", m_linkToAppLogo);
				parameters.Add("name", m_postTitle);
				parameters.Add("caption", m_postCaption);
				parameters.Add("description", m_postDescription);
				parameters.Add("actions", "{\"name\":\"Play!\",\"link\":\"" + m_linkToStore + "\"}");
				FacebookAndroid.showDialog("feed", parameters);
			}
			else
			{
				_EnterState(State.PHOTO);
			}
		}
		else if (m_state == State.PHOTO_TAKEN_ASK_IF_UPLOAD_TO_PUBLIC)
		{
			if (buttonName == "Yes")
			{
				StartCoroutine(_UploadToServer());

				GeneralAnalytics.Instance().OnMakePublicResult(1);
			}
			else
			{
				_EnterState(State.PHOTO_TAKEN);

				GeneralAnalytics.Instance().OnMakePublicResult(0);
			}
		}
	}

	private void _CheckUnlockedPatterns()
	{
		int index = 0;
		foreach (PatternImage r in m_patternSelectionView.m_patterns)
		{
			if (r.locked == true)
			{
				if (PlayerPrefs.HasKey("pattern_unlocked_" + index.ToString("0000")) == true && PlayerPrefs.GetInt("pattern_unlocked_" + index.ToString("0000"), 0) == 1)
				{
					r.locked = false;
				}
			}
			index ++;
		}
	}

	//
	// facebook stuff
	//

	private void _FbPostCompleted(string error, object result)
	{
		if (m_state == State.SHARING_ON_FB)
		{
			if (error != null && error.Length > 0)
			{
				Debug.Log("FB POST ERROR STRING: " + error);
			}

			if (error != null && error.Length > 0)
			{
				EtceteraAndroid.showAlert("Error", "Problem occured while sharing the photo on your Facebook wall. Error description: " + error, "OK");
			}
			else
			{
				EtceteraAndroid.showAlert("", "Photo successfully shared on your Facebook wall!", "OK");
			}

			_EnterState(State.PHOTO);
		}
	}

	// event handlers
	private void _reauthorizationToFacebookSucceededEvent()
	{
		_loggedInToFacebookEvent();
	}

	private void _loginToFacebookFailedEvent(P31Error error)
	{
		if (m_state == State.SHARING_ON_FB)
		{
			_EnterState(State.PHOTO);
			EtceteraAndroid.showAlert("Error", "Problem occured while logging into your Facebook account: Error description: " + error, "OK");
		}
	}

	private bool _CheckFbPermissions()
	{
		bool publishStream = FacebookAndroid.getSessionPermissions().Contains("publish_stream");
		bool publishActions = FacebookAndroid.getSessionPermissions().Contains("publish_actions");
		return (publishStream == true && publishActions == true);
	}

	private void _loggedInToFacebookEvent()
	{
		if (m_state == State.SHARING_ON_FB)
		{
			if (_CheckFbPermissions() == false)
			{
				Debug.Log("FB POST NOT ENOUGH PERMISSIONS TO PUBLISH");
				string[] permissions = new string[]{"publish_actions", "publish_stream"};
				FacebookAndroid.reauthorizeWithPublishPermissions(permissions, FacebookSessionDefaultAudience.EVERYONE);
			}
			else
			{
				byte[] imageBytes = File.ReadAllBytes(m_stringCapturedFramePath);
				Facebook.instance.postImage(imageBytes, m_postImageText, this._FbPostCompleted);
			}
		}
	}

	// unlock by posting on FB - attribute to check if content is unlocked
	private void _dialogCompletedWithUrlEvent(string urlEvent)
	{
		if (m_state == State.UNLOCK_BY_POSTING_ON_FB)
		{
			Debug.Log("MainController::_dialogCompletedWithUrlEvent event -> " + urlEvent);
			
			_EnterState(State.PHOTO);
			
			// dialog completed. Unlock selected asset
			if(urlEvent != null && urlEvent.ToLower().Contains("post_id") == true)
			{
				// unlock asset
				PatternImage asset = m_patternSelectionView.m_patterns[m_selectedPattern];
				asset.locked = false;
				PlayerPrefs.SetInt("pattern_unlocked_" + m_selectedPattern.ToString("0000"), 1);
				PlayerPrefs.Save();
			}
		}
	}

	private void _dialogFailedEvent(P31Error error)
	{
		if (m_state == State.UNLOCK_BY_POSTING_ON_FB)
		{
			Debug.Log("MainController::_dialogFailedEvent error -> " + error.ToString());
			_EnterState(State.PHOTO);
		}
	}

	//
	// ask the user for a review
	//
	private void _AskForReview()
	{
		EtceteraAndroid.askForReview(3, 0, 1, "Enjoying our app?", "Drop a quick review or rate us on GooglePlay store!", false);
	}
}
