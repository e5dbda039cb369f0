/*
 * Each frame copies speed to the AnimationState of the Animation's default clip, which is looked
 * up once in Start.
 */
using UnityEngine;

public class TempHelper_AnimationSpeed : MonoBehaviour
{
    public float speed = 1.0f;

    AnimationState state;

    void Start()
    {
        state = GetComponent<Animation>()[ GetComponent<Animation>().clip.name ];
    }
	
    void Update()
    {
        state.speed = speed;
    }
}
