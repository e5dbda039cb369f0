// Stand-in for the Unity engine's Camera, so the game's code runs here.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps its settings and computes the projections between screen, viewport and world from its transform,
    /// orthographicSize (or fieldOfView), aspect and the pixel size of the screen or its target texture.
    /// Render clears the target texture to the background colour, as drawing an empty view does.
    /// </summary>
    public class Camera : Behaviour
    {
        private bool _orthographic;
        private float _orthographicSize = 5f;
        private float _fieldOfView = 60f;
        private float _nearClipPlane = 0.3f;
        private float _farClipPlane = 1000f;
        private float _depth;
        private int _cullingMask = -1;
        private Rect _rect = new Rect(0f, 0f, 1f, 1f);
        private float _aspect;
        private bool _aspectSet;
        private Color _backgroundColor = new Color(0.192156866f, 0.3019608f, 0.4745098f, 0f);
        private CameraClearFlags _clearFlags = CameraClearFlags.Skybox;
        private RenderTexture _targetTexture;

        public static Camera main
        {
            get
            {
                foreach (Camera camera in Object.FindObjectsOfType<Camera>())
                {
                    if (camera.enabled && camera.CompareTag("MainCamera"))
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        public static Camera current { get; internal set; }

        /// <summary>The enabled cameras of active objects, lowest depth first.</summary>
        public static Camera[] allCameras
        {
            get
            {
                List<Camera> cameras = new List<Camera>();
                foreach (Camera camera in Object.FindObjectsOfType<Camera>())
                {
                    if (camera.enabled)
                    {
                        cameras.Add(camera);
                    }
                }
                cameras.Sort((a, b) => a._depth.CompareTo(b._depth));
                return cameras.ToArray();
            }
        }

        public bool orthographic { get { return _orthographic; } set { _orthographic = value; } }
        public float orthographicSize { get { return _orthographicSize; } set { _orthographicSize = value; } }
        public float fieldOfView { get { return _fieldOfView; } set { _fieldOfView = value; } }
        public float nearClipPlane { get { return _nearClipPlane; } set { _nearClipPlane = value; } }
        public float farClipPlane { get { return _farClipPlane; } set { _farClipPlane = value; } }
        public float depth { get { return _depth; } set { _depth = value; } }
        public int cullingMask { get { return _cullingMask; } set { _cullingMask = value; } }
        public Color backgroundColor { get { return _backgroundColor; } set { _backgroundColor = value; } }
        public CameraClearFlags clearFlags { get { return _clearFlags; } set { _clearFlags = value; } }
        public RenderTexture targetTexture { get { return _targetTexture; } set { _targetTexture = value; } }

        /// <summary>Width over height of the view; follows the pixel size until set.</summary>
        public float aspect
        {
            get
            {
                if (_aspectSet)
                {
                    return _aspect;
                }
                return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;
            }
            set
            {
                _aspect = value;
                _aspectSet = true;
            }
        }

        public void ResetAspect()
        {
            _aspectSet = false;
        }

        /// <summary>The part of the screen drawn to, from 0 to 1.</summary>
        public Rect rect { get { return _rect; } set { _rect = value; } }

        public Rect pixelRect
        {
            get
            {
                float w = TargetWidth;
                float h = TargetHeight;
                return new Rect(_rect.x * w, _rect.y * h, _rect.width * w, _rect.height * h);
            }
            set
            {
                float w = TargetWidth;
                float h = TargetHeight;
                _rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
            }
        }

        public int pixelWidth { get { return (int)Math.Round(pixelRect.width); } }
        public int pixelHeight { get { return (int)Math.Round(pixelRect.height); } }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        /// <summary>The world point at the viewport point, z being the distance in front of the camera.</summary>
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfHeight;
            float halfWidth;
            if (_orthographic)
            {
                halfHeight = _orthographicSize;
                halfWidth = _orthographicSize * aspect;
            }
            else
            {
                halfHeight = (float)Math.Tan(_fieldOfView * 0.5f * Mathf.Deg2Rad) * position.z;
                halfWidth = halfHeight * aspect;
            }
            Vector3 local = new Vector3((position.x * 2f - 1f) * halfWidth, (position.y * 2f - 1f) * halfHeight, position.z);
            Transform t = transform;
            return t.position + t.rotation * local;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 local = Quaternion.Inverse(t.rotation) * (position - t.position);
            float halfHeight;
            float halfWidth;
            if (_orthographic)
            {
                halfHeight = _orthographicSize;
                halfWidth = _orthographicSize * aspect;
            }
            else
            {
                halfHeight = (float)Math.Tan(_fieldOfView * 0.5f * Mathf.Deg2Rad) * local.z;
                halfWidth = halfHeight * aspect;
            }
            return new Vector3(local.x / halfWidth * 0.5f + 0.5f, local.y / halfHeight * 0.5f + 0.5f, local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }

        /// <summary>Copies the other camera's settings, its place and its layer.</summary>
        public void CopyFrom(Camera other)
        {
            if (other == null)
            {
                throw new NullReferenceException("Camera.CopyFrom: the other camera is null");
            }
            _orthographic = other._orthographic;
            _orthographicSize = other._orthographicSize;
            _fieldOfView = other._fieldOfView;
            _nearClipPlane = other._nearClipPlane;
            _farClipPlane = other._farClipPlane;
            _depth = other._depth;
            _cullingMask = other._cullingMask;
            _rect = other._rect;
            _aspect = other._aspect;
            _aspectSet = other._aspectSet;
            _backgroundColor = other._backgroundColor;
            _clearFlags = other._clearFlags;
            _targetTexture = other._targetTexture;
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
            gameObject.layer = other.gameObject.layer;
        }

        /// <summary>Draws the view into the target texture: nothing is drawn here but the clear to the background colour.</summary>
        public void Render()
        {
            Camera previous = current;
            current = this;
            // A Skybox clear is filled with the plain background colour here, while Unity draws
            // the skybox material when one is set.
            if (_targetTexture != null && (_clearFlags == CameraClearFlags.SolidColor || _clearFlags == CameraClearFlags.Skybox))
            {
                Color[] pixels = _targetTexture.m_Pixels;
                for (int i = 0; i < pixels.Length; i++)
                {
                    pixels[i] = _backgroundColor;
                }
            }
            current = previous;
        }

        /// <summary>Whether world bounds fall inside this camera's view box (orthographic) or in front of it within the view (perspective).</summary>
        internal bool Sees(Bounds bounds)
        {
            if (!enabled || gameObject == null || !gameObject.activeInHierarchy)
            {
                return false;
            }
            Vector3 min = bounds.min;
            Vector3 max = bounds.max;
            float minX = float.MaxValue, minY = float.MaxValue, minZ = float.MaxValue;
            float maxX = float.MinValue, maxY = float.MinValue, maxZ = float.MinValue;
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z);
                Vector3 v = WorldToViewportPoint(corner);
                if (!_orthographic && v.z <= 0f)
                {
                    continue;
                }
                minX = Math.Min(minX, v.x);
                minY = Math.Min(minY, v.y);
                minZ = Math.Min(minZ, v.z);
                maxX = Math.Max(maxX, v.x);
                maxY = Math.Max(maxY, v.y);
                maxZ = Math.Max(maxZ, v.z);
            }
            return maxX >= 0f && minX <= 1f && maxY >= 0f && minY <= 1f && maxZ >= _nearClipPlane && minZ <= _farClipPlane;
        }

        private float TargetWidth { get { return _targetTexture != null ? _targetTexture.width : Screen.width; } }
        private float TargetHeight { get { return _targetTexture != null ? _targetTexture.height : Screen.height; } }
    }
}
