/*
 * Holds tk2d sprite collections assigned in the inspector for a theme: icon atlases and
 * terrain-type buttons.
 */
using UnityEngine;

public class UIThemeSpecificAssets : MonoBehaviour 
{
    //InfoPlate
    public tk2dSpriteCollectionData objectsIconsAtlas;

    //Second Prefab InfoPlate
    public tk2dSpriteCollectionData additionalObjectsIconsAtlas;

    public tk2dSpriteCollectionData themeSpecificTerrainTypeButtons;
}
