/*
 * Window listing the projectiles currently in storage. Awake builds a fixed set of projectile
 * controls from the layout description and puts an empty-slot sprite at each control's place. On
 * each show the title is set, the controls are filled, and a handler on the storage-ammo event
 * keeps them current until HideInternal removes it. UpdateWindowObjects is the single refresh path
 * for both the show and the event.
 */
using System.Collections.Generic;

public class AmmoStoragePopup : BasePopup
{
  public UnityEngine.GameObject AmmoProgressBar;
  public UnityEngine.GameObject NoProjectilesText;
  public UnityEngine.GameObject AmmoTypesContainer;
  public UnityEngine.GameObject StorageProjectilesLayoutDesc;
  public UnityEngine.GameObject EmptyAmmoSlotSpritePrefab;
  private UnityEngine.GameObject[] StorageProductionControlTab;

  public AmmoStoragePopup()
  {
  }

  protected override void Awake()
  {
    base.Awake();
    // InstantiateProjectileControls fills StorageProductionControlTab by reference; its length
    // caps how many stored projectile kinds the window can show at once.
    this.StorageProjectilesLayoutDesc.GetComponent<ProjectileControlLayoutDesc>().InstantiateProjectileControls(ref this.StorageProductionControlTab);
    float controlScale = this.StorageProjectilesLayoutDesc.GetComponent<ProjectileControlLayoutDesc>().controlScale;
    for (int index = 0; index < this.StorageProductionControlTab.Length; ++index)
    {
      // Each sprite shares the control's parent and local position but is never deactivated here,
      // so an empty slot stays visible where UpdateWindowObjects deactivates a control.
      UnityEngine.GameObject gameObject = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(this.EmptyAmmoSlotSpritePrefab);
      gameObject.transform.parent = this.StorageProductionControlTab[index].transform.parent;
      gameObject.transform.localPosition = this.StorageProductionControlTab[index].transform.localPosition;
      gameObject.transform.localScale = UnityEngine.Vector3.one;
      gameObject.GetComponent<tk2dSlicedSprite>().scale = new UnityEngine.Vector3(controlScale, controlScale, 1f);
    }
  }

  protected override void OnDestroy()
  {
    base.OnDestroy();
  }

  public override void ShowWindow(BasePopup.PopupParams showParams)
  {
    base.ShowWindow(showParams);
    this.ShowWindowInternal(((AmmoStoragePopup.AmmoStoragePopupParams) showParams).fFadingTime);
  }

  protected override void ShowWindowInternal(float fFadeTime)
  {
    base.ShowWindowInternal(fFadeTime);
    this.popupBaseControls.GetComponent<PopupBaseControl>().popupLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(Singleton<TextManager>.Instance.GetText("ROOM_AMMOSTORAGE"), true, false, false, false);
    this.UpdateWindowObjects();
    // Paired with the removal in HideInternal, so refreshes from storage changes happen only while
    // the window is shown.
    Singleton<ProjectileManager>.Instance.OnStorageAmmoChangeEvent += new ProjectileManager.StorageAmmoChangeEvent(this.OnPlayerAmmoChange);
  }

  protected override void HideInternal(float fadingTime)
  {
    base.HideInternal(fadingTime);
    Singleton<ProjectileManager>.Instance.OnStorageAmmoChangeEvent -= new ProjectileManager.StorageAmmoChangeEvent(this.OnPlayerAmmoChange);
  }

  private void UpdateWindowObjects()
  {
    this.AmmoProgressBar.GetComponent<ProgressBarControl>().SetFormatedFilling(Singleton<DataManager>.Instance.CastleManager.Viewer.GetAmmoCapacityInStorage(), Singleton<DataManager>.Instance.CastleManager.Viewer.GetTotalAmmoCapacity());
    List<ProjectileManager.BaseProjectileData> storageAmmoList = Singleton<ProjectileManager>.Instance.GetPlayerProjectilesList();
    bool anyProjectileStored = false;
    int usedControlCount = 0;
    // Packs entries with a positive Amount into the first controls in list order and skips empty
    // ones. Example: amounts 3, 0, 5 with four controls fill controls 0 and 1 with entries 0 and
    // 2, and the loop below deactivates controls 2 and 3.
    for (int index2 = 0; index2 < storageAmmoList.Count; ++index2)
    {
      if (storageAmmoList[index2].Amount > 0)
      {
        anyProjectileStored = true;
        this.StorageProductionControlTab[usedControlCount].GetComponent<BaseControl>().Activate(true);
        this.StorageProductionControlTab[usedControlCount].GetComponent<ProjectileControl>().SetProjectileData(storageAmmoList[index2]);
        ++usedControlCount;
        // Stops once every control is used, so any further stored kinds are not shown.
        if (this.StorageProductionControlTab.Length <= usedControlCount)
          break;
      }
    }
    if (!anyProjectileStored)
      this.NoProjectilesText.GetComponent<BaseControl>().Activate(true);
    else
      this.NoProjectilesText.GetComponent<BaseControl>().Activate(false);
    for (int index2 = usedControlCount; index2 < this.StorageProductionControlTab.Length; ++index2)
      this.StorageProductionControlTab[index2].GetComponent<BaseControl>().Activate(false);
  }

  /// <summary>
  /// The passed list is ignored; UpdateWindowObjects re-reads the list from ProjectileManager.
  /// </summary>
  private void OnPlayerAmmoChange(List<ProjectileManager.BaseProjectileData> playerStorageAmmoList)
  {
    this.UpdateWindowObjects();
  }

  protected override void OnWindowButtonClick(UnityEngine.GameObject button)
  {
    base.OnWindowButtonClick(button);
    switch (button.name)
    {
      case "ArmoryButton":
        // Opens the armory popup for the castle room with ID "armory", with info buttons shown.
        Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.ARMORY_POPUP, new ArmoryPopup.ArmoryPopupParams(Singleton<DataManager>.Instance.CastleManager.Viewer.GetRoomByID("armory"), true, 0.2f), true);
        break;
    }
  }

  public class AmmoStoragePopupParams : BasePopup.PopupParams
  {
    public AmmoStorageRoomEdit StorageRoomRef;

    public AmmoStoragePopupParams(float fadeTime = 0.2f)
      : base(fadeTime)
    {
    }
  }
}
