/// <summary>
/// Camera operator of the battle scene; the catapult blocks its input while its arm is dragged.
/// </summary>
public class BattleCameraOperator : BaseCameraOperator
{
}
