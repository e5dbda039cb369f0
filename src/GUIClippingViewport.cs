/*
 * Clips the rendered children of this object to a rectangle. It swaps their materials for copies
 * that use a clipping shader and feeds those copies the rectangle in world space. Start builds
 * four corner helper transforms, registers event handlers and runs Refresh, which walks the
 * hierarchy through ProcessGameObject and ProcessRenderer, recomputes the rectangle in
 * RefreshValues and pushes it into every live copy in RefreshMaterials. Copies are tracked in
 * _sharedMaterialPairs, keyed by the original shared material and held only by weak reference.
 * Update repeats the value refresh once and pushes values again whenever a new copy has been made.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class GUIClippingViewport : MonoBehaviour
{
	public class EventAddGameObjectToViewport
	{
		public GameObject objToAdd = null;
		public Shader shaderToUse = null;
		
		public EventAddGameObjectToViewport(GameObject obj, Shader shadertoUse = null)
		{
			objToAdd = obj;
			shaderToUse = shadertoUse;
		}
	}
	
	public class ClippingEvents
	{
		public enum EventType
		{
			REFRESH
		}
	}
	
	/// <summary>
	/// Corners in this object's local space, read by RefreshValues to place the helpers. Changes
	/// made at runtime apply only after a REFRESH event or a Refresh call.
	/// </summary>
	public Vector2 localTopLeft;
	public Vector2 localBottomRight;
	public Texture2D maskTexture = null;
	public Shader shader = null;
	public Shader fontShader = null;
	
	/// <summary>
	/// Packed for the shader: x,y are the bottom-left corner in world space, z is the width along
	/// the bottom edge and w is the height along the left edge.
	/// </summary>
	private Vector4 worldSpaceClippingRect;
	/// <summary>
	/// x,y hold the unit direction of the bottom edge and z,w the unit direction of the left edge,
	/// so the rectangle's rotation is passed along.
	/// </summary>
	private Vector4 worldSpaceOrientation;
	
	private Transform topLeft;
	private Transform topRight;
	private Transform bottomLeft;
	private Transform bottomRight;
	
	private Transform helpers;
	
	private bool refreshValuesOnce = true;
	private bool refreshNewPair = true;
	
	private Dictionary<Material, WeakReference> _sharedMaterialPairs = new Dictionary<Material, WeakReference>();
	/// <summary>
	/// Scratch dictionary that RefreshMaterials fills with the still-live entries and then swaps
	/// in, so entries whose copy was garbage collected are dropped.
	/// </summary>
	private Dictionary<Material, WeakReference> _swappedMaterialPairs = new Dictionary<Material, WeakReference>();
	
	
	void Start()
	{
		helpers = new GameObject("helpers").transform;
		topLeft = new GameObject("topLeft").transform;
		topRight = new GameObject("topRight").transform;
		bottomLeft = new GameObject("bottomLeft").transform;
		bottomRight = new GameObject("bottomRight").transform;
		
		helpers.parent = transform;
		helpers.localScale = Vector3.one;
		helpers.localPosition = Vector3.zero;
		
		topLeft.parent = helpers;
		topLeft.localScale = Vector3.one;
		topLeft.localPosition = Vector3.zero;
		
		topRight.parent = helpers;
		topRight.localScale = Vector3.one;
		topRight.localPosition = Vector3.zero;
		
		bottomLeft.parent = helpers;
		bottomLeft.localScale = Vector3.one;
		bottomLeft.localPosition = Vector3.zero;
		
		bottomRight.parent = helpers;
		bottomRight.localScale = Vector3.one;
		bottomRight.localPosition = Vector3.zero;
		
		Singleton.SiEventManager.RegisterEventHandler<EventAddGameObjectToViewport>(OnEventAddGameObjectToViewport);
		Singleton.SiEventManager.RegisterEventHandler<ClippingEvents.EventType>(OnEventRefresh);
		
		Refresh();
	}
	
	void OnDestroy()
	{
		if (Singleton.IsValid)
		{
			Singleton.SiEventManager.UnregisterEventHandler<EventAddGameObjectToViewport>(OnEventAddGameObjectToViewport);
			Singleton.SiEventManager.UnregisterEventHandler<ClippingEvents.EventType>(OnEventRefresh);
		}
	}
	
	private void OnEventRefresh(ClippingEvents.EventType type)
	{
		// REFRESH recomputes and repushes the values but does not rewalk the hierarchy. New
		// renderers need Refresh(go) or the add event.
		RefreshValues();
		RefreshMaterials();
	}
	
	public void Refresh(GameObject go = null)
	{
		RefreshHierarchy(go);
		RefreshValues();
		RefreshMaterials();
	}
	
	private void RefreshHierarchy(GameObject go = null)
	{	
		if (go != null)
			ProcessGameObject(go.transform);
		else
			ProcessGameObject(gameObject.transform);
	}
	
	private void RefreshValues()
	{
		bottomLeft.localPosition = new Vector3(localTopLeft.x, localBottomRight.y, 0.0f);
		bottomRight.localPosition = new Vector3(localBottomRight.x, localBottomRight.y, 0.0f);
		topLeft.localPosition = new Vector3(localTopLeft.x, localTopLeft.y, 0.0f);
		topRight.localPosition = new Vector3(localBottomRight.x, localTopLeft.y, 0.0f);
		
		worldSpaceClippingRect.x = bottomLeft.position.x;
		worldSpaceClippingRect.y = bottomLeft.position.y;
		
		// Worked example: localTopLeft (-1,1) and localBottomRight (1,-1) on an unrotated,
		// unit-scale viewport at the origin give bottom-left (-1,-1), height 2 with direction
		// (0,1), and width 2 with direction (1,0). Only the x and y of the world positions are
		// used.
		Vector2 orientation = topLeft.position - bottomLeft.position;
		worldSpaceClippingRect.w = (topLeft.position - bottomLeft.position).magnitude;
		orientation /= worldSpaceClippingRect.w;
		
		worldSpaceOrientation.z = orientation.x;
		worldSpaceOrientation.w = orientation.y;
		
		orientation = bottomRight.position - bottomLeft.position;
		worldSpaceClippingRect.z = (bottomRight.position - bottomLeft.position).magnitude;
		orientation /= worldSpaceClippingRect.z;
		worldSpaceOrientation.x = orientation.x;
		worldSpaceOrientation.y = orientation.y;
	}
	
	private void RefreshMaterials()
	{	
		foreach(KeyValuePair<Material, WeakReference> pair in _sharedMaterialPairs)
		{
			Material mat = pair.Value.Target as Material;
			if (mat != null)
			{
				mat.SetVector("_maskBounds", worldSpaceClippingRect);
				mat.SetVector("_orientation", worldSpaceOrientation);
				mat.SetTexture("_MaskTex", maskTexture);
				
				_swappedMaterialPairs.Add(pair.Key, pair.Value);
			}
		}
		
		// Swap
		Dictionary<Material, WeakReference> backup = _sharedMaterialPairs;
		_sharedMaterialPairs = _swappedMaterialPairs;
		_swappedMaterialPairs = backup;
		
		_swappedMaterialPairs.Clear();
	}
	
	private void OnEventAddGameObjectToViewport(EventAddGameObjectToViewport evt)
	{
		Transform parent = evt.objToAdd.transform;
		// Walks up from the added object and stops at this transform or at the scene root. Only
		// objects under this viewport are processed.
		for (; parent != null && parent != transform; parent = parent.parent)
		{
		}
		
		if (parent == null || parent != transform)
			return;
		
		ProcessGameObject(evt.objToAdd.transform, evt.shaderToUse);
	}
	
	void Update()
	{
		// Recomputes the corner values once more on the first frame, picking up any transform
		// change made after Start.
		if (refreshValuesOnce)
		{
			refreshValuesOnce = false;
			RefreshValues();
		}
		
		if (refreshNewPair)
		{
			RefreshMaterials();
			refreshNewPair = false;
		}
	}
	
	private void ProcessRenderer(Renderer r, Shader shToUse = null)
	{
		// if this is null then it has been added to scene without Renderer
		if (r == null)
			return;
		
		if (r.sharedMaterial == null)
			return;
		
		// The viewport's shader is the default, the event's shader overrides it, and fontShader
		// overrides both for TextMesh objects when it is set.
		Shader shToSwap = shader;
		if (shToUse != null)
			shToSwap = shToUse;
		
		if (r.gameObject.GetComponent<TextMesh>() != null)
		{
			if (fontShader != null)
				shToSwap = fontShader;
			else
				DebugUtils.Log(r.name + " contains TextMesh but this Viewport " + name + " has not fontShader set");
		}
		
		foreach (KeyValuePair<Material, WeakReference> pair in _sharedMaterialPairs)
		{
			// Returns early when the renderer already shows a tracked copy that uses the chosen
			// shader, which keeps repeated walks from copying a copy.
			if (((Material) pair.Value.Target == r.sharedMaterial && ((Material)pair.Value.Target).shader == shToSwap))
				return;
		}
		
		Material tempMat = null;
		bool tempalreadyAdded = false;
		// An entry whose weak target was collected yields null here. A fresh copy is then made and
		// replaces the dead entry rather than being added again, since Add throws on a duplicate
		// key.
		if (_sharedMaterialPairs.ContainsKey(r.sharedMaterial))
		{
			Material tmp = (Material) _sharedMaterialPairs[r.sharedMaterial].Target;
			tempMat = tmp;
			tempalreadyAdded = true;
		}
		
		if (tempMat == null)
		{
			tempMat = new Material(r.sharedMaterial);
			tempMat.shader = shToSwap;
			tempMat.name = "clipShader_" + r.sharedMaterial.name;
			
			if (!tempalreadyAdded)
				_sharedMaterialPairs.Add(r.sharedMaterial, new WeakReference(tempMat));
			else
				_sharedMaterialPairs[r.sharedMaterial] = new WeakReference(tempMat);
			
			// The new copy has no rectangle yet, so the next Update pushes the values into it.
			refreshNewPair = true;
		}
		
		if (tempMat != r.sharedMaterial)
		{
			r.sharedMaterial = tempMat;
			r.sharedMaterials[0] = tempMat;
		}
	}
	
	private void ProcessGameObject(Transform obj, Shader shaderToUse = null)
	{
		ProcessRenderer(obj.GetComponent<Renderer>(), shaderToUse);
		
		for (int i = 0; i < obj.childCount; ++i)
			ProcessGameObject(obj.GetChild(i), shaderToUse);
	}
}
