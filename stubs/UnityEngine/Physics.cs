// Stands in for the Unity engine's colliders and physics queries: colliders hold their fields;
// nothing collides, so a raycast hits nothing.
namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField]
        bool enabledFlag = true;
        public bool isTrigger;

        public bool enabled
        {
            get { return enabledFlag; }
            set { enabledFlag = value; }
        }

        /// <summary>The world-space box the collider covers.</summary>
        public virtual Bounds bounds
        {
            get { return new Bounds(transform.position, Vector3.zero); }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        public override Bounds bounds
        {
            get { return new Bounds(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale)); }
        }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            return false;
        }
    }

    public struct LayerMask
    {
        static readonly string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

        /// <summary>The layer's number: Unity's built-in layers by name, -1 for any other.</summary>
        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < builtIn.Length; i++)
                if (builtIn[i] == layerName)
                    return i;
            return -1;
        }
    }
}
