/*
 * Shows a pulsing range circle around a shooting room while that room is selected. Initialize
 * reads the effect range from balancing data and sizes the circle. Start subscribes
 * RoomSelectHandler to castle room events; it shows the circle when this room is selected and
 * hides it when another room is selected or on deselection.
 */
using UnityEngine;

public class BaseShootingRoomEdit : BaseRoomEdit
{
	public GameObject RangeCirclePrefab;

	public Color RangeCircleColor;

	/// <summary>
	/// Converts range to sprite dimensions; for example, a range of 1.5 gives a 300 × 300 circle.
	/// </summary>
	private static int RANGE_SCALE_MULTIPLER = 200;

	private GameObject Circle;

	/// <summary>
	/// Read again on every Initialize from the current level's effectRange, so the circle is
	/// resized after a level change.
	/// </summary>
	private float _fRange;

	public override void Start()
	{
		base.Start();
		Singleton.CastleManager.OnCastleRoomEvent += RoomSelectHandler;
	}

	protected override void OnDestroy()
	{
		if (Singleton.IsValid)
		{
			Singleton.CastleManager.OnCastleRoomEvent -= RoomSelectHandler;
		}
		base.OnDestroy();
	}

	public override void Initialize(string name, string balconomyId, DataManager.CastleDataManager.CastleData.RoomType roomType, int roomLevel, bool isUnderConstruction)
	{
		base.Initialize(name, balconomyId, roomType, roomLevel, isUnderConstruction);
		_fRange = Singleton.DataManager.BalconomyManager.Viewer.GetRoomLevelData(_balconomyRoomId, _roomLevel).effectRange;
		// The circle is created only once; later Initialize calls only resize it.
		if (Circle == null)
		{
			Circle = (GameObject)UnityEngine.Object.Instantiate(RangeCirclePrefab);
			Circle.transform.parent = base.gameObject.transform;
			Usefull.SetLocalPosition(Circle, new Vector3(0f, 0f, 0f));
			Circle.GetComponent<BaseControl>().InitControl(false);
			Circle.GetComponent<BaseControl>().Activate(true);
			Circle.GetComponent<BaseControl>().Hide(0f);
			// The pulse fades between a fully transparent copy of RangeCircleColor and the colour
			// itself, using a one-second period.
			Color a = RangeCircleColor;
			a.a = 0f;
			Circle.GetComponent<PulseColorAlphaBehaviour>().colorFrom = a;
			Circle.GetComponent<PulseColorAlphaBehaviour>().colorTo = RangeCircleColor;
			Circle.GetComponent<PulseColorAlphaBehaviour>().fPulsePeriodTime = 1f;
		}
		Circle.GetComponent<tk2dSlicedSprite>().dimensions = new Vector2(_fRange * (float)RANGE_SCALE_MULTIPLER, _fRange * (float)RANGE_SCALE_MULTIPLER);
	}

	private void RoomSelectHandler(CastleManager.RoomEventType eventType, GameObject roomRef)
	{
		if (eventType == CastleManager.RoomEventType.ROOM_SELECTED)
		{
			if (roomRef != null && roomRef == base.gameObject)
			{
				// Selecting this room activates the circle and starts its pulse.
				Circle.GetComponent<BaseControl>().Activate(true);
				Circle.GetComponent<PulseColorAlphaBehaviour>().EnablePulse(true, false);
			}
			else if (Circle != null)
			{
				Circle.GetComponent<PulseColorAlphaBehaviour>().EnablePulse(false, false);
				Circle.GetComponent<BaseControl>().Hide(0.2f);
			}
		}
		if (eventType == CastleManager.RoomEventType.ROOM_DESELECTED && Circle != null)
		{
			Circle.GetComponent<PulseColorAlphaBehaviour>().EnablePulse(false, false);
			Circle.GetComponent<BaseControl>().Hide(0.2f);
		}
	}

	private void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.red;
		// The gizmo radius is range divided by 200, the inverse of the sprite scale multiplier.
		Gizmos.DrawWireSphere(base.transform.position, _fRange / 200f);
	}
}
