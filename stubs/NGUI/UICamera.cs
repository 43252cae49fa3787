// Stands in for NGUI's UICamera: the component on a camera that turns touches into messages sent
// to the touched object (OnPress(bool), OnClick(), OnSelect(bool)). There is no device input: the
// host or a test touches an object with Click(go), which does what a tap does (press, release,
// click), with currentTouch naming the object while its handlers run.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
    /// <summary>One touch (or the mouse): the object under it and where it is on the screen.</summary>
    public class MouseOrTouch
    {
        public Vector2 pos;
        public GameObject current;
    }

    private static readonly List<UICamera> list = new List<UICamera>();
    private static GameObject mSelected;

    /// <summary>The touch being handled; null outside of touch messages.</summary>
    public static MouseOrTouch currentTouch;

    /// <summary>The camera that saw the touch being handled.</summary>
    public static Camera currentCamera;

    public bool useMouse = true;
    public bool useTouch = true;
    public KeyCode cancelKey1 = KeyCode.Escape;

    /// <summary>The camera of the first enabled UICamera.</summary>
    public static Camera mainCamera
    {
        get
        {
            foreach (UICamera uiCamera in list)
            {
                if (uiCamera != null && uiCamera.isActiveAndEnabled)
                {
                    Camera camera = uiCamera.GetComponent<Camera>();
                    if (camera != null)
                    {
                        return camera;
                    }
                }
            }
            return null;
        }
    }

    /// <summary>The selected object: it gets OnSelect(false) when replaced, the new one OnSelect(true).</summary>
    public static GameObject selectedObject
    {
        get { return mSelected; }
        set
        {
            if (mSelected == value)
            {
                return;
            }
            GameObject previous = mSelected;
            mSelected = value;
            if (previous != null)
            {
                Notify(previous, "OnSelect", false);
            }
            if (value != null)
            {
                Notify(value, "OnSelect", true);
            }
        }
    }

    /// <summary>The first enabled UICamera whose camera draws the layer.</summary>
    public static UICamera FindCameraForLayer(int layer)
    {
        int mask = 1 << layer;
        foreach (UICamera uiCamera in list)
        {
            if (uiCamera == null || !uiCamera.isActiveAndEnabled)
            {
                continue;
            }
            Camera camera = uiCamera.GetComponent<Camera>();
            if (camera != null && (camera.cullingMask & mask) != 0)
            {
                return uiCamera;
            }
        }
        return null;
    }

    /// <summary>Sends the message to an active object (no receiver needed).</summary>
    public static void Notify(GameObject go, string funcName, object obj)
    {
        if (go != null && go.activeInHierarchy)
        {
            go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// A tap on the object: OnPress(true), OnPress(false), then OnClick, as a camera sends them
    /// for a touch that starts and ends on it. An inactive object, or one whose collider is
    /// disabled, can't be touched: nothing is sent and the answer is false.
    /// </summary>
    public static bool Click(GameObject go)
    {
        if (go == null || !go.activeInHierarchy)
        {
            return false;
        }
        Collider collider = go.GetComponent<Collider>();
        if (collider != null && !collider.enabled)
        {
            return false;
        }
        UICamera uiCamera = FindCameraForLayer(go.layer);
        currentCamera = uiCamera == null ? null : uiCamera.GetComponent<Camera>();
        currentTouch = new MouseOrTouch();
        currentTouch.current = go;
        if (currentCamera != null)
        {
            Vector3 screen = currentCamera.WorldToScreenPoint(go.transform.position);
            currentTouch.pos = new Vector2(screen.x, screen.y);
        }
        try
        {
            Notify(go, "OnPress", true);
            selectedObject = go;
            Notify(go, "OnPress", false);
            Notify(go, "OnClick", null);
        }
        finally
        {
            currentTouch = null;
            currentCamera = null;
        }
        return true;
    }

    private void Awake()
    {
        if (!list.Contains(this))
        {
            list.Add(this);
        }
    }

    private void OnDestroy()
    {
        list.Remove(this);
    }
}
