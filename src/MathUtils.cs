using UnityEngine;

/// <summary>
/// Small maths helpers: camera space conversion, easing curves of a 0..1 progress, and random
/// ranges.
/// </summary>
public static class MathUtils
{
    public static class CameraUtils
    {
        /// <summary>
        /// Where a point seen by the game camera lies in the GUI camera's world, so a GUI element
        /// put there sits over it on screen. The z of the point is kept.
        /// </summary>
        public static Vector3 WorldPositionToGuiScreenPosition(Vector3 worldPosition)
        {
            Camera gameCamera = Singleton.CameraManager.GameCamera.GetComponent<Camera>();
            Camera guiCamera = Singleton.CameraManager.GUICamera.GetComponent<Camera>();

            Vector3 screenPosition = gameCamera.WorldToScreenPoint(worldPosition);
            Vector3 guiPosition = guiCamera.ScreenToWorldPoint(screenPosition);
            return new Vector3(guiPosition.x, guiPosition.y, worldPosition.z);
        }
    }

    /// <summary>
    /// Easing of a progress t in 0..1 (clamped); each gives 0 at 0 and 1 at 1.
    /// </summary>
    public static class Progress
    {
        public static float Linear(float t)
        {
            return Mathf.Clamp01(t);
        }

        /// <summary>
        /// Starts slow and speeds up.
        /// </summary>
        public static float Accelerated(float t)
        {
            t = Mathf.Clamp01(t);
            return t * t;
        }

        /// <summary>
        /// Starts fast and slows down.
        /// </summary>
        public static float Slowdown(float t)
        {
            t = Mathf.Clamp01(t);
            return 1.0f - (1.0f - t) * (1.0f - t);
        }

        /// <summary>
        /// Speeds up in the first half and slows down in the second.
        /// </summary>
        public static float AcceleratedSlowdown(float t)
        {
            t = Mathf.Clamp01(t);
            return t * t * (3.0f - 2.0f * t);
        }
    }

    /// <summary>
    /// Ranges as the engine's Random gives them: min and max included for floats, max excluded
    /// for ints.
    /// </summary>
    public static class Random
    {
        public static float Range(float min, float max)
        {
            return UnityEngine.Random.Range(min, max);
        }

        public static int Range(int min, int max)
        {
            return UnityEngine.Random.Range(min, max);
        }
    }
}
