/*
 * Reads raw acceleration and rotation from a sensor hardware layer and offers smoothed versions of
 * both. DeviceSensors builds a base ISensors, which reports no accelerometer or gyroscope and
 * returns zero vectors. The nested filters do not use the enclosing object: they fetch raw values
 * through the DeviceSensors held by Singleton.InputHandler. Each filter keeps its own previous
 * value and timestamp, so two polls at the same game time give a blend factor of zero and return
 * the previous value unchanged.
 */
using UnityEngine;


public class DeviceSensors
{
    private ISensors _sensorsHAL;

    #region DeviceSensors
    public DeviceSensors()
    {
        // Platform subclasses such as SensorsIpad are not chosen here, so the base layer's
        // defaults apply.
        _sensorsHAL = new ISensors();
    }
    #endregion
    #region DeviceSensors#RawHardeareOnly
    public ISensors.SensorsCaps GetCapabilities()
    {
        return _sensorsHAL.GetCaps();
    }
    public Vector3 GetRawAccelerationVector()
    {
        return  _sensorsHAL.GetAccelerationVector();
    }
    public Vector3 GetRawRotationDelta()
    {
        return _sensorsHAL.GetRotationDelta();
    }
    #endregion

    public class BaseFilteredOutput
    {
        private float _maxDeltaT;
        private float _Q; // filter factor
        private Vector3 _prevValue;
        private Vector3 _currentValue;
        private float _lastT;
        private bool _valueWasSet;

        protected BaseFilteredOutput(float filterQ, float maxDeltaTsec)
        {
            // maxDeltaTsec is multiplied in here and divided out again in GetNextFilteredValue, so
            // the blend factor reduces to filterQ times the elapsed seconds.
            _Q = filterQ * maxDeltaTsec;
            _maxDeltaT = maxDeltaTsec;
        }
        public Vector3 GetNextFilteredValue()
        {
            if (this._valueWasSet)
            {
                float currentT = Singleton.TimeMachine.totalTimeGame;
                // Example: filterQ 2 and maxDeltaTsec 1 give _Q 2. With 0.1 s elapsed, t is 0.2,
                // so a previous x of 0 and a raw x of 10 blend to 2.
                float t = _Q * ((currentT - _lastT) / _maxDeltaT);
                _lastT = currentT;
                // After a long gap t would pass 1, and Lerp would then just return the raw value,
                // so t is capped at 1.
                if (t > 1.0f) t = 1.0f;
                _currentValue = GetRawValue();
                _currentValue.x = Mathf.Lerp(_prevValue.x, _currentValue.x, t);
                _currentValue.y = Mathf.Lerp(_prevValue.y, _currentValue.y, t);
                _currentValue.z = Mathf.Lerp(_prevValue.z, _currentValue.z, t);
                _prevValue = _currentValue;
            }
            else
            {
                // The first call has nothing to blend with, so it seeds both the previous and the
                // current value with the raw reading.
                _prevValue = _currentValue = GetRawValue();
                _lastT = Singleton.TimeMachine.totalTimeGame;
                _valueWasSet = true;
            }
            return _currentValue;
        }
        protected virtual Vector3 GetRawValue()
        {
            return default(Vector3);
        }
    }
    public class FilteredAccelerometerOutput : BaseFilteredOutput
    {
        public FilteredAccelerometerOutput(float filterQ, float maxDeltaTsec = 1.0f) : base(filterQ, maxDeltaTsec)
        {
            
        }
        protected override Vector3 GetRawValue()
        {
            return Singleton.InputHandler.DeviceSensors.GetRawAccelerationVector();
        }
    }
    public class FilteredGyroscopeOutput : BaseFilteredOutput
    {
        public FilteredGyroscopeOutput(float filterQ, float maxDeltaTsec = 1.0f) : base(filterQ, maxDeltaTsec)
        {

        }
        protected override Vector3 GetRawValue()
        {
            return Singleton.InputHandler.DeviceSensors.GetRawRotationDelta();
        }
    }
}
