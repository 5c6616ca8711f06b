/*
 * Draws and animates a modal stats panel with IMGUI, showing the user's unclaimed given and
 * received like counts read from UserSettings. The host calls Initialize once, then UpdateUI each
 * frame to advance the state machine, and DrawUI from its OnGUI to render. APPEAR plays a
 * quarter-second zoom-and-fade intro and then enters IDLE. In IDLE, a click outside the panel or
 * on its close button moves to CLOSE_SELECTED, which the host sees through GetState. RESTORING
 * keeps drawing the idle panel and falls back to IDLE with an Android alert after eight seconds,
 * and Reset restarts the intro.
 */
using System;
using UnityEngine;

[Serializable]
public class YourStatsView 
{
	public enum State
	{
		APPEAR,
		IDLE,
		CLOSE_SELECTED,
		CLAIMED,	
        RESTORING
	};

    public Texture2D m_bg;
    public Texture2D m_closeButton;
    public Texture2D m_claimActive;
    public Texture2D m_claimActiveLikes;
    public Texture2D m_restoreInAppPurchasesButton;
    public Texture2D m_white;

    public Font m_titleFont;

    private State m_state = State.APPEAR;
    private float m_scale;
    private MonoBehaviour m_monoBehaviourInstance;
    private float m_stateStartTime = 0;
    private Rect m_viewRect = new Rect();
    private float m_animationTime;
    /// <summary>
    /// Cleared by Reset and returned by GetRecentlyClaimedSlotCount.
    /// </summary>
    private int m_recentlyClaimedSlotCount = 0;
	
    public void Initialize(MonoBehaviour monoBehaviourInstance)
    {
        m_monoBehaviourInstance = monoBehaviourInstance;

        // Starts the intro animation timing from this call.
        Reset();
    
		float viewWidth = ScreenHelper.screen.width * 0.8f;
        // The panel is 80% of the screen width, centred, 10% of the width below the screen top,
        // and as tall as the screen height minus half the width: a 1000x1600 screen gives x 100,
        // width 800, height 1100.
        m_viewRect = new Rect(ScreenHelper.screen.width * 0.5f - viewWidth * 0.5f, ScreenHelper.screen.y + ScreenHelper.screen.width * 0.1f, viewWidth, ScreenHelper.screen.height - ScreenHelper.screen.width * 0.5f);

        // Art is laid out for a 768-wide panel, so an 800-wide panel scales it by about 1.04.
        m_scale = viewWidth / 768;
    }

    public void UpdateUI()
    {
        switch (m_state)
        {
            case State.APPEAR:

                // Multiplying by 4 makes the intro last 0.25 seconds before IDLE.
                m_animationTime = (Time.time - m_stateStartTime) * 4;

                if (m_animationTime > 1)
                {
                    m_animationTime = 1;
                    _EnterState(State.IDLE);
                }         
              
                break;
            case State.IDLE:
              
                _ProcessInput();

                break;
            case State.RESTORING:

                float loadTime = Time.time - m_stateStartTime;
                
                // After 8 seconds in RESTORING the restore is reported as failed and the panel
                // becomes interactive again.
                if(loadTime > 8)
                {
                    _EnterState(State.IDLE);
                    EtceteraAndroid.showAlert("In-App Purchase Restore Failed", "Your previous In-App Purchases restoration was not successfull!", "OK");
                }

                break;
	    }	
        
    }
    
    public void DrawUI()
    {
        switch (m_state)
        {
            case State.APPEAR:

                // animation
                float revealPrecentage = m_animationTime * 2;

                // The fade finishes at half the intro: animationTime 0.5, which is 0.125 seconds,
                // already gives full opacity.
                if (revealPrecentage > 1)
                    revealPrecentage = 1;

                // drawbg	
                GUI.color = new Color(0, 0, 0, 0.4f * revealPrecentage);
                GUI.DrawTexture(ScreenHelper.screen, m_white);
                GUI.color = new Color(1, 1, 1, revealPrecentage);

                // The cosine of animationTime times 1.5π runs from +10 down to -10 pixels, so the
                // rect starts inset and then overshoots outward. At animationTime 1 the cosine is
                // 0, so the rect settles exactly on m_viewRect.
                float waveScale = Mathf.Cos(m_animationTime * 3.14159f * 1.5f) * 10;

                Rect animationViewRect = new Rect(m_viewRect.x + waveScale, m_viewRect.y + waveScale, m_viewRect.width - waveScale * 2, m_viewRect.height - waveScale * 2);
                PublicGalleryView._DrawTextureWithInsets(animationViewRect, new Vector2(m_bg.width * 0.5f, m_bg.height * 0.5f), m_bg);

                // GUI                  
                float scaleAdjust = animationViewRect.width / m_viewRect.width;
                // scaleAdjust makes the badges shrink and grow with the animated rect.
                _DrawIdleUI(animationViewRect, scaleAdjust, revealPrecentage);

                GUI.color = Color.white;
                break;

            case State.IDLE:
            case State.RESTORING:

                // drawbg	
                GUI.color = new Color(0, 0, 0, 0.4f);
                GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), m_white);

                GUI.color = Color.white;
                PublicGalleryView._DrawTextureWithInsets(m_viewRect, new Vector2(m_bg.width * 0.5f, m_bg.height * 0.5f), m_bg);

                // GUI           
                _DrawIdleUI(m_viewRect, 1,  1);               
                
                break;
        }
       
    }

    public void Reset()
    {
        m_recentlyClaimedSlotCount = 0;
        
        _EnterState(State.APPEAR);
    }

    public State GetState()
    {
        return m_state;
    }

    private void _EnterState(State newState)
    {
        switch (newState)
        {
            case State.IDLE:
				
                // Each entry into IDLE hides the loading wheel, including the timeout exit from
                // RESTORING.
                LoadingWheel.Enable(false);
                break;
        }

        // Each state change restarts the clock that the APPEAR and RESTORING timings in UpdateUI
        // measure from.
        m_animationTime = 0;
        m_stateStartTime = Time.time;
        m_state = newState;
    }

    private void _DrawIdleUI(Rect viewRect, float scaleAdjust, float alpha)
    {
        // close
        GUI.DrawTexture(new Rect(viewRect.x + m_closeButton.width * 0.5f * m_scale, viewRect.y + m_closeButton.height * 0.5f * m_scale , m_closeButton.width * m_scale, m_closeButton.height * m_scale), m_closeButton);
        
        // title
        GUI.skin.label.font = m_titleFont;
        GUI.color = new Color(0, 0, 0, alpha);
        GUI.skin.label.alignment = TextAnchor.MiddleCenter;
        GUI.Label(new Rect(viewRect.x, viewRect.y, viewRect.width, m_closeButton.height * m_scale * 2), "Your Stats");

        GUI.color = new Color(1, 1, 1, alpha);
        // 0.85 shrinks both badges, and scaleAdjust makes them follow the intro animation.
        float itemTransformScale = m_scale * 0.85f  * scaleAdjust;
        // The two badges sit on either side of the panel's centre: the first ends at 47% of the
        // width and the second starts at 53%.
        GUI.DrawTexture(new Rect(viewRect.x + viewRect.width * 0.47f - m_claimActive.width * itemTransformScale, viewRect.y + viewRect.height * 0.5f - m_claimActive.height * itemTransformScale * 0.5f, m_claimActive.width * itemTransformScale, m_claimActive.height * itemTransformScale), m_claimActive);
        GUI.DrawTexture(new Rect(viewRect.x + viewRect.width * 0.53f , viewRect.y + viewRect.height * 0.5f - m_claimActiveLikes.height * itemTransformScale * 0.5f, m_claimActiveLikes.width * itemTransformScale, m_claimActiveLikes.height * itemTransformScale), m_claimActiveLikes);
    
        GUI.color = new Color(0, 0, 0, alpha);
        GUI.skin.label.alignment = TextAnchor.MiddleLeft;
        // Given likes not yet claimed.
        GUI.Label(new Rect(viewRect.x + viewRect.width * 0.5f - m_claimActive.width * itemTransformScale, viewRect.y + viewRect.height * 0.5f - m_claimActive.height * itemTransformScale * 0.25f, m_claimActive.width * itemTransformScale, m_claimActive.height * itemTransformScale), UserSettings.m_likesSinceLastClaim + "");

        GUI.skin.label.alignment = TextAnchor.MiddleLeft;
        // Unclaimed received likes are the server total minus the claimed running total, so 12
        // received and 5 claimed shows 7.
        GUI.Label(new Rect(viewRect.x + viewRect.width * 0.57f, viewRect.y + viewRect.height * 0.5f - m_claimActive.height * itemTransformScale * 0.25f, m_claimActive.width * itemTransformScale, m_claimActive.height * itemTransformScale), (UserSettings.m_likesReceived - UserSettings.m_likesReveicedAfterLastClaim) + "");
    
        GUI.color = Color.white;        
    }
      
    private void _ProcessInput()
    {
        if (Input.GetMouseButtonDown(0))
        {
            // Input.mousePosition has its origin at the bottom-left while GUI rects use the
            // top-left, so y is flipped.
            Vector2 mousePosition = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
           
            // This must match the close button rect that _DrawIdleUI draws for the unanimated
            // panel, or clicks will miss the drawn button.
            Rect closeButtonRect = new Rect(m_viewRect.x + m_closeButton.width * 0.5f * m_scale, m_viewRect.y + m_closeButton.height * 0.5f * m_scale, m_closeButton.width * m_scale, m_closeButton.height * m_scale);
            
            // A click anywhere outside the panel also closes it.
            if (!m_viewRect.Contains(mousePosition) || closeButtonRect.Contains(mousePosition))
            {
                _EnterState(State.CLOSE_SELECTED);
            }
        }
    }

    public int GetRecentlyClaimedSlotCount()
    {
        return m_recentlyClaimedSlotCount;
    }

  
}
