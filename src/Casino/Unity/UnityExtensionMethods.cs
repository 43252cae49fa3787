using UnityEngine;

namespace Wellezo.Casino.Unity
{
    /// <summary>
    /// Extension methods on engine and UI types: the touch checks of NGUI OnPress handlers and
    /// transform, hierarchy and colour helpers.
    /// </summary>
    public static partial class UnityExtensionMethods
    {
        #region Touch

        /// <summary>
        /// For an OnPress(isDown) handler: true on the release of a touch that is still over this
        /// component's object, the same test the buttons write as
        /// !isDown &amp;&amp; UICamera.currentTouch.current == gameObject.
        /// </summary>
        public static bool PressInsideSelf(this MonoBehaviour component, bool isDown)
        {
            return !isDown
                && UICamera.currentTouch != null
                && UICamera.currentTouch.current == component.gameObject;
        }

        /// <summary>
        /// True while the touch being handled is over this collider's object.
        /// </summary>
        public static bool DidPressStayInsideSelf(this Collider collider)
        {
            return collider != null
                && UICamera.currentTouch != null
                && UICamera.currentTouch.current == collider.gameObject;
        }

        #endregion

        #region Hierarchy and transforms

        /// <summary>
        /// Puts the object and everything under it on the layer.
        /// </summary>
        public static void SetLayerRecursive(this GameObject gameObject, int layer)
        {
            if (gameObject == null)
            {
                return;
            }
            gameObject.layer = layer;
            Transform transform = gameObject.transform;
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetLayerRecursive(layer);
            }
        }

        /// <summary>
        /// Moves the transform under the parent keeping its local position, rotation and scale
        /// (as set on a prefab) rather than its place in the world.
        /// </summary>
        public static void SetParentKeepLocalTransformation(this Transform transform, Transform parent)
        {
            Vector3 localPosition = transform.localPosition;
            Quaternion localRotation = transform.localRotation;
            Vector3 localScale = transform.localScale;

            transform.parent = parent;

            transform.localPosition = localPosition;
            transform.localRotation = localRotation;
            transform.localScale = localScale;
        }

        public static void SetParentKeepLocalTransformation(this GameObject gameObject, Transform parent)
        {
            gameObject.transform.SetParentKeepLocalTransformation(parent);
        }

        public static void SetParentKeepLocalTransformation(this GameObject gameObject, GameObject parent)
        {
            gameObject.transform.SetParentKeepLocalTransformation(parent != null ? parent.transform : null);
        }

        /// <summary>
        /// Resets the local position, rotation and scale (to the parent's origin, unrotated, at
        /// scale 1).
        /// </summary>
        public static void SetIdentityTransformation(this Transform transform)
        {
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;
        }

        /// <summary>
        /// Gives this transform the source's local position, rotation and scale.
        /// </summary>
        public static void CopyLocalTransform(this Transform transform, Transform source)
        {
            transform.localPosition = source.localPosition;
            transform.localRotation = source.localRotation;
            transform.localScale = source.localScale;
        }

        /// <summary>
        /// Sets the world x position, keeping y and z.
        /// </summary>
        public static void SetX(this Transform transform, float x)
        {
            Vector3 position = transform.position;
            position.x = x;
            transform.position = position;
        }

        /// <summary>
        /// Sets the world z position (the depth in front of the camera), keeping x and y.
        /// </summary>
        public static void SetZ(this Transform transform, float z)
        {
            Vector3 position = transform.position;
            position.z = z;
            transform.position = position;
        }

        /// <summary>
        /// Instantiates the prefab as a child of this object, keeping the prefab's local
        /// transform, on this object's layer so the same camera draws it.
        /// </summary>
        public static GameObject InstantiateInView(this GameObject parent, GameObject prefab)
        {
            if (prefab == null)
            {
                return null;
            }
            GameObject instance = Object.Instantiate(prefab) as GameObject;
            instance.SetParentKeepLocalTransformation(parent.transform);
            instance.SetLayerRecursive(parent.layer);
            return instance;
        }

        #endregion

        /// <summary>
        /// Multiply blend: each channel, alpha included, is the product of the two colours'.
        /// </summary>
        public static Color BlendMultiply(this Color color, Color other)
        {
            return new Color(color.r * other.r, color.g * other.g, color.b * other.b, color.a * other.a);
        }
    }
}
