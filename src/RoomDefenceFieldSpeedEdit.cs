/*
 * A field room editor whose Start and OnDestroy only forward to the base class.
 */
using UnityEngine;

public class RoomDefenceFieldSpeedEdit : BaseFieldRoomEdit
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
