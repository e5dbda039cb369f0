/// <summary>
/// A BaseRoom subclass with no members of its own.
/// </summary>
public class GuiRoom : BaseRoom
{
}
