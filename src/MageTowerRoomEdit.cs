/// <summary>
/// A BaseRoomEdit with no members, relying wholly on inherited behaviour.
/// </summary>
public class MageTowerRoomEdit:BaseRoomEdit
{
	
}
