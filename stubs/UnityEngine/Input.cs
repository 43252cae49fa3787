// Stands in for the Unity engine's Input: no device, so no touches or keys unless the host sets
// them (EngineHost.Touches, EngineHost.KeysDown for the next frame, EngineHost.Acceleration).
namespace UnityEngine
{
    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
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

        public static Vector3 acceleration
        {
            get { return EngineHost.Acceleration; }
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return EngineHost.KeysDown.Contains(key);
        }
    }
}
