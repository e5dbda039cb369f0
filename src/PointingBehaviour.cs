/*
 * Moves an arrow back and forth along a direction on a cosine cycle driven by real time, and can
 * also scale its sprite between two sizes. SetPointingOrientation resets the arrow to the local
 * origin, picks the movement vector for the orientation and restarts the cycle. Enable starts or
 * stops the cycle. Movement is always relative to local (0,0), not to where the object stood
 * before.
 */
using UnityEngine;

public class PointingBehaviour : MonoBehaviour
{
	public bool Enabled;
	public Vector2 MoveVector = Vector2.zero;
	public Vector2 StartingScale = Vector2.one;
	public Vector2 EndingScale = Vector2.one;
	/// <summary>
	/// Cycles per second: t grows by deltaTimeReal * Time, and one full back-and-forth takes t from
	/// 0 to 1.
	/// </summary>
	public float Time = 1f;

	public bool ScaleSprite = true;

	private float t;
	private Vector2 currentMoveVector = Vector2.zero;
	private tk2dSprite arrowSprite;

	private void Start()
	{
		if (ScaleSprite) 
		{
			arrowSprite = GetComponent<tk2dSprite>();
		}
	}

	private void Update()
	{
		if (Enabled)
		{
			t += Singleton.TimeMachine.deltaTimeReal * Time;

			// This is 1 at t = 0 (full offset, EndingScale), 0 at t = 0.5 (origin, StartingScale),
			// and 1 again at t = 1.
			float progressFunction = Mathf.Cos(t * Mathf.PI * 2) / 2 + 0.5f;

			Vector2 currentOffset = Vector2.Lerp(Vector2.zero, currentMoveVector, progressFunction);

			transform.localPosition = new Vector3(currentOffset.x, currentOffset.y, transform.localPosition.z);

			if (ScaleSprite)
			{
				// arrowSprite is set in Start when ScaleSprite is true then, or later by
				// SetPointingOrientation.
				arrowSprite.scale = Vector3.Lerp(StartingScale, EndingScale, progressFunction);
			}
		}
	}

	public void Enable(bool enable)
	{
		Enabled = enable;
		if (enable)
		{
			t = 0;
		}
	}

	public void SetPointingOrientation(TutorialArrowControl.TutorialArrowOrientationEnum orientation)
	{
		if (arrowSprite == null)
		{
			arrowSprite = GetComponent<tk2dSprite>();
		}

		t = 0;

		transform.localPosition = new Vector3(0,0,transform.localPosition.z);
		arrowSprite.scale = StartingScale;

		switch (orientation)
		{
			case TutorialArrowControl.TutorialArrowOrientationEnum.SOUTH:
				currentMoveVector = MoveVector;
				break;
			case TutorialArrowControl.TutorialArrowOrientationEnum.NORTH:
				currentMoveVector = -MoveVector;
				break;
			case TutorialArrowControl.TutorialArrowOrientationEnum.EAST:
				// East and west swap the vector's components. For example, a south MoveVector of
				// (0,-1) gives (-1,0) for east and (1,0) for west.
				currentMoveVector = new Vector2(MoveVector.y, MoveVector.x);
				break;
			case TutorialArrowControl.TutorialArrowOrientationEnum.WEST:
				currentMoveVector = new Vector2(-MoveVector.y, MoveVector.x);
				break;
		}
	}
}
