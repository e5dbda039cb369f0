/// <summary>
/// Collects every MapSlot beneath it, including inactive ones, into MapSlots when it starts.
/// </summary>
public class MapSlotContainer : BaseControlContainer
{
	public MapSlot[] MapSlots;

	public MapSlotContainer()
	{
	}

	protected override void Start()
	{
		base.Start();
		this.MapSlots = base.GetComponentsInChildren<MapSlot>(true);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
	}
}
