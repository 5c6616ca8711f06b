/*
 * Runs a photo-and-wobble game on a state machine that _EnterState drives, while Update,
 * FixedUpdate and OnGUI each branch on m_state. Entering MAKE_PHOTO rebuilds the mask quads and
 * starts the webcam on m_3dQuad. A tap near the bottom starts the _Capture coroutine, which copies
 * the rendered screen into m_texCapturedFrame. TAKING_PHOTO then gives every mask quad a window of
 * that frame, and the controller passes through PHOTO_TAKEN into EXPLAIN. During WOBLE,
 * FixedUpdate turns device shake into m_swingPosition, _Update_Woble offsets the quads by it and
 * scores while the last quad sits in a ring band, and the round ends after 30 seconds in FINISH.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Wobler_MainController : MonoBehaviour {

    /// <summary>
    /// Number of mask quads that _InitializeMaskQuads creates; zero means no quads, so nothing
    /// moves and nothing scores.
    /// </summary>
    public int	m_maskCount;

    /// <summary>
    /// Local scale of the first mask quad; each later quad shrinks from it by m_initialMaskSize /
    /// (m_maskCount + 2).
    /// </summary>
    public float m_initialMaskSize = 0.5f;

    public Texture2D m_background;
    public Texture2D m_facePosition;
    public Texture2D m_explainBackground;
    public Texture2D m_inGameBackground;
    public Texture2D m_finishBackground;
    public Texture2D m_takeAPictureButton;
    public Texture2D m_readyButton;
    public Texture2D m_flipCameraButton;
    public Texture2D m_gameRing;
	public Texture2D m_replayButton;
    public Texture2D m_shareOnFBButton;
    public Texture2D m_white;

    public Font m_font;
    public Font m_bigFont;

    private WebCamTexture    m_webcamTexture = null;
    private int				 m_webcamIndex = 0;

    private Texture2D        m_texCapturedFrame = null;
    private Material         m_3dQuadMaterial = null;
    /// <summary>
    /// Starting local rotation of m_3dQuad, used to restore the front-camera pose and to reset
    /// every mask quad each frame.
    /// </summary>
    private Vector3          m_initial3DQuadEulerRotation = new Vector3();

    public	GameObject		m_3dQuad;
    public  GameObject      m_3dQuadPrefab;

    public  Material        m_3dMaskMaterial;

    private bool			m_masksReady = false;


    private enum State
    {
        MAIN,
        MAKE_PHOTO,
        PRE_TAKING_PHOTO,
        TAKING_PHOTO,
        PHOTO_TAKEN,
        EXPLAIN,
        WOBLE,
        FINISH,
    };

    private State	m_state = State.MAKE_PHOTO;
    /// <summary>
    /// Ratio of screen width to a 1536-pixel reference width, used to size the flip-camera button;
    /// for example, a 768-pixel-wide screen gives 0.5.
    /// </summary>
    private float	m_scale = 1.0f;

    /// <summary>
    /// Low-pass filtered device acceleration; FixedUpdate subtracts it from the raw reading so only
    /// sudden shakes move the masks.
    /// </summary>
    private Vector3 m_acceleration = Vector3.zero;
    private float	m_accelerationX = 0;
    private float	m_accelerationY = 0;

    private float	m_gameStartTime = 0.0f;

    private bool    m_inTheRing = false;

    private int		m_score = 0;
    

    /// <summary>
    /// Mask quad GameObjects in creation order; the index decides size, texture window, render
    /// order and how far each quad swings.
    /// </summary>
    private ArrayList   m_maskQuads = new ArrayList();

    /// <summary>
    /// Position and velocity of a damped spring that FixedUpdate integrates and _Update_Woble reads
    /// to offset the quads.
    /// </summary>
    private Vector2     m_swingPosition = new Vector2();
    private Vector2     m_swingVector = new Vector2();

    private Vector3     m_origin = new Vector3();
    private float       m_quadLength = 0.0f;

	private void	Start()
	{
        m_initial3DQuadEulerRotation = m_3dQuad.transform.localEulerAngles;
        m_3dQuadMaterial = m_3dQuad.renderer.material;
		
		// Screen width divided by the 1536-pixel reference width, so the flip-camera button scales
		// with the screen.
		m_scale = Screen.width / 1536.0f;

        _EnterState(State.MAKE_PHOTO);
	}

    /// <summary>
    /// Destroys any earlier quads and then builds m_maskCount children of m_3dQuad, each 0.01
    /// further along negative local z and smaller than the one before. With size 0.5 and three
    /// masks the step is 0.5 / 5 = 0.1, which gives sizes 0.5, 0.4 and 0.3. Because the divisor is
    /// count + 2, the last size is size * 3 / (count + 2), and this stays above zero for any
    /// positive count. The quads start hidden.
    /// </summary>
    private void _InitializeMaskQuads()
    {
        foreach (GameObject quad in m_maskQuads)
        {
            Destroy(quad);
        }

        m_maskQuads.Clear();

        float initialSizeSubstraction = m_initialMaskSize / (m_maskCount + 2);

        for (int iMaskQuad = 0; iMaskQuad < m_maskCount; iMaskQuad++)
        {
            GameObject maskQuad = (GameObject)Instantiate(m_3dQuadPrefab, m_3dQuad.transform.position, m_3dQuad.transform.rotation);

            maskQuad.transform.parent = m_3dQuad.transform;
            maskQuad.transform.localPosition = new Vector3(0.0f, 0.0f, iMaskQuad * (-0.01f));

            // The y scale is divided by the camera aspect so each mask keeps the same on-screen
            // proportions as the view.
            maskQuad.transform.localScale = new Vector3(m_initialMaskSize - iMaskQuad * initialSizeSubstraction, (m_initialMaskSize - iMaskQuad * initialSizeSubstraction) / GetComponent<Camera>().aspect, m_initialMaskSize - iMaskQuad * initialSizeSubstraction);

            m_maskQuads.Add(maskQuad);
        }

        _EnableMaskQuads(false);
    }

	// Update is called once per frame
	private void Update () 
	{
        switch (m_state)
        {
	        case State.MAKE_PHOTO:
                _Update_MakePhoto();
		        break;

            case State.TAKING_PHOTO:
                // The flag is set at the end of the TAKING_PHOTO entry, so this moves on a frame
                // later, once every quad has its texture.
                if (m_masksReady == true)
                {
                    _EnterState(State.PHOTO_TAKEN);
                }
                break;

            case State.PHOTO_TAKEN:
                break;

            case State.EXPLAIN:
                _Update_Explain();
                break;

            case State.WOBLE:
                _Update_Woble();
                break;

            case State.FINISH:
                _Update_Finish();
                break;
        }
	}

    private void FixedUpdate()
    {
        switch (m_state)
        {
            case State.WOBLE:
                // The filtered value follows the raw reading at 20% per step. The next two lines
                // smooth the difference between raw and filtered, scaled by 0.03. Vertical swing
                // adds the z deviation to the y deviation, so tilting the device toward or away
                // from the user also moves the masks up and down.
                m_acceleration = Vector3.Lerp(m_acceleration, Input.acceleration, 0.2f);

                m_accelerationX = Mathf.Lerp(m_accelerationX, (Input.acceleration.x - m_acceleration.x)*0.03f, 0.15f);
                m_accelerationY = Mathf.Lerp(m_accelerationY, (Input.acceleration.y - m_acceleration.y + (Input.acceleration.z - m_acceleration.z))*0.03f, 0.15f);

                m_swingVector += new Vector2(m_accelerationX, m_accelerationY);

                // The spring pull toward the center is proportional to the displacement, and the
                // 0.95 factor on each step damps the motion so the masks settle when shaking
                // stops.
                m_swingVector -= (m_swingPosition * Time.deltaTime * 2.0f);
                m_swingVector *= 0.95f;

                m_swingPosition += m_swingVector * Time.deltaTime * 50.0f;

                break;
        }
    }

	private void	_Update_MakePhoto()
	{   
		if (Input.GetMouseButtonDown(0) == true)
		{
			// Mouse y counts from the bottom while GUI rects count from the top, so y is flipped
			// to test against the rects drawn in OnGUI.
			Vector2 pickPosition = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);

            if (WebCamTexture.devices.Length > 1)
            {
                float scaler = 2.0f;

                // This is the same rect that _OnGUI_MakePhoto draws the flip button in, at twice
                // the m_scale size and inset 20 reference pixels from the top-right corner.
                if ((new Rect(Screen.width - (m_flipCameraButton.width + 20.0f) * m_scale * scaler, 20.0f * m_scale * scaler, m_flipCameraButton.width * m_scale * scaler, m_flipCameraButton.height * m_scale * scaler)).Contains(pickPosition) == true)
                {
                    // Switches between device 0 and device 1. The return keeps the same tap from
                    // also taking the photo.
                    m_webcamIndex = m_webcamIndex == 1 ? 0 : 1;
                    _InitializeWebcam();
                    return;
                }
            }

			// Any tap in the bottom 30% of the screen takes the photo, and this area contains the
			// take-a-picture button drawn at 87.5% of the height.
			if (pickPosition.y > Screen.height * 0.7f)
			{
				_EnterState(State.PRE_TAKING_PHOTO);
			}
		}
	}

    private void _Update_Explain()
    {
        if (Input.GetMouseButtonDown(0) == true)
        {
            // The game clock starts on the tap, so the 30-second limit and the on-screen timer
            // both count from here.
            m_gameStartTime = Time.time;

            _EnterState(State.WOBLE);
        }
    }
    
    private void _Update_Woble()
    {
        int iMaskQuad = 0;

        foreach (GameObject quad in m_maskQuads)
        {
            quad.transform.localPosition = Vector3.zero;
            // Quad i moves i * 0.3 times the swing position along its own axes, so quad 0 stays
            // centered and the smaller, later quads swing furthest, which gives the wobble.
            quad.transform.Translate(new Vector3(m_swingPosition.x * iMaskQuad * 0.3f, m_swingPosition.y * iMaskQuad * 0.3f, quad.transform.localPosition.z));

            quad.transform.localEulerAngles = m_initial3DQuadEulerRotation;

            iMaskQuad++;

            // This runs only for the last quad, after iMaskQuad has been incremented to the count.
            // Its offset is the swing times count * 0.3, converted from viewport to pixels. A
            // distance between 45% and 60% of the screen width counts as being inside the ring.
            if (iMaskQuad == m_maskQuads.Count)
            {
                m_inTheRing = false;

                m_origin = Camera.main.ViewportToScreenPoint(new Vector3(m_swingPosition.x * iMaskQuad * 0.3f, m_swingPosition.y * iMaskQuad * 0.3f, quad.transform.localPosition.z));
                m_quadLength = m_origin.magnitude;

                if (m_origin.magnitude > (Screen.width * 0.45f) && m_origin.magnitude < (Screen.width * 0.6f))
                {
                    m_inTheRing = true;
                    // The score grows with frame time and is truncated each frame; for example,
                    // 20000 * 0.0167 at 60 fps adds 333 per frame.
                    m_score += (int)(20000.0f * Time.deltaTime);
                }
            }
        }

        float          timeElapsed = Time.time - m_gameStartTime;

        if (timeElapsed > 30.0f)
        {
            _EnterState(State.FINISH);
        }
        
    }


    private void	_Update_Finish()
    {
        if (Input.GetMouseButtonDown(0) == true)
        {
            Vector2 pickPosition = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);

            if ((new Rect(Screen.width * 0.5f, 0.0f, Screen.width * 0.5f, Screen.height * 0.2f)).Contains(pickPosition) == true)
            {
                _EnterState(State.MAKE_PHOTO);
            }
        }
    }


	private void OnGUI()
	{
		switch (m_state )
		{
            case State.MAKE_PHOTO:
			case State.PHOTO_TAKEN:
			    _OnGUI_MakePhoto();
			    break;
			    
			case State.PRE_TAKING_PHOTO:
				_OnGUI_PreTakingPhoto();
				break;

            case State.EXPLAIN:
                _OnGUI_Explain();
                break;

            case State.WOBLE:
                _OnGUI_Woble();
                break;

            case State.FINISH:
                _OnGUI_Finish();
                break;
		}
	}


	private void	_OnGUI_MakePhoto()
	{
        // Scales the foreground art by the ratio of screen width to background width, so it lines
        // up with the stretched background.
        float scaler = Screen.width / (float)m_background.width;

        GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), m_background);
        GUI.DrawTexture(new Rect(Screen.width * 0.5f - m_facePosition.width * 0.5f * scaler, Screen.height * 0.5f - m_facePosition.height * 0.5f * scaler, m_facePosition.width * scaler, m_facePosition.height * scaler), m_facePosition);
        GUI.DrawTexture(new Rect(Screen.width * 0.5f - m_takeAPictureButton.width * 0.5f * scaler, Screen.height * 0.875f, m_takeAPictureButton.width * scaler, m_takeAPictureButton.height * scaler), m_takeAPictureButton);

        if (WebCamTexture.devices.Length > 1)
        {
            float scaler2 = 2.0f;
            GUI.DrawTexture(new Rect(Screen.width - (m_flipCameraButton.width + 20.0f) * m_scale * scaler2, 20.0f * m_scale * scaler2, m_flipCameraButton.width * m_scale * scaler2, m_flipCameraButton.height * m_scale * scaler2), m_flipCameraButton);
        }
	}

	private void	_OnGUI_PreTakingPhoto()
	{
        GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), m_background);

        // During PRE_TAKING_PHOTO the face guide and take-a-picture button are left out, so the
        // frame that _Capture reads at the end of this frame does not contain them.
        if (WebCamTexture.devices.Length > 1)
        {
            float scaler2 = 2.0f;
            GUI.DrawTexture(new Rect(Screen.width - (m_flipCameraButton.width + 20.0f) * m_scale * scaler2, 20.0f * m_scale * scaler2, m_flipCameraButton.width * m_scale * scaler2, m_flipCameraButton.height * m_scale * scaler2), m_flipCameraButton);
        }
	}

    private void _OnGUI_Explain()
    {
        float scaler = Screen.width / (float)m_explainBackground.width;

        GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), m_explainBackground);

        GUI.DrawTexture(new Rect(Screen.width * 0.5f - m_readyButton.width * 0.5f * scaler, Screen.height * 0.875f, m_readyButton.width * scaler, m_readyButton.height * scaler), m_readyButton);
    }

    private void _OnGUI_Woble()
    {
        GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), m_inGameBackground);

        // GUI skin settings persist between OnGUI calls, so the label font is saved here and
        // restored at the end, and the color is reset to white.
        Font temporaryLabelFont = GUI.skin.label.font;

        GUI.skin.label.font = m_font;

        GUI.color = new Color(126.0f/255.0f, 98.0f/255.0f, 172.0f / 255.0f, 1.0f);

        // Converts the remaining time to mm:ss; for example, 12.7 seconds left gives minutes 0 and
        // seconds 12, shown as 00:12.
        float timeLeft = 30.0f - (Time.time - m_gameStartTime);
        int seconds = (int)timeLeft % 60;
        int minutes = (int)timeLeft / 60;

        GUI.skin.label.alignment = TextAnchor.MiddleCenter;
        GUI.Label(new Rect(Screen.width * 0.66f, 0, Screen.width * 0.35f, Screen.height * 0.105f), minutes.ToString("00") + ":" + seconds.ToString("00"));

        GUI.color = Color.white;

        if (m_inTheRing == true)
        {
            // The ring texture is stretched to 124% of the screen width and centered slightly
            // above the middle of the screen.
            float finalScale = (Screen.width / (float)m_gameRing.width) * 1.24f;
            GUI.DrawTexture(new Rect(Screen.width * 0.5f - m_gameRing.width * finalScale * 0.5f, Screen.height * 0.47f - m_gameRing.height * finalScale * 0.5f, m_gameRing.width * finalScale, m_gameRing.height * finalScale), m_gameRing);
        }
        
        GUI.color = new Color(126.0f / 255.0f, 98.0f / 255.0f, 172.0f / 255.0f, 1.0f);

        GUI.skin.label.font = m_bigFont;
        // The score is zero-padded to six digits; for example, 4521 is shown as 004521.
        GUI.Label(new Rect(0, Screen.height * 0.85f, Screen.width, Screen.height * 0.15f), m_score.ToString("000000"));

        GUI.skin.label.font = temporaryLabelFont;

        GUI.color = Color.white;
    }

    private void	_OnGUI_Finish()
    {
        float scaler = Screen.width / (float)m_finishBackground.width;

        GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), m_finishBackground);
        // Shows the captured frame in the middle 60% of the screen. The replay button is drawn
        // top-right with a 2% margin, inside the right-half, top-20% area that _Update_Finish
        // treats as the replay tap.
        GUI.DrawTexture(new Rect(Screen.width * 0.2f, Screen.height * 0.15f, Screen.width * 0.6f, Screen.height * 0.6f), m_texCapturedFrame);
        GUI.DrawTexture(new Rect(Screen.width - m_replayButton.width*scaler - Screen.width*0.02f, Screen.height * 0.02f, m_replayButton.width * scaler, m_replayButton.height * scaler), m_replayButton);

        Font temporaryLabelFont = GUI.skin.label.font;

        GUI.skin.label.font = m_bigFont;
        GUI.Label(new Rect(0, Screen.height * 0.85f, Screen.width, Screen.height * 0.15f), m_score.ToString("000000"));
        GUI.skin.label.font = temporaryLabelFont;
    }
    
	/// <summary>
	/// Runs the entry work for newState before it stores newState in m_state, so the code inside
	/// each case still sees the previous state.
	/// </summary>
	private void	_EnterState(State newState)
	{
        switch (newState)
        {
            case State.MAKE_PHOTO:
                _InitializeMaskQuads();
                _InitializeWebcam();
                break;

            case State.PRE_TAKING_PHOTO:
                GetComponent<AudioSource>().Play();
		        StartCoroutine(_Capture());
                break;

            case State.TAKING_PHOTO:
                // Stopping the camera here freezes the view on the captured frame while the mask
                // materials are set up.
                if (m_webcamTexture != null) m_webcamTexture.Stop();
                 
                LoadingWheel.Enable(true);
                m_masksReady = false;

                int iIndex = 0;
                // Each quad samples a window of the captured frame whose width is s = 1.75 *
                // (initial size - i * step). With size 0.5 and three masks, s is 0.875, 0.7 and
                // 0.525.
                float initialSizeScaled = m_initialMaskSize * 1.75f;
                float initialSizeSubstraction = (m_initialMaskSize / (m_maskCount + 2)) * 1.75f;

                foreach (GameObject quad in m_maskQuads)
                {
                    // Queues start at 5000 and increase by index, so each smaller quad is drawn
                    // after, and on top of, the larger ones.
                    quad.renderer.material.renderQueue = 5000 + iIndex;
                    quad.renderer.material.SetTexture("_MainTex", m_texCapturedFrame);
                    switch (m_webcamIndex)
                    {
                        case 0:
                            // For device 0 both scales are negative, so the window is sampled
                            // flipped on both axes. With s = 0.7 the x offset is 1 - 0.3 / 2 =
                            // 0.85 and the scale is -0.7, which samples x from 0.85 down to 0.15.
                            quad.renderer.material.SetTextureOffset("_MainTex", new Vector2(1.0f - (1.0f-(initialSizeScaled - iIndex * initialSizeSubstraction))*0.5f, 1.0f - (1.0f - (initialSizeScaled - iIndex * initialSizeSubstraction) * GetComponent<Camera>().aspect) * 0.5f));
                            quad.renderer.material.SetTextureScale("_MainTex", new Vector2(-(initialSizeScaled - iIndex * initialSizeSubstraction), -(initialSizeScaled - iIndex * initialSizeSubstraction) * GetComponent<Camera>().aspect));
                            break;

                        case 1:
                            // For device 1 only y is flipped. The x offset (1 - s) / 2 centers the
                            // window; with s = 0.7 it covers 0.15 to 0.85.
                            quad.renderer.material.SetTextureOffset("_MainTex", new Vector2((1.0f - (initialSizeScaled - iIndex * initialSizeSubstraction))*0.5f, 1.0f - (1.0f - (initialSizeScaled - iIndex * initialSizeSubstraction) * GetComponent<Camera>().aspect) * 0.5f));
                            quad.renderer.material.SetTextureScale("_MainTex", new Vector2((initialSizeScaled - iIndex * initialSizeSubstraction), -(initialSizeScaled - iIndex * initialSizeSubstraction) * GetComponent<Camera>().aspect));
                            break;
                    }

                    iIndex++;
                }

                m_masksReady = true;
                break;

            case State.PHOTO_TAKEN:
                LoadingWheel.Enable(false);

                // Moves straight on to EXPLAIN. The return skips the assignment below, so m_state
                // ends as EXPLAIN, set by the nested call.
                _EnterState(State.EXPLAIN);        
                return;

            case State.WOBLE:
                // The score is reset when play starts rather than in FINISH, so the finish screen
                // can still show the last score.
                m_score = 0;
                _EnableMaskQuads(true);
                break;

            case State.FINISH:
                _EnableMaskQuads(false);
                break;
        }

        m_state = newState;
	}

    private void _InitializeWebcam()
    {
        // With no camera devices nothing happens here, and the quad keeps its earlier texture and
        // pose.
        if (WebCamTexture.devices.Length > 0)
        {
            if (m_webcamTexture != null) m_webcamTexture.Stop();
            Destroy(m_webcamTexture);

            // Falls back to device 0 when the stored index has no matching device, for example
            // after a camera is removed.
            if (WebCamTexture.devices.Length <= m_webcamIndex)
            {
                m_webcamIndex = 0;
            }

            Debug.Log("ENABLING WEBCAM " + m_webcamIndex);

            string deviceName = WebCamTexture.devices[m_webcamIndex].name;
            m_webcamTexture = new WebCamTexture(deviceName);

            if (m_3dQuadMaterial != null)
            {
                m_3dQuadMaterial.mainTexture = m_webcamTexture;
            }

            m_webcamTexture.Play();

            switch (m_webcamIndex)
            {
                case 0:
                    m_3dQuad.transform.localEulerAngles = m_initial3DQuadEulerRotation;
                    m_3dQuad.transform.localScale = new Vector3(1.0f, GetComponent<Camera>().aspect, 1.0f);
                    break;

                case 1:
                    // Device 1 is shown rotated 180 degrees about z and with a negated y scale;
                    // case 0 restores the rotation recorded in Start.
                    m_3dQuad.transform.localEulerAngles = new Vector3(m_initial3DQuadEulerRotation.x, m_initial3DQuadEulerRotation.y, m_initial3DQuadEulerRotation.z + 180.0f);
                    m_3dQuad.transform.localScale = new Vector3(1.0f, -GetComponent<Camera>().aspect, 1.0f);
                    break;
            }
        }
    }

	private IEnumerator _Capture()
	{
		// ReadPixels copies from the current render target, so this waits until the frame,
		// including the OnGUI drawing, has been rendered.
		yield return new WaitForEndOfFrame();

        if (m_texCapturedFrame != null)
        {
            Destroy(m_texCapturedFrame);
        }

		// The texture is sized to the screen in RGB24 with no mipmaps. Apply uploads the pixels,
		// so the mask materials and the finish screen can use them.
		m_texCapturedFrame = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
		m_texCapturedFrame.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
		m_texCapturedFrame.Apply();

		_EnterState(State.TAKING_PHOTO);
	}


    /// <summary>
    /// Only the renderers are toggled; the quads, their positions and their materials stay in
    /// place.
    /// </summary>
    private void    _EnableMaskQuads(bool enable)
    {
        foreach (GameObject quad in m_maskQuads)
        {
            quad.renderer.enabled = enable;
        }
    }
}
