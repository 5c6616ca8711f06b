/*
 * Draws a full-screen dimming mask and a spinning wheel over other GUI. The wheel is shown or
 * hidden through static calls on the one registered instance.
 */
using UnityEngine;

public class LoadingWheel : MonoBehaviour
{
	public Texture2D m_loadingWheel;
	public Texture2D m_white;
	
	public static LoadingWheel m_loadingWheelInstance = null;
	
	private float m_scale;
	
	public static bool m_blackMaskEnabled;
	public static float m_blackMaskAlpha;
	
	/// <summary>
	/// Works only after Start has stored the instance; before that, the static field is null.
	/// </summary>
	public static void Enable(bool enable)
	{
		m_loadingWheelInstance.gameObject.SetActive(enable);
	}
	
	public static void EnableBlackMask(bool enable, float alpha=0.5f)
	{
		m_blackMaskEnabled = enable;
		m_blackMaskAlpha = alpha;
	}
	
	void Start()
	{
		m_loadingWheelInstance = this;
		m_scale = Screen.width/1536.0f;
		Enable(false);
	}
	
	void OnGUI()
	{
		// A depth of -1 draws this GUI above GUI at the default depth.
		GUI.depth = -1;
		if (m_blackMaskEnabled)
		{
			GUI.color = new Color(0.0f, 0.0f, 0.0f, m_blackMaskAlpha);
			GUI.DrawTexture(new Rect(0.0f, 0.0f, Screen.width, Screen.height), m_white);
			GUI.color = Color.white;
		}
		// The angle advances in 45-degree steps; at 0.2 seconds, 100/45 is 2, giving 90 degrees.
		GUIUtility.RotateAroundPivot((int)(Time.time*500f)/45*45f, new Vector2(Screen.width*0.5f, Screen.height*0.5f));
		GUI.DrawTexture(new Rect(Screen.width*0.5f-m_loadingWheel.width*0.5f*m_scale, Screen.height*0.5f-m_loadingWheel.height*0.5f*m_scale, m_loadingWheel.width*m_scale, m_loadingWheel.height*m_scale), m_loadingWheel);
		GUI.matrix = Matrix4x4.identity;
	}
}
