/*
 * Rocks the object about z using a sine of elapsed real time, in two modes. EnableShaking repeats
 * a shake phase without end. ShakeOnce shakes for a set duration, then zeroes the rotation and
 * fires OnShakedOnceComplete. A _fShakeDuration of -1 marks the repeating mode.
 */
using UnityEngine;
public class ShakeBehaviour : MonoBehaviour
{
	//Speed of shaking
	public float shakeSpeed = 1.0f;
		
	//The magnitude of shaking
	public float shakePower = 0.5f;

	public float periodStart = 2.0f;
	public float periodEnd = 2.0f;

	private bool _bShake;
	
	private float _fTimeCounter;
	private float _fShakeDuration=-1;
	public delegate void BehaviourComplete();
	
	public event BehaviourComplete OnShakedOnceComplete = ()=>{};
	
	
	private void Start()
	{
		_bShake = false;
		_fTimeCounter = 0;
	}
	
	private void Update()
	{
		if(_bShake)
		{
			_fTimeCounter+=Singleton.TimeMachine.deltaTimeReal;
			if(_fShakeDuration>0)
			{
				// The angle is in degrees, so a shakePower of 0.5 gives at most ±0.5°.
				gameObject.transform.localRotation= Quaternion.Euler(0,0,Mathf.Sin(_fTimeCounter*shakeSpeed) * shakePower);				
				if(_fTimeCounter>_fShakeDuration)
				{
					gameObject.transform.localRotation= Quaternion.Euler(0,0,0);	
					_bShake=false;
					OnShakedOnceComplete();
				}
			}
			else
			{
				// In repeating mode, the object rests until periodStart seconds have passed, then
				// shakes until periodEnd, when the counter resets. With periodStart 1 and
				// periodEnd 2, it rests for 1 s and then shakes for 1 s, again and again.
				if(_fTimeCounter > periodStart)
				{
					gameObject.transform.localRotation= Quaternion.Euler(0,0,Mathf.Sin(_fTimeCounter*shakeSpeed) * shakePower);
					
					if(_fTimeCounter > periodEnd )
					{
						_fTimeCounter = 0.0f;
						
						gameObject.transform.localRotation = Quaternion.Euler(0,0,0);
					}
				}
			}
		}
	}
	
	public void EnableShaking(bool bEnable)
	{
		if(bEnable)
		{
			_bShake = true;
			_fShakeDuration=-1;
		}
		else
		{
			gameObject.transform.localRotation = Quaternion.Euler(0,0,0);
			_fTimeCounter = 0.0f;
			_bShake = false;
		}
	}
	
	/// <summary>
	/// A duration of 0 or less makes Update take the repeating-mode branch instead.
	/// </summary>
	public void ShakeOnce(float fDuration)
	{
		_fShakeDuration=fDuration;
		_fTimeCounter=0;
		_bShake = true;	
	}

	public bool IsShakeing()
	{
		return _bShake;
	}
}
