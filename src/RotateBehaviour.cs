/*
 * Spins the object about z toward negative angles at rotateSpeed degrees per second of real time
 * while enabled; rotation is on by default.
 */
using UnityEngine;

public class RotateBehaviour : MonoBehaviour
{
	public float rotateSpeed = 400;
	
	private float _fRotateAngle;
	
	private bool _bRotate = true;
	
	private void Update()
	{
		if(_bRotate == false)
		{
			return;
		}
		
		_fRotateAngle -= Singleton.TimeMachine.deltaTimeReal * rotateSpeed;
		gameObject.transform.localRotation = Quaternion.Euler( 0, 0, _fRotateAngle );
	}
	
	public void EnableRotate(bool bEnable)
	{
		_bRotate = bEnable;
	}
}
