using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Prime31;

[System.Serializable]
public class PublicGalleryView
{
	public string m_photoShareText;
	
	public Texture2D m_removeButton;
	public Texture2D m_loadingWheel;
	public Texture2D m_closeButton;
	public Texture2D m_focusBg;
	public Texture2D m_likeButton;
	public Texture2D m_likeSelectedButton;
	public Texture2D m_shareFBButton;
	public Texture2D m_title;
	public Texture2D m_slotBgTransition;
	public Texture2D m_likeIcon;
	public Texture2D m_likeShadow;
	public Texture2D m_white;

	public Font m_likeFont;
	
	public bool m_adminEnabled;

	private float m_scale;

	public enum State
	{
		INITIALIZING,
		IDLE,
		FOCUSED,
		REFRESHING,
		SHARING_ON_FB,
	};
	
	private State m_state;
	private float m_stateStartTime;

	private MonoBehaviour m_monoBehaviourInstance;
	
	private int m_focusedIndex;
	
	private Rect m_currentViewRect;
	
	private bool m_scrollInProgress;
	private Vector2 m_initialScrollTouchPosition = Vector2.zero;
	private Vector2 m_scrollValue = Vector2.zero;
	private Vector2 m_scrollValueDestination = Vector2.zero;
	private Vector2 m_scrollPreviousValue = Vector2.zero;
	private Vector2 m_scrollPreviousTouchPosition = Vector2.zero;
	private Vector2 m_scrollAcceleration = Vector2.zero;
	private float m_scrollStartTime;
	private int m_scrollPage;
	private bool m_scrollDragAppeared;
	private float m_scrollDistanceScrolled;

	private float m_maxDragForClick;

	private float m_minimalScrollLimit = 0;
	
	private bool m_scrollResetAfterRefresh;

	private Vector2 m_scrollFocusedValue = Vector2.zero;
	private Vector2 m_scrollFocusedValueDestination = Vector2.zero;
	private Vector2 m_scrollFocusedPreviousValue = Vector2.zero;

	private ArrayList m_downloadedImageList = new ArrayList();
	
	public State GetState()
	{
		return m_state;
	}
	
	public void Initialize(MonoBehaviour monoBehaviourInstance)
	{
		m_scale = Screen.width / 768.0f;
		m_maxDragForClick = Screen.height * 0.02f;
		FacebookManager.sessionOpenedEvent += _loggedInToFacebookEvent;
		FacebookManager.reauthorizationSucceededEvent += _reauthorizationToFacebookSucceededEvent;
		FacebookManager.loginFailedEvent += _loginToFacebookFailedEvent;
					
		m_monoBehaviourInstance = monoBehaviourInstance;
		_EnterState(State.INITIALIZING);
	}
	
	public void UpdateUI()
	{
		switch(m_state)
		{
		case State.IDLE:
		case State.REFRESHING:
			_UpdateScroll();
			break;
		case State.FOCUSED:
			_UpdateFocused();
			break;
		}
	}
	
	public void FixedUpdateUI()
	{
		m_scrollValue = Vector2.Lerp(m_scrollValue, m_scrollValueDestination, 0.2f);
		m_scrollFocusedValue = Vector2.Lerp(m_scrollFocusedValue, m_scrollFocusedValueDestination, 0.2f);
		if(m_scrollInProgress == false)
		{
			m_scrollAcceleration = Vector2.Lerp(m_scrollAcceleration, Vector2.zero, 0.2f);
			m_scrollValueDestination -= m_scrollAcceleration*1.2f;
			if(m_scrollValueDestination.x < m_minimalScrollLimit)
			{
				m_scrollValueDestination = new Vector2(m_minimalScrollLimit, 0);
			}
			else if(m_scrollValueDestination.x > m_currentViewRect.height * 0.05f + m_downloadedImageList.Count * (m_currentViewRect.height * 0.65f) - m_currentViewRect.width)
			{
				m_scrollValueDestination = new Vector2(Mathf.Max(0, m_currentViewRect.height * 0.05f + m_downloadedImageList.Count * (m_currentViewRect.height * 0.65f) - m_currentViewRect.width), 0);
			}
		}
		else
		{
			m_scrollAcceleration = Vector2.Lerp(m_scrollAcceleration, Vector2.zero, 0.7f);
		}
	}
	
	public void DrawUI(Rect viewRect)
	{
		m_currentViewRect = new Rect(viewRect.x, viewRect.y + m_title.height*m_scale + viewRect.height * 0.05f, viewRect.width, viewRect.height - m_title.height*m_scale - viewRect.height * 0.05f);
		
		_ClearImageDrawnFlag();
		
		GUI.color = new Color(0.15686275f, 0.15686275f, 0.15686275f, 1);
		GUI.DrawTexture(viewRect, m_white);
		GUI.color = Color.white;
		GUI.DrawTexture(new Rect(viewRect.x, viewRect.y, viewRect.width, 2), m_slotBgTransition);
		GUI.DrawTexture(new Rect(viewRect.x + viewRect.width * 0.5f - (m_title.width*m_scale*0.5f), viewRect.y + viewRect.height * 0.05f, m_title.width*m_scale, m_title.height*m_scale), m_title);

		switch(m_state)
		{
		case State.IDLE:
		case State.REFRESHING:
			_DrawIdle();
			break;
		case State.FOCUSED:
		case State.SHARING_ON_FB:
			_DrawIdle();
			_DrawFocused(ScreenHelper.screen);
			break;
		}
		_DestroyUnusedImages();
	}
	
	void _EnterState(State newState)
	{
		switch(newState)
		{
		case State.INITIALIZING:
			m_monoBehaviourInstance.StartCoroutine(_DownloadImageList());
			break;
		case State.IDLE:
			m_minimalScrollLimit = 0;
			LoadingWheel.Enable(false);
			LoadingWheel.EnableBlackMask(false, 0.5f);
			break;
		case State.REFRESHING:
			m_minimalScrollLimit = -(m_currentViewRect.height * 0.65f);
			m_monoBehaviourInstance.StartCoroutine(_DownloadImageList());
			break;
		case State.SHARING_ON_FB:
			LoadingWheel.Enable(true);
			LoadingWheel.EnableBlackMask(true, 0.8f);
			break;
		case State.FOCUSED:
			GeneralAnalytics.Instance().OnEnteredNewScreen(GeneralAnalytics.ScreenType.PUBLIC_GALLERY_FOCUS);
			break;
		}
		m_stateStartTime = Time.time;
		m_state = newState;
	}
	
	void _ClearImageDrawnFlag()
	{
		for(int i=0; i<m_downloadedImageList.Count; i++)
		{
			DownloadedImageNode imageNode = (DownloadedImageNode)m_downloadedImageList[i];
			imageNode.imageDrawnThisFrame = false;
		}
	}
	
	void _DestroyUnusedImages()
	{
		for(int i=0; i<m_downloadedImageList.Count; i++)
		{
			DownloadedImageNode imageNode = (DownloadedImageNode)m_downloadedImageList[i];
			if(imageNode.image != null && imageNode.imageDrawnThisFrame == false)
			{
				imageNode.imageDownloading = false;
				UnityEngine.Object.Destroy(imageNode.image);
				imageNode.image = null;
			}
		}
	}
	
	void _UpdateScroll()
	{
		Vector2 inputPosition = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
		
		if(m_scrollInProgress == false)
		{
			m_scrollResetAfterRefresh = true;
			
			if(Input.GetMouseButtonDown(0) && m_currentViewRect.Contains(inputPosition))
			{
				m_scrollStartTime = Time.time;
				m_initialScrollTouchPosition = m_scrollPreviousTouchPosition = inputPosition;
				m_scrollPreviousValue = m_scrollValue;
				m_scrollInProgress = true;
				m_scrollDragAppeared = false;
				m_scrollDistanceScrolled = 0;
				m_scrollAcceleration = Vector2.zero;
			}
		}
		else
		{
			m_scrollValue = m_scrollValueDestination = m_scrollPreviousValue + (m_initialScrollTouchPosition - inputPosition);
			m_scrollAcceleration += (inputPosition - m_scrollPreviousTouchPosition);
			m_scrollDistanceScrolled += (inputPosition - m_scrollPreviousTouchPosition).magnitude;
			m_scrollPreviousTouchPosition = inputPosition;
			if(Input.GetMouseButtonUp(0))
			{
				if(m_scrollDistanceScrolled <= m_maxDragForClick*6 && m_downloadedImageList.Count > 0)
				{
					for(int i=0; i<m_downloadedImageList.Count; i++)
					{
						Rect r = new Rect(m_currentViewRect.x + m_currentViewRect.height * 0.05f + (i * (m_currentViewRect.height * 0.65f)) - m_scrollValue.x, m_currentViewRect.y + m_currentViewRect.height * 0.05f, (m_currentViewRect.height * 0.9f * 2/3.0f), m_currentViewRect.height * 0.9f);
						if(r.Contains(inputPosition))
						{
							_EnterState(State.FOCUSED);
							m_focusedIndex = i;
							m_scrollFocusedValueDestination = m_scrollFocusedValue = new Vector2(Screen.width*i, 0);
							break;
						}
					}
				}
				
				if(m_scrollValueDestination.x < m_minimalScrollLimit)
				{
					m_scrollValueDestination = new Vector2(m_minimalScrollLimit, 0);
				}
				else if(m_scrollValueDestination.x > m_currentViewRect.height * 0.05f + m_downloadedImageList.Count * (m_currentViewRect.height * 0.65f) - m_currentViewRect.width)
				{
					m_scrollValueDestination = new Vector2(Mathf.Max(0, m_currentViewRect.height * 0.05f + m_downloadedImageList.Count * (m_currentViewRect.height * 0.65f) - m_currentViewRect.width), 0);
				}
				m_scrollInProgress = false;
			}
			
			if(m_state == State.IDLE && m_scrollValue.x <= -(m_currentViewRect.height * 0.65f) && m_scrollResetAfterRefresh)
			{
				_EnterState(State.REFRESHING);
				m_scrollResetAfterRefresh = false;
			}
		}
	}
	
	void _UpdateFocused()
	{
		if(Application.platform == RuntimePlatform.Android && Input.GetKey(KeyCode.Escape))
		{
			_EnterState(State.IDLE);
			return;
		}
		
		Vector2 inputPosition = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
		
		if(m_scrollInProgress == false)
		{
			if(Input.GetMouseButtonDown(0))
			{
				m_scrollStartTime = Time.time;
				m_initialScrollTouchPosition = m_scrollPreviousTouchPosition = inputPosition;
				m_scrollPreviousValue = m_scrollValue;
				m_scrollInProgress = true;
				m_scrollDragAppeared = false;
				m_scrollDistanceScrolled = 0;
				m_scrollAcceleration = Vector2.zero;
			}
		}
		else
		{
			m_scrollFocusedValue = m_scrollFocusedValueDestination = m_initialScrollTouchPosition - inputPosition + new Vector2(m_focusedIndex * Screen.width, 0);
			
			if(Mathf.Abs((inputPosition - m_initialScrollTouchPosition).x) > m_maxDragForClick*2)
			{
				m_scrollDragAppeared = true;
			}
			
			if(Input.GetMouseButtonUp(0))
			{
				if((inputPosition - m_initialScrollTouchPosition).x < Screen.width * -0.5f)
				{
					m_scrollValueDestination += new Vector2(m_currentViewRect.height * 0.9f * 2/3.0f, 0);
					m_focusedIndex++;
				}
				else if((inputPosition - m_initialScrollTouchPosition).x > Screen.width * 0.5f)
				{
					m_scrollValueDestination -= new Vector2(m_currentViewRect.height * 0.9f * 2/3.0f, 0);
					m_focusedIndex--;
				}
				else
				{
					if((Time.time - m_scrollStartTime <= 0.2f) && Mathf.Abs((inputPosition - m_initialScrollTouchPosition).x) > m_maxDragForClick*6)
					{
						int sign = (int)Mathf.Sign((inputPosition - m_initialScrollTouchPosition).x);
						m_scrollValueDestination -= new Vector2(m_currentViewRect.height * 0.9f * 2/3.0f, 0) * sign;
						m_focusedIndex -= sign;
					}
					else if(Mathf.Abs((inputPosition - m_initialScrollTouchPosition).x) <= m_maxDragForClick && m_scrollDragAppeared == false)
					{
						Rect screen = ScreenHelper.screen;
						Vector2 vNotResized = new Vector2(screen.width, screen.height);
						Vector2 vResized = TextureResize.ResizeToMaxSize(vNotResized, new Vector2(screen.width * 0.805f, (screen.width * 1.5f) * 0.8f + screen.width * 0.2f));
						Vector2 photoVectorResized = new Vector2(vResized.x - screen.width * 0.05f, vResized.y - screen.width * 0.2f);
						
						Rect photoRectResized = new Rect(screen.x + screen.width * 0.5f - (vResized.x * 0.5f),
																screen.y + screen.height * 0.5f -(vResized.y * 0.5f),
																vResized.x, vResized.y);
						if(photoRectResized.Contains(inputPosition) == false)
						{
							_EnterState(State.IDLE);
						}
						
						DownloadedImageNode node = (DownloadedImageNode)m_downloadedImageList[m_focusedIndex];
						
						if(m_adminEnabled)
						{
							
							Rect imageRect = new Rect(Screen.width*0.5f - photoVectorResized.x*0.5f + Screen.width * m_focusedIndex - m_scrollFocusedValue.x,
															screen.y + screen.height*0.5f - photoVectorResized.y*0.5f - Screen.width*0.075f,
															photoVectorResized.x, photoVectorResized.y);
							Rect removeButtonRect = new Rect(imageRect.x + imageRect.width - m_removeButton.width*0.75f*m_scale, 
												imageRect.y - m_removeButton.width*0.25f*m_scale, 
												m_removeButton.width*m_scale, m_removeButton.height*m_scale);
							if(removeButtonRect.Contains(inputPosition))
							{
								m_monoBehaviourInstance.StartCoroutine(_RemoveImage(node.id));
								m_downloadedImageList.Remove(node);
								UnityEngine.Object.Destroy(node.image);
								if(m_focusedIndex >= m_downloadedImageList.Count)
								{
									m_focusedIndex--;
								}
								if(m_focusedIndex < 0)
								{
									_EnterState(State.IDLE);
								}
								else
								{
									node = (DownloadedImageNode)m_downloadedImageList[m_focusedIndex];
								}
								
							}
						}
						
						float scale = 0.75f*m_scale;
						
						Vector2 likeButtonSize = new Vector2(m_likeButton.width*scale, m_likeButton.height*scale);
						if(node.liked == false)
						{
							Rect likeButtonRect = new Rect(photoRectResized.x + photoRectResized.width - likeButtonSize.x - Screen.width*0.025f, 
											photoRectResized.y + photoRectResized.height - likeButtonSize.y - Screen.width * 0.025f, 
											likeButtonSize.x, likeButtonSize.y);
							if(likeButtonRect.Contains(inputPosition))
							{
								node.likes++;
								m_monoBehaviourInstance.StartCoroutine(_IncreaseImageLikeCount(node.id));
								node.liked = true;
								GeneralAnalytics.Instance().OnPublicPhotoLiked();
								UserSettings.IncreaseLikesGivenCount();
							}
						}
						
						Vector2 fbButtonSize = new Vector2(m_shareFBButton.width*scale, m_shareFBButton.height*scale);
						Rect fbButtonRect = new Rect(photoRectResized.x + photoRectResized.width - likeButtonSize.x - fbButtonSize.x - Screen.width*0.0375f, 
										photoRectResized.y + photoRectResized.height - fbButtonSize.y - Screen.width * 0.025f, 
										fbButtonSize.x, fbButtonSize.y);
						if(fbButtonRect.Contains(inputPosition))
						{
							DownloadedImageNode focusedImageNode = (DownloadedImageNode)m_downloadedImageList[m_focusedIndex];
							if(focusedImageNode.image == null)
							{
								#if UNITY_ANDROID
						            EtceteraAndroid.showAlert("Cannot share yet!", "You cannot share a photo that is not yet downloaded. Wait for the download to finish and try again!", "OK");
								#elif UNITY_IPHONE
									InterceptedMessageBox messageBox = new InterceptedMessageBox("Error", "You cannot share a photo that is not yet downloaded. Wait for the download to finish and try again!");
								    messageBox.SetButtons(new string[]{"OK"});
									EtceteraBinding.setHitButtonCallback(messageBox.onButtonPressed);
									MessageBoxCollection.instance.Add(messageBox);
					            #endif
							}
							else
							{
								_EnterState(State.SHARING_ON_FB);
								if(FacebookAndroid.isSessionValid() == false)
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
				}
				
				if(m_focusedIndex < 0)
				{
					m_focusedIndex = 0;	
				}
				if(m_focusedIndex > m_downloadedImageList.Count - 1)
				{
					m_focusedIndex = m_downloadedImageList.Count - 1;	
				}
				m_scrollFocusedValueDestination = new Vector2(Screen.width * m_focusedIndex, 0);
				m_scrollInProgress = false;
			}
		}
	}
	
	void _DrawIdle()
	{
		if(m_downloadedImageList.Count > 0)
		{
			for(int i=0; i<m_downloadedImageList.Count; i++)
			{
				Rect r = new Rect(m_currentViewRect.x + m_currentViewRect.height * 0.05f + (i * (m_currentViewRect.height * 0.65f)) - m_scrollValue.x, m_currentViewRect.y + m_currentViewRect.height * 0.05f, (m_currentViewRect.height * 0.9f * 2/3.0f), m_currentViewRect.height * 0.9f);
				if(r.x < Screen.width && r.x + r.width > 0)
				{
					DownloadedImageNode imageNode = (DownloadedImageNode)m_downloadedImageList[i];
					if(imageNode.image == null && (imageNode.imageDownloading == false && DownloadedImageNode.g_imageIsDownloading == false))
					{
						m_monoBehaviourInstance.StartCoroutine(imageNode.DownloadImage());
					}
					else if(imageNode.image == null && (imageNode.imageDownloading == true || DownloadedImageNode.g_imageIsDownloading == true))
					{
						GUI.color = new Color(0.45490196f, 0.45490196f, 0.45490196f, 1);
						_DrawTextureWithInsets(r, new Vector2(m_focusBg.width*0.5f, m_focusBg.height*0.5f), m_focusBg);
						
						GUI.color = new Color(0.3137255f, 0.3137255f, 0.3137255f, 1);
						Rect imageRect = new Rect(r.x + r.height*0.02f, r.y + r.height*0.02f, r.width - r.height*0.04f, r.height*0.96f);
						GUI.DrawTexture(imageRect, m_white);
						GUI.color = Color.white;
			
						float scale = m_scale*0.3f;
						
						GUIUtility.RotateAroundPivot((int)(Time.time * 500)/45*45, new Vector2(r.x + r.width*0.5f, r.y + r.height*0.5f));
						GUI.DrawTexture(new Rect(r.x + r.width*0.5f - m_loadingWheel.width*0.5f*scale, 
								r.y + r.height*0.5f - m_loadingWheel.height*0.5f*scale, 
								m_loadingWheel.width*scale, m_loadingWheel.height*scale), m_loadingWheel);
						GUI.matrix = Matrix4x4.identity;
					}
					else if(imageNode.image != null)
					{
						imageNode.imageDrawnThisFrame = true;

						GUI.color = new Color(0.45490196f, 0.45490196f, 0.45490196f, 1);
						_DrawTextureWithInsets(r, new Vector2(m_focusBg.width*0.5f, m_focusBg.height*0.5f), m_focusBg);
				
						GUI.color = Color.white;
						Rect imageRect = new Rect(r.x + r.height*0.02f, r.y + r.height*0.02f, r.width - r.height*0.04f, r.height*0.96f);
						GUI.DrawTexture(imageRect, imageNode.image);
				
						GUI.DrawTexture(new Rect(imageRect.x + imageRect.width - m_likeShadow.width*m_scale, imageRect.y + imageRect.height - m_likeShadow.height*m_scale, 
										m_likeShadow.width*m_scale, m_likeShadow.height*m_scale), m_likeShadow);
						
						float scale = m_scale*0.4f;
						
						GUI.DrawTexture(new Rect(imageRect.x + imageRect.width - m_likeIcon.width*scale*1.2f, imageRect.y + imageRect.height - m_likeIcon.height*scale*2.1f, 
										m_likeIcon.width*scale, m_likeIcon.height*scale), m_likeIcon);
						
						scale = m_scale;
						float scaleInv = 1.0f / scale;
						GUI.matrix = Matrix4x4.Scale(new Vector3(scale, scale, scale));
						GUI.skin.font = m_likeFont;
						GUI.skin.label.alignment = TextAnchor.MiddleCenter;
						
						GUI.Label(new Rect((imageRect.x + imageRect.width - m_likeIcon.width*scale*0.4f*1.7f) * scaleInv, 
										(imageRect.y + imageRect.height - m_likeIcon.height*scale*0.4f*1.1f) * scaleInv, 
										m_likeIcon.width*2*0.4f, m_likeIcon.height*0.4f), imageNode.likes.ToString());
						
						GUI.matrix = Matrix4x4.identity;
					}
				}
			}
			
			if(m_state == State.REFRESHING)
			{
				float scale = m_scale*0.3f;
				
				Rect imageFromSyrevexRect = new Rect(m_currentViewRect.x + m_currentViewRect.height * 0.05f + (-1 * (m_currentViewRect.height * 0.65f)) - m_scrollValue.x, m_currentViewRect.y + m_currentViewRect.height * 0.05f, (m_currentViewRect.height * 0.9f * 2/3.0f), m_currentViewRect.height * 0.9f);

				GUIUtility.RotateAroundPivot((int)(Time.time * 500)/45*45, new Vector2(imageFromSyrevexRect.x + imageFromSyrevexRect.width*0.5f, imageFromSyrevexRect.y + imageFromSyrevexRect.height*0.5f));
				GUI.DrawTexture(new Rect(imageFromSyrevexRect.x + imageFromSyrevexRect.width*0.5f - m_loadingWheel.width*0.5f*scale, 
						imageFromSyrevexRect.y + imageFromSyrevexRect.height*0.5f - m_loadingWheel.height*0.5f*scale, 
						m_loadingWheel.width*scale, 
						m_loadingWheel.height*scale), m_loadingWheel);
				GUI.matrix = Matrix4x4.identity;
			}
		}
	}
	
	void _DrawFocused(Rect screen)
	{
		Vector2 vNotResized = new Vector2(screen.width, screen.height);
		Vector2 vResized = TextureResize.ResizeToMaxSize(vNotResized, new Vector2(screen.width * 0.805f, (screen.width * 1.5f) * 0.8f + screen.width * 0.2f));
		Vector2 photoVectorResized = new Vector2(vResized.x - screen.width * 0.05f, vResized.y - screen.width * 0.2f);
		
		float animStep = (Time.time - m_stateStartTime)*2.5f;
		if(animStep < 1.0f)
		{
			GUI.color = new Color(0.0f, 0.0f, 0.0f, animStep*0.4f);
			GUI.DrawTexture(screen, m_white);
			GUI.color = Color.white;
		}
		else
		{
			GUI.color = new Color(0.0f, 0.0f, 0.0f, 0.4f);
			GUI.DrawTexture(screen, m_white);
			GUI.color = Color.white;
		}

		for(int i=0; i<m_downloadedImageList.Count; i++)
		{
			if((screen.width*i - m_scrollFocusedValue.x) <= screen.width
				&& (screen.width*i - m_scrollFocusedValue.x) >= -screen.width)
			{
				DownloadedImageNode imageNode = (DownloadedImageNode)m_downloadedImageList[i];
				
				Rect imageRect = new Rect(screen.x + screen.width * 0.5f - (photoVectorResized.x * 0.5f) + screen.width * i - m_scrollFocusedValue.x,
						screen.y + screen.height * 0.5f - (photoVectorResized.y * 0.5f) - screen.width*0.075f,
							photoVectorResized.x, photoVectorResized.y);
				
				Rect photoRect = new Rect(screen.x + screen.width * 0.5f - (vResized.x * 0.5f) + screen.width * i - m_scrollFocusedValue.x,
						screen.y + screen.height * 0.5f - (vResized.y * 0.5f),
							vResized.x, vResized.y);
					
					
				float scale = 0.75f*m_scale;
				Vector2 likeButtonSize = new Vector2(m_likeButton.width*scale, m_likeButton.height*scale);
				Vector2 fbButtonSize = new Vector2(m_shareFBButton.width*scale, m_shareFBButton.height*scale);
				if(m_focusedIndex == i && animStep < 1.0f)
				{
					float animTransit = Mathf.Sin(Mathf.PI*animStep*0.5f);
					Vector2 imagePosition = new Vector2(m_currentViewRect.x + m_currentViewRect.height * 0.05f + (i * (m_currentViewRect.height * 0.65f)) - m_scrollValue.x, m_currentViewRect.y + m_currentViewRect.height * 0.05f);
					Vector2 imageSize = new Vector2((m_currentViewRect.height * 0.9f * 2/3.0f), m_currentViewRect.height * 0.9f);
					
					imageRect = new Rect(imagePosition.x + (imageRect.x - imagePosition.x)*animTransit,
											imagePosition.y + (imageRect.y - imagePosition.y)*animTransit,
											imageSize.x + (photoVectorResized.x - imageSize.x)*animTransit,
											imageSize.y + (photoVectorResized.y - imageSize.y)*animTransit);
					
					photoRect = new Rect(imagePosition.x + (photoRect.x - imagePosition.x)*animTransit,
											imagePosition.y + (photoRect.y - imagePosition.y)*animTransit,
											imageSize.x + (vResized.x - imageSize.x)*animTransit,
											imageSize.y + (vResized.y - imageSize.y)*animTransit);
											
					likeButtonSize = new Vector2(m_likeButton.width*scale*animTransit, m_likeButton.height*scale*animTransit);
					fbButtonSize = new Vector2(m_shareFBButton.width*scale*animTransit, m_shareFBButton.height*scale*animTransit);
				}
				
				_DrawTextureWithInsets(photoRect, new Vector2(m_focusBg.width*0.5f, m_focusBg.height*0.5f), m_focusBg);
				GUI.DrawTexture(new Rect(photoRect.x + photoRect.width - likeButtonSize.x - fbButtonSize.x - Screen.width*0.0375f, 
										photoRect.y + photoRect.height - fbButtonSize.y - Screen.width * 0.025f, 
										fbButtonSize.x, fbButtonSize.y), m_shareFBButton);
				GUI.DrawTexture(new Rect(photoRect.x + photoRect.width - likeButtonSize.x - Screen.width*0.025f, 
										photoRect.y + photoRect.height - likeButtonSize.y - Screen.width * 0.025f, 
										likeButtonSize.x, likeButtonSize.y), imageNode.liked ? m_likeSelectedButton : m_likeButton);
			
				if(imageNode.image == null && imageNode.imageDownloading == false)
				{
					m_monoBehaviourInstance.StartCoroutine(imageNode.DownloadImage());
				}
				else if(imageNode.image == null && imageNode.imageDownloading == true)
				{
					GUI.color = new Color(0.1f, 0.1f, 0.1f, 1);
					GUI.DrawTexture(imageRect, m_white);
					
					GUI.color = Color.white;
		
					scale = m_scale*0.3f;
					
					GUIUtility.RotateAroundPivot((int)(Time.time * 500)/45*45, new Vector2(screen.x + screen.width * 0.5f + screen.width * i - m_scrollFocusedValue.x, screen.y + screen.height * 0.5f -  screen.width*0.05f));
					GUI.DrawTexture(new Rect(screen.x + screen.width * 0.5f - m_loadingWheel.width*0.5f*scale + screen.width * i - m_scrollFocusedValue.x, 
							screen.y + screen.height * 0.5f -  screen.width*0.05f- m_loadingWheel.height*0.5f*scale, 
							m_loadingWheel.width*scale, m_loadingWheel.height*scale), m_loadingWheel);
					GUI.matrix = Matrix4x4.identity;
				}
				else
				{
					imageNode.imageDrawnThisFrame = true;
					GUI.DrawTexture(imageRect, imageNode.image);
			
					GUI.DrawTexture(new Rect(imageRect.x + imageRect.width - m_likeShadow.width*m_scale, imageRect.y + imageRect.height - m_likeShadow.height*m_scale, 
									m_likeShadow.width*m_scale, m_likeShadow.height*m_scale), m_likeShadow);
					
					scale = m_scale*0.4f;
					
					GUI.DrawTexture(new Rect(imageRect.x + imageRect.width - m_likeIcon.width*scale*1.2f, imageRect.y + imageRect.height - m_likeIcon.height*scale*2.1f, 
									m_likeIcon.width*scale, m_likeIcon.height*scale), m_likeIcon);
					
					scale = m_scale;
					
					float scaleInv = 1.0f / scale;
					GUI.matrix = Matrix4x4.Scale(new Vector3(scale, scale, scale));
					GUI.skin.font = m_likeFont;
					GUI.skin.label.alignment = TextAnchor.LowerRight;
					
					GUI.Label(new Rect(imageRect.x * scaleInv, imageRect.y * scaleInv, 
									(imageRect.width - m_likeIcon.width*scale*0.2f) * scaleInv, (imageRect.height - m_likeIcon.width*scale*0.0f) * scaleInv), imageNode.likes.ToString());
					
					GUI.matrix = Matrix4x4.identity;
					
					if(m_adminEnabled)
					{
						GUI.DrawTexture(new Rect(imageRect.x + imageRect.width - m_removeButton.width*0.75f*m_scale, 
											imageRect.y - m_removeButton.width*0.25f*m_scale, 
											m_removeButton.width*m_scale, m_removeButton.height*m_scale), m_removeButton);
					}
					
					
				}
			}
		}
		
		GUI.DrawTexture(new Rect(screen.x + m_closeButton.width*0.5f*m_scale, screen.y + m_closeButton.height*0.5f*m_scale, 
			m_closeButton.width*m_scale, m_closeButton.height*m_scale), m_closeButton);
	}

	public static void _DrawTextureWithInsets(Rect r, Vector2 s, Texture2D t)
	{
		GUI.DrawTextureWithTexCoords(new Rect(r.x, r.y, s.x*0.5f, s.y*0.5f), t, new Rect(0.0f, 0.5f, 0.5f, 0.5f));
		GUI.DrawTextureWithTexCoords(new Rect(r.x + s.x*0.5f, r.y, r.width - s.x, s.y*0.5f), t, new Rect(0.5f, 0.5f, 0.0f, 0.5f));
		GUI.DrawTextureWithTexCoords(new Rect(r.x + r.width - s.x*0.5f, r.y, s.x*0.5f, s.y*0.5f), t, new Rect(0.5f, 0.5f, 0.5f, 0.5f));
		GUI.DrawTextureWithTexCoords(new Rect(r.x + r.width - s.x*0.5f, r.y + s.y*0.5f, s.x*0.5f, r.height - s.y), t, new Rect(0.5f, 0.5f, 0.5f, 0.0f));
		GUI.DrawTextureWithTexCoords(new Rect(r.x + r.width - s.x*0.5f, r.y + r.height - s.y*0.5f, s.x*0.5f, s.y*0.5f), t, new Rect(0.5f, 0.0f, 0.5f, 0.5f));
		GUI.DrawTextureWithTexCoords(new Rect(r.x + s.x*0.5f, r.y + r.height - s.y*0.5f, r.width - s.x, s.y*0.5f), t, new Rect(0.5f, 0.0f, 0.0f, 0.5f));
		GUI.DrawTextureWithTexCoords(new Rect(r.x, r.y + r.height - s.y*0.5f, s.x*0.5f, s.y*0.5f), t, new Rect(0.0f, 0.0f, 0.5f, 0.5f));
		GUI.DrawTextureWithTexCoords(new Rect(r.x, r.y + s.y*0.5f, s.x*0.5f, r.height - s.y), t, new Rect(0.0f, 0.5f, 0.5f, 0.0f));
		GUI.DrawTextureWithTexCoords(new Rect(r.x + s.x*0.5f, r.y + s.y*0.5f, r.width - s.x, r.height - s.y), t, new Rect(0.5f, 0.5f, 0.0f, 0.0f));
	}
	
	private IEnumerator _DownloadImageList()
	{
		WWW www = new WWW("http://gallery.example/apppweek/getimglist.php");
		yield return www;
		
		if(www.error!=null)
	    {
	        //failed to download list
	    }
		else
		{
			foreach(DownloadedImageNode imageNode in m_downloadedImageList)
				UnityEngine.Object.Destroy(imageNode.image);
			m_downloadedImageList.Clear();
			
			string[] splitData = www.text.Split(new char[] {' '});
			for(int i=0; i<splitData.Length; i+=5)
			{
				if(splitData[i].Length <= 0)
				{
					continue;
				}
				DownloadedImageNode imageNode = new DownloadedImageNode();
				imageNode.id = splitData[i];
				imageNode.name = splitData[i + 1];
				imageNode.imageurl = splitData[i + 2];
				imageNode.likes = int.Parse(splitData[i + 3]);
				imageNode.date = splitData[i + 4];
				m_downloadedImageList.Add(imageNode);
			}
		}
		_EnterState(State.IDLE);
		yield return null; 
	}
	
	private IEnumerator _IncreaseImageLikeCount(string id)
	{
		WWWForm form = new WWWForm();
		form.AddField("id", id);
		
		WWW www = new WWW("http://gallery.example/apppweek/increaseimglikes.php", form);
		yield return www;
		
		if(www.error!=null)
	    {
	    }
		
		yield return null; 
	}
	
	private IEnumerator _RemoveImage(string id)
	{
		WWWForm form = new WWWForm();
		form.AddField("id", id);
		
		WWW www = new WWW("http://gallery.example/apppweek/removeimg.php", form);
		yield return www;
		
		if(www.error!=null)
	    {
			#if UNITY_ANDROID
				EtceteraAndroid.showAlert("Error", "Problem occured while removing the photo. Error description: " + www.error, "OK");
			#endif
	    }
		
		yield return null; 
	}
	
	void _FbPostCompleted(string error, object result)
	{
		if(m_state == State.SHARING_ON_FB)
		{
			if(error != null && error.Length > 0)
			{
				Debug.Log("FB POST ERROR STRING: " + error);
			}
			if(error != null && error.Length > 0)
			{
				#if UNITY_ANDROID
	            	EtceteraAndroid.showAlert("Error", "Problem occured while sharing the photo on your Facebook wall. Error description: " + error, "OK");
				#elif UNITY_IPHONE
					InterceptedMessageBox messageBox = new InterceptedMessageBox("Error", "Problem occured while sharing the photo on your Facebook wall. Error description: " + error);
				    messageBox.SetButtons(new string[]{"OK"});
					EtceteraBinding.setHitButtonCallback(messageBox.onButtonPressed);
					MessageBoxCollection.instance.Add(messageBox);
				#endif
			}
			else
			{
				#if UNITY_ANDROID
	            	EtceteraAndroid.showAlert("", "Photo successfully shared on your Facebook wall!", "OK");
				#elif UNITY_IPHONE
					InterceptedMessageBox messageBox = new InterceptedMessageBox("", "Photo successfully shared on your Facebook wall!");
				    messageBox.SetButtons(new string[]{"OK"});
					EtceteraBinding.setHitButtonCallback(messageBox.onButtonPressed);
					MessageBoxCollection.instance.Add(messageBox);
				#endif
			}
			_EnterState(State.IDLE);
		}
	}
	
	private void _reauthorizationToFacebookSucceededEvent()
	{
		_loggedInToFacebookEvent();
	}

	
	private void _loginToFacebookFailedEvent(P31Error error)
	{
		if(m_state == State.SHARING_ON_FB)
		{
			_EnterState(State.IDLE);
			string message = "Problem occured while logging into your Facebook account: Error description: " + error;
			#if UNITY_ANDROID
		        EtceteraAndroid.showAlert("Error", message, "OK");
			#elif UNITY_IPHONE
				InterceptedMessageBox messageBox = new InterceptedMessageBox("Error", message);
			    messageBox.SetButtons(new string[]{"OK"});
				EtceteraBinding.setHitButtonCallback(messageBox.onButtonPressed);
				MessageBoxCollection.instance.Add(messageBox);
			#endif
		}
	}
	
	bool _CheckFbPermissions()
	{
		List<object> permissions = (List<object>)FacebookAndroid.getSessionPermissions();
		bool publishStream = permissions.Contains("publish_stream");
		bool publishActions = permissions.Contains("publish_actions");
		return publishStream && publishActions;
	}
		
	private void _loggedInToFacebookEvent()
	{
		if(m_state == State.SHARING_ON_FB)
		{
			if(_CheckFbPermissions() == false)
			{
				Debug.Log("FB POST NOT ENOUGH PERMISSIONS TO PUBLISH");
				string[] permissions = new string[] {"publish_actions", "publish_stream"};
				FacebookAndroid.reauthorizeWithPublishPermissions(permissions, FacebookSessionDefaultAudience.EVERYONE);
			}
			else
			{
				DownloadedImageNode focusedImageNode = (DownloadedImageNode)m_downloadedImageList[m_focusedIndex];
				byte[] pngBytes = focusedImageNode.image.EncodeToPNG();
				Facebook.instance.postImage(pngBytes, m_photoShareText, _FbPostCompleted);
			}
		}
	}
}
