using UnityEngine;

/// <summary>
/// Plays a scale curve over dropTime using real time and raises OnDropComplete at the end.
/// </summary>
public class DropBehaviour : MonoBehaviour
{
	public delegate void BehaviourComplete( GameObject go );
	public event BehaviourComplete OnDropComplete = delegate {};
	
	#region Private Fields
	public AnimationCurve dropScaleCurve;
	public float dropTime = 1.0f;
	
	private bool _bAnimateInProgress = false;
	private float _currtntTime = 0;
	#endregion
	
	#region GameObject
	/// <summary>
	/// Drops an element to the screen from a higher point. If the BaseControl is hidden, it will show it.
	/// </summary>
	public void Drop( bool bShow = true)
	{
		// Restarting resets the clock, so a drop already running begins again from the start.
		_bAnimateInProgress=true;
		_currtntTime = 0;
		if (bShow == true)
		{
			gameObject.GetComponent<BaseControl>().Show(dropTime);
		}
		else
		{
			//Reset information before we start.
			gameObject.GetComponent<BaseControl>().Show(0);
			//Start hiding
			gameObject.GetComponent<BaseControl>().Hide(dropTime);
		}
		// Runs the first frame at once so the curve start applies before the next render.
		Update();
	}

	/// <summary>
	/// Drops the immediately to base.
	/// </summary>
	public void ForceStopDrop()
	{
		// Stops without raising OnDropComplete.
		gameObject.transform.localScale=new Vector3(1,1,1);
		_bAnimateInProgress=false;
		_currtntTime = 0;
	}
	
	void Update()
	{
		//If we have to play an animation
		if(_bAnimateInProgress)
		{
			//We count the time passed
			_currtntTime+= Singleton<TimeMachine>.Instance.deltaTimeReal;
			//If the time is higher than the total time, we end the animation and set the variable
			if(_currtntTime>dropTime)
			{
				// Clamping makes the last frame evaluate the curve at exactly 1.
				_currtntTime=dropTime;
				_bAnimateInProgress=false;
				//Call the handler
				OnDropComplete(gameObject);
			}
			
			//Calculate the ratio
			float animationRatio=_currtntTime/dropTime;
			
			float scaleValue = dropScaleCurve.Evaluate(animationRatio);
			//Scale to the updated size
			gameObject.transform.localScale= new Vector3(scaleValue, scaleValue, 1);
		}
	}
	#endregion
}
