/// <summary>
/// A room edit type that adds no members to BaseRoomEdit.
/// </summary>
public class CannonRoomEdit : BaseRoomEdit
{
}
