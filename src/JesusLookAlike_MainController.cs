/*
 * Runs a tap-driven screen flow as a state machine: a start screen, a live camera view on a 3D
 * quad, a screen capture, a three-second wait, and a result screen that shows a percentage and
 * offers a feed-share dialog. Update and OnGUI both dispatch on m_state. _EnterState is the only
 * place m_state is assigned, and it first runs the new state's setup, such as starting the webcam,
 * the capture coroutine or the analysis coroutine. Taps are hit-tested in Update against
 * rectangles built the same way OnGUI builds the drawn buttons. _Analyse writes a random score
 * into m_faceResult, which _Update_Analysing polls before moving on, while Facebook session events
 * subscribed in Start drive permission requests and error alerts.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class JesusLookAlike_MainController : MonoBehaviour
{
	/// <summary>
	/// Used as the shared post's link and again inside the JSON for its action button.
	/// </summary>
	public string m_linkToStore;
	public string m_linkToAppLogo;
	
	public Texture2D m_mainBackground;
	public Texture2D m_startButton;
	
	public Texture2D m_headGuidelines;
	public Texture2D m_captureButton;
	
	public Texture2D m_analysingBackground;
	public Texture2D m_resultBackground;
	public Texture2D m_shareOnFacebookButton;
	public Texture2D m_takeAnotherOneButton;
	public Texture2D m_jesusPortrait;
	public Texture2D m_flipCameraButton;
	
	public Font m_font;
	
	public GameObject m_3dQuad;
	
	private WebCamTexture m_webcamTexture;
	/// <summary>
	/// 0 selects the first camera device and 1 the second. _InitializeWebcam falls back to 0 when
	/// fewer devices exist, and the value also picks the quad's orientation.
	/// </summary>
	private int m_webcamIndex;
	/// <summary>
	/// Screen grab made by _Capture. _OnGUI_Result divides by its width, which only works because
	/// RESULT is reached solely through ANALYSING, after a capture.
	/// </summary>
	private Texture2D m_texCapturedFrame;
	/// <summary>
	/// Recorded in Start so that camera index 0 can restore the quad's original rotation after
	/// index 1 has turned it.
	/// </summary>
	private Vector3 m_initial3DQuadEulerRotation;
	
	/// <summary>
	/// Screen width over main background width, and below it screen height over background height.
	/// Draw code takes the larger factor to cover the screen or the smaller to fit inside it.
	/// </summary>
	private float m_scale;
	private float m_scaleHeight;
	
	private State m_state;
	
	private NeuralNetwork m_neuralNetwork = new NeuralNetwork();
	
	/// <summary>
	/// -1 means no score yet. _Update_Analysing waits for a value of 0 or more.
	/// </summary>
	private double m_faceResult = -1.0;
	
	/// <summary>
	/// PRE_TAKING_PHOTO has no branch in Update or OnGUI. While the capture coroutine waits for the
	/// end of the frame, this controller draws nothing over the camera quad, so the grabbed frame
	/// holds only the scene.
	/// </summary>
	enum State
	{
		MAIN = 0,
		TAKE_PHOTO,
		PRE_TAKING_PHOTO,
		ANALYSING,
		RESULT
	};
	
	void Start()
	{
		FacebookAndroid.init(true);
		
		FacebookManager.sessionOpenedEvent += _loggedInToFacebookEvent;
		FacebookManager.reauthorizationSucceededEvent += _reauthorizationToFacebookSucceededEvent;
		FacebookManager.loginFailedEvent += _loginToFacebookFailedEvent;
		FacebookManager.dialogCompletedWithUrlEvent += _dialogCompletedWithUrlEvent;
		FacebookManager.dialogFailedEvent += _dialogFailedEvent;
		
		m_initial3DQuadEulerRotation = m_3dQuad.transform.localEulerAngles;
		// Example: a 1080x1920 screen with a 720x1280 background gives 1.5 for both factors. A
		// 1200x1920 screen gives 1.667 for width and 1.5 for height.
		m_scale = (float)Screen.width / (float)m_mainBackground.width;
		m_scaleHeight = (float)Screen.height / (float)m_mainBackground.height;
		
		m_neuralNetwork.Load("jesuslookalike_neuralnetwork");
		
		// MAIN has no setup case in _EnterState, so this call only sets the state.
		_EnterState(State.MAIN);
	}
	
	void Update()
	{
		switch (m_state)
		{
		case State.MAIN:
			_Update_Main();
			break;
			
		case State.TAKE_PHOTO:
			_Update_TakePhoto();
			break;
			
		case State.ANALYSING:
			_Update_Analysing();
			break;
			
		case State.RESULT:
			_Update_Result();
			break;
		}
	}
	
	void OnGUI()
	{
		switch (m_state)
		{
		case State.MAIN:
			_OnGUI_Main();
			break;
			
		case State.TAKE_PHOTO:
			_OnGUI_TakePhoto();
			break;
			
		case State.ANALYSING:
			_OnGUI_Analysing();
			break;
			
		case State.RESULT:
			_OnGUI_Result();
			break;
		}
	}
	
	// ------------------- MAIN ------------------
	
	void _Update_Main()
	{
		// Input.mousePosition counts y up from the bottom while GUI rects count down from the top,
		// hence the flip.
		Vector2 mousePosition = new Vector2(Input.mousePosition.x, Screen.height-Input.mousePosition.y);
		if (Input.GetMouseButtonDown(0))
		{
			// Same larger factor that _OnGUI_Main uses for the start button, so the hit rect
			// matches the drawn one.
			float finalScale = (m_scaleHeight>m_scale ? m_scaleHeight : m_scale);
			if (new Rect(Screen.width*0.5f-m_startButton.width*0.5f*finalScale, Screen.height-m_startButton.height*finalScale*1.15f, m_startButton.width*finalScale, m_startButton.height*finalScale).Contains(mousePosition))
			{
				_EnterState(State.TAKE_PHOTO);
				return;
			}
		}
	}
	
	void _OnGUI_Main()
	{
		float finalScale = (m_scaleHeight>m_scale ? m_scaleHeight : m_scale);
		GUI.DrawTexture(new Rect(Screen.width*0.5f-m_mainBackground.width*0.5f*finalScale, Screen.height*0.5f-m_mainBackground.height*0.5f*finalScale, m_mainBackground.width*finalScale, m_mainBackground.height*finalScale), m_mainBackground);
		GUI.DrawTexture(new Rect(Screen.width*0.5f-m_startButton.width*0.5f*finalScale, Screen.height-m_startButton.height*finalScale*1.15f, m_startButton.width*finalScale, m_startButton.height*finalScale), m_startButton);
	}
	
	// ------------------ TAKE PHOTO ------------------
	
	void _Update_TakePhoto()
	{
		Vector2 mousePosition = new Vector2(Input.mousePosition.x, Screen.height-Input.mousePosition.y);
		if (Input.GetMouseButtonDown(0))
		{
			// The hit rect is twice the drawn size: centred on the same x, running from the screen
			// bottom up two button heights. Taps just above or beside the capture button still
			// count.
			float scaleIncrease = 2.0f;
			if (new Rect(Screen.width*0.5f-m_captureButton.width*0.5f*m_scale*scaleIncrease, Screen.height-m_captureButton.height*m_scale*scaleIncrease, m_captureButton.width*m_scale*scaleIncrease, m_captureButton.height*m_scale*scaleIncrease).Contains(mousePosition))
			{
				_EnterState(State.PRE_TAKING_PHOTO);
				return;
			}
			scaleIncrease = 1.0f;
			if (new Rect(Screen.width-(m_flipCameraButton.width+20)*m_scale*scaleIncrease, 20*m_scale*scaleIncrease, m_flipCameraButton.width*m_scale*scaleIncrease, m_flipCameraButton.height*m_scale*scaleIncrease).Contains(mousePosition))
			{
				// Toggles between the first two devices; _InitializeWebcam replaces the running
				// texture with one for the new index.
				m_webcamIndex = (m_webcamIndex==1 ? 0 : 1);
				_InitializeWebcam();
				return;
			}
		}
	}
	
	void _OnGUI_TakePhoto()
	{
		// Smaller factor, so the whole guideline image fits on screen; for factors 1.667 and 1.5
		// it uses 1.5.
		float finalScale = (m_scaleHeight>m_scale ? m_scale : m_scaleHeight);
		GUI.DrawTexture(new Rect(Screen.width*0.5f-m_headGuidelines.width*0.5f*finalScale, Screen.height*0.5f-m_headGuidelines.height*0.5f*finalScale, m_headGuidelines.width*finalScale, m_headGuidelines.height*finalScale), m_headGuidelines);
		finalScale = 1.0f;
		GUI.DrawTexture(new Rect(Screen.width*0.5f-m_captureButton.width*0.5f*m_scale*finalScale, Screen.height-m_captureButton.height*m_scale*finalScale, m_captureButton.width*m_scale*finalScale, m_captureButton.height*m_scale*finalScale), m_captureButton);
		finalScale = 1.0f;
		GUI.DrawTexture(new Rect(Screen.width-(m_flipCameraButton.width+20)*m_scale*finalScale, 20*m_scale*finalScale, m_flipCameraButton.width*m_scale*finalScale, m_flipCameraButton.height*m_scale*finalScale), m_flipCameraButton);
	}
	
	// -------------------- ANALYSING ----------------
	
	void _Update_Analysing()
	{
		// Stays in ANALYSING until _Analyse has written a score.
		if (m_faceResult>=0.0)
		{
			_EnterState(State.RESULT);
			return;
		}
	}
	
	void _OnGUI_Analysing()
	{
		float finalScale = (m_scaleHeight>m_scale ? m_scaleHeight : m_scale);
		GUI.DrawTexture(new Rect(Screen.width*0.5f-m_analysingBackground.width*0.5f*finalScale, Screen.height*0.5f-m_analysingBackground.height*0.5f*finalScale, m_analysingBackground.width*finalScale, m_analysingBackground.height*finalScale), m_analysingBackground);
	}
	
	// ---------------------- RESULT ---------------
	
	void _Update_Result()
	{
		Vector2 mousePosition = new Vector2(Input.mousePosition.x, Screen.height-Input.mousePosition.y);
		if (Input.GetMouseButtonDown(0))
		{
			// Same rect that _OnGUI_Result draws the take-another button in.
			float finalScale = m_scale;
			if (new Rect(Screen.width*0.5f-m_takeAnotherOneButton.width*0.5f*finalScale, Screen.height-m_takeAnotherOneButton.height*finalScale*1.25f, m_takeAnotherOneButton.width*finalScale, m_takeAnotherOneButton.height*finalScale).Contains(mousePosition))
			{
				_EnterState(State.TAKE_PHOTO);
				return;
			}
			// Matches the share button drawn in _OnGUI_Result, placed 2.45 button heights above
			// the bottom.
			if (new Rect(Screen.width*0.5f-m_shareOnFacebookButton.width*0.5f*m_scale, Screen.height-m_shareOnFacebookButton.height*m_scale*2.45f, m_shareOnFacebookButton.width*m_scale, m_shareOnFacebookButton.height*m_scale).Contains(mousePosition))
			{
				_PostOnFB();
				return;
			}
		}
	}
	
	void _OnGUI_Result()
	{
		float finalScale = (m_scaleHeight>m_scale ? m_scaleHeight : m_scale);
		GUI.DrawTexture(new Rect(Screen.width*0.5f-m_resultBackground.width*0.5f*finalScale, Screen.height*0.5f-m_resultBackground.height*0.5f*finalScale, m_resultBackground.width*finalScale, m_resultBackground.height*finalScale), m_resultBackground);
		// Draws the frame at a quarter of the screen width; a frame as wide as the screen gets a
		// factor of 0.25.
		float capturedFrameScale = (float)Screen.width/(float)m_texCapturedFrame.width*0.25f;
		// Tilts the photo 8 degrees around its own centre. The identity reset below keeps the tilt
		// from affecting later draws.
		GUIUtility.RotateAroundPivot(-8, new Vector2(Screen.width*0.18f, Screen.height*0.54f));
		GUI.DrawTexture(new Rect(Screen.width*0.18f-m_texCapturedFrame.width*0.5f*capturedFrameScale, Screen.height*0.54f-m_texCapturedFrame.height*0.5f*capturedFrameScale, m_texCapturedFrame.width*capturedFrameScale, m_texCapturedFrame.height*capturedFrameScale), m_texCapturedFrame);
		GUI.matrix = Matrix4x4.identity;
		
		// Portrait drawn at 80% of the background's cover scale.
		finalScale = finalScale*0.8f;
		GUI.DrawTexture(new Rect(Screen.width*0.4f-m_jesusPortrait.width*0.5f*finalScale, Screen.height*0.54f-m_jesusPortrait.height*0.5f*finalScale, m_jesusPortrait.width*finalScale, m_jesusPortrait.height*finalScale), m_jesusPortrait);
		GUI.DrawTexture(new Rect(Screen.width*0.5f-m_shareOnFacebookButton.width*0.5f*m_scale, Screen.height-m_shareOnFacebookButton.height*m_scale*2.45f, m_shareOnFacebookButton.width*m_scale, m_shareOnFacebookButton.height*m_scale), m_shareOnFacebookButton);
		GUI.DrawTexture(new Rect(Screen.width*0.5f-m_takeAnotherOneButton.width*0.5f*m_scale, Screen.height-m_takeAnotherOneButton.height*m_scale*1.25f, m_takeAnotherOneButton.width*m_scale, m_takeAnotherOneButton.height*m_scale), m_takeAnotherOneButton);
		
		GUI.color = Color.white;
		GUI.skin.label.alignment = TextAnchor.MiddleCenter;
		GUI.skin.label.font = m_font;
		// Example: 0.734 becomes 73.4 and prints as "73%". With _Analyse's range, the text runs
		// from 30% to 100%.
		GUI.Label(new Rect(0.0f, Screen.height*0.145f, Screen.width, Screen.height*0.2f), (m_faceResult*100.0).ToString("F0")+"%");
	}
	
	/// <summary>
	/// Setup runs before m_state changes. _Capture re-enters here to move from PRE_TAKING_PHOTO to
	/// ANALYSING.
	/// </summary>
	void _EnterState(State newState)
	{
		switch (newState)
		{
		case State.TAKE_PHOTO:
		{
			_InitializeWebcam();
		} break;
		
		case State.PRE_TAKING_PHOTO:
		{
			// Plays this object's AudioSource as the capture starts.
			audio.Play();
			StartCoroutine(_Capture());
		} break;
			
		case State.ANALYSING:
		{
			// Reset before the coroutine starts; otherwise a score left from an earlier round
			// would send _Update_Analysing straight to RESULT.
			m_faceResult = -1.0;
			StartCoroutine(_Analyse());
		} break;
		}
		
		m_state = newState;
	}
	
	void _InitializeWebcam()
	{
		// With no camera devices, nothing changes, including the quad's texture.
		if (WebCamTexture.devices.Length>0)
		{
			if (m_webcamTexture!=null)
			{
				// The running texture is stopped and released before a new one is created for the next
				// device.
				m_webcamTexture.Stop();
				Destroy(m_webcamTexture);
			}
			
			// Covers a device list shorter than the chosen index, such as index 1 on a
			// single-camera device.
			if (WebCamTexture.devices.Length<=m_webcamIndex)
			{
				m_webcamIndex = 0;
			}
			
			string deviceName = WebCamTexture.devices[m_webcamIndex].name;
			m_webcamTexture = new WebCamTexture(deviceName);
			m_3dQuad.renderer.material.mainTexture = m_webcamTexture;
			m_webcamTexture.Play();
			// Index 1 rotates the quad 180 degrees and negates its y scale. Together these flip
			// only the local x axis, mirroring the image.
			switch (m_webcamIndex)
			{
			case 0:
				m_3dQuad.transform.localEulerAngles = m_initial3DQuadEulerRotation;
				// The quad's y scale is set to the camera's aspect ratio, against an x scale of 1.
				m_3dQuad.transform.localScale = new Vector3(1, camera.aspect, 1);
				break;
				
			case 1:
				m_3dQuad.transform.localEulerAngles = new Vector3(m_initial3DQuadEulerRotation.x, m_initial3DQuadEulerRotation.y, m_initial3DQuadEulerRotation.z+180);
				m_3dQuad.transform.localScale = new Vector3(1, -camera.aspect, 1);
				break;
			}
		}
	}
	
	/// <summary>
	/// Stops the texture and clears the field, so a later _InitializeWebcam skips its
	/// stop-and-destroy step.
	/// </summary>
	void _DisposeWebcam()
	{
		if (m_webcamTexture!=null)
		{
			m_webcamTexture.Stop();
		}
		m_webcamTexture = null;
	}
	
	IEnumerator _Capture()
	{
		// Waiting for the end of the frame lets ReadPixels read the fully rendered frame.
		yield return new WaitForEndOfFrame();
		
		// Frees the previous capture before allocating a screen-sized RGB24 texture without
		// mipmaps.
		Destroy(m_texCapturedFrame);
		m_texCapturedFrame = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
		m_texCapturedFrame.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        m_texCapturedFrame.Apply();
		
		_EnterState(State.ANALYSING);
	}
	
	IEnumerator _Analyse()
	{
		yield return new WaitForSeconds(3.0f);
		
		// Seeds from elapsed time in hundredths of a second; at 12.345 seconds the seed is 1234.
		Random.seed = (int)(Time.time*100.0);
		// Random.value lies in [0, 1], so the score lies in [0.30, 1.00].
		m_faceResult = 0.30f+Random.value*0.70f;
		
		yield return 0;
	}
	
	
	/// <summary>
	/// Builds a resized copy by bilinear sampling. incX reduces to 1/targetWidth, so each target
	/// pixel samples at its own column and row divided by the target size. For a 4-wide target,
	/// pixel 5 is column 1, row 1, sampled at (0.25, 0.25) when the height is also 4.
	/// </summary>
	Texture2D _ScaleTexture(Texture2D source,int targetWidth, int targetHeight)
	{
		Texture2D result = new Texture2D(targetWidth,targetHeight,source.format,true);
		Color[] rpixels = result.GetPixels(0);
		
		float incX = ((1.0f/source.width)*((float)source.width/(float)targetWidth));
		float incY = ((1.0f/source.height)*((float)source.height/(float)targetHeight));
		
		for(int px=0; px<rpixels.Length; px++) 
		{
		    rpixels[px] = source.GetPixelBilinear(incX*((float)px%(float)targetWidth),incY*(Mathf.Floor(px/targetWidth)));
		}
		
		result.SetPixels(rpixels,0);
		result.Apply();
		
		return result;
	}
	
	// ------------ AUXILIARY FUNCTIONS -------
	
	void _FbPostCompleted(string error, object result )
	{
		// Any non-empty error string is logged and shown in an alert; otherwise a success alert
		// appears.
		if (error!=null && error.Length>0)
		{
			Debug.Log("FB POST ERROR STRING: "+error);
		}
		if (error!=null && error.Length>0)
		{
			EtceteraAndroid.showAlert("Error", "Problem occured while sharing the photo on your Facebook wall. Error description: " + error, "OK");
		}
		else
		{
			EtceteraAndroid.showAlert(string.Empty, "Photo successfully shared on your Facebook wall!", "OK");
		}
	}
	
	void _reauthorizationToFacebookSucceededEvent()
	{
		_loggedInToFacebookEvent();
	}
	
	void _loginToFacebookFailedEvent(Prime31.P31Error error)
	{
		EtceteraAndroid.showAlert("Error", "Problem occured while logging into your Facebook account: Error description: " + error, "OK");
	}
	
	/// <summary>
	/// Returns true only when the session holds both publish permissions.
	/// </summary>
	bool _CheckFbPermissions()
	{
		bool result = FacebookAndroid.getSessionPermissions().Contains("publish_stream");
		result &= FacebookAndroid.getSessionPermissions().Contains("publish_actions");
		return result;
	}
	
	void _loggedInToFacebookEvent()
	{
		// Requests both permissions when either is missing. A successful reauthorization calls
		// back into this method, which checks again.
		if (!_CheckFbPermissions())
		{
			Debug.Log("FB POST NOT ENOUGH PERMISSIONS TO PUBLISH");
			string[] perms = { "publish_actions", "publish_stream" };
            FacebookAndroid.reauthorizeWithPublishPermissions( perms, FacebookSessionDefaultAudience.EVERYONE );
			return;
		}
	}
	
	void _dialogFailedEvent( Prime31.P31Error error )
	{
		Debug.Log("JesusLookAlike_MainController::_dialogFailedEvent error -> "+error.ToString());
	}
	
	void _dialogCompletedWithUrlEvent( string urlEvent )
	{
	}
	
	void _PostOnFB()
	{
		// Parameters for the feed dialog. "actions" is a JSON object string whose link is the
		// store link.
		var dict = new Dictionary<string,string>();
		dict.Add( "link", m_linkToStore );
		dict.Add( "picture", m_linkToAppLogo );
		dict.Add( "name", "Jesus LookAlike for Android" );
		dict.Add( "caption", "Find out how similiar to Jesus are you!" );
		dict.Add( "description", "Ever wondered how similar to Jesus are you? Now you can check and see yourself if you're even remotely close to lord Jesus Christ.");
		dict.Add( "actions", "{\"name\":\"Find out!\",\"link\":\""+m_linkToStore+"\"}" );
		
		FacebookAndroid.showDialog( "feed", dict );
	}
}
