// Stands in for the Unity engine's Transform: the parent/child tree of GameObjects and their local
// and world position, rotation and scale (vector math only, nothing is drawn).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;

        /// <summary>
        /// These are public fields in this stub, not properties as in Unity. Because Transform is
        /// not an engine base class, Serialization.Fields picks them up, so Instantiate copies them
        /// along with the other kept fields.
        /// </summary>
        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        internal Transform()
        {
        }

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentTransform))
                return;
            for (Transform t = p; !ReferenceEquals(t, null); t = t.parentTransform)
                if (ReferenceEquals(t, this))
                    return;
            GameObject go = gameObject;
            bool wasLive = go.IsLive;
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            Vector3 worldScale = lossyScale;
            if (!ReferenceEquals(parentTransform, null))
                Refs.Remove(parentTransform.children, this);
            parentTransform = p;
            if (!ReferenceEquals(p, null))
            {
                p.children.Add(this);
                if (p.gameObject.inScene && !go.inScene)
                    Engine.EnterScene(go);
            }
            if (worldPositionStays)
            {
                position = worldPos;
                rotation = worldRot;
                Vector3 ps = ReferenceEquals(p, null) ? Vector3.one : p.lossyScale;
                localScale = new Vector3(Div(worldScale.x, ps.x), Div(worldScale.y, ps.y), Div(worldScale.z, ps.z));
            }
            bool live = go.IsLive;
            if (!wasLive && live)
                Engine.Activate(go);
            else if (wasLive && !live)
                Engine.Deactivate(go);
        }

        static float Div(float a, float b)
        {
            return b == 0f ? a : a / b;
        }

        internal Transform root
        {
            get
            {
                Transform t = this;
                while (!ReferenceEquals(t.parentTransform, null))
                    t = t.parentTransform;
                return t;
            }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        /// <summary>A child by name, or a path "a/b" of names down the tree.</summary>
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0)
                    continue;
                Transform next = null;
                foreach (Transform c in t.children)
                {
                    if (c.name == part)
                    {
                        next = c;
                        break;
                    }
                }
                if (ReferenceEquals(next, null))
                    return null;
                t = next;
            }
            return t;
        }

        public Transform FindChild(string n)
        {
            return Find(n);
        }

        /// <summary>
        /// A root transform always gives 0 in this stub, while Unity gives its index among the
        /// scene's root objects.
        /// </summary>
        public int GetSiblingIndex()
        {
            return ReferenceEquals(parentTransform, null) ? 0 : Refs.IndexOf(parentTransform.children, this);
        }

        void SetSiblingIndex(int index)
        {
            if (ReferenceEquals(parentTransform, null))
                return;
            List<Transform> list = parentTransform.children;
            Refs.Remove(list, this);
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        }

        /// <summary>
        /// On a root transform this does nothing in this stub, while Unity moves the object to the
        /// end of the scene's roots.
        /// </summary>
        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        /// <summary>
        /// This iterates over a snapshot of the children, so reparenting or removing children
        /// inside the loop skips none. Unity's enumerator reads the children by index as it goes,
        /// so such changes shift the rest.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return children.ToArray().GetEnumerator();
        }

        public Vector3 position
        {
            get { return ReferenceEquals(parentTransform, null) ? localPosition : parentTransform.TransformPoint(localPosition); }
            set { localPosition = ReferenceEquals(parentTransform, null) ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return ReferenceEquals(parentTransform, null) ? localRotation : parentTransform.rotation * localRotation; }
            set { localRotation = ReferenceEquals(parentTransform, null) ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 lossyScale
        {
            // This multiplies scales component-wise and ignores parent rotation. Unity derives
            // lossyScale from the world matrix, so results differ under rotated parents with
            // non-uniform scale.
            get { return ReferenceEquals(parentTransform, null) ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale); }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 localEulerAngles
        {
            get { return localRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
        }

        /// <summary>Maps world points into this transform's local space (as InverseTransformPoint).</summary>
        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.Scale(new Vector3(Div(1f, localScale.x), Div(1f, localScale.y), Div(1f, localScale.z)))
                    * Matrix4x4.Rotate(Quaternion.Inverse(localRotation)) * Matrix4x4.Translate(-localPosition);
                return ReferenceEquals(parentTransform, null) ? local : local * parentTransform.worldToLocalMatrix;
            }
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 inParent = localPosition + localRotation * Vector3.Scale(localScale, p);
            return ReferenceEquals(parentTransform, null) ? inParent : parentTransform.TransformPoint(inParent);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (!ReferenceEquals(parentTransform, null))
                p = parentTransform.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(localRotation) * (p - localPosition);
            return new Vector3(Div(v.x, localScale.x), Div(v.y, localScale.y), Div(v.z, localScale.z));
        }

    }
}
