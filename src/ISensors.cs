using UnityEngine;

public class ISensors
{
    /*
     * HARDWARE SENSOR INTERFACE - Define methods for any connected
     * hardware type so we can test for it's avaliable caps for example
     * until we have a more general use of the sensor
     */

    public class SensorsCaps
    {
        public bool accelerometer;
        public bool gyroscope;
    }

    /// <summary>
    /// Readonly so that GetCaps always hands out the same instance. Subclasses set its flags in
    /// their constructors.
    /// </summary>
    protected readonly SensorsCaps _caps = new SensorsCaps();
    
    public ISensors()
    {
        // Both default to false so that an unknown device reports no sensors.
        _caps.accelerometer = false;
        _caps.gyroscope = false;
    }

    public virtual SensorsCaps GetCaps()
    {
        return _caps;
    }

    public virtual Vector3 GetAccelerationVector()
    {
        return default(Vector3);
    }
    public virtual Vector3 GetRotationDelta()
    {
        return default(Vector3);
    }


}
