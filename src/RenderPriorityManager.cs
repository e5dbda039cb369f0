/*
 * Assigns each render layer a contiguous range of integer priority values, checks objects for
 * transform states that would upset depth ordering, and clears its per-level state when a level
 * ends. The constructor walks the static layers array once and caches each layer's absolute start
 * and end, so every Layer method that uses absolute values depends on this manager having been
 * constructed. Layer subclasses differ only in how an offset inside their range is picked or
 * turned into an absolute value. Components are grouped by layer in componentRenderPriorityList,
 * which LayerManaged reads to find free space.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class RenderPriorityManager : BaseSingletonObject
{
	/// <summary>
	/// Maps a GameObject's hash code to the z value it was last given (boxed float), so a later
	/// call can tell if something else moved it.
	/// </summary>
	public Hashtable troubleChecker;
	/// <summary>
	/// Holds every warning text already logged; texts include the object name, so each warning is
	/// logged once per name until the level ends.
	/// </summary>
	public HashSet<string> troubleMessageChecker;
	public const float checkTreshold = 0.001f;
	
	public const float layersCapacity = 200000.0f;
	public const float cameraGlobalNear = 0.101f;
	public const float cameraGlobalFar = 0.299f;
	public const float divider = 1.01010106e+06f;
	public const float minOffset = 9.9e-07f;
	
	/// <summary>
	/// Components grouped by layer; emptied at the end of each level.
	/// </summary>
	public Dictionary< Layer.LayerID, List< ComponentRenderPriority > > componentRenderPriorityList;
	
	public RenderPriorityManager() : base()
	{
		componentRenderPriorityList = new Dictionary< Layer.LayerID, List< ComponentRenderPriority > >();
		troubleChecker = new Hashtable();
		troubleMessageChecker = new HashSet<string>();
		
		// Ranges follow array order, not enum order: Backmost gets 0..0, ParallaxSkybox 1..1,
		// ParallaxBack 2..31, ParallaxGround 32..32, DecorCubes 33..132, and so on.
		int start = 0;
		for (int i = 0; i < layers.Length; i++)
		{
			layers[i].layerDefinition.cachedStart = start;
			start = layers[i].layerDefinition.capacity + start;
			layers[i].layerDefinition.cachedEnd = start - 1;
		}
	}
	
	/// <summary>
	/// Returns true only if this call logged a new warning; whatever happens, newZValue is stored
	/// as the z expected on the next call for this object.
	/// </summary>
	public bool CheckForTroubles(GameObject gameObject, Vector3 pos, float newZValue)
	{
		bool resettedFlag = false;
		string message;
		
		// True when z-scale lies outside the open interval (1 - Epsilon, 1 + Epsilon).
		if ((gameObject.transform.localScale.z < 1.0f + Mathf.Epsilon && gameObject.transform.localScale.z > 1.0f - Mathf.Epsilon) == false)
		{
			message = "GameObject " + gameObject.name + " has Z-scale different than 1.0 which is bad for your health. Warning, only first occurrence is logged.";
			
			if (troubleMessageChecker.Contains(message) == false)
			{
				DebugUtils.LogWarning(message + " SCALE=" + gameObject.transform.localScale);
				troubleMessageChecker.Add(message);
				resettedFlag = true;
			}
		}
		
		// Euler angles are read as Unity reports them and compared against checkTreshold in
		// absolute value.
		if (Mathf.Abs(gameObject.transform.rotation.eulerAngles.x) > checkTreshold || Mathf.Abs(gameObject.transform.rotation.eulerAngles.y) > checkTreshold)
		{
			message = "GameObject " + gameObject.name + " has X or Y rotation different than 0.0 which is can cause nausea. Warning, only first occurrence is logged.";
			
			if (troubleMessageChecker.Contains(message) == false)
			{
				DebugUtils.LogWarning(message + " ROTATION=" + gameObject.transform.rotation.eulerAngles);
				troubleMessageChecker.Add(message);
				resettedFlag = true;
			}
		}
		
		if (troubleChecker.ContainsKey(gameObject.GetHashCode()) == true)
		{
			// A difference counts only above a tenth of minOffset, so tiny float drift from
			// earlier writes is not reported.
			if ((float)troubleChecker[gameObject.GetHashCode()] != pos.z && Mathf.Abs(pos.z - (float)troubleChecker[gameObject.GetHashCode()]) > RenderPriorityManager.minOffset * 0.1f)
			{
				message = "GameObject " + gameObject.name + " changed z value by itself. How filthy! Warning, only first ocurrence is logged.";
				
				if (troubleMessageChecker.Contains(message) == false)
				{
					DebugUtils.LogWarning(message + " EXPECTEDVALUE=" + (float)troubleChecker[gameObject.GetHashCode()] + " CURRENTVALUE=" + pos.z);
					troubleMessageChecker.Add(message);
					resettedFlag = true;
				}
			}
			// Updated after the comparison so the check above uses the previous expected value.
			troubleChecker[gameObject.GetHashCode()] = newZValue;
		}
		else
		{
			troubleChecker.Add(gameObject.GetHashCode(), newZValue);
		}
		return resettedFlag;
	}
	
	/// <summary>
	/// On level end both caches are cleared, so warnings can log again and stale hash-code keys
	/// from destroyed objects are dropped.
	/// </summary>
	private void OnLevelStaticManagersDebug(ScenesManager.ESceneType sceneType, ScenesManager.LevelStatePhase phase)
	{
		if (phase == ScenesManager.LevelStatePhase.END)
		{
			troubleMessageChecker.Clear();
			troubleChecker.Clear();
		}
	}
	
	~RenderPriorityManager()
	{
		componentRenderPriorityList = null;
		troubleChecker = null;
		troubleMessageChecker = null;
	}
	
	protected override void InitInternal()
	{
		base.InitInternal();
		// Both handlers subscribe to the same event; DeinitInternal removes them in the same
		// pairs.
		Singleton.ScenesManager.OnLevelStaticManagers += OnLevelStaticManagers;
		Singleton.ScenesManager.OnLevelStaticManagers += OnLevelStaticManagersDebug;
	}
	
	protected override void DeinitInternal()
	{
		// The event source is only touched while the singleton is still valid.
		if (Singleton.IsValid == true)
		{
			Singleton.ScenesManager.OnLevelStaticManagers -= OnLevelStaticManagers;
			Singleton.ScenesManager.OnLevelStaticManagers -= OnLevelStaticManagersDebug;
		}
		base.DeinitInternal();
	}
	
	private void OnLevelStaticManagers(ScenesManager.ESceneType sceneType, ScenesManager.LevelStatePhase phase)
	{
		switch (phase)
		{
		case ScenesManager.LevelStatePhase.END:
			componentRenderPriorityList.Clear();
			break;
		}
	}



	/// <summary>
	/// layerDefinition.cachedStart and cachedEnd stay -1 until the manager's constructor fills
	/// them.
	/// </summary>
	public abstract class Layer
	{
		public enum LayerID
		{
			None,

			Backmost,
			ParallaxSkybox,
			ParallaxBack,
			ParallaxGround,
			ParallaxFront,
			TiledTerrain,
			ItemBack,
			ItemMiddle,
			ItemForemost,
			WorldBorder,
			FX,
			GUI, // not a child of LayerManaged because I need the layer to be something :)
			Foremost,
			TutorialItem,
			TutorialItemArrows,
			Debug,
			TutorialScreenArrows,
			ReallyForemost,

			Character,
			MovingSaw,
			Bullets,
			BoosterFront,
			DecorCubes,
			CollectedForemost,
		}

		public struct LayerDefinition
		{
			public LayerID layerID;
			public int capacity;
			public int cachedStart;
			public int cachedEnd;
		}

		public LayerDefinition layerDefinition;

		protected Layer(LayerID layerID, int capacity)
		{
			layerDefinition.layerID = layerID;
			layerDefinition.capacity = capacity;
			layerDefinition.cachedStart = -1;
			layerDefinition.cachedEnd = -1;
		}

		/// <summary>
		/// Linear search of the layers array; returns null for IDs with no entry, such as None.
		/// </summary>
		public static Layer GetLayer(LayerID layerID)
		{
			foreach (Layer item in layers)
			{
				if (item.layerDefinition.layerID == layerID)
				{
					return item;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Example: DecorCubes starts at 33, so a component at offset 5 gets 38.
		/// </summary>
		public virtual int GetAbsoluteOffsetValue(ComponentRenderPriority crp)
		{
			return layerDefinition.cachedStart + crp.CurrentOffset;
		}
		
		/// <summary>
		/// int.MinValue lies below every cached start, which is 0 or more, so it never falls inside
		/// a layer's range.
		/// </summary>
		public static int GetImpossibleOffsetValue()
		{
			return int.MinValue;
		}
		
		public virtual int AssignOffset(RenderPriorityData renderPriorityData)
		{
			return renderPriorityData.Offset;
		}
		
		/// <summary>
		/// Checks a layer-relative offset: valid is 0 up to capacity - 1.
		/// </summary>
		public virtual bool CheckOffset(int offset)
		{
			if (offset >= 0 && offset < layerDefinition.capacity)
			{
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Checks an absolute value against the cached range, both ends inclusive.
		/// </summary>
		public virtual bool CheckAbsoluteOffset(int priorityValue)
		{
			if (priorityValue >= layerDefinition.cachedStart && priorityValue <= layerDefinition.cachedEnd)
			{
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Example with capacity 100: -3 becomes 0, 150 becomes 99, 42 stays 42.
		/// </summary>
		public virtual int ClampOffset(int offset)
		{
			if (offset < 0)
			{
				return 0;
			}
			if (offset >= layerDefinition.capacity)
			{
				return layerDefinition.capacity - 1;
			}
			return offset;
		}

		/// <summary>
		/// Returns null when no component has been listed for this layer yet.
		/// </summary>
		protected List<ComponentRenderPriority> GetComponentRenderPrioritiesFromThisLayer()
		{
			Dictionary<LayerID, List<ComponentRenderPriority>> inRenderPriorityManager = Singleton.RenderPriorityManager.componentRenderPriorityList;
			List<ComponentRenderPriority> value;
			if (inRenderPriorityManager.TryGetValue(layerDefinition.layerID, out value))
			{
				return value;
			}
			return null;
		}
	}
	
	public class LayerManaged : Layer
	{
		public LayerManaged(LayerID layerID, int capacity) : base(layerID, capacity)
		{
			
		}
		
		/// <summary>
		/// Places the new component right after the furthest one already in the layer; the result
		/// is not clamped to capacity.
		/// </summary>
		public override int AssignOffset(RenderPriorityData renderPriorityData)
		{
			List<ComponentRenderPriority> componentRenderPriorityList = GetComponentRenderPrioritiesFromThisLayer();
			if (componentRenderPriorityList == null)
			{
				return 0;
			}
			
			// Example: components at offset 0 width 2 and offset 5 width 3 end at 2 and 8, so 8 is
			// returned; with no list the result is 0.
			int highestOffset = 0;
			for (int i = 0; i < componentRenderPriorityList.Count; i++)
			{
				if (componentRenderPriorityList[i].CurrentOffset + componentRenderPriorityList[i].CurrentWidth > highestOffset)
				{
					highestOffset = componentRenderPriorityList[i].CurrentOffset + componentRenderPriorityList[i].CurrentWidth;
				}
			}
			
			return highestOffset;
		}
	}
	
	/// <summary>
	/// Keeps the base AssignOffset, so the offset given in RenderPriorityData is used as is.
	/// </summary>
	public class LayerUnmanaged : Layer
	{
		public LayerUnmanaged(LayerID layerID, int capacity) : base(layerID, capacity)
		{
			
		}
	}
	
	/// <summary>
	/// Every component here resolves to the same absolute value whatever its offset or the layer
	/// capacity.
	/// </summary>
	public class LayerSingleValue : Layer
	{
		public LayerSingleValue(LayerID layerID, int capacity) : base(layerID, capacity)
		{
			
		}
		
		public override int GetAbsoluteOffsetValue(ComponentRenderPriority crp)
		{
			return layerDefinition.cachedStart;
		}
	}
	
	/// <summary>
	/// Stores information about the layer.
	/// </summary>
	public struct RenderPriorityData
	{
		private Layer.LayerID layerID;
		/// <summary>
		/// Gets or sets the layer identifier.
		/// </summary>
		/// <value>The layer identifier.</value>
		public Layer.LayerID LayerID
		{
			get { return layerID; }
			// Clamping happens only here, so an Offset set before LayerID is pulled into range,
			// while one set afterwards is kept unchecked.
			set
			{
				layerID = value; 
				Layer layer = Layer.GetLayer(layerID);
				if (layer != null)
				{
					offset = layer.ClampOffset(offset);
				}
				else
				{
					// An ID with no layer entry resets the offset to 0.
					offset = 0;
				}
			}
		}
		
		private int offset;
		/// <summary>
		/// Gets or sets the offset.
		/// </summary>
		/// <value>The offset.</value>
		public int Offset
		{
			get { return offset; }
			set { offset = value; }
		}

		private int width;
		/// <summary>
		/// Gets or sets the width.
		/// </summary>
		/// <value>The width.</value>
		public int Width
		{
			get { return width; }
			set { width = value; }
		}
	}

	/// <summary>
	/// Order here fixes each layer's absolute range: earlier entries get lower values, and changing
	/// order or capacity shifts every later range.
	/// </summary>
	public static Layer[] layers =
	{
		new LayerSingleValue(		Layer.LayerID.Backmost,				1),

		new LayerSingleValue(		Layer.LayerID.ParallaxSkybox,		1),
		new LayerUnmanaged(			Layer.LayerID.ParallaxBack,			30),
		new LayerSingleValue(		Layer.LayerID.ParallaxGround,		1),
		new LayerManaged(			Layer.LayerID.DecorCubes,			100),
		new LayerUnmanaged(			Layer.LayerID.TiledTerrain,			15),

		new LayerManaged(			Layer.LayerID.ItemBack,				1000),

		new LayerUnmanaged(			Layer.LayerID.MovingSaw,			3),

		new LayerManaged(			Layer.LayerID.ItemMiddle,			5000),

		new LayerSingleValue(		Layer.LayerID.Character,			100),

		new LayerUnmanaged(			Layer.LayerID.Bullets,				5),
		new LayerUnmanaged(			Layer.LayerID.BoosterFront,			10),
		new LayerManaged(			Layer.LayerID.ItemForemost,			5000),
		new LayerUnmanaged(			Layer.LayerID.CollectedForemost,	100),
		
		new LayerUnmanaged(			Layer.LayerID.ParallaxFront,		5),
		new LayerSingleValue(		Layer.LayerID.WorldBorder,			1),

		new LayerManaged(			Layer.LayerID.FX,					500),

		new LayerManaged(			Layer.LayerID.TutorialItem,			200),
		new LayerManaged(			Layer.LayerID.TutorialItemArrows,	200),

		new LayerSingleValue(		Layer.LayerID.GUI,					3000),

		new LayerManaged(			Layer.LayerID.TutorialScreenArrows,	200),

		new LayerManaged(			Layer.LayerID.Debug,				200),
		new LayerSingleValue(		Layer.LayerID.Foremost,				1),
		new LayerSingleValue(		Layer.LayerID.ReallyForemost,		1)
	};
}
