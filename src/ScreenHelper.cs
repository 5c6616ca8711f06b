/*
 * Computes the shared drawing rect ScreenHelper.screen: the full screen, or the screen with a top
 * strip removed while the unlock_gallery_inapp preference reads 0.
 */
using UnityEngine;

public class ScreenHelper
{
    public static Rect screen;

    public ScreenHelper() { }

    static public void Initialize()
    {
        UpdateScreenRect();
    }

    static public void UpdateScreenRect()
    {
        if(PlayerPrefs.GetInt("unlock_gallery_inapp") == 0)
        {
            // The strip is 50 units scaled to a 320-wide layout, e.g. 100 pixels on a 640-wide
            // screen.
            float offsetY = 50.0f * (Screen.width / 320.0f);

            screen = new Rect(0.0f, offsetY, Screen.width, Screen.height - offsetY);
        }
        else
        {
            screen = new Rect(0.0f, 0.0f, Screen.width, Screen.height);
        }
    }
}
