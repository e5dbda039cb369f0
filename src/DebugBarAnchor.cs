/*
 * Pins this object to a point on the screen of the camera that renders its layer, falling back to
 * Camera.main. SetPosition chooses a pixel point in the camera's pixel rect from the anchor plus a
 * fractional offset, then converts it to world space while keeping the current depth. Positioning
 * runs on Awake, on Start, when a level phase ends, and in the next Update after
 * forcePositionUpdate is set. The script runs in edit mode, but it subscribes to scene events only
 * while playing.
 */
using UnityEngine;
using static Usefull;

[ExecuteInEditMode]
public class DebugBarAnchor : MonoBehaviour
{
    public Anchor anchor= Anchor.Center;
    public Vector2 offset= Vector2.zero;
    public bool resetZ;
	public bool forcePositionUpdate;

    private Camera _camera = null;
	
    void Awake()
    {
        UpdatePosition();
    }

    //------------------------------------------------------------------------
    void Start()
    {
        DontDestroyOnLoad(gameObject);

        if (Application.isPlaying) {
            Singleton.ScenesManager.OnLevelStaticManagers += OnLevelStaticManagers;
        }
		
        UpdatePosition();
        // Forces one more repositioning in the first Update, which runs after every Start of that
        // frame.
        forcePositionUpdate = true;
    }

    //------------------------------------------------------------------------
    void OnDestroy()
    {
        // Unsubscribes only if the singleton is still valid. In edit mode nothing was subscribed.
        if (Singleton.IsValid) {
            Singleton.ScenesManager.OnLevelStaticManagers -= OnLevelStaticManagers;
        }
    }

    //------------------------------------------------------------------------
    void OnLevelStaticManagers(ScenesManager.ESceneType sceneType, ScenesManager.LevelStatePhase phase)
    {
        // Only the END phase triggers a reposition; other phases are ignored.
        if (phase == ScenesManager.LevelStatePhase.END)
        {
            UpdatePosition();
        }
    }

    //------------------------------------------------------------------------
    void Update()
    {
		if (forcePositionUpdate) {
            UpdatePosition();
			forcePositionUpdate = false;
		}
    }
	
	public void UpdatePosition()
	{
		FindCameraForMyLayer();
		SetPosition();
    }
	
	private void FindCameraForMyLayer()
	{
		_camera = Usefull.LayerUtils.GetLayerCamera(Usefull.LayerUtils.LayerIndexToMask(gameObject.layer));
		if (_camera == null)
		{
			// we are not using layers, use the main camera
			_camera = Camera.main;
		}
	}
	
	private void SetPosition()
	{
		if (_camera == null)
		{
			return;
		}
		
		Rect r= _camera.pixelRect;
		// The rect centre, which is also the result for Anchor.Center, since that case skips the
		// block below.
		float refX= (r.xMin + r.xMax) * 0.5f;
		float refY= (r.yMin + r.yMax) * 0.5f;
		
		Vector3 v= new Vector3(refX, refY, 0.0f);
		
		// Find out horizontal position
		if (anchor != Anchor.Center)
		{
			if (anchor == Anchor.Right || 
				anchor == Anchor.TopRight ||
				anchor == Anchor.BottomRight)
			{
				// Right-side anchors use the right edge of the rect.
				v.x= r.xMax;
			}
			else if (anchor == Anchor.Top || 
					 anchor == Anchor.Center ||
					 anchor == Anchor.Bottom)
			{
				v.x= refX;
			}
			else
			{
				v.x= r.xMin;
			}
		
			// Find out vertical position
			if (anchor == Anchor.Top || 
				anchor == Anchor.TopRight ||
				anchor == Anchor.TopLeft)
			{
				// Top anchors use the upper edge; in screen space y grows upward.
				v.y= r.yMax;
			}
			else if (anchor == Anchor.Left || 
					 anchor == Anchor.Center ||
					 anchor == Anchor.Right)
			{
				v.y= refY;
			}
			else
			{
				v.y= r.yMin;
			}
		}
		
		// Apply offset
		float w= r.width;
		float h= r.height;
		// The offset is a fraction of the rect size. For example, with a 1920x1080 rect, TopRight
		// and offset (-0.1, -0.05), the point (1920, 1080) moves to (1728, 1026).
		v.x+= offset.x * w;
		v.y+= offset.y * h;
		
		// If we're under an orthographic camera, round the position
		if (_camera.orthographic)
		{
			// Snaps to whole pixels under an orthographic camera.
			v.x= Mathf.RoundToInt(v.x);
			v.y= Mathf.RoundToInt(v.y);
		}

        v = _camera.ScreenToWorldPoint(v);
		// Keeps the object's existing depth instead of the depth produced by the conversion.
		v.z = transform.position.z;

        // Writes the position only when it changed, which avoids needless transform updates every
        // call.
        if (transform.position != v)
            Usefull.SetWorldPosition(transform, v);

        // Runs after the world position is set, so local z ends up 0 whatever depth was kept
        // above.
        if (resetZ)
		{
			Vector3 p= transform.localPosition;
			p.z= 0.0f;
			Usefull.SetLocalPosition(transform, p);
		}
	}
	
	//------------------------------------------------------------------------	
	public enum Anchor
	{
		/// <summary>
		/// BottomLeft is 0, and the rest count up in the listed order, so any stored or serialized
		/// values depend on this order.
		/// </summary>
		BottomLeft= 0,
		Left,
		TopLeft,
		Top,
		TopRight,
		Right,
		BottomRight,
		Bottom,
		Center
	}
}
