// Stands in for the Unity engine's Input: no device, so no touches, keys or mouse unless the host
// sets them (EngineHost.Touches, EngineHost.KeysDown for the next frame, EngineHost.Acceleration).
namespace UnityEngine
{
    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
    }

    public static class Input
    {
        public static int touchCount
        {
            get { return EngineHost.Touches.Count; }
        }

        public static Touch[] touches
        {
            get { return EngineHost.Touches.ToArray(); }
        }

        public static Touch GetTouch(int index)
        {
            return EngineHost.Touches[index];
        }

        public static Vector3 acceleration
        {
            get { return EngineHost.Acceleration; }
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return EngineHost.KeysDown.Contains(key);
        }

        public static bool GetKey(KeyCode key)
        {
            return EngineHost.KeysDown.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return false;
        }

        public static Vector3 mousePosition
        {
            get { return Vector3.zero; }
        }

        public static bool GetMouseButton(int button)
        {
            return false;
        }

        public static bool GetMouseButtonDown(int button)
        {
            return false;
        }

        public static bool GetMouseButtonUp(int button)
        {
            return false;
        }
    }
}
