// Stands in for NGUI's NGUITools: helpers on the transform tree (add a copy of a prefab as a
// child, find a component above an object, tell the widgets below an object that their parent
// changed) and the camera that draws a layer.
using UnityEngine;

public static class NGUITools
{
    /// <summary>A copy of the prefab under parent, at the parent's origin, on the parent's layer.</summary>
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = Object.Instantiate(prefab) as GameObject;
        if (go != null && parent != null)
        {
            Transform t = go.transform;
            t.parent = parent.transform;
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            go.layer = parent.layer;
        }
        return go;
    }

    /// <summary>The component on the object or the nearest of its parents that has one.</summary>
    public static T FindInParents<T>(GameObject go) where T : Component
    {
        return go == null ? null : FindInParents<T>(go.transform);
    }

    public static T FindInParents<T>(Transform trans) where T : Component
    {
        for (Transform t = trans; t != null; t = t.parent)
        {
            T found = t.GetComponent<T>();
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    /// <summary>The camera drawing the layer: the main camera when it does, else the first that does.</summary>
    public static Camera FindCameraForLayer(int layer)
    {
        int mask = 1 << layer;
        Camera main = Camera.main;
        if (main != null && (main.cullingMask & mask) != 0)
        {
            return main;
        }
        foreach (Camera camera in Camera.allCameras)
        {
            if (camera != null && camera.enabled && (camera.cullingMask & mask) != 0)
            {
                return camera;
            }
        }
        return null;
    }

    /// <summary>Tells every UIRect at and below the object that its parent changed.</summary>
    public static void MarkParentAsChanged(GameObject go)
    {
        if (go == null)
        {
            return;
        }
        foreach (UIRect rect in go.GetComponentsInChildren<UIRect>())
        {
            rect.ParentHasChanged();
        }
    }
}
