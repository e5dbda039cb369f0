/// <summary>
/// Camera operator of the map scene.
/// </summary>
public class MapCameraOperator : BaseCameraOperator
{
}
