using UnityEngine;
using System.Collections.Generic;

using Wellezo.Casino.Unity.Assets;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Utility;
using Wellezo.Poker.UI.Screens;
using Wellezo.Casino.Unity.UI.Popups;

using LocalizationManager = Wellezo.Casino.Localization.Manager;

namespace Wellezo.Casino.Unity.UI.Popups
{
	public class PopupFactory : Singleton<PopupFactory>
	{
		/// <summary>
		/// Receives the new instance. On the generic path it receives null when instantiation or a
		/// custom load fails, so callbacks there must check for null.
		/// </summary>
		public delegate void PopupLoadedHandler(GameObject popup);
		/// <summary>
		/// Used only by CreateWebViewPopup to report that no usable popup was produced.
		/// </summary>
		public delegate void PopupLoadFailedHandler();

		/// <summary>
		/// Depth given to error popups so that they sort above popups with ordinary depths.
		/// </summary>
		private const int	ErrorPopupDepth				= 10000;
		private const string LoadingOverlayPrefabName	= "LoadingOverlay";
		private const string BuyInPopupPrefab			= "BuyInPopup";
		/// <summary>
		/// Collection tag set on the prefab only while an overlay popup is being instantiated, so
		/// that the instance carries it and the prefab does not.
		/// </summary>
		private const string OverlayCollectionTag		= "Layered";

		/// <summary>
		/// Instance of the loading overlay while it is shown; null otherwise.
		/// </summary>
		private GameObject loadingOverlay = null;
		/// <summary>
		/// Names of popups requested through the generic path and not yet cleared. CreatePopup adds
		/// a name only when the list is empty or has just been reset, so the list never holds more
		/// than one name.
		/// </summary>
		private List<string> currentlyLoadingPopupName = new List<string>();
		private string internalLeftButtonDefault = null;
		private string internalRightButtonDefault = null;
		/// <summary>
		/// Owner key for a pending overlay asset request. It is non-null only between
		/// CreateAndShowLoadingOverlay and ShowLoadingOverlay or DestroyLoadingOverlay.
		/// </summary>
		private Handle loadingOverlayRequestHandle = null;

		/// <summary>
		/// Localizes the text once, on first read, and returns the cached string on every later
		/// read.
		/// </summary>
		public string LeftButtonDefault
		{
			get
			{
				if (internalLeftButtonDefault == null)
				{
					internalLeftButtonDefault = "popup.confirm".ZLocalize();
				}

				return internalLeftButtonDefault;
			}
		}

		public string RightButtonDefault
		{
			get 
			{ 
				if (internalRightButtonDefault == null)
				{
					internalRightButtonDefault = "popup.cancel".ZLocalize();
				}

				return internalRightButtonDefault;
			}
		}

		/// <summary>
		/// Subscribes to screen transitions, which reset the loading list, and to popup context
		/// changes, which release popups held while no context existed.
		/// </summary>
		public PopupFactory()
		: base()
		{
			BehaviorSingleton<ScreenManager>.instance.onScreenTransition += OnScreenTransition;
			Wellezo.Casino.Singleton<PopupManager>.instance.popupContextChanged += OnPopupContextChanged;
		}

		private bool ArePopupsLoading()
		{
			// The null check covers the list field; ClearLoadingPopupsList always replaces it with
			// a new, empty list.
			if (currentlyLoadingPopupName != null && currentlyLoadingPopupName.Count > 0)
			{
				return true;
			}
			return false;
		}


		/// <summary>
		/// The four public wrappers differ only in two flags: whether to show the loading overlay,
		/// and whether to instantiate the popup with the overlay collection tag and a raised depth.
		/// </summary>
		public void CreatePopup(string popupName, PopupLoadedHandler callback = null, bool allowMultipleLoading = false)
		{
			CreatePopup(popupName, callback, false, allowMultipleLoading, false);
		}


		public void CreatePopupWithLoadingOverlay(string popupName, PopupLoadedHandler callback, bool allowMultipleLoading = false)
		{
			CreatePopup(popupName, callback, true, allowMultipleLoading, false);
		}

		public void OverlayPopup(string popupName, PopupLoadedHandler callback, bool allowMultipleLoading = false)
		{
			CreatePopup(popupName, callback, false, allowMultipleLoading, true);
		}


		public void OverlayPopupWithLoadingOverlay(string popupName, PopupLoadedHandler callback, bool allowMultipleLoading = false)
		{
			CreatePopup(popupName, callback, true, allowMultipleLoading, true);
		}


		/// <summary>
		/// Second stage of the generic path; popupPrefab is the loaded asset, not an instance.
		/// </summary>
		private void CreatePopup(GameObject popupPrefab, PopupLoadedHandler callback)
		{
			GameObject popupInstance = GameObject.Instantiate(popupPrefab) as GameObject;

			// On failure, the prefab's name is removed from the loading list and the caller
			// receives null, so the next request is not refused.
			if (popupInstance == null)
			{
				RemoveLoadingPopup(popupPrefab.name);
				if (callback != null)
				{
					callback(null);
				}
				return;
			}

			// Kept inactive while any custom load runs; SetupPopupInstance activates it later.
			popupInstance.SetActive(false);

			PopupCustomLoad customLoad = popupInstance.GetComponent<PopupCustomLoad>();
			if (customLoad != null)
			{
				// The custom loader reports back asynchronously. On failure its instance is
				// destroyed and replaced with null, so SetupPopupInstance passes null to the
				// caller.
				customLoad.DoCustomLoad(popupInstance, delegate(GameObject loadedInstance, bool loadSuccess) {

					if (!loadSuccess)
					{
						if (loadedInstance != null)
						{
							GameObject.Destroy(loadedInstance);
							loadedInstance = null;
						}

						RemoveLoadingPopup(popupPrefab.name);
					}

					SetupPopupInstance(popupPrefab.name, loadedInstance, callback);
				});
			}
			else
			{
				SetupPopupInstance(popupPrefab.name, popupInstance, callback);
			}
		}


		/// <summary>
		/// Stamps the prefab name onto the Popup component, then activates the popup, registers it
		/// with the context and calls back, all inside the InvokeOnNextFrame callback.
		/// </summary>
		private void SetupPopupInstance(string prefabName, GameObject popupInstance, PopupLoadedHandler callback)
		{
			if (popupInstance == null)
			{
				if (callback != null)
				{
					callback(null);
				}
				return;
			}

			Popup popup = popupInstance.GetComponent<Popup>();
			if (popup != null)
			{
				popup.popupName = prefabName;
			}

			CasinoUtility.InvokeOnNextFrame(this, delegate() {
				popupInstance.SetActive(true);

				AddPopupToScreenObject(popupInstance);

				if (callback != null)
				{
					callback(popupInstance);
				}
			});
		}

		/// <summary>
		/// Removes only the first matching name. Null or empty names and names that are not tracked
		/// are ignored.
		/// </summary>
		public void RemoveLoadingPopup(string popupName)
		{
			if (string.IsNullOrEmpty(popupName))
			{
				return;
			}
			int indexOf = currentlyLoadingPopupName.IndexOf(popupName);
			if (indexOf >= 0)
			{
				currentlyLoadingPopupName.RemoveAt(indexOf);
			}
		}

		public void ClearLoadingPopupsList()
		{
			// Replaces the list instead of clearing it; any reference to the old list is left as
			// it was.
			currentlyLoadingPopupName = new List<string>();
		}

		/// <summary>
		/// Goes straight to AssetManager, bypassing the loading list and the overlay, so it is
		/// never refused as a duplicate.
		/// </summary>
		public void CreateBuyInPopup(int seatNumber, PopupLoadedHandler callback = null)
		{
			AssetManager.instance.Load<GameObject>(this, BuyInPopupPrefab, delegate(string name, UnityEngine.Object loadedObject) {

				CasinoUtility.InvokeOnNextFrame(this, delegate() {

					GameObject buyInPopup = GameObject.Instantiate(loadedObject) as GameObject;

					BuyInPopup buyInPopupComp = buyInPopup.GetComponent<BuyInPopup>();
					if(null == buyInPopupComp)
					{
						Log.instance.Error("PopupFactory.CreateBuyInPopup encountered popup name={0} missing script component of type={1}, aborting", buyInPopup.name, typeof(BuyInPopup));
						return;
					}

					buyInPopupComp.seatNumber = seatNumber;
					// False selects the normal buy-in layout; CreateBuyInPopupTableFull sets it
					// true and also fills the subtitle.
					buyInPopupComp.showTableFull = false;

					AddPopupToScreenObject(buyInPopup);

					if(callback != null)
					{
						callback(buyInPopup);
					}
				});
			});
		}

		public void CreateBuyInPopupTableFull(int seatNumber, string subTitle, PopupLoadedHandler callback)
		{
			AssetManager.instance.Load<GameObject>(this, BuyInPopupPrefab, delegate(string name, UnityEngine.Object loadedObject) {

				CasinoUtility.InvokeOnNextFrame(this, delegate() {

					GameObject buyInPopup = GameObject.Instantiate(loadedObject) as GameObject;

					BuyInPopup buyInPopupComp = buyInPopup.GetComponent<BuyInPopup>();
					if(null == buyInPopupComp)
					{
						Log.instance.Error("PopupFactory.CreateBuyInPopupTableFull encountered popup named={0} missing script component of type={1}, aborting", buyInPopup.name, typeof(BuyInPopup));
						return;
					}

					buyInPopupComp.seatNumber = seatNumber;
					buyInPopupComp.showTableFull = true;
					buyInPopupComp.tableFullSubTitleLabel.text = subTitle;

					AddPopupToScreenObject(buyInPopup);

					if(callback != null)
					{
						callback(buyInPopup);
					}
				});
			});
		}

		public void CreateTimedPopup(string title, string body, float seconds, PopupLoadedHandler callback)
		{
			CreateTimedPopupFromPrefab("TimedPopup", title, body, seconds, callback);
		}

		/// <summary>
		/// The popup is registered with the context before its duration and labels are set; both
		/// happen in the same callback, before the caller's callback runs.
		/// </summary>
		public void CreateTimedPopupFromPrefab(string prefab, string title, string body, float seconds, PopupLoadedHandler callback)
		{
			AssetManager.instance.Load<GameObject>(this, prefab, delegate(string name, UnityEngine.Object loadedObject) {

				CasinoUtility.InvokeOnNextFrame(this, delegate() {

					GameObject popup = GameObject.Instantiate(loadedObject) as GameObject;

					TimedPopup popupComp = popup.GetComponent<TimedPopup>();
					if(null == popupComp)
					{
						Log.instance.Error("PopupFactory.CreateTimedPopupFromPrefab encountered popup named={0} missing script component of typ={1}, aborting", popup.name, typeof(TimedPopup));
						return;
					}

					AddPopupToScreenObject(popup);

					popupComp.displayDuration = seconds;
					popupComp.titleLabel.text = title;
					popupComp.bodyLabel.text = body;

					if(callback != null)
					{
						callback(popup);
					}
				});
			});
		}

		/// <summary>
		/// Loads the "BlockingPopup" prefab and expects an InfinitePopup component on it.
		/// </summary>
		public void CreateInfinitePopup(string title, string body, PopupLoadedHandler callback)
		{
			AssetManager.instance.Load<GameObject>(this, "BlockingPopup", delegate(string name, UnityEngine.Object loadedObject) {

				CasinoUtility.InvokeOnNextFrame(this, delegate() {

					GameObject popup = GameObject.Instantiate(loadedObject) as GameObject;

					InfinitePopup popupComp = popup.GetComponent<InfinitePopup>();
					if(null == popupComp)
					{
						Log.instance.Error("PopupFactory.CreateInfinitePopup encountered popup named={0} missing script component of type={1}, aborting", popup.name, typeof(InfinitePopup));
						return;
					}

					AddPopupToScreenObject(popup);

					popupComp.titleLabel.text = title;
					popupComp.bodyLabel.text = body;

					if(callback != null)
					{
						callback(popup);
					}
				});
			});
		}

		/// <summary>
		/// Creates a error popup with no callback. Will call CreateOneButtonErrorPopup internally with right arguments
		/// </summary>
		/// <param name="title">Title - title label of the popup</param>
		/// <param name="body">Body - body label of the popup</param>
		public void CreateOneButtonErrorPopup(string title, string body)
		{
			CreateOneButtonErrorPopup(title, body, LeftButtonDefault, null);
		}

		public void CreateOneButtonErrorPopup(string title, string body, PopupLoadedHandler callback)
		{
			CreateOneButtonErrorPopup(title, body, LeftButtonDefault, callback);
		}

		/// <summary>
		/// Builds a normal one-button popup, then in its callback marks it as an error popup. The
		/// popup survives scene loads, all non-error popups are cleared, and it gets depth 10000
		/// and Immediate wait behavior, which makes PopupQueue.Add put it in the queue that
		/// GetAndRemoveNext drains before ordinary popups.
		/// </summary>
		public void CreateOneButtonErrorPopup(string title, string body, string button1Text, PopupLoadedHandler callback)
		{
			CreateOneButtonPopupFromPrefab("OneButtonPopup", title, body, button1Text, delegate(GameObject popup) {

				GameObject.DontDestroyOnLoad(popup);

				Singleton<PopupManager>.instance.popupDisplayer.ClearAllNonErrorPopups();

				Popup popupComp = popup.GetComponent<Popup>();
				if(null == popupComp)
				{
					Log.instance.Error("PopupFactory.CreateOneButtonErrorPopup encountered popup named={0} missing script component of type={1}", popup.name, typeof(Popup));
					return;
				}

				// These settings are applied after AddPopupToScreenObject has already run inside
				// CreateOneButtonPopupFromPrefab.
				popupComp.depth = ErrorPopupDepth;
				popupComp.waitBehavior = Popup.WaitBehavior.Immediate;
				popupComp.SetMetadata("errorPopup", "true");

				if(callback != null)
				{
					callback(popup);
				}
			});
		}

		/// <summary>
		/// Creates a popup with no callback. Will call CreateOneButtonPopup internally with right arguments
		/// </summary>
		/// <param name="title">Title - title label of the popup</param>
		/// <param name="body">Body - body label of the popup</param>
		public void CreateOneButtonPopup(string title, string body)
		{
			CreateOneButtonPopup(title, body, LeftButtonDefault, null);
		}

		public void CreateOneButtonPopup(string title, string body, string button1Text, PopupLoadedHandler callback)
		{
			CreateOneButtonPopupFromPrefab("OneButtonPopup", title, body, button1Text, callback);
		}

		/// <summary>
		/// Any prefab passed here must carry a OneButtonPopup component, or the request is logged
		/// and abandoned without calling back.
		/// </summary>
		public void CreateOneButtonPopupFromPrefab(string prefab, string title, string body, string button1Text, PopupLoadedHandler callback)
		{
			AssetManager.instance.Load<GameObject>(this, prefab, delegate(string name, UnityEngine.Object loadedObject) {

				CasinoUtility.InvokeOnNextFrame(this, delegate() {

					GameObject popup = GameObject.Instantiate(loadedObject) as GameObject;

					OneButtonPopup popupComp = popup.GetComponent<OneButtonPopup>();
					if(null == popupComp)
					{
						Log.instance.Error("PopupFactory.CreateOneButtonPopupFromPrefab encountered popup named={0} missing script component of type={1}, aborting", popup.name, typeof(OneButtonPopup));
						return;
					}

					AddPopupToScreenObject(popup);

					popupComp.titleLabel.text = title;
					popupComp.bodyLabel.text = body;
					// The button text goes to the first UILabel found in the button's hierarchy.
					popupComp.button.GetComponentInChildren<UILabel>().text = button1Text;
					// Set after AddPopupToScreenObject, so that method's no-context check sees the
					// prefab's own transition behavior, not this one.
					popupComp.transitionBehavior = Popup.TransitionBehavior.KeepDisplaying;

					if(callback != null)
					{
						callback(popup);
					}
				});
			});
		}

		/// <summary>
		/// Loads the "OneButtonPersistentPopup" prefab and fills it as CreateOneButtonPopupFromPrefab
		/// does; the popup's button does not dismiss it.
		/// </summary>
		public void CreateOneButtonPersistentPopup(string title, string body, string button1Text, PopupLoadedHandler callback)
		{
			AssetManager.instance.Load<GameObject>(this, "OneButtonPersistentPopup", delegate(string name, UnityEngine.Object loadedObject) {

				CasinoUtility.InvokeOnNextFrame(this, delegate() {

					GameObject popup = GameObject.Instantiate(loadedObject) as GameObject;

					OneButtonPersistentPopup popupComp = popup.GetComponent<OneButtonPersistentPopup>();
					if(null == popupComp)
					{
						Log.instance.Error("PopupFactory.CreateOneButtonPersistentPopup encountered popup named={0} missing script component of type={1}, aborting", popup.name, typeof(OneButtonPersistentPopup));
						return;
					}

					AddPopupToScreenObject(popup);

					popupComp.titleLabel.text = title;
					popupComp.bodyLabel.text = body;
					popupComp.button.GetComponentInChildren<UILabel>().text = button1Text;

					if(callback != null)
					{
						callback(popup);
					}
				});
			});
		}

		/// <summary>
		/// Creates a popup with no callback. Will call CreateOneButtonTextInputPopup internally with right arguments
		/// </summary>
		/// <param name="title">Title - title label of the popup</param>
		/// <param name="body">Body - body label of the popup</param>
		public void CreateOneButtonTextInputPopup(string title, string body)
		{
			// Uses empty default and input text, the standard input type and the default keyboard.
			CreateOneButtonTextInputPopup(title, body, LeftButtonDefault, string.Empty, string.Empty, UIInput.InputType.Standard, UIInput.KeyboardType.Default, null);
		}

		/// <summary>
		/// Creates one button text input popup.
		/// </summary>
		/// <param name="title">Title - title label of the popup</param>
		/// <param name="body">Body - body label of the popup</param>
		/// <param name="button1Text">Button1Text - label text of the button</param>
		/// <param name="defaultText">DefaultText - default text of the input text box</param>
		/// <param name="inputText">InputText - text in the input text box</param>
		/// <param name="inputType">InputType - input type of the input text box</param>
		/// <param name="keyboardType">KeyboardType - keyboard type of the input text box</param>
		/// <param name="callback">Callback - callback to execute after the popup is ready for display, but not actually displaying yet</param>
		public void CreateOneButtonTextInputPopup(string title, string body, string button1Text, string defaultText, string inputText, UIInput.InputType inputType, UIInput.KeyboardType keyboardType, PopupLoadedHandler callback)
		{
			AssetManager.instance.Load<GameObject>(this, "OneButtonTextInputPopup", delegate(string name, UnityEngine.Object loadedObject) {

				CasinoUtility.InvokeOnNextFrame(this, delegate() {

					GameObject popup = GameObject.Instantiate(loadedObject) as GameObject;

					OneButtonTextInputPopup popupComp = popup.GetComponent<OneButtonTextInputPopup>();
					if(null == popupComp)
					{
						Log.instance.Error("PopupFactory.CrateOneButtonTextInputPopup encountered game object named={0} missing component of type={1}, aborting", loadedObject.name, typeof(OneButtonTextInputPopup));
						return;
					}

					AddPopupToScreenObject(popup);

					popupComp.titleLabel.text = title;
					popupComp.bodyLabel.text = body;
					popupComp.button.GetComponentInChildren<UILabel>().text = button1Text;

					popupComp.textInput.defaultText = defaultText;
					popupComp.textInput.inputType = inputType;
					popupComp.textInput.keyboardType = keyboardType;
					// The value is set after defaultText, so a non-empty inputText is what the
					// field shows; with the empty string from the short overload, defaultText
					// remains the only preset text.
					popupComp.textInput.value = inputText;
					popupComp.transitionBehavior = Popup.TransitionBehavior.KeepDisplaying;

					if(callback != null)
					{
						callback(popup);
					}
				});
			});
		}

		/// <summary>
		/// Creates a popup with no callback. Will call CreateTwoButtonPopup internally with right arguments
		/// </summary>
		/// <param name="title">Title - title label of the popup</param>
		/// <param name="body">Body - body label of the popup</param>
		public void CreateTwoButtonPopup(string title, string body)
		{
			CreateTwoButtonPopup(title, body, LeftButtonDefault, RightButtonDefault, null);
		}

		public void CreateTwoButtonPopup(string title, string body, string button1Text, string button2Text, PopupLoadedHandler callback)
		{
			AssetManager.instance.Load<GameObject>(this, "TwoButtonPopup", delegate(string name, UnityEngine.Object loadedObject) {

				CasinoUtility.InvokeOnNextFrame(this, delegate() {

					GameObject popup = GameObject.Instantiate(loadedObject) as GameObject;

					TwoButtonPopup popupComp = popup.GetComponent<TwoButtonPopup>();
					if(null == popupComp)
					{
						Log.instance.Error("PopupFactory.CreateTwoButtonPopup encountered popup named={0} missing component of type={1}, aborting", popup.name, typeof(TwoButtonPopup));
						return;
					}

					AddPopupToScreenObject(popup);

					popupComp.titleLabel.text = title;
					popupComp.bodyLabel.text = body;
					popupComp.leftButton.GetComponentInChildren<UILabel>().text = button1Text;
					popupComp.rightButton.GetComponentInChildren<UILabel>().text = button2Text;

					if(callback != null)
					{
						callback(popup);
					}
				});
			});
		}
		
		/// <summary>
		/// Runs on the generic path with allowMultipleLoading false. If another popup is loading,
		/// or the asset load returns null, the request ends with a warning and neither callback
		/// fires. popupLoadFailedCallback covers only a null instance or a missing WebViewPopup
		/// component.
		/// </summary>
		public void CreateWebViewPopup(string prefabName, string url, PopupLoadedHandler popupLoadedCallback = null, PopupLoadFailedHandler popupLoadFailedCallback = null)
		{
			CreatePopup(prefabName, delegate(GameObject popup) {

				if (popup == null)
				{
					if (popupLoadFailedCallback != null)
					{
						popupLoadFailedCallback();
					}
					return;
				}

				WebViewPopup webViewPopup = popup.GetComponent<WebViewPopup>();
				if (webViewPopup == null)
				{
					Log.instance.Error("PopupFactory.CreateWebViewPopup encountered popup named={0} missing script component of type={1}, aborting", popup.name, typeof(WebViewPopup));

					if (popupLoadFailedCallback != null)
					{
						popupLoadFailedCallback();
					}
					return;
				}

				// Init is called before the success callback, so the caller receives a popup that
				// already has its URL.
				webViewPopup.Init(url);

				if (popupLoadedCallback != null)
				{
					popupLoadedCallback(popup);
				}

			}, false);
		}

		/// <summary>
		/// With a texture, the image is shown only if it has a Renderer; with no texture, the
		/// image's GameObject is deactivated.
		/// </summary>
		public void CreateTwoButtonBanner(string title, string buttonText, Texture imageTex = null, PopupLoadedHandler callback = null)
		{
			AssetManager.instance.Load<GameObject>(this, "TwoButtonBanner", delegate(string name, UnityEngine.Object loadedObject) {

				CasinoUtility.InvokeOnNextFrame(this, delegate() {

					GameObject popup = GameObject.Instantiate(loadedObject) as GameObject;

					AddPopupToScreenObject(popup);

					TwoButtonBanner popupComp = popup.GetComponent<TwoButtonBanner>();
					popupComp.titleLabel.text = title;
					popupComp.buttonLabel.text = buttonText;

					if (imageTex != null)
					{
						Renderer rend = popupComp.image.GetComponent<Renderer>();

						if(null != rend)
						{
							rend.enabled = true;
							popupComp.image.mainTexture = imageTex;
						}
					}
					else
					{
						popupComp.image.gameObject.SetActive(false);
					}

					if (callback != null)
					{
						callback(popup);
					}
				});
			});
		}

		/// <summary>
		/// The title goes into the banner's bodyLabel. The image renderer is turned off first and
		/// turned back on only when a texture is supplied.
		/// </summary>
		public void CreateOneButtonBanner(string title, Texture imageTex = null, PopupLoadedHandler callback = null)
		{
			AssetManager.instance.Load<GameObject>(this, "OneImageBanner", delegate(string name, UnityEngine.Object loadedObject) {

				CasinoUtility.InvokeOnNextFrame(this, delegate() {

					GameObject popup = GameObject.Instantiate(loadedObject) as GameObject;

					AddPopupToScreenObject(popup);

					OneImageBanner popupComp = popup.GetComponent<OneImageBanner>();
					popupComp.bodyLabel.text = title;

					Renderer rend = popupComp.image.GetComponent<Renderer>();
					if(null != rend)
					{
						rend.enabled = false;

						if (imageTex != null)
						{
							rend.enabled = true;
							popupComp.image.mainTexture = imageTex;
						}
					}

					if (callback != null)
					{
						callback(popup);
					}
				});
			});
		}

		/// <summary>
		/// Loads any prefab by name, but the prefab must carry a BannerPopup component or the
		/// request is abandoned without calling back.
		/// </summary>
		public void CreateBanner(string popupName, PopupLoadedHandler callback = null)
		{
			AssetManager.instance.Load<GameObject>(this, popupName, delegate(string name, UnityEngine.Object loadedObject) {

				CasinoUtility.InvokeOnNextFrame(this, delegate() {

					GameObject popup = GameObject.Instantiate(loadedObject) as GameObject;

					BannerPopup popupComp = popup.GetComponent<BannerPopup>();
					if(null == popupComp)
					{
						Log.instance.Error("PopupFactory.CreateBanner encountered popup named={0} missing script component of type={1}, aborting", popup.name, typeof(BannerPopup));
						return;
					}

					AddPopupToScreenObject(popup);

					if(callback != null)
					{
						callback(popup);
					}
				});
			});
		}


		/// <summary>
		/// Only one overlay exists at a time. A second call while a request is pending or an
		/// overlay is shown does nothing.
		/// </summary>
		public void CreateAndShowLoadingOverlay()
		{
			if (!IsShowingOrLoadingOverlay())
			{
				// A fresh Handle owns this request so that DestroyLoadingOverlay can cancel it
				// alone, without touching the factory's other requests.
				loadingOverlayRequestHandle = new Handle();
				AssetManager.instance.Load<GameObject>(loadingOverlayRequestHandle, LoadingOverlayPrefabName, ShowLoadingOverlay);
			}
		}

		/// <summary>
		/// True from the moment the request starts until DestroyLoadingOverlay runs.
		/// ShowLoadingOverlay clears the handle but sets the instance, so the result stays true
		/// while the overlay is shown.
		/// </summary>
		public bool IsShowingOrLoadingOverlay()
		{
			return loadingOverlayRequestHandle != null || loadingOverlay != null;
		}

		/// <summary>
		/// Entry point of the generic path. The request is either dropped or tracked in the loading
		/// list, and then the prefab is loaded and passed to the GameObject stage.
		/// </summary>
		private void CreatePopup(string popupName, PopupLoadedHandler callback, bool showLoadingOverlay, bool allowMultipleLoading, bool shouldOverlay)
		{
			if (allowMultipleLoading)
			{
				// Allowing multiple loads means discarding earlier tracking, so this request
				// always proceeds and becomes the only tracked name.
				ClearLoadingPopupsList();
			}
			else
			{
				if (ArePopupsLoading())
				{
					string popupList = string.Empty;
					if (currentlyLoadingPopupName != null)
					{
						popupList = string.Join(",", currentlyLoadingPopupName.ToArray());
					}

					Log.instance.Warning("CreatePopup popup is already loading=\"[{0}]\", dropping request for popupName=\"{1}\"", popupList, popupName);
					return;
				}
			}

			if (showLoadingOverlay)
			{
				CreateAndShowLoadingOverlay();
			}

			// Tracked before the load starts, so a second request made while this one is pending
			// is refused.
			currentlyLoadingPopupName.Add(popupName);

			AssetManager.instance.Load<GameObject>(this, popupName, delegate(string name, UnityEngine.Object loadedObject) {

				if (loadedObject == null)
				{
					// A failed load removes its own name, so the failure does not block later
					// requests.
					RemoveLoadingPopup(popupName);
					Log.instance.Warning("Trying to create a popup, but it was null. popupName={0}", popupName);
					return;
				}

				GameObject popup = loadedObject as GameObject;
				if (popup == null)
				{
					RemoveLoadingPopup(popupName);
					Log.instance.Warning("Tried to created a popup but the asset loaded was not a game object. popupName={0}", popupName);
					return;
				}

				if (shouldOverlay)
				{
					Popup popupComp = popup.GetComponent<Popup>();
					if (null == popupComp)
					{
						Log.instance.Error("PopupFactory.CreatePopup encountered game object named={0} missing component of type={1}, aborting", popup.name, typeof(Popup));
						return;
					}

					// Example: a prefab with depth 200 is instantiated with the overlay tag and
					// depth 250, then restored to its tag and 200. This works because Instantiate
					// copies the prefab at the moment of the call.
					string originalCollection = popupComp.collectionTag;
					popupComp.collectionTag = OverlayCollectionTag;
					popupComp.depth += 50;

					this.CreatePopup(popup, callback);

					popupComp.collectionTag = originalCollection;
					popupComp.depth -= 50;
				}
				else
				{
					this.CreatePopup(popup, callback);
				}
			});

		}

		/// <summary>
		/// Callback for the overlay asset request; the request counts as finished once it arrives.
		/// </summary>
		private void ShowLoadingOverlay(string name, UnityEngine.Object loadingOverlay)
		{
			loadingOverlayRequestHandle = null;
			// Assigned before AddPopupToScreenObject, so that method recognises the overlay and
			// does not destroy it.
			this.loadingOverlay = GameObject.Instantiate(loadingOverlay) as GameObject;

			AddPopupToScreenObject(this.loadingOverlay);
		}

		/// <summary>
		/// Cancels a pending overlay request and destroys any shown overlay; each part is checked
		/// on its own, so either or both may be absent.
		/// </summary>
		public void DestroyLoadingOverlay()
		{
			if (loadingOverlayRequestHandle != null)
			{
				BehaviorSingleton<AssetManager>.instance.RemoveRequestHandlersForObject(loadingOverlayRequestHandle);
				loadingOverlayRequestHandle = null;
			}

			if (loadingOverlay != null)
			{
				GameObject.Destroy(loadingOverlay);
				loadingOverlay = null;
			}
		}

		/// <summary>
		/// With no current context, only popups whose transition behavior is KeepDisplaying are
		/// kept, marked to survive scene loads and held for the next context; others are left as
		/// created. With a context, any popup other than the overlay removes the overlay, and the
		/// popup's scale is matched to the screen object.
		/// </summary>
		private void AddPopupToScreenObject(GameObject popup)
		{
			if(null == popup)
			{
				return;
			}

			//add the popup to the current pop up context if there is one
			if(null == Wellezo.Casino.Singleton<PopupManager>.instance.currentContext)
			{
				Popup popupComponent = popup.GetComponent<Popup>();
				if(popupComponent != null && popupComponent.transitionBehavior == Popup.TransitionBehavior.KeepDisplaying )
				{
					GameObject.DontDestroyOnLoad(popup);

					popupsToDisplayOnChangedContext.Add(popup);
				}

				return;
			}

			//clean up the loading overlay if needed
			if (popup != loadingOverlay)
			{
				DestroyLoadingOverlay();
			}

			//match the scale
			GameObject transformScreenParent = GameObject.Find(Wellezo.Casino.Singleton<PopupManager>.instance.currentContext.identifier);
			if(null != transformScreenParent)
			{
				// Instantiate is called here without a parent, so local scale equals world scale.
				// Example: a screen object with world scale (0.5, 0.5, 1) gives the popup that
				// same scale, so it renders at screen size.
				popup.transform.localScale = transformScreenParent.transform.lossyScale;
			}
			else
			{
				// Fallback when no GameObject has the context identifier as its name: the scale
				// comes from NGUI's camera for the popup's layer.
				Camera camera = NGUITools.FindCameraForLayer(popup.layer);
				if(null != camera)
				{
					popup.transform.localScale = camera.transform.lossyScale;
					Log.instance.Warning("AddPopupToScreenObject cannot find screen object, using camera instead");
				}
				else
				{
					Log.instance.Error("There is no UI Camera to display the popup or Screen object for it to attach to. Popup is likely to instantiate gigantic");
				}
			}
		}

		/// <summary>
		/// Emptying the loading list lets requests made on the new screen proceed even if a load
		/// from the old screen never cleared its name.
		/// </summary>
		private void OnScreenTransition(string fromScreen, string toScreen)
		{
			ClearLoadingPopupsList();
		}

		/// <summary>
		/// Popups created while no context existed, waiting for the next context.
		/// </summary>
		List<GameObject> popupsToDisplayOnChangedContext = new List<GameObject>();
		/// <summary>
		/// Context changes to null are ignored. Otherwise each held popup goes through
		/// AddPopupToScreenObject again, and the list is emptied so that no popup is replayed
		/// twice.
		/// </summary>
		void OnPopupContextChanged(PopupContext oldContext, PopupContext newContext)
		{
			if(null == newContext)
			{
				return;
			}

			foreach(GameObject popup in popupsToDisplayOnChangedContext)
			{
				AddPopupToScreenObject(popup);
			}

			popupsToDisplayOnChangedContext.Clear();
		}
	}
}
