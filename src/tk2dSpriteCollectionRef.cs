/*
 * Component that holds a reference to a tk2dSpriteCollectionData asset.
 */
using UnityEngine;

public class tk2dSpriteCollectionRef : MonoBehaviour
{
	public tk2dSpriteCollectionData spriteCollectionData; 
}
