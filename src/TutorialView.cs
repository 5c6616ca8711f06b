/*
 * Shows two full-screen tutorial images in turn over a darkened backdrop. Each press advances one
 * step, and after the second image the state becomes CLOSE_SELECTED, which the owner reads through
 * GetState. Layout follows ScreenHelper.screen, so ScreenHelper must be initialized before
 * Initialize runs.
 */
using UnityEngine;

[System.Serializable]
public class TutorialView
{    
    public Texture2D m_tutorial1;
    public Texture2D m_tutorial2;
    public Texture2D m_white;

    public enum State
    {
        FIRST,
        SECOND,
        CLOSE_SELECTED
    };

    private State   m_state;    

    private float m_scale;

    private float   m_stateStartTime;
                

    public void Initialize(MonoBehaviour monoBehaviourInstance)
    {
        // The scale is relative to a 768-wide layout; e.g. a 384-pixel-wide screen rect gives 0.5.
        m_scale = ScreenHelper.screen.width / 768.0f;

        _EnterState(State.FIRST);
    }
    
    public void UpdateUI()
    {
        // Only a press advances; in CLOSE_SELECTED presses are ignored.
        if (Input.GetMouseButtonDown(0))
        {
            switch(m_state)
            {
                case State.FIRST:
                    _EnterState(State.SECOND);
                    break;

                case State.SECOND:
                    _EnterState(State.CLOSE_SELECTED);
                    break;
            }
        }
    }

    public void DrawUI()
    {        
        // Covers the screen rect in black at 80 percent opacity, then resets the color so the
        // images draw untinted.
        GUI.color = new Vector4(0.0f, 0.0f, 0.0f, 0.8f);
		GUI.DrawTexture(ScreenHelper.screen, m_white);
        GUI.color = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);

        switch(m_state)
        {
            case State.FIRST:
                // Each image is centered in the screen rect at m_scale size; in CLOSE_SELECTED
                // only the backdrop is drawn.
                GUI.DrawTexture(new Rect(ScreenHelper.screen.x + ScreenHelper.screen.width * 0.5f - m_tutorial1.width * m_scale * 0.5f, ScreenHelper.screen.y + ScreenHelper.screen.height * 0.5f - m_tutorial1.height * m_scale * 0.5f, m_tutorial1.width * m_scale, m_tutorial1.height * m_scale), m_tutorial1);
                break;

            case State.SECOND:
                GUI.DrawTexture(new Rect(ScreenHelper.screen.x + ScreenHelper.screen.width * 0.5f - m_tutorial2.width * m_scale * 0.5f, ScreenHelper.screen.y + ScreenHelper.screen.height * 0.5f - m_tutorial2.height * m_scale * 0.5f, m_tutorial2.width * m_scale, m_tutorial2.height * m_scale), m_tutorial2);
                break;
        }

    }

    public State GetState()
    {
        return m_state;
    }

    private void _EnterState(State newState)
    {        
        m_stateStartTime = Time.time;
        m_state = newState;
    }
        
}
