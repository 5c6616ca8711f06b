/*
 * Shows a horizontally scrolling row of photo slots saved in PlayerPrefs, where the user picks a
 * slot to fill, publishes a stored photo, or gains slots through purchases and the stats view. The
 * owner calls Initialize once, UpdateUI each frame, FixedUpdateUI each fixed step and DrawUI from
 * the GUI pass. UpdateUI reads touches and moves a scroll destination, and FixedUpdateUI eases the
 * drawn offset toward it. Slot rects are rebuilt from the same factors in several methods, so a
 * layout change must be repeated in each. Photos load from their file paths on demand and are
 * freed once scrolled out of view.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.SocialPlatforms;

/// <summary>
/// One slot's saved fields plus its runtime texture; status, path, publicId and likes are the
/// fields written to PlayerPrefs.
/// </summary>
public class SlotData
{
    public int status; // -1: empty, 1: used, 2: used and uploaded
    public string path;
    public Texture2D image;
    public string publicId;
    public int likes;
    /// <summary>
    /// Set once a load coroutine starts and kept while the texture is held, so _LoadVisiblePhotos
    /// does not start a second load; cleared when the slot leaves the screen.
    /// </summary>
    public bool imagePreloading;
};

/// <summary>
/// Public photo entry read from UserSettings.m_publicPhotoData; its likes are copied onto the slot
/// with the matching publicId.
/// </summary>
public class UserPublicPhoto
{
    public string publicId;
    public int likes;
}

[System.Serializable]
public class SlotsView
{    
    public InAppPurchaseView m_inAppPurchaseView;
    public YourStatsView m_yourStatsView;
    
    public Texture2D m_focusBg;
    public Texture2D m_slotsBg;
    public Texture2D m_moreSlotsSmallButton;
    public Texture2D m_takePhotoTitle;
    public Texture2D m_moreSlotsBigButton;
    public Texture2D m_yourStatsButton;
    public Texture2D m_makePublic;
    public Texture2D m_likeIcon;

    public Texture2D m_white;

    public enum State
    {
        IDLE,
        SLOT_SELECTED,
        ANIMATION_SCROLL_TO_END,
        YOUR_STATS,
        QUESTION_IF_UPLOAD_TO_PUBLIC,
        UPLOADING_PHOTO
    };
    
    /// <summary>
    /// Slot count written on first launch, when PlayerPrefs has no saved count yet.
    /// </summary>
    public int m_initialSlotCount = 1;

    private State   m_state;

    /// <summary>
    /// Screen width divided by 768, used to size icon textures; e.g. a 1536-pixel-wide screen gives
    /// 2.
    /// </summary>
    private float m_scale;
    
    private float   m_stateStartTime;

    private MonoBehaviour m_monoBehaviourInstance;

    private bool m_inAppPurchaseViewEnabled = false;

    private Vector2 m_initialScrollTouchPosition = Vector2.zero;
    /// <summary>
    /// m_scrollValue is the offset used for drawing and hit tests, and m_scrollValueDestination is
    /// where FixedUpdateUI eases it to. The row moves only along x.
    /// </summary>
    private Vector2 m_scrollValue = Vector2.zero;
    private Vector2 m_scrollValueDestination = Vector2.zero;
    private Vector2 m_scrollPreviousValue = Vector2.zero;
    private Vector2 m_scrollPreviousTouchPosition = Vector2.zero;
    /// <summary>
    /// Sum of finger deltas gathered during a drag; after release it keeps pushing the destination
    /// while it decays, which gives the fling.
    /// </summary>
    private Vector2 m_scrollAcceleration = Vector2.zero;

    private float m_lastPublicPhotoLikeUpdate = 0.0f;

    private Rect                            m_currentViewRect;
    /// <summary>
    /// List rect from the latest draw or update; slot positions, scroll limits and
    /// GetSelectedImageRect all derive from it.
    /// </summary>
    private Rect                            m_slotViewRect;
    /// <summary>
    /// Slot box size cached by _DrawSlotList for GetSelectedImageRect and _GetMoreSlotsButtonRect,
    /// so both need a draw to have run first.
    /// </summary>
    private Vector2 slotBoxSize;
    private bool                            m_scrollInProgress = false;
    private float                           m_scrollStartTime = 0.0f;
    private int m_scrollPage = 0;
    /// <summary>
    /// The longest total finger path, in pixels, that still counts as a tap is six times this
    /// value.
    /// </summary>
    private float m_maxDragForClick;
    private bool m_scrollDragAppeared = false;
    private float m_scrollDistanceScrolled = 0.0f;

    private float                           m_scrollAnimationDistance = 0.0f;
    private float                           m_scrollAnimationInitialScroll = 0.0f;

    /// <summary>
    /// Index into m_slotData, not the on-screen position; -1 until a slot is tapped.
    /// </summary>
    private int                             m_selectedSlot = -1;
    
    private int                             m_availableSlots = 0;
    /// <summary>
    /// SlotData entries in saved order, oldest first; the row draws them reversed, so the newest
    /// slot appears leftmost.
    /// </summary>
    private ArrayList                       m_slotData = new ArrayList();

    private const string                    g_availableSlotCount = "available_slot_count";
    private const string                    g_slotDataPrefix = "slot_";
    private const string                    g_slotDataStatusAffix = "status_";
    private const string                    g_slotDataPathAffix = "path_";
    private const string                    g_slotDataPublicIdAffix = "publicid_";
    /// <summary>
    /// Keys are prefix + affix + index, e.g. slot 3's status is stored under slot_status_3.
    /// </summary>
    private const string                    g_slotDataLikesAffix = "likes_";


    /// <summary>
    /// Sub-views are initialized before this view's scale and alert subscription. Loading runs
    /// last, so m_availableSlots and m_slotData match the saved data before the first update.
    /// </summary>
    public void Initialize(MonoBehaviour monoBehaviourInstance)
    {
        m_inAppPurchaseView.Initialize(monoBehaviourInstance);
        m_yourStatsView.Initialize(monoBehaviourInstance);

        m_scale = Screen.width / 768.0f;
        m_maxDragForClick = Screen.height * 0.02f;
        m_monoBehaviourInstance = monoBehaviourInstance;

        EtceteraAndroidManager.alertButtonClickedEvent += _AlertButtonClicked;
        
        _LoadUserData();
    }
    
    public void UpdateUI()
    {
        // Copies public like counts onto slots at most once every five seconds, then saves.
        if (Time.time - m_lastPublicPhotoLikeUpdate > 5.0f)
        {
            m_lastPublicPhotoLikeUpdate = Time.time;
            if (UserSettings.m_publicPhotoData.Count > 0)
            {
                _UpdateUserDataFromPublicPhotoData();
            }
        }

        // Scrolling and tap handling run only in the row states. While uploading nothing here
        // reads input, and while the stats view is open it takes the input.
        switch (m_state)
        {
            case State.IDLE:
            case State.SLOT_SELECTED:
            case State.ANIMATION_SCROLL_TO_END:
            case State.QUESTION_IF_UPLOAD_TO_PUBLIC:
                _UpdateScroll();
                // Uses the same list rect as DrawUI, the top 80 percent of the view, so load
                // visibility matches what is drawn.
                _LoadVisiblePhotos(new Rect(m_currentViewRect.x, m_currentViewRect.y, m_currentViewRect.width, m_currentViewRect.height * 0.8f));                
                break;
            case State.YOUR_STATS:
                m_yourStatsView.UpdateUI();

                if (m_yourStatsView.GetState() == YourStatsView.State.CLOSE_SELECTED)
                {
                    _EnterState(State.IDLE);
                }
                else if (m_yourStatsView.GetState() == YourStatsView.State.CLAIMED)
                {
                    // Claimed slots are appended, and the row animates to its end so the new slots
                    // come into view.
                    _AddNewSlots(m_yourStatsView.GetRecentlyClaimedSlotCount());
                    _EnterState(State.ANIMATION_SCROLL_TO_END);
                }
                break;
        }
    }

    public void FixedUpdateUI()
    {
        // Each fixed step closes 20 percent of the gap between the drawn offset and the
        // destination; e.g. going from 0 toward 100 gives 20, then 36.
        m_scrollValue = Vector2.Lerp(m_scrollValue, m_scrollValueDestination, 0.2f);
        if (!m_scrollInProgress)
        {
            // After release the fling decays by 20 percent per step. It is subtracted because a
            // leftward finger delta scrolls the row toward higher x.
            m_scrollAcceleration = Vector2.Lerp(m_scrollAcceleration, Vector2.zero, 0.2f);
            m_scrollValueDestination -= m_scrollAcceleration * 1.2f;

            if (m_scrollValueDestination.x < 0.0f)
            {
                m_scrollValueDestination = new Vector2(0.0f, 0.0f);
            }
            else if (m_scrollValueDestination.x > (m_slotViewRect.height * 0.05f + (m_availableSlots + 1) * (m_slotViewRect.height * 0.56f) - m_slotViewRect.width))
            {
                // Mathf.Max pins the limit at 0 when the content is narrower than the view.
                m_scrollValueDestination = new Vector2(Mathf.Max(0.0f, (m_slotViewRect.height * 0.05f + (m_availableSlots + 1) * (m_slotViewRect.height * 0.56f) - m_slotViewRect.width)), 0.0f);
            }
        }
        else
        {
            // While dragging, the accumulated deltas decay by 70 percent per step, so only recent
            // motion carries into the fling.
            m_scrollAcceleration = Vector2.Lerp(m_scrollAcceleration, Vector2.zero, 0.7f);

        }
    }

    public void DrawUI(Rect viewRect)
    {
        m_currentViewRect = viewRect;

        GUI.DrawTexture(viewRect, m_slotsBg);
        // Slots take the top 80 percent; the stats button is centered vertically at 90 percent of
        // the view height.
        _DrawSlotList(new Rect(viewRect.x, viewRect.y, viewRect.width, viewRect.height * 0.8f));

        GUI.DrawTexture(new Rect(viewRect.x + viewRect.width * 0.05f, viewRect.y + viewRect.height * 0.9f - m_yourStatsButton.height * m_scale * 0.5f, m_yourStatsButton.width * m_scale, m_yourStatsButton.height * m_scale), m_yourStatsButton);

        if (m_state == State.YOUR_STATS)
        {
            // Drawn last so the stats view covers the row.
            m_yourStatsView.DrawUI();
        }
    }

    public State GetState()
    {
        return m_state;
    }

    public void Reset()
    {
        _EnterState(State.IDLE);
    }

    /// <summary>
    /// Stores a new photo in the slot chosen by the last tap, so m_selectedSlot must be a valid
    /// index. Filling an empty slot appends one fresh empty slot after saving; overwriting a used
    /// slot reports to analytics instead. The old texture is destroyed before the new one takes its
    /// place.
    /// </summary>
    public void SetSelectedImage(string imagePath, Texture2D newSelectedImage)
    {
        SlotData selectedSlotData = (SlotData)m_slotData[m_selectedSlot];

        bool addSlotAfterSave = false;
        if (selectedSlotData.status > 0)
        {
            GeneralAnalytics.Instance().OnPhotoOverwritten();
        }
        else
        {
            addSlotAfterSave = true;
        }

        selectedSlotData.status = 1;
        selectedSlotData.path = imagePath;
        GameObject.Destroy(selectedSlotData.image);
        selectedSlotData.image = newSelectedImage;

        _SaveUserData();

        if (addSlotAfterSave)
        {
            _AddNewSlots(1);
        }
    }

    /// <summary>
    /// Marks the selected slot as uploaded with the identifier returned by the server, then saves.
    /// </summary>
    public void SetSelecteImageUploadedToServer(string publicId)
    {
        SlotData selectedSlotData = (SlotData)m_slotData[m_selectedSlot];

        selectedSlotData.status = 2;
        selectedSlotData.publicId = publicId;

        _SaveUserData();
    }

    /// <summary>
    /// Converts the data index back to the on-screen position n - index - 1; e.g. with 5 slots,
    /// index 4 maps to position 0, the leftmost slot.
    /// </summary>
    public Rect GetSelectedImageRect()
    {
        return new Rect(m_slotViewRect.x + m_slotViewRect.height * 0.05f + (m_availableSlots - m_selectedSlot - 1) * (m_slotViewRect.height * 0.56f) - m_scrollValue.x, m_slotViewRect.y + m_slotViewRect.height * 0.075f, slotBoxSize.x, slotBoxSize.y);
    }

    public void PopPurchaseWindow(bool enable)
    {
        // The purchase view is reset each time the window is shown or hidden.
        m_inAppPurchaseViewEnabled = enable;
        m_inAppPurchaseView.Reset();
    }

    public bool IsInAppViewEnabled()
    {
        return m_inAppPurchaseViewEnabled;
    }

    public bool IsYourStatsViewEnabled()
    {
        return m_state == State.YOUR_STATS;
    }

    public void AddSlots(int newSlotCount)
    {
        _AddNewSlots(newSlotCount);

        // Animating to the end of the row brings the added slots into view.
        _EnterState(State.ANIMATION_SCROLL_TO_END);
    }

    /// <summary>
    /// Side effects run before the state is stored. m_stateStartTime drives the timing of the
    /// scroll-to-end animation.
    /// </summary>
    private void _EnterState(State newState)
    {
        switch (newState)
        {
            case State.IDLE:
                LoadingWheel.Enable(false);
                LoadingWheel.EnableBlackMask(false, 0.5f);
                break;
            case State.SLOT_SELECTED:
                GeneralAnalytics.Instance().OnEnteredNewScreen(GeneralAnalytics.ScreenType.SELECT_PATTERN);
                break;
            case State.ANIMATION_SCROLL_TO_END:
                // The target end is margin + n × pitch - width. The distance is measured from the
                // current destination, so the animation starts where the row is already heading.
                m_scrollAnimationInitialScroll = m_scrollValueDestination.x;
                m_scrollAnimationDistance = (m_slotViewRect.height * 0.05f + (m_availableSlots) * (m_slotViewRect.height * 0.56f) - m_slotViewRect.width) - m_scrollValueDestination.x;
                break;

            case State.YOUR_STATS:
                GeneralAnalytics.Instance().OnEnteredNewScreen(GeneralAnalytics.ScreenType.YOUR_STATS);
                m_yourStatsView.Reset();
                break;
            case State.UPLOADING_PHOTO:
                // The wheel and the mask are turned off again when the state returns to IDLE.
                LoadingWheel.Enable(true);
                LoadingWheel.EnableBlackMask(true, 0.8f);
                break;
        }

        m_stateStartTime = Time.time;
        m_state = newState;
    }

    /// <summary>
    /// Stores the list rect and box size for later hit tests, then draws only the slots that
    /// overlap the screen horizontally. For list height h the layout is margin 0.05h, pitch 0.56h
    /// and box 0.51h by 0.9h; e.g. h = 500 gives a 255 × 450 box every 280 pixels.
    /// </summary>
    private void _DrawSlotList(Rect slotListRect)
    {
        m_slotViewRect = slotListRect;

        slotBoxSize = new Vector2(m_slotViewRect.height * 0.9f * 2.0f / 3.0f * 0.85f, m_slotViewRect.height * 0.9f);
        // The frame is 90 percent of the box width with a 2:3 aspect, and is later shifted up by
        // 10 percent of the box height to leave room for the button row below it.
        Vector2 imageFrameSize = new Vector2(slotBoxSize.x * 0.9f, slotBoxSize.x * 1.5f * 0.9f);

        for (int slotIndex = 0; slotIndex < m_availableSlots; slotIndex++)
        {
            Rect slotRect = new Rect(m_slotViewRect.x + m_slotViewRect.height * 0.05f + slotIndex * (m_slotViewRect.height * 0.56f) - m_scrollValue.x, m_slotViewRect.y + m_slotViewRect.height * 0.075f, slotBoxSize.x, slotBoxSize.y);

            if (slotRect.x < Screen.width && slotRect.x + slotRect.width > 0.0f)
            {
                // Screen position i shows data index n - i - 1; e.g. with 3 slots the leftmost
                // shows index 2.
                SlotData slotData = (SlotData)m_slotData[m_availableSlots -  slotIndex - 1];

                PublicGalleryView._DrawTextureWithInsets(slotRect, new Vector2(m_focusBg.width * 0.5f, m_focusBg.height * 0.5f), m_focusBg);
                                                                
                Rect imageFrameRect = new Rect(slotRect.x + slotRect.width * 0.5f - imageFrameSize.x * 0.5f, slotRect.y + slotRect.height * 0.5f - imageFrameSize.y * 0.5f - slotRect.height * 0.1f, imageFrameSize.x, imageFrameSize.y);
                if (slotData.image != null)
                {
                    GUI.DrawTexture(imageFrameRect, slotData.image);

                    // Status 1 shows the make-public button; its rect must match the one
                    // hit-tested in _UpdateScroll.
                    if (slotData.status == 1)
                    {
                        Vector2 makePublicButtonSize = TextureResize.ResizeToMaxSize(new Vector2(slotRect.width, slotRect.height * 0.15f), new Vector2(m_makePublic.width, m_makePublic.height));
                        GUI.DrawTexture(new Rect(slotRect.x + slotRect.width * 0.5f - makePublicButtonSize.x * 0.5f, slotRect.y + slotRect.height * 0.94f - makePublicButtonSize.y, makePublicButtonSize.x, makePublicButtonSize.y), m_makePublic);
                    }
                    else if (slotData.status == 2)
                    {
                        // The like icon and count use half of m_scale; the count sits
                        // right-aligned in the left half of the box.
                        float scaleOffset = m_scale * 0.5f;
                        GUI.DrawTexture(new Rect(slotRect.x + slotRect.width * 0.52f, slotRect.y + slotRect.height * 0.92f - m_likeIcon.height * scaleOffset, m_likeIcon.width * scaleOffset, m_likeIcon.height * scaleOffset), m_likeIcon);

                        GUI.skin.label.alignment = TextAnchor.MiddleRight;

                        GUI.color = new Vector4(146.0f / 255.0f, 130.0f / 255.0f, 118.0f / 255.0f, 1.0f);
                        GUI.Label(new Rect(slotRect.x - slotRect.width * 0.02f, slotRect.y + slotRect.height * 0.93f - m_likeIcon.height * scaleOffset, slotRect.width * 0.5f, m_likeIcon.height * scaleOffset), slotData.likes.ToString());
                        GUI.color = Color.white;
                    }
                }
                else
                {
                    // This placeholder also shows for a used slot whose photo has not finished
                    // loading.
                    GUI.color = new Vector4(216.0f / 255.0f, 213.0f / 255.0f, 198.0f / 255.0f, 1.0f);
                    GUI.DrawTexture(imageFrameRect, m_white);
                    GUI.color = Color.white;
                    GUI.DrawTexture(new Rect(imageFrameRect.x + imageFrameRect.width * 0.5f - m_takePhotoTitle.width * m_scale * 0.5f, imageFrameRect.y + imageFrameRect.height * 0.5f - m_takePhotoTitle.height * m_scale * 0.5f, m_takePhotoTitle.width * m_scale, m_takePhotoTitle.height * m_scale), m_takePhotoTitle);
                }
            }
        }

        // the more-slots button takes the place after the last slot
        GUI.DrawTexture(_GetMoreSlotsButtonRect(), m_moreSlotsBigButton);
    }

    private Rect _GetMoreSlotsButtonRect()
    {
        // The button sits at position n, right after the last slot, centered in a slot-sized box.
        Vector2 buttonSize = TextureResize.ResizeToMaxSize(slotBoxSize, new Vector2(m_moreSlotsBigButton.width, m_moreSlotsBigButton.height));
        return new Rect(m_slotViewRect.x + m_slotViewRect.height * 0.05f + m_availableSlots * (m_slotViewRect.height * 0.56f) - m_scrollValue.x + slotBoxSize.x * 0.5f - buttonSize.x * 0.5f, m_slotViewRect.y + m_slotViewRect.height * 0.075f + slotBoxSize.y * 0.5f - buttonSize.y * 0.5f, buttonSize.x, buttonSize.y);
    }


    /// <summary>
    /// A successful purchase is granted by product id: 5, 24 or 50 slots, or every photo cleared.
    /// The purchase is then marked executed, the window closes and the row animates to its end. A
    /// completed Facebook post grants 5 slots.
    /// </summary>
    public void ProcessInAppPurchaseStates()
    {
        if (m_inAppPurchaseViewEnabled)
        {
            m_inAppPurchaseView.UpdateUI();
            if (m_inAppPurchaseView.GetState() == InAppPurchaseView.State.PURCHASE_SUCCEEDED)
            {
                // Give product
                if (m_inAppPurchaseView.GetRecentPurchaseId() == "add_slots_min")
                {
                    _AddNewSlots(5);
                }
                else if (m_inAppPurchaseView.GetRecentPurchaseId() == "add_slots_med")
                {
                    _AddNewSlots(24);
                }
                else if (m_inAppPurchaseView.GetRecentPurchaseId() == "add_slots_max")
                {
                    _AddNewSlots(50);
                }
                else if (m_inAppPurchaseView.GetRecentPurchaseId() == "clear_all_slots")
                {
                    _ClearAllPhotos();
                }                             

                m_inAppPurchaseView.PurchaseValueExecuted();
                PopPurchaseWindow(false);

                _EnterState(State.ANIMATION_SCROLL_TO_END);                
            }            
            else if (m_inAppPurchaseView.GetState() == InAppPurchaseView.State.POST_ON_FB_COMPLETED)
            {
                _AddNewSlots(5);
                PopPurchaseWindow(false);

                _EnterState(State.ANIMATION_SCROLL_TO_END);
            }                        

            if (m_inAppPurchaseView.GetState() == InAppPurchaseView.State.CLOSE_SELECTED)
            {
                PopPurchaseWindow(false);
            }
            
        }
    }

    


    /// <summary>
    /// In ANIMATION_SCROLL_TO_END the destination follows a two-second sine ease-out. Otherwise
    /// touches drag the row, and a release either counts as a tap or just ends the drag.
    /// </summary>
    private void _UpdateScroll()
    {    
        if (m_state == State.ANIMATION_SCROLL_TO_END)
        {
            // Progress reaches 1 after two seconds; at one second it is 0.5, and sin(0.25π) ≈ 0.71
            // of the distance is covered.
            float animationProgress = (Time.time - m_stateStartTime) * 0.5f;
            float easeOut = Mathf.Sin(animationProgress * Mathf.PI * 0.5f);

            if (animationProgress >= 1.0f)
            {
                easeOut = 1.0f;
                _EnterState(State.IDLE);
            }

            m_scrollValueDestination = new Vector2(m_scrollAnimationInitialScroll + m_scrollAnimationDistance * easeOut, m_scrollValueDestination.y);

            return;
        }

        // Input.mousePosition counts y from the bottom and GUI rects count it from the top, so y
        // is flipped.
        Vector2 touchPosition = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
        if (!m_scrollInProgress)
        {
            // A drag starts only inside the view rect, and starting one resets the fling and the
            // path length.
            if (Input.GetMouseButtonDown(0) && m_currentViewRect.Contains(touchPosition))
            {
                m_scrollStartTime = Time.time;
                m_initialScrollTouchPosition = m_scrollPreviousTouchPosition = touchPosition;
                m_scrollPreviousValue = m_scrollValue;
                m_scrollInProgress = true;
                m_scrollDragAppeared = false;
                m_scrollDistanceScrolled = 0.0f;
                m_scrollAcceleration = Vector2.zero;
            }
        }
        else 
        {
            // The offset follows the finger one to one from where the drag began. Both values are
            // set so that no easing lags behind.
            m_scrollValue = m_scrollValueDestination = m_scrollPreviousValue + m_initialScrollTouchPosition - touchPosition;
            m_scrollAcceleration = m_scrollAcceleration + (touchPosition - m_scrollPreviousTouchPosition);
            m_scrollDistanceScrolled += (touchPosition - m_scrollPreviousTouchPosition).magnitude;
            m_scrollPreviousTouchPosition = touchPosition;

            if (Input.GetMouseButtonUp(0))
            {
                // A release counts as a tap when the finger travelled at most 12 percent of the
                // screen height in total, e.g. 153.6 pixels on a 1280-pixel screen.
                if (m_scrollDistanceScrolled <= m_maxDragForClick * 6.0f && m_availableSlots > 0)
                {
                    for (int slotIndex = 0; slotIndex < m_availableSlots; slotIndex++)
                    {
                        Rect slotRect = new Rect(m_slotViewRect.x + m_slotViewRect.height * 0.05f + slotIndex * (m_slotViewRect.height * 0.56f) - m_scrollValue.x, m_slotViewRect.y + m_slotViewRect.height * 0.075f, m_slotViewRect.height * 0.9f * 2.0f / 3.0f * 0.85f, m_slotViewRect.height * 0.9f);

                        if (slotRect.Contains(touchPosition))
                        {

                            SlotData slotData = (SlotData)m_slotData[m_availableSlots - slotIndex - 1];

                            // On a used, unpublished slot, a tap on the make-public button asks
                            // whether to publish. A tap elsewhere warns that the photo will be
                            // overwritten and still selects the slot.
                            if (slotData.status == 1)
                            {
                                Vector2 makePublicButtonSize = TextureResize.ResizeToMaxSize(new Vector2(slotRect.width, slotRect.height * 0.15f), new Vector2(m_makePublic.width, m_makePublic.height));
                                Rect makePublicButton = new Rect(slotRect.x + slotRect.width * 0.5f - makePublicButtonSize.x * 0.5f, slotRect.y + slotRect.height * 0.94f - makePublicButtonSize.y, makePublicButtonSize.x, makePublicButtonSize.y);

                                if (makePublicButton.Contains(touchPosition))
                                {
                                    m_selectedSlot = m_availableSlots - slotIndex - 1;

                                    EtceteraAndroid.showAlert("Make picture public?", "Do you want to make this picture public?", "No", "Yes");
                                    // The answer arrives through _AlertButtonClicked, which acts
                                    // only in this state.
                                    _EnterState(State.QUESTION_IF_UPLOAD_TO_PUBLIC);
                                    break;
                                }
                                else
                                {
                                    EtceteraAndroid.showAlert("Overwrite?", "The selected photo will be overwritten!", "OK");
                                }
                            }

                            m_selectedSlot = m_availableSlots - slotIndex - 1;
                            _EnterState(State.SLOT_SELECTED);
                            break;
                        }

                        // Tested inside the slot loop after each missed slot, so it is reached
                        // only when at least one slot exists; the rect matches the one drawn in
                        // DrawUI.
                        Rect yourStatsButton = new Rect(m_currentViewRect.x + m_currentViewRect.width * 0.05f, m_currentViewRect.y + m_currentViewRect.height * 0.9f - m_yourStatsButton.height * m_scale * 0.5f, m_yourStatsButton.width * m_scale, m_yourStatsButton.height * m_scale);
                        if (yourStatsButton.Contains(touchPosition))
                        {
                            _EnterState(State.YOUR_STATS);
                            break;
                        }
                    }

                    if (_GetMoreSlotsButtonRect().Contains(touchPosition))
                    {
                        PopPurchaseWindow(true);
                    }

                }
                


                // This release clamp uses n pitches, one fewer than the bound in FixedUpdateUI.
                if (m_scrollValueDestination.x < 0.0f)
                {
                    m_scrollValueDestination = new Vector2(0.0f, 0.0f);
                }
                else if (m_scrollValueDestination.x > (m_slotViewRect.height * 0.05f + (m_availableSlots) * (m_slotViewRect.height * 0.56f) - m_slotViewRect.width))
                {                    
                    m_scrollValueDestination = new Vector2(Mathf.Max(0.0f, (m_slotViewRect.height * 0.05f + (m_availableSlots) * (m_slotViewRect.height * 0.56f) - m_slotViewRect.width)), 0.0f);
                }

                
                m_scrollInProgress = false;
            }
        }
    }

    /// <summary>
    /// Uses the same geometry as _DrawSlotList. Each visible used slot with a path and no texture
    /// starts one load. Slots off screen drop their texture and loading flag, so they load again
    /// when scrolled back.
    /// </summary>
    private void _LoadVisiblePhotos(Rect slotListRect)
    {
        m_slotViewRect = slotListRect;
        Vector2 slotBoxSize = new Vector2(m_slotViewRect.height * 0.9f * 2.0f / 3.0f * 0.85f, m_slotViewRect.height * 0.9f);

        for (int slotIndex = 0; slotIndex < m_availableSlots; slotIndex++)
        {
            SlotData slotData = (SlotData)m_slotData[m_availableSlots - slotIndex - 1];

            Rect slotRect = new Rect(slotListRect.x + slotListRect.height * 0.05f + slotIndex * (slotListRect.height * 0.56f) - m_scrollValue.x, slotListRect.y + slotListRect.height * 0.075f, slotBoxSize.x, slotBoxSize.y);

            if (slotRect.x < Screen.width && slotRect.x + slotRect.width > 0.0f)
            {
                if ((slotData.status >= 1) && (slotData.path.Length > 0) && !slotData.imagePreloading && (slotData.image == null))
                {
                    slotData.imagePreloading = true;
                    m_monoBehaviourInstance.StartCoroutine(_LoadImageFromStorage(slotData));
                }
            }
            else
            {
                slotData.imagePreloading = false;
                GameObject.Destroy(slotData.image);
                slotData.image = null;
            }
        }
    }

    public int GetAvailableSlotCount()
    {
        return m_availableSlots;
    }

    /// <summary>
    /// Counts the slots whose status is not -1, which means used or uploaded.
    /// </summary>
    public int GetUsedSlotCount()
    {
        int usedCount = 0;
        for (int i = 0; i < m_availableSlots; i++)
        {
            SlotData slotData = (SlotData)m_slotData[i];

            if (slotData.status != -1)
            {
                usedCount += 1;
            }
        }

        return usedCount;
    }

    /// <summary>
    /// First launch writes the initial count and empty statuses. Any missing key then reads as
    /// status -1, an empty string or 0 likes.
    /// </summary>
    private void _LoadUserData()
    {
        if (!PlayerPrefs.HasKey(g_availableSlotCount))
        {
            _SetupInitialUserData();
        }

        m_availableSlots = PlayerPrefs.GetInt(g_availableSlotCount, 0);

        for (int slotIndex = 0; slotIndex < m_availableSlots; slotIndex++)
        {
            SlotData slotData = new SlotData();
            slotData.status = PlayerPrefs.GetInt(g_slotDataPrefix + g_slotDataStatusAffix + slotIndex.ToString(), -1);
            slotData.path = PlayerPrefs.GetString(g_slotDataPrefix + g_slotDataPathAffix + slotIndex.ToString(), string.Empty);
            slotData.publicId = PlayerPrefs.GetString(g_slotDataPrefix + g_slotDataPublicIdAffix + slotIndex.ToString(), string.Empty);
            slotData.likes = PlayerPrefs.GetInt(g_slotDataPrefix + g_slotDataLikesAffix + slotIndex.ToString(), 0);

            m_slotData.Add(slotData);
        }
    }

    /// <summary>
    /// Rewrites all four keys of every slot, then flushes with PlayerPrefs.Save.
    /// </summary>
    private void _SaveUserData()
    {
        PlayerPrefs.SetInt(g_availableSlotCount, m_availableSlots);

        for (int slotIndex = 0; slotIndex < m_availableSlots; slotIndex++)
        {
            SlotData slotData = (SlotData)m_slotData[slotIndex];

            PlayerPrefs.SetInt(g_slotDataPrefix + g_slotDataStatusAffix + slotIndex.ToString(), slotData.status);
            PlayerPrefs.SetString(g_slotDataPrefix + g_slotDataPathAffix + slotIndex.ToString(), slotData.path);
            PlayerPrefs.SetString(g_slotDataPrefix + g_slotDataPublicIdAffix + slotIndex.ToString(), slotData.publicId);
            PlayerPrefs.SetInt(g_slotDataPrefix + g_slotDataLikesAffix + slotIndex.ToString(), slotData.likes);
        }

        PlayerPrefs.Save();
    }

    private void _SetupInitialUserData()
    {
        PlayerPrefs.SetInt(g_availableSlotCount, m_initialSlotCount);

        for (int slotIndex = 0; slotIndex < m_initialSlotCount; slotIndex++)
        {
            PlayerPrefs.SetInt(g_slotDataPrefix + g_slotDataStatusAffix + slotIndex.ToString(), -1);
        }
    }

    private IEnumerator _LoadImageFromStorage(SlotData slotData)
    {
        string url = "file://" + slotData.path;

        WWW www = new WWW(url);
        yield return www;

        if (!String.IsNullOrEmpty(www.error))
        {
            Debug.Log("_LoadImageFromStorage error: " + www.error + " (" + url + ")");
        }

        slotData.image = www.texture;
    }

    /// <summary>
    /// New slots are empty and appended to the end of the data list, which shows them at the left
    /// of the row; the data is saved at once.
    /// </summary>
    private void _AddNewSlots(int count)
    {
        for (int slotIndex = 0; slotIndex < count; slotIndex++)
        {
            SlotData slotData = new SlotData();
            slotData.status = -1;
            slotData.path = string.Empty;
            slotData.publicId = string.Empty;
            slotData.likes = 0;
            m_slotData.Add(slotData);
        }

        m_availableSlots += count;
        _SaveUserData();
    }

    /// <summary>
    /// Empties every slot and frees its texture; the slot count stays the same.
    /// </summary>
    private void _ClearAllPhotos()
    {
        for (int slotIndex = 0; slotIndex < m_availableSlots; slotIndex++)
        {
            SlotData slotData = (SlotData)m_slotData[slotIndex];
            slotData.status = -1;
            slotData.path = string.Empty;
            slotData.publicId = string.Empty;
            slotData.likes = 0;
            GameObject.Destroy(slotData.image);
            slotData.image = null;
        }

        _SaveUserData();
    }

    /// <summary>
    /// For each public photo, the first slot with an equal publicId takes its like count. The data
    /// is saved even when nothing matched.
    /// </summary>
    private void _UpdateUserDataFromPublicPhotoData()
    {
        foreach (UserPublicPhoto userPublicPhoto in UserSettings.m_publicPhotoData)
        {            
            foreach (SlotData slotData in m_slotData)
            {                
                if (slotData.publicId == userPublicPhoto.publicId)
                {
                    slotData.likes = userPublicPhoto.likes;
                    break;
                }
            }
        }

        _SaveUserData();

    }

    /// <summary>
    /// Compares the answer with the button label Yes; any other answer returns to IDLE.
    /// </summary>
    private void _AlertButtonClicked(string buttonName)
    {
        if (m_state == State.QUESTION_IF_UPLOAD_TO_PUBLIC)
        {
            if (buttonName == "Yes")
            {
                _EnterState(State.UPLOADING_PHOTO);

                m_monoBehaviourInstance.StartCoroutine(_UploadToServer());

                GeneralAnalytics.Instance().OnPhotoSharedPublicLater();
            }
            else
            {
                _EnterState(State.IDLE);
            }
        }
    }

    /// <summary>
    /// Works on the slot selected when the upload began. The texture is scaled in place to 75
    /// percent per side, e.g. 640 × 960 to 480 × 720, then JPEG-encoded while polling once a
    /// second, then posted. On success the response text becomes the slot's publicId. Either
    /// outcome returns to IDLE, which hides the loading wheel.
    /// </summary>
    private IEnumerator _UploadToServer()
    {
        SlotData slotData = (SlotData)m_slotData[m_selectedSlot];

        TextureScale.Bilinear(slotData.image, (int)(slotData.image.width * 0.75f), (int)(slotData.image.height * 0.75f));

        JPGEncoder jpgEncoder = new JPGEncoder(slotData.image, 100.0f);
        while (!jpgEncoder.isDone)
        {
            yield return new WaitForSeconds(1.0f);
        }
        
        WWWForm form = new WWWForm();

        form.AddField("name", "TestName");
        form.AddField("type", "0");
        form.AddField("userid", UserSettings.m_userId);
        form.AddBinaryData("fileUpload", jpgEncoder.GetBytes());

        WWW www = new WWW("http://uploads.example/apppweek/uploadimg.php", form);

        yield return www;

        if (www.error != null)
        {
            Debug.LogError("Got the error: " + www.error + ", time: " + Time.time);
        }
        else
        {
            Debug.Log("Success. Data received: " + www.text + ", time: " + Time.time);
            SetSelecteImageUploadedToServer(www.text);
        }

        _EnterState(State.IDLE);

        yield return null;
    }
}
