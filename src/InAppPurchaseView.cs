/*
 * Draws a modal slot store with Unity's immediate-mode GUI and turns taps on its buttons into
 * Google Play purchases or a Facebook feed post. The owner calls Initialize once, then UpdateUI
 * and DrawUI every frame. A private state machine drives both: APPEAR fades and wobbles the panel
 * in, IDLE reads taps, and billing and dialog callbacks move it to later states that the owner
 * reads through GetState. Purchase results go out through the static events, and the owner
 * consumes a bought product with PurchaseValueExecuted.
 */
using UnityEngine;

using System;


using System.Collections.Generic;



[Serializable]

public class InAppPurchaseView {

	/// <summary>
	/// UpdateUI advances only APPEAR and IDLE. The other states change through billing and dialog
	/// callbacks or calls such as Reset and PurchaseValueExecuted, so the owner polls GetState.
	/// </summary>
	public enum State {

		APPEAR,

		IDLE,
		
		CLOSE_SELECTED,
		
		PURCHASING,
		
		PURCHASE_SUCCEEDED,
		
		PURCHASE_COMPLETED,

		UNLOCK_BY_POSTING_FB,
		
		POST_ON_FB_COMPLETED,

		RESTORING
	};

	/// <summary>
	/// Passed to GoogleIAB.init as the billing key.
	/// </summary>
	public string m_key;

	/// <summary>
	/// These links and the post strings below fill the feed dialog built in _PostOnFbWall. The
	/// store link is also the target of its Play! action.
	/// </summary>
	public string m_linkToStore;
	public string m_linkToAppLogo;

	public string m_postImageText;
	public string m_postTitle;
	public string m_postCaption;
	public string m_postDescription;

	/// <summary>
	/// m_white is stretched and tinted to dim the screen. The size of m_purchaseSlotMinButton is
	/// used for all four grid buttons, whatever size the other textures have.
	/// </summary>
	public Texture2D m_bg;
	public Texture2D m_closeButton;
	public Texture2D m_purchaseSlotMinButton;
	public Texture2D m_purchaseSlotMedButton;
	public Texture2D m_purchaseSlotMaxButton;
	public Texture2D m_purchaseSlotFbButton;
	public Texture2D m_purchaseSlotClear;
	public Texture2D m_restoreInAppPurchasesButton;
	public Texture2D m_white;
	public Font m_titleFont;

	/// <summary>
	/// All five ids are queried once billing is supported. Only the first three can be bought by
	/// tapping this view.
	/// </summary>
	public const string g_purchaseAddSlotsMinId = "add_slots_min";
	public const string g_purchaseAddSlotsMedId = "add_slots_med";
	public const string g_purchaseAddSlotsMaxId = "add_slots_max";
	public const string g_purchaseClearSlotsId = "clear_all_slots";
	public const string g_purchaseUnlockAllBeards = "mustache_unlock_gallery_01";

	private State m_state;
	/// <summary>
	/// Panel height divided by 768. Set in Initialize and used for every button size.
	/// </summary>
	private float m_scale;
	private MonoBehaviour m_monoBehaviourInstance;
	/// <summary>
	/// Both timing fields are reset on every state entry.
	/// </summary>
	private float m_stateStartTime;
	/// <summary>
	/// Panel rectangle without the APPEAR wobble. Hit tests always use this rectangle.
	/// </summary>
	private Rect m_viewRect;
	private float m_animationTime;

	private bool m_billingSupported;

	/// <summary>
	/// Null until a purchase succeeds. GetRecentPurchaseId and PurchaseValueExecuted read its
	/// productId, so they need a prior success.
	/// </summary>
	private GooglePurchase m_recentlyPurchasedProduct;
	/// <summary>
	/// Set by Initialize, so the most recently initialized view is the one Instance returns.
	/// </summary>
	public static InAppPurchaseView m_instance = null;

	public static event Action<string> purchaseSucceededEvent;
	public static event Action purchaseFailedEvent;

	public static InAppPurchaseView Instance() {
		 
		return m_instance;
	}
	
	/// <summary>
	/// Order matters: handlers are added first, Reset starts APPEAR, layout is computed, and
	/// billing is set up last. Each call adds the Facebook and billing handlers again.
	/// </summary>
	public void Initialize(MonoBehaviour monoBehaviourInstance) {
		m_instance = this;
		
		m_monoBehaviourInstance = monoBehaviourInstance;
		FacebookManager.dialogCompletedWithUrlEvent += _dialogCompletedWithUrlEvent;
		FacebookManager.dialogFailedEvent += _dialogFailedEvent;

		Reset();

		// The panel takes 80% of the screen height left after a margin of 10% of the width at top
		// and bottom, and is centered horizontally. For a 1024x768 screen at y 0: maxHeight = (768
		// - 204.8) * 0.8 = 450.56, x = 286.72, y = 102.4, width 450.56, height 563.2, m_scale ≈
		// 0.587.
		float maxHeight = (ScreenHelper.screen.height - ScreenHelper.screen.width * 0.2f) * 0.8f;
		m_viewRect = new Rect(ScreenHelper.screen.width * 0.5f - maxHeight * 0.5f, ScreenHelper.screen.y + ScreenHelper.screen.width * 0.1f, maxHeight, ScreenHelper.screen.height - ScreenHelper.screen.width * 0.2f);
		m_scale = maxHeight / 768.0f; // 768.0f is the height of the background image used in the other screens

		_InitializeIAP();
	}

	public void UpdateUI() {

		switch(m_state) {
		case State.APPEAR:
			
			// Times four, so the intro lasts 0.25 s before switching to IDLE.
			m_animationTime = (Time.time - m_stateStartTime) * 4.0f;

			if(m_animationTime > 1.0f) {

				m_animationTime = 1.0f;
				_EnterState(State.IDLE);
			}

			break;
		case State.IDLE:

			_ProcessInput();

			break;
		}
	}
	
	public void DrawUI() {

		// CLOSE_SELECTED has no case, so nothing is drawn once the store is closed.
		switch(m_state) {

		case State.APPEAR: {
			// Fades twice as fast as the intro and reaches full opacity after 0.125 s.
			float alpha = m_animationTime * 2.0f;
			if(alpha > 1.0f) alpha = 1.0f;

			GUI.color = new Color(0, 0, 0, 0.4f * alpha);
			GUI.DrawTexture(ScreenHelper.screen, m_white);
			GUI.color = new Color(1, 1, 1, alpha);

			// The rectangle is inset by the shake amount on every side. At animation time 0 the
			// shake is 10 (inset by 10), at 0.5 it is about -7.07 (grown by 7), and at 1 it is 0,
			// so the IDLE panel appears without a jump.
			float shake = Mathf.Cos(m_animationTime * 3.1415927f * 1.5f) * 10.0f;
			Rect viewRect = new Rect(m_viewRect.x + shake, m_viewRect.y + shake, m_viewRect.width - shake * 2.0f, m_viewRect.height - shake * 2.0f);

			PublicGalleryView._DrawTextureWithInsets(viewRect, new Vector2(m_bg.width * 0.5f, m_bg.height * 0.5f), m_bg);

			// Passes the width ratio so the button grid shrinks and grows with the wobble.
			_DrawIdleUI(viewRect, viewRect.width / m_viewRect.width, alpha);
			GUI.color = Color.white;
		}

			break;

		case State.IDLE: 
		case State.PURCHASING:
		case State.PURCHASE_SUCCEEDED:
		case State.PURCHASE_COMPLETED:
		case State.UNLOCK_BY_POSTING_FB:
		case State.POST_ON_FB_COMPLETED:
		case State.RESTORING: {
			GUI.color = new Color(0, 0, 0, 0.4f);
			GUI.DrawTexture(ScreenHelper.screen, m_white);

			GUI.color = Color.white;
			PublicGalleryView._DrawTextureWithInsets(m_viewRect, new Vector2(m_bg.width * 0.5f, m_bg.height * 0.5f), m_bg);

			_DrawIdleUI(m_viewRect, 1.0f, 1.0f);

			// While a purchase is pending, a darker overlay covers the full device screen rather
			// than the ScreenHelper rectangle.
			if(m_state == State.PURCHASING || m_state == State.PURCHASE_SUCCEEDED) {

				GUI.color = new Color(0, 0, 0, 0.6f);
				GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), m_white);
				GUI.color = Color.white;
			}
		
			}
			break;
		}
	}
	
	/// <summary>
	/// Restarts the intro animation. It is also used to show the store again after it closed.
	/// </summary>
	public void Reset() {

		_EnterState(State.APPEAR);
	}

	public State GetState() {
		
		return m_state;
	}

	/// <summary>
	/// Sets the loading wheel and black mask for the new state, then restarts the timers. APPEAR
	/// and PURCHASE_SUCCEEDED leave the wheel as it was, so it stays on from PURCHASING until the
	/// purchase completes.
	/// </summary>
	private void _EnterState(State newState) {
		
		switch (newState) {
			
		case State.IDLE: 
			
			LoadingWheel.Enable(false);
			
			break;
			
		case State.PURCHASING:

			LoadingWheel.Enable(true);
			
			break;
			
		case State.PURCHASE_SUCCEEDED:
			
			break;
			
		case State.PURCHASE_COMPLETED:
			
			LoadingWheel.Enable(false);
			
			break;
			
		case State.UNLOCK_BY_POSTING_FB:
			
			LoadingWheel.Enable(true);
			LoadingWheel.EnableBlackMask(true, 0.8f);
			
			break;
			
		case State.POST_ON_FB_COMPLETED:
			
			LoadingWheel.Enable(false);
			LoadingWheel.EnableBlackMask(false, 0.5f);
			
			break;
			
		case State.CLOSE_SELECTED:
			
			LoadingWheel.Enable(false);
			LoadingWheel.EnableBlackMask(false, 0.5f);
			
			break;
			
		case State.RESTORING:
			
			LoadingWheel.Enable(true);
			
			break;
		}
		
		m_animationTime = 0;
		m_stateStartTime = Time.time;
		m_state = newState;
	}

	/// <summary>
	/// The layout must match the hit rectangles in _ProcessInput. The close button sits half its
	/// own size in from the top-left corner, and the title fills a band two close-button heights
	/// tall. Only the 2x2 grid uses scaleAdjust. Its left column ends at 46% of the width and its
	/// right column starts at 54%. The top row starts 1.7 button heights above containerHeight and
	/// the bottom row 0.5 above, leaving a gap of 0.2 heights.
	/// </summary>
	private void _DrawIdleUI(Rect viewRect, float scaleAdjust, float alpha) {

		GUI.DrawTexture(new Rect(viewRect.x + m_closeButton.width * 0.5f * m_scale, viewRect.y + m_closeButton.height * 0.5f * m_scale,  m_closeButton.width * m_scale, m_closeButton.height * m_scale), m_closeButton);
		
		GUI.skin.label.font = m_titleFont;
		GUI.color = new Color(0, 0, 0, alpha);
		GUI.skin.label.alignment = TextAnchor.MiddleCenter;
		GUI.Label(new Rect(viewRect.x, viewRect.y, viewRect.width, m_closeButton.height * m_scale * 2.0f), "Slot Store");

		GUI.color = new Color(1, 1, 1, alpha);

		// With m_scale ≈ 0.587 and no wobble, scale ≈ 0.469, so a 300-pixel-wide button texture is
		// drawn about 141 pixels wide.
		float scale = m_scale * 0.8f * scaleAdjust;
		float containerHeight = viewRect.height * 0.6f + m_closeButton.height * m_scale;
		
		GUI.DrawTexture(new Rect(viewRect.x + viewRect.width * 0.46f - m_purchaseSlotMinButton.width * scale, viewRect.y + containerHeight - m_purchaseSlotMinButton.height * scale * 1.7f, m_purchaseSlotMinButton.width * scale, m_purchaseSlotMinButton.height * scale), m_purchaseSlotMinButton);
		GUI.DrawTexture(new Rect(viewRect.x + viewRect.width * 0.54f, viewRect.y + containerHeight - m_purchaseSlotMinButton.height * scale * 1.7f, m_purchaseSlotMinButton.width * scale, m_purchaseSlotMinButton.height * scale), m_purchaseSlotMedButton);
		
		GUI.DrawTexture(new Rect(viewRect.x + viewRect.width * 0.46f - m_purchaseSlotMinButton.width * scale, viewRect.y + containerHeight - m_purchaseSlotMinButton.height * scale * 0.5f, m_purchaseSlotMinButton.width * scale, m_purchaseSlotMinButton.height * scale), m_purchaseSlotMaxButton);
		GUI.DrawTexture(new Rect(viewRect.x + viewRect.width * 0.54f, viewRect.y + containerHeight - m_purchaseSlotMinButton.height * scale * 0.5f, m_purchaseSlotMinButton.width * scale, m_purchaseSlotMinButton.height * scale), m_purchaseSlotFbButton);
	}

	private void _ProcessInput() {

		if(Input.GetMouseButtonDown(0)) {

			// Input measures y from the bottom while GUI rectangles measure it from the top, so y
			// is flipped.
			Vector2 location = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
			float scale = m_scale * 0.8f; // m_scale is now based on 768.0f, Main Menu background is 1024.0f units so we need to scale it down by 0.8f
			float containerHeight = m_viewRect.height * 0.6f + m_closeButton.height * m_scale;

			Rect closeButtonRect = new Rect(m_viewRect.x + m_closeButton.width * 0.5f * m_scale, m_viewRect.y + m_closeButton.height * 0.5f * m_scale,  m_closeButton.width * m_scale, m_closeButton.height * m_scale);

			// A tap anywhere outside the panel counts as closing it. The checks run in order and
			// the first match wins.
			if(!m_viewRect.Contains(location) || closeButtonRect.Contains(location)) {
				_EnterState(State.CLOSE_SELECTED);
				return;
			}

			if(new Rect(m_viewRect.x + m_viewRect.width * 0.46f - m_purchaseSlotMinButton.width * scale, m_viewRect.y + containerHeight - m_purchaseSlotMinButton.height * scale * 1.7f, m_purchaseSlotMinButton.width * scale, m_purchaseSlotMinButton.height * scale).Contains(location)) {

				PurchaseIAP(g_purchaseAddSlotsMinId);
				return;
			}
			if(new Rect(m_viewRect.x + m_viewRect.width * 0.54f, m_viewRect.y + containerHeight - m_purchaseSlotMinButton.height * scale * 1.7f, m_purchaseSlotMinButton.width * scale, m_purchaseSlotMinButton.height * scale).Contains(location)) {

				PurchaseIAP(g_purchaseAddSlotsMedId);
				return;
			}
			if(new Rect(m_viewRect.x + m_viewRect.width * 0.46f - m_purchaseSlotMinButton.width * scale, m_viewRect.y + containerHeight - m_purchaseSlotMinButton.height * scale * 0.5f, m_purchaseSlotMinButton.width * scale, m_purchaseSlotMinButton.height * scale).Contains(location)) {

				PurchaseIAP(g_purchaseAddSlotsMaxId);
				return;
			}
			if(new Rect(m_viewRect.x + m_viewRect.width * 0.54f, m_viewRect.y + containerHeight - m_purchaseSlotMinButton.height * scale * 0.5f, m_purchaseSlotMinButton.width * scale, m_purchaseSlotMinButton.height * scale).Contains(location)) {

				// The fourth grid cell starts a feed post instead of a purchase.
				_PostOnFbWall();
				return;
			}
		}
	}

	/// <summary>
	/// Acts only while RESTORING and only for the unlock-all id. It sets m_state directly, without
	/// the _EnterState side effects. It then consumes, restarts the view, destroys the banner and
	/// recomputes the screen rectangle.
	/// </summary>
	private void _IAPRestoreSucceeded(string productId) {
		
		if(m_state == State.RESTORING && productId == g_purchaseUnlockAllBeards) {
			
			UserSettings.SetBeardsToUnlocked();
			
			m_state = State.IDLE;
			
			UserSettings.SetPreviousTransactionsToRestored();
			PurchaseValueExecuted();
			
			Reset();

			GoogleAds.Remove();

			ScreenHelper.UpdateScreenRect();
		}
	}

	void _InitializeIAP(){


		// Handlers are subscribed before init so that callbacks raised by init are received.
		GoogleIABManager.billingSupportedEvent += _OnBillingSupported;
		GoogleIABManager.billingNotSupportedEvent += _OnBillingNotSupported;
		GoogleIABManager.purchaseSucceededEvent += _OnPurchaseSucceeded;
		GoogleIABManager.purchaseFailedEvent += _OnPurchaseFailed;
		GoogleIABManager.queryInventorySucceededEvent += _OnQueryInventorySucceeded;
		GoogleIABManager.queryInventoryFailedEvent += _OnQueryInventoryFailed;

		// Set this to true if you want the Google Play Billing library to output to logcat. Only turn this on for debugging
		// as it could potentially contain sensitive user data (though it won't right now)
		GoogleIAB.enableLogging( true );
		
		// init the billing system with our app key
		GoogleIAB.init( m_key );
	}

	/// <summary>
	/// Only switches to RESTORING, which shows the wheel and lets _IAPRestoreSucceeded act.
	/// </summary>
	public void RestoreIAPs() {
		_EnterState(State.RESTORING);
	}

	public void PurchaseIAP(string purchaseId) {

		_EnterState(State.PURCHASING);

		// In the macOS editor it skips the store and reports a success built from a dictionary
		// holding only productId, so the flow can run without billing.
		if(Application.platform == RuntimePlatform.OSXEditor) {

			var dict = new Dictionary<string, object>();
			dict.Add( "productId", purchaseId );

			_OnPurchaseSucceeded(new GooglePurchase(dict));
			return;
		}

		Debug.Log("InAppPurchaseView::PurchaseIAP '" + purchaseId + "'");

		GoogleIAB.purchaseProduct(purchaseId);
	}

	void _OnBillingSupported(){

		// Queries all five ids. The results are only logged.
		GoogleIAB.queryInventory( new string[] { g_purchaseAddSlotsMinId, g_purchaseAddSlotsMedId, g_purchaseAddSlotsMaxId, g_purchaseClearSlotsId, g_purchaseUnlockAllBeards} ); 
		m_billingSupported = true;
		Debug.Log("InAppPurchaseView::_OnBillingSupported");
	}

	void _OnBillingNotSupported( string error ){
		Debug.Log("InAppPurchaseView::_OnBillingNotSupported -> " + error);
	}
	
	/// Product purchase succeeded
	private void _OnPurchaseSucceeded( GooglePurchase googlePurchaseInfo ) {

		// Keeps the purchase for later consumption and enters PURCHASE_SUCCEEDED, which keeps the
		// wheel and dark overlay on. It then tells listeners the product id. Listeners must call
		// PurchaseValueExecuted to finish.
		Debug.Log("InAppPurchases::_OnPurchaseSucceeded -> " + googlePurchaseInfo.ToString());

		m_recentlyPurchasedProduct = googlePurchaseInfo;

		_EnterState(State.PURCHASE_SUCCEEDED);

		if(purchaseSucceededEvent != null) {
			purchaseSucceededEvent(googlePurchaseInfo.productId);
		}
	}
	
	/// Product purchase failed
	private void _OnPurchaseFailed( string error ) {

		// Shows an alert, returns to IDLE (which hides the wheel so taps work again) and notifies
		// listeners.
		Debug.Log("InAppPurchaseView::_OnPurchaseFailed -> " + error);
		EtceteraAndroid.showAlert( "Error", "Product purchase failed: " + error, "OK" );
		
		_EnterState(State.IDLE);
		
		if(purchaseFailedEvent != null) {
			purchaseFailedEvent();
		}
	}


	/// Get SKU data finished.
	private void _OnQueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus) {
		// Only logs the returned purchases and SKUs and changes no state.
		Debug.Log("InAppPurchaseView::_OnQueryInventorySucceeded");

		foreach(var googlePurchase in purchases) {
			Debug.Log("InAppPurchaseView::_OnQueryInventorySucceeded googlePurchase '" + googlePurchase.productId + "'");
		}

		foreach(var sku in skus) {
			Debug.Log("InAppPurchaseView::_OnQueryInventorySucceeded sku '" + sku.productId + "'");
		}
	}
	
	private void _OnQueryInventoryFailed( string error ) {
		Debug.Log("InAppPurchaseView::_OnQueryInventoryFailed -> " + error);
	}

	public string GetRecentPurchaseId() {

		return m_recentlyPurchasedProduct.productId;
	}
	
	/// <summary>
	/// Consuming the product lets Google Play sell it again. Entering PURCHASE_COMPLETED hides the
	/// wheel.
	/// </summary>
	public void PurchaseValueExecuted() {

		GoogleIAB.consumeProduct(m_recentlyPurchasedProduct.productId);

		_EnterState(State.PURCHASE_COMPLETED);
	}

	public void _OnRestoreTransactionsFinished() {

		EtceteraAndroid.showAlert( "In-App Purchase Restore Successfull", "Your previous In-App Purchases have been successfully restored!", "OK" );
	}

	public void _OnRestoreTransactionsFailed(string error) {
		Debug.Log("InAppPurchaseView::_OnRestoreTransactionsFailed -> " + error);
		EtceteraAndroid.showAlert( "In-App Purchase Restore Problem", "An error occured while restoring previous purchases: " + error, "OK" );
	}

	void _PostOnFbWall() {

		// Shows the wheel and an 80% black mask while the dialog is open.
		_EnterState(State.UNLOCK_BY_POSTING_FB);

		var dict = new Dictionary<string, string>();
		dict.Add( "link", m_linkToStore );
		dict.Add( "picture", m_linkToAppLogo );
		dict.Add( "name", m_postTitle );
		dict.Add( "caption", m_postCaption );
		dict.Add( "description", m_postDescription);
		
		// Produces a JSON object string such as {"name":"Play!","link":"<store link>"} with the
		// store link inserted as is.
		dict.Add( "actions", "{\"name\":\"Play!\",\"link\":\"" + m_linkToStore + "\"}" );
		
		FacebookAndroid.showDialog( "feed", dict );
	}

	/// <summary>
	/// Reacts only while waiting on the feed dialog. It first enters CLOSE_SELECTED and upgrades to
	/// POST_ON_FB_COMPLETED only if the URL contains "post_id", in any letter case. A null URL or a
	/// dialog closed without posting ends in CLOSE_SELECTED.
	/// </summary>
	void _dialogCompletedWithUrlEvent(string urlEvent) {

		if(m_state == State.UNLOCK_BY_POSTING_FB) {

			Debug.Log("MainController::_dialogCompletedWithUrlEvent event -> " + urlEvent);

			_EnterState(State.CLOSE_SELECTED);

			if(urlEvent != null && urlEvent.ToLower().Contains("post_id")) {
				_EnterState(State.POST_ON_FB_COMPLETED);
			}
		}
	}

	void _dialogFailedEvent(Prime31.P31Error error) {
		
		if(m_state == State.UNLOCK_BY_POSTING_FB) {
			
			Debug.Log("MainController::_dialogFailedEvent error -> " + error.ToString());
			// On failure the store returns to IDLE, so the player can tap again.
			_EnterState(State.IDLE);
		}
	}
}
