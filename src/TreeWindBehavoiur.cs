/*
 * Sways a tree by rotating it about z and stretching its x scale, starting after a random delay of
 * up to 1.5 s. amplitudeAngle and angleSpeed each get up to ±10% random variation at Start.
 */
using UnityEngine;
using System.Collections;


public class TreeWindBehavoiur : MonoBehaviour
{
	public float amplitudeAngle = -3f;
	public float angleSpeed = 1f;
	public Vector2 period = new Vector2(5,0); 
	public Vector2 periodOffset = new Vector2(0,0);
	public Vector2 amplitude = new Vector2(0.03f,0);

	private bool started = false;
	private float startTime;

	void Start()
	{		
		StartCoroutine(Waiter());
		amplitudeAngle += MathUtils.Random.Range(-amplitudeAngle * 0.1f, amplitudeAngle * 0.1f);
		angleSpeed += MathUtils.Random.Range(-angleSpeed * 0.1f, angleSpeed * 0.1f);
	}

	System.Collections.IEnumerator Waiter()
	{
		float wait_time = MathUtils.Random.Range(0, 1.5f);
		yield return new WaitForSeconds(wait_time);
		started = true;
	}

	void Update()
	{
		if(started)
		{
			// A startTime of zero means the sway has not begun; it is set on the first active
			// frame.
			if(startTime == 0)
				startTime = Time.time;

			
			// angle runs from 0 to 1 and back, so the rotation swings between 0 and
			// amplitudeAngle, e.g. 0 to -3°.
			float angle = (1 - Mathf.Cos((Time.time - startTime) * angleSpeed)) / 2;
			transform.rotation = Quaternion.Euler(0, 0, amplitudeAngle * angle);

			// The y and z scale are always forced to 1.
			gameObject.transform.localScale = new Vector3(1 + Mathf.Sin(angle * period.x + periodOffset.x) * amplitude.x, 1, 1);
		}
	}
}
