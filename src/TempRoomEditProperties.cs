/*
 * A plain holder of inspector-set prefabs, an anchor, a fill sprite and a flip flag, with no
 * behaviour.
 */
using UnityEngine;

public class TempRoomEditProperties : MonoBehaviour
{
    public GameObject notificationPrefab;
    public tk2dSprite ResourceFillRepresentation;
    public GameObject characterAnchor;
    public GameObject characterAnimatorPrefab;
    public bool flipAble = false;
}
