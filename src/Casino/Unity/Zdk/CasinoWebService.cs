/*
 * Plugs casino-built request objects into the shared WebService layer. ConfigureNetworking
 * installs a breadcrumb hook and the request factory once per process. After that, WebService
 * creates its requests through CreateCasinoRequest. Both the normal factory and the editor entry
 * point go through InternalCreateCasinoRequest. It picks a device request type or an editor
 * request type and copies the method, URL, parameters, payload, timeout and callback onto it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Wellezo.Zdk;

using Wellezo.Casino.Tracking;

namespace Wellezo.Casino.Unity.Zdk
{
    public class CasinoWebService
    {
        /// <summary>
        /// Static flag that makes the setup run once. Later calls to ConfigureNetworking do
        /// nothing, even if they come from another component.
        /// </summary>
        private static bool isInitialized = false;

        public static float CurrentDefaultTimeout = 15f;

        public static void ConfigureNetworking()
        {
            if (!isInitialized)
            {
                // Routes WebService breadcrumbs into the crash reporter, so network activity
                // appears in crash logs.
                WebService.OnBreadcrumb = new System.Action<string>(CrashReporter.instance.LeaveBreadcrumb);
                WebService.SetRequestFactory(CreateCasinoRequest);
                isInitialized = true;
            }
        }

        /// <summary>
        /// Builds editor-flagged requests. These are created only while running in the Unity
        /// editor; elsewhere the internal method logs an error and this returns null.
        /// </summary>
        public static IWebRequest CreateEditorRequest(string method, string url, float timeout, Action<IWebRequest, IWebResponse> responseAction)
        {
            return InternalCreateCasinoRequest(true, method, url, null, null, timeout, responseAction);
        }

        /// <summary>
        /// This is the factory registered with WebService in ConfigureNetworking, so normal traffic
        /// always takes the non-editor path.
        /// </summary>
        internal static IWebRequest CreateCasinoRequest(string method, string url, Dictionary<string, string> parameters, byte[] payload, float timeout, Action<IWebRequest, IWebResponse> responseAction)
        {
            return InternalCreateCasinoRequest(false, method, url, parameters, payload, timeout, responseAction);
        }

        internal static IWebRequest InternalCreateCasinoRequest(bool allowInEditMode, string method, string url, Dictionary<string, string> parameters, byte[] payload, float timeout, Action<IWebRequest, IWebResponse> responseAction)
        {
            IWebRequest wr = null;

            // An editor request made on a device is refused with a logged error and null is
            // returned. Callers of CreateEditorRequest must handle that null.
            if(!Application.isEditor && allowInEditMode)
            {
	            Log.instance.Error("Attempting to create an editor flagged WebService when on device, denying request {0}.", url);
            }
            else
            {
                wr = allowInEditMode ? CreateEditorWWWRequest(method, url, parameters, payload, timeout, responseAction) : CreateWWWRequest(method, url, parameters, payload, timeout, responseAction);
            }

            return wr;
        }

        private static IWebRequest     CreateWWWRequest(string method, string url, Dictionary<string, string> parameters, byte[] payload, float timeout, Action<IWebRequest, IWebResponse> responseAction)
        {
            IWebRequest wr = new PokerWebRequest();

            wr.Method = method;
            wr.Url    = url;

            // A null parameter map leaves the request's own default in place instead of assigning
            // null.
            if(parameters != null)
            {
                wr.Parameters = parameters;
            }

            // A null or zero-length payload leaves Bytes unset, so an empty array is treated the
            // same as no body.
            if(payload != null && payload.Length > 0)
            {
                wr.Bytes = payload;
            }

            wr.OnResponse = responseAction;
            wr.Timeout    = timeout;

            return wr;
        }

        private static IWebRequest     CreateEditorWWWRequest(string method, string url, Dictionary<string, string> parameters, byte[] payload, float timeout, Action<IWebRequest, IWebResponse> responseAction)
        {
            IWebRequest wr = new UnityEditorRequest();

            wr.Method = method;
            wr.Url    = url;

            if(parameters != null)
            {
                wr.Parameters = parameters;
            }

            if(payload != null && payload.Length > 0)
            {
                wr.Bytes = payload;
            }

            wr.OnResponse = responseAction;
            wr.Timeout    = timeout;

            return wr;
        }
    }

    public class UnityEditorRequest : UnityWebRequest
    {
        public UnityEditorRequest()
        {
        }
    }

    public class UnityEditorResponse : UnityWebRequest.UnityWebResponse
    {
        public UnityEditorResponse(string url, string text, byte[] bytes, string error, int status) : base(url, text, bytes, error, status)
        {
        }
        public UnityEditorResponse(string url, string text, byte[] bytes, string error, int status, Dictionary<string, string> headers) : base(url, text, bytes, error, status, headers)
        {
        }
        public UnityEditorResponse(string url, string error, int status) : base(url, error, status)
        {
        }
        public UnityEditorResponse(string url, string error, int status, Dictionary<string, string> headers) : base(url, error, status, headers)
        {
        }
    }
}
