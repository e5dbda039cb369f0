/// <summary>
/// Edit-mode twin of BaseFieldRoomBattle: a field room in the castle editor, with the base edit
/// behaviour (its field only works in battle).
/// </summary>
public class BaseFieldRoomEdit : BaseRoomEdit
{
}
