/*
 * A shooting room editor whose Start and OnDestroy only call the base class.
 */
using UnityEngine;

public class RoomShootingLaserEdit : BaseShootingRoomEdit
{
	public override void Start()
	{
		base.Start();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
	}
}
