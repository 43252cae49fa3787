namespace Wellezo.Casino.Unity.UI.Popups
{
	using UnityEngine;

	/// <summary>
	/// Displays an in-game webview for content that is not available or not suited for Unity.
	/// Logic from Wellezo.Unity.UI.Popups.WebViewMenu class.
	/// </summary>
	public class WebViewPopup : Popup
	{
		/// <summary>
		/// Due to the limitations of the UniWebVeiw plugin, we can not subclass the UniWebView to add new member variables.
		/// </summary>
		[SerializeField]
		[RequireField]
		protected UniWebView webView;

		/// <summary>
		/// The header bar widget is used to inset the html content so Unity buttons can be displayed on the same screen.
		/// </summary>
		[SerializeField]
		[RequireField]
		private UIWidget headerBarWidget = null;

		/// <summary>
		/// The header line that needs to be around the Unity header bar to maintain consistency between the Unity header bar
		/// and the header bar from HTML.
		/// </summary>
		[SerializeField]
		[RequireField]
		private UIWidget headerLineWidget = null;

		/// <summary>
		/// Spinner that is shown when the page is initially loading.
		/// </summary>
		[SerializeField]
		[RequireField]
		private GameObject loadingSpinner;

		/// <summary>
		/// Resolved under Application.persistentDataPath by GetLocalHtmlFile, so this page has to
		/// exist there before any load fails.
		/// </summary>
		private const string DefaultErrorFile = "default_error.html";

		/// <summary>
		/// Initialize the WebViewPopup.
		/// </summary>
		/// <param name="url">The url of the content to display.</param>
		public virtual void Init(string url)
		{
			// The pause and resume handlers are removed only in OnDestroy. Each call to Init adds
			// another pair.
			RegisterEventHandlers();

			// Sizing runs before Load so the page first renders inside its final insets.
			this.ResizeWebView();

			// Cache and cookies are cleared before each load so content from an earlier popup is
			// not reused.
			this.webView.CleanCache();
			this.webView.CleanCookie();

			// These handlers are attached before Load so a fast completion is not missed.
			// OnUrlLoadComplete removes itself after the first load.
			this.webView.OnLoadComplete += OnUrlLoadComplete;
			this.webView.OnReceivedMessage += OnReceivedMessage;
			this.webView.OnWebViewShouldClose += OnWebViewShouldClose;

			this.webView.Load(url);
		}

		/// <summary>
		/// OnDestroy
		/// </summary>
		public override void OnDestroy()
		{
			// Bootstrap holds the pause and resume delegates. Without removing them it would keep
			// calling into a destroyed popup.
			this.UnregisterEventHandlers();
			base.OnDestroy();
		}

		/// <summary>
		/// Registers to various events like app paused.
		/// </summary>
		private void RegisterEventHandlers()
		{
			Bootstrap.instance.AppPaused += this.OnAppPaused;
			Bootstrap.instance.AppResumed += this.OnAppResumed;
		}

		/// <summary>
		/// Unregisters events hooked up in RegisterEventHandlers.
		/// </summary>
		private void UnregisterEventHandlers()
		{
			Bootstrap.instance.AppPaused -= this.OnAppPaused;
			Bootstrap.instance.AppResumed -= this.OnAppResumed;
		}

		#region App wide events

		private void OnAppPaused()
		{
			// The web view may already be destroyed while the app still raises pause or resume.
			if (this.webView != null)
			{
				this.webView.Hide();
			}
		}

		private void OnAppResumed()
		{
			if (this.webView != null)
			{
				this.webView.Show();
			}
		}

		#endregion

		/// <summary>
		/// Resizes the WebView to account for disparities between screen sizes and Unity UI elements.
		/// </summary>
		private void ResizeWebView()
		{
			// Example: scale 2 on 320x568 points gives 640x1136 pixels. With a manualHeight of 640
			// the fix is 640 / 1136 ≈ 0.563.
			int i_scale = UniWebViewHelper.screenScale;
			int i_width = UniWebViewHelper.screenWidth * i_scale;
			int i_height = UniWebViewHelper.screenHeight * i_scale;

			float f_scaleFix = (float)UIRoot.list[0].manualHeight / (float)i_height; // hack to account for iphone 5 UILabels.

			// With a 100 unit header bar and a 4 unit line, the top inset grows by 96 / 2 / 0.563
			// ≈ 85 points.
			float f_top = ((float)this.headerBarWidget.height - this.headerLineWidget.height) 
						/ (float)i_scale / f_scaleFix;

			// The stored insets are divided by the scale and written back, so each call divides
			// them again.
			UniWebViewEdgeInsets insets = this.webView.insets;
			insets.top /= i_scale;
			insets.top += (int)f_top; // push the top of the webview down by the height of the header bar.
			insets.bottom /= i_scale;
			insets.left /= i_scale;
			insets.right /= i_scale;
			this.webView.insets = insets;

			Vector3 v_fullSize = new Vector3(i_width - (insets.left + insets.right) * i_scale, 
											 i_height - (insets.top + insets.bottom) * i_scale, 
											 0.0f);
			// The integer division happens before the scale multiply: left 5 and right 0 give 5 /
			// 2 * 2 = 4, not 5.
			Vector3 v_fullCenter = new Vector3((insets.left - insets.right) / 2 * i_scale, 
				                               (insets.bottom - insets.top) / 2 * i_scale, 
											   0.0f);

			// Pixels are converted to UIRoot units so the background widget matches the visible
			// web view.
			Vector3 v_viewSize = v_fullSize * f_scaleFix;
			Vector3 v_viewCenter = v_fullCenter * f_scaleFix;

			// we need to pretend like the webview is a background game object and move and resize
			// it adjust for the header bar.
			UIWidget widget = this.backgroundGameObject.GetComponent<UIWidget>();
			widget.SetDimensions((int)v_viewSize.x, (int)v_viewSize.y);
			widget.transform.localPosition = v_viewCenter;
		}

		/// <summary>
		/// This function gets called when the the web view has successfully loaded a url.
		/// Not to be mistaken with OnLoadComplete which is used to determine if the load of the url failed or was successful.
		/// If Unity did not draw, the html would be in the webview but would not be seen.
		/// </summary>
		/// <param name="webView">the webView that was instrumental in loading the url.</param>
		protected virtual void OnUrlLoadSuccess(UniWebView webView)
		{
			//we're done here, show the popup and web browser and let the content rip.
			webView.Show(true);
		}

		/// <summary>
		/// This function gets called when the the web view has successfully and gracefully failed to load a url.
		/// </summary>
		/// <param name="webView">the WebView that attempted to load the url.</param>
		/// <param name="errorMsg">the error message given by the plugin for why the load failed.</param>
		protected virtual void OnUrlLoadFailure(UniWebView webView, string errorMsg)
		{
			// load a default page.
			webView.url = this.GetLocalHtmlFile(DefaultErrorFile);

			// The error page load starts from a clean cache and cookie store, the same as the
			// first load.
			webView.CleanCache();
			webView.CleanCookie(null);

			// show the loading spinner again because we are trying to load a new webpage.
			this.loadingSpinner.SetActive(true);

			// OnUrlLoadComplete has already removed itself, so only the error page handler sees
			// this result.
			webView.OnLoadComplete += OnLoadFailurePageComplete;
			webView.Load();
		}

		/// <summary>
		/// Called when the failure page load has completed. Only gets displayed if the load was successful.
		/// </summary>
		/// <param name="webView">WebView.</param>
		/// <param name="success">If set to <c>true</c> success.</param>
		/// <param name="errorMessage">Error message.</param>
		private void OnLoadFailurePageComplete(UniWebView webView, bool success, string errorMessage)
		{
			// Removed first so later loads on this web view are not handled here.
			webView.OnLoadComplete -= OnLoadFailurePageComplete;

			// If the error page fails too, the popup is dismissed instead of showing an empty web
			// view.
			if (success == false)
			{
				Singleton<Log>.instance.Error("WebViewPopup.OnLoadFailurePageComplete could not successfully load failure page. No popup will be shown.");
				this.Dismiss();
				return;
			}

			webView.Show(true);
		}

		/// <summary>
		/// This function gets called when a Load function has finished.
		/// It dispatches to either OnUrlLoadSuccess or OnUrlLoadFailure
		/// </summary>
		/// <param name="webView">the webview that attempted to load the url.</param>
		/// <param name="success">whether the load was successful.</param>
		/// <param name="errorMessage">the error message given by the plugin for why the load failed. For success it should be null.</param>
		private void OnUrlLoadComplete (UniWebView webView, bool success, string errorMessage)
		{
			// Hid the loading spinner because above we determine the success of the load.
			this.loadingSpinner.SetActive(false);

			// This must be removed before dispatching. OnUrlLoadFailure starts a second load, and
			// this handler would otherwise receive that result too and could loop.
			webView.OnLoadComplete -= OnUrlLoadComplete;

			if (success)
			{
				this.OnUrlLoadSuccess(webView);
			}
			else
			{
				this.OnUrlLoadFailure(webView, errorMessage);
			}
		}

		protected string GetLocalHtmlFile(string fileName)
		{
			string s_filePath = "file:///" + Application.persistentDataPath + "/" + fileName;
			return s_filePath;
		}

		/// <summary>
		/// Callback for receiving a message from the HTML.
		/// </summary>
		/// <param name="webView">the web view that received the message.</param>
		/// <param name="msg">the actual message passed by the HTML.</param>
		protected virtual void OnReceivedMessage (UniWebView webView, UniWebViewMessage msg)
		{
		}

		/// <summary>
		/// This handler is called when the WebView is about to execute a Javascript event
		/// to close the webview with a uniwebview:// scheme.
		/// </summary>
		/// <returns><c>true</c>, to allow the WebView to close, <c>false</c> to intercept it.</returns>
		/// <param name="webView">Web view.</param>
		protected virtual bool OnWebViewShouldClose(UniWebView webView)
		{
			// Returning true lets the web view close along with the dismissed popup.
			this.Dismiss();
			return true;
		}

		/// <summary>
		/// Called when the back button is pressed (i.e., Android back button, or backspace keyboard) and the popup is visible.
		/// <para>
		/// This method is used to allow implementers of menus with special back button handling.
		/// </para>
		/// </summary>
		public virtual void OnBackButtonPress()
		{
			// The only web page that would prevent going back would be for verifying email.
			if (!this.webView.CanGoBack())
			{
				// With no page history left, the back button closes the popup. Otherwise it
				// navigates the page back.
				this.Dismiss();
			}
			else
			{
				this.webView.EvaluatingJavaScript("window.history.back();");
			}
		}

		/// <summary>
		/// Called when this popup has been displayed.
		/// </summary>
		/// <returns><see cref="PopupDisplayedEventArgs"/> for when this popup is displayed.</returns>
		protected override PopupDisplayedEventArgs OnDisplayed()
		{
			return PopupDisplayedEventArgs.EmptyInstance;
		}

		/// <summary>
		/// Called when this popup has been dismissed.
		/// </summary>
		/// <returns><see cref="PopupDismissedEventArgs"/> for when this popup has been dismissed.</returns>
		protected override PopupDismissedEventArgs OnDismissed()
		{
			// OnLoadComplete handlers are not removed here because each one removes itself when
			// its load finishes.
			this.webView.OnReceivedMessage -= OnReceivedMessage;
			this.webView.OnWebViewShouldClose -= OnWebViewShouldClose;

			return PopupDismissedEventArgs.EmptyInstance;
		}
	}
}
