/*
 * Web view popup that sends a ZTrack counter once its page loads and closes itself when the page
 * sends the close message.
 */
using System;
using UnityEngine;
using Wellezo.Casino.Tracking.ZTrack;

namespace Wellezo.Casino.Unity.UI.Popups
{
	public class UberWebViewPopup : WebViewPopup
	{
		private const string WebViewCloseMessage = "closepage";

		protected override void OnUrlLoadSuccess(UniWebView webView)
		{
			base.OnUrlLoadSuccess(webView);

			ZTrackReport report = new ZTrackReport();
			report.Counter("Uber").Kingdom("auth").Phylum("Start").Report();
		}

		protected override void OnReceivedMessage(UniWebView webView, UniWebViewMessage msg)
		{
			// Only the message path is compared, and any other message is ignored.
			if (string.Equals(msg.path, WebViewCloseMessage))
			{
				Dismiss();
			}
		}
	}
}
