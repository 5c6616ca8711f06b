/*
 * Shows a webcam feed on a 3D quad in front of a camera. Init must run first to record the quad's
 * starting rotation, its material and the device count. InitializeWebcam then switches to a
 * device, plays it into the quad's material and resets the aspect values. UpdateAspect is called
 * until the texture reports a real size and then rescales the quad, while UpdateQuadTransform
 * rotates and flips the quad for device index 1.
 */
using UnityEngine;
using System;

[Serializable]
public class WebCamController
{
	public GameObject m_3dQuad;
	public Camera m_camera;
	private WebCamTexture m_webcamTexture = null;
	/// <summary>
	/// -1 means no device selected yet; GetNextDeviceIndex returns -1 until one is.
	/// </summary>
	private int m_currentlySelectedWebcam = -1;
	private int m_webcamDeviceCount = 0;
	private bool aspectInitialized = false;
	private Material m_3dQuadMaterial;
	private Vector3 m_initial3DQuadEulerRotation;
	
	// float to try hardcoded scaling for taken image in iOS
	private float aspect = 1.0f;
	/// <summary>
	/// Used as the quad's x scale; stays 1 unless UpdateAspect widens the quad.
	/// </summary>
	private float verticalQuadSize = 1.0f;

	public WebCamTexture Texture
	{
		get { return m_webcamTexture; }
	}
	public int DeviceCount
	{
		get { return m_webcamDeviceCount; }
	}


	public bool IsAvailable()
	{
	
		return true;
	}

	public void Init()
	{
		m_initial3DQuadEulerRotation 	= m_3dQuad.transform.localEulerAngles;
		m_webcamDeviceCount 			= WebCamTexture.devices.Length;
		m_3dQuadMaterial 				= m_3dQuad.renderer.material;
	}

	public bool InitializeWebcam(int webcamIndex)
	{
		if(m_webcamDeviceCount > 0 && IsAvailable())
		{
			// set camera index in valid range
			if(m_webcamDeviceCount <= webcamIndex)
				webcamIndex = 0;

			// this webcam is already selected so return
			if(m_currentlySelectedWebcam == webcamIndex)
				return true;

			// set selected webcam
			m_currentlySelectedWebcam = webcamIndex;

			// stop and release previous webcam
			if(m_webcamTexture != null)
				m_webcamTexture.Stop();
			GameObject.Destroy(m_webcamTexture);
			
			// initialize webcam;			
			string webcamName = WebCamTexture.devices[webcamIndex].name;	

			Debug.Log(">>> initializing webcam: [index:" + webcamIndex + "] [name:" + webcamName + "]");

			// The requested 2048x2048 at 30 fps is only a hint, so the real frame size is read
			// later in UpdateAspect.
			m_webcamTexture = new WebCamTexture(webcamName, 2048, 2048, 30);			

			// refresh material
			if(m_3dQuadMaterial != null)
				m_3dQuadMaterial.mainTexture = m_webcamTexture;	
				
			// start
			m_webcamTexture.Play();
				
			UpdateQuadTransform();

			// reset aspect
			aspectInitialized	= false;
			aspect				= m_camera.aspect;
			verticalQuadSize	= 1.0f;

			return true;
		}

		return false;
	}

	public int GetNextDeviceIndex()
	{
		if(m_currentlySelectedWebcam == -1)
			return -1;

		// Wraps around: with 2 devices and device 1 selected, this returns 0.
		return ((m_currentlySelectedWebcam+1) % m_webcamDeviceCount);
	}

	public void Pause(bool pause)
	{
		if(pause)
		{
			if(m_webcamTexture != null)
				m_webcamTexture.Stop();
		}
		else
		{
			if(m_webcamTexture != null)
				m_webcamTexture.Play();
		}
	}
	
	public bool IsAspectSetup()
	{ return aspectInitialized; }

	public void UpdateAspect() // for iOS
	{
		// WebCamTexture reports 16x16 until frames arrive, so this waits for the real size.
		if(m_webcamTexture.width != 16 && m_webcamTexture.height != 16)
		{
			aspectInitialized = true;
			aspect = (float)m_webcamTexture.height/(float)m_webcamTexture.width;
	
			// Aspect is clamped to the screen's; verticalQuadSize widens the quad by as much, so
			// the picture keeps its proportions.
			if(aspect<m_camera.aspect)
			{
				// Example: a 1280x720 feed gives aspect 0.5625; with camera aspect 0.75 this sets
				// verticalQuadSize to about 1.33 and aspect to 0.75.
				verticalQuadSize	= m_camera.aspect/aspect;
				aspect				= m_camera.aspect;
			}
					
			UpdateQuadTransform();
			
			Debug.Log("aspect retrieved: " + m_webcamTexture.width + " " + m_webcamTexture.height);
	
		}
	}

	private void UpdateQuadTransform()
	{
		// Indices other than 0 and 1 leave the quad's transform unchanged; index 1 is turned 180
		// degrees and flipped by the negative y scale.
		switch(m_currentlySelectedWebcam)
		{
			case 0:
				m_3dQuad.transform.localEulerAngles 	= m_initial3DQuadEulerRotation;		
				m_3dQuad.transform.localScale 			= new Vector3(verticalQuadSize, aspect, 1);				
				break;
			case 1:
				m_3dQuad.transform.localEulerAngles 	= new Vector3(m_initial3DQuadEulerRotation.x , m_initial3DQuadEulerRotation.y, m_initial3DQuadEulerRotation.z + 180.0f);
				m_3dQuad.transform.localScale 			= new Vector3(verticalQuadSize , -aspect, 1);		
				break;
		}
	}
}
