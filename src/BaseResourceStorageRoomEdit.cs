/*
 * Shows how full a storage room is by swapping its fill sprite among four levels. The sprite is
 * set in Start and again whenever the resource manager reports a count change. That subscription
 * is made in Initialize and removed in OnDestroy. Throne rooms are skipped.
 */
using static DataManager.CastleDataManager.CastleData;
using UnityEngine;

public class BaseResourceStorageRoomEdit : BaseRoomEdit
{
	public tk2dSprite ResourceFillRepresentation;

	public override void Initialize(string name, string balconomyId, DataManager.CastleDataManager.CastleData.RoomType roomType, int roomLevel, bool isUnderConstruction)
	{
		base.Initialize(name, balconomyId, roomType, roomLevel, isUnderConstruction);
		Singleton.ResourceManager.OnResourceCountChanged += OnResourceRedistributed;
	}

	public override void Start()
	{
		base.Start();
		UpdateStorageVisuals();
	}

	public ResourceManager.ResourceType GetStorageType()
	{
		return GetTypeOfResourceFromThisRoom();
	}

	private void OnResourceRedistributed()
	{
		UpdateStorageVisuals();
	}

	protected override void OnDestroy()
	{
		if (Singleton.IsValid)
		{
			Singleton.ResourceManager.OnResourceCountChanged -= OnResourceRedistributed;
		}
		base.OnDestroy();
	}

	private void UpdateStorageVisuals()
	{
		if (_roomType == DataManager.CastleDataManager.CastleData.RoomType.THRONE)
		{
			return;
		}
		// The base name is the current sprite name without its last character; the fill level
		// digit is appended later. For example, a name ending in '3' loses the '3' and then gets 1
		// to 4 added.
		string text = ResourceFillRepresentation.GetCurrentSpriteDef().name;
		text = text.Remove(text.Length - 1);
		StorageRoomData storageRoomData = (StorageRoomData)Singleton.DataManager.CastleManager.Viewer.GetRoomByName(_roomName);
		if (storageRoomData != null)
		{
			// Only the first resource entry counts. For example, 600 of a 1000 capacity gives 0.6,
			// which maps to level 3.
			float fillRatio = (float)storageRoomData.ResourcesList[0].Quantity / (float)Singleton.DataManager.BalconomyManager.Viewer.GetRoomCapacity(_balconomyRoomId, _roomLevel, storageRoomData.ResourcesList[0].ResourceType);
			// The default of 1 also covers ratios above 1 and a NaN result, since no branch
			// matches those.
			int fillLevel = 1;
			if (fillRatio < 0.25f)
			{
				fillLevel = 1;
			}
			else if (fillRatio < 0.5f)
			{
				fillLevel = 2;
			}
			else if (fillRatio < 0.75f)
			{
				fillLevel = 3;
			}
			else if (fillRatio <= 1f)
			{
				fillLevel = 4;
			}
			if (ResourceFillRepresentation != null)
			{
				ResourceFillRepresentation.SetSprite(text + fillLevel);
			}
			else
			{
				Debug.LogWarning("This graphic should not be null");
			}
		}
	}
}
