using UnityEngine;

/// <summary>
/// A room that works in a scene (edit, battle or replay): the Unity hooks its Edit and Battle
/// subclasses extend, the room's decor and the construction board shown while it is being built.
/// </summary>
public class BaseFunctionalRoom : BaseRoom
{
    /// <summary>
    /// Item id of the construction board prefab in the current theme.
    /// </summary>
    private const string CONSTRUCTION_DECOR_ID = "ConstructionDecor";

    public GameObject[] RoomDecor = new GameObject[0];

    /// <summary>
    /// The spawned construction board, null while the room is not being built.
    /// </summary>
    protected GameObject _constructionDecorPrefab;

    public virtual void Start()
    {
    }

    public virtual void Update()
    {
    }

    protected virtual void OnDestroy()
    {
    }

    /// <summary>
    /// A room that is still being built gets its construction board.
    /// </summary>
    public override void Initialize(string name, string balconomyId, DataManager.CastleDataManager.CastleData.RoomType roomType, int roomLevel, bool isUnderConstruction)
    {
        base.Initialize(name, balconomyId, roomType, roomLevel, isUnderConstruction);

        if (isUnderConstruction)
        {
            SpawnConstructionDecor();
        }
    }

    /// <summary>
    /// Rooms that hold no resource answer NOT_SET; resource rooms override this.
    /// </summary>
    public virtual ResourceManager.ResourceType GetTypeOfResourceFromThisRoom()
    {
        return ResourceManager.ResourceType.NOT_SET;
    }

    /// <summary>
    /// Puts the construction board on the room, once.
    /// </summary>
    public void SpawnConstructionDecor()
    {
        if (_constructionDecorPrefab != null)
        {
            return;
        }

        _constructionDecorPrefab = Singleton.DataManager.PrefabLoader.InstantiateItemPrefabInCurrentTheme(CONSTRUCTION_DECOR_ID);
        _constructionDecorPrefab.transform.parent = transform;
        _constructionDecorPrefab.transform.localScale = Vector3.one;
        _constructionDecorPrefab.transform.localPosition = Vector3.zero;
    }
}
