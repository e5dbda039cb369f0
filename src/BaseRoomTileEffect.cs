using UnityEngine;

public class BaseRoomTileEffect : MonoBehaviour
{
	// Use this for initialization
	public virtual void	Start ()
	{
	}
	
	// Update is called once per frame
	public virtual void	Update ()
	{
	}

	public virtual void BeginEffect( BaseRoomTile owner )
	{
		// Resets local rotation to the identity before any effect starts.
		transform.localRotation = Quaternion.identity;
	}
	public virtual void EndEffect( BaseRoomTile owner )
	{
	}
}
