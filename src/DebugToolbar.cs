/*
 * Holds references to debug toolbar controls and defines the event payload types they use. On
 * Start it destroys its parent object. That removes the toolbar and everything under that parent
 * as soon as it starts, so none of these controls stay in play.
 */
using UnityEngine;

public class DebugToolbar : BaseControlContainer {

	public GameObject buttonABCD = null;
	public GameObject buttonDice = null;
	public GameObject buttonSliderRound = null;
    public GameObject buttonSliderRoundBall = null;
    public GameObject labelSliderRound = null;
    public GameObject buttonSliderLinear = null;
    public GameObject buttonSliderLinearBall = null;
    public GameObject labelSliderLinear = null;
    public GameObject buttonPlus = null;
    public GameObject buttonMinus=null;
    public GameObject buttonOnOff = null;
    public GameObject buttonDebugBarSprite = null;
    public GameObject buttonDebugToolbar = null;
    public GameObject buttonDebugWindow = null;

	public GameObject[] myButtons = null;

    public class Events {
		public enum EventABCD { A = 0, B, C, D }
        public enum EventDice { D1 = 0, D2, D3, D4, D5, D6 }
		public class EventSliderRound
		{
			public float degrees = 0.0f;
			public EventSliderRound(float degrees)
			{
				this.degrees= degrees;
			}
			/// <summary>
			/// Converts degrees to radians; for example, 90 degrees gives PI/2, about 1.5708.
			/// </summary>
			public float GetRadians()
			{
				return this.degrees * Mathf.PI / 180.0f;
			}
		}
		public class EventSliderLinear
		{
			public float length = 0;
			public EventSliderLinear(float length)
			{
				this.length= length;
			}
		}
		public enum EventPlusMinus { PLUS = 0, MINUS }

        public enum EventOnOff { ON = 0, OFF }
		
    }
    //------------------------------------------------------------------------
	
	void Start()
	{
        DisableDebugToolbar();
	}
	
    void DisableDebugToolbar()
    {
        // Needs a parent transform; without one, reading gameObject from the null parent throws.
        // Destroy removes the object at the end of the current frame.
        Destroy(this.gameObject.transform.parent.gameObject);
    }

    //------------------------------------------------------------------------
}
