/*
 * Makes the pulse scale follow an editable curve; a curve value of 0.8 between scales 1 and 2
 * gives 1.8.
 */
using UnityEngine;

public class PulseCurveBehaviour : PulseBehaviour
{
	public AnimationCurve curve = AnimationCurve.Linear(0, 0, 1, 1);

	protected override float Evaluate(float startingScale, float endingScale, float pulseProgress)
	{
		return startingScale + (endingScale - startingScale) * curve.Evaluate(pulseProgress);
	}
}
