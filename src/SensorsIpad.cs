/*
 * Reports both sensors as present and reads live values from Unity's Input. The z axis of
 * acceleration is negated, and the rotation rate is passed through as Unity gives it.
 */
using UnityEngine;

public class SensorsIpad : ISensors
{
    private Vector3 _tmp = default(Vector3);
    /*
     * IPAD SENSORS - Access raw device sensor data
     */
    public SensorsIpad()
    {
        _caps.accelerometer = true;
        _caps.gyroscope = true;
    }

    public override Vector3 GetAccelerationVector()
    {
        _tmp.x = Input.acceleration.x;
        _tmp.y = Input.acceleration.y;
        _tmp.z = -Input.acceleration.z; 
        return _tmp;
    }
    public override Vector3 GetRotationDelta()
    {
        return Input.gyro.rotationRate;
    }
}
