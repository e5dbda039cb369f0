/// <summary>
/// Camera operator of the main, replay and scout scenes (the castle view); room drags and the tutorial block its input.
/// </summary>
public class MainMenuCameraOperator : BaseCameraOperator
{
}
