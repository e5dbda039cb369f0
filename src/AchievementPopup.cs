/// <summary>
/// Popup that, when shown, fades in through the base class and sizes its slide container to the
/// achievement count read from balance data, so the list length is recomputed on every show.
/// ShowWindow casts its parameters to AchievementPopupParams, so passing any other PopupParams
/// subtype throws. The other overrides only defer to BasePopup.
/// </summary>
public class AchievementPopup : BasePopup
{
  public UnityEngine.GameObject SlideContainer;

  public AchievementPopup()
  {
  }

  protected override void Awake()
  {
    base.Awake();
  }

  protected override void Start()
  {
    base.Start();
  }

  protected override void OnDestroy()
  {
    base.OnDestroy();
  }

  public override void ShowWindow(BasePopup.PopupParams showParams)
  {
    base.ShowWindow(showParams);
    this.ShowWindowInternal(((AchievementPopup.AchievementPopupParams) showParams).fFadingTime);
  }

  protected override void ShowWindowInternal(float fFadeTime)
  {
    base.ShowWindowInternal(fFadeTime);
    this.SlideContainer.GetComponent<SlideControlsContainer>().SetSlideControlsListCount(Singleton<DataManager>.Instance.BalconomyManager.Viewer.GetAppAchievementsCount());
  }

  protected override void HideInternal(float fadingTime)
  {
    base.HideInternal(fadingTime);
  }

  protected override void OnHideCompleted()
  {
    base.OnHideCompleted();
  }

  public class AchievementPopupParams : BasePopup.PopupParams
  {
    public AchievementPopupParams(float fadeTime = 0.2f)
      : base(fadeTime)
    {
    }
  }
}
