/*
 * Shows one line of story dialog spoken by a character in either a left or a right dialog box.
 * ShowWindowInternal activates one box and deactivates the other, and stores the active one in
 * MessageVariant. It then calls ShowTutotrialDialog, which sets the character sprite and the text.
 * The text is looked up through TextManager by its LockitID. Start pins bottomAnchor to the bottom
 * edge of the scene. Each hide raises OnPopupClosed, and the ExitClick button hides the popup
 * through the popup manager.
 */
using UnityEngine;

public class StoryCharacterTextPopup : BasePopup
{
    public enum StoryCharacter
    {
        SHIELDMAIDEN_GRAZYNKA, 
        MUSTAGE_JANUSZ,
        GRANDALF_ANDRZEJ,
        BUDOWNICZY_SEBA,
        KOWAL_JUZEK,
        ZLY_KROL,
        SZLAUFA_SABINA
    }
    
    public enum CharacterSide
    {
        LEFT,
        RIGHT
    }
    
    /// <summary>
    /// Each box must contain children named dialogCharacter and dialogTextLabel, which are looked
    /// up by name when a line is shown.
    /// </summary>
    public GameObject   leftDialogBox;
    public GameObject   rightDialogBox;
    public GameObject   bottomAnchor;
    
    /// <summary>
    /// Holds the box chosen by the last ShowWindowInternal; it must be set before
    /// ShowTutotrialDialog, which finds its children by name.
    /// </summary>
    private GameObject MessageVariant = null; 
    public delegate void StoryCharacterTextPopupClose();
    /// <summary>
    /// Starting with an empty delegate lets HideInternal invoke the event without a null check.
    /// </summary>
    public event StoryCharacterTextPopupClose OnPopupClosed = delegate() { };

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void Start()
    {
        base.Start();
        Vector2 sceneSize = Usefull.Sprite.GetSceneSize();
        if (bottomAnchor != null)
        {
            // Places the anchor at x 0 and half the scene height down, keeping its z. For example,
            // a scene height of 1536 gives y -768.
            bottomAnchor.transform.localPosition = new Vector3(0, -sceneSize.y / 2, bottomAnchor.transform.localPosition.z);
        }
    }
    
    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    public override void ShowWindow(PopupParams showParams)
    {
        base.ShowWindow(showParams);

        ShowWindowInternal(((StoryCharacterTextPopupParams)showParams).CharacterType, 
                            ((StoryCharacterTextPopupParams)showParams).Side, 
                            ((StoryCharacterTextPopupParams)showParams).LockitID, 
                            ((StoryCharacterTextPopupParams)showParams).fFadingTime);
    }
    
    protected void ShowWindowInternal(StoryCharacter character, CharacterSide side, string lockitid, float fadingTime)
    {
        base.ShowWindowInternal(fadingTime);

        // Any side other than RIGHT uses the left box.
        if (side == CharacterSide.RIGHT)
        {
            rightDialogBox.GetComponent<BaseControl>().Activate(true);
            leftDialogBox.GetComponent<BaseControl>().Activate(false);
            MessageVariant = rightDialogBox;
        }
        else
        {
            rightDialogBox.GetComponent<BaseControl>().Activate(false);
            leftDialogBox.GetComponent<BaseControl>().Activate(true);
            MessageVariant = leftDialogBox;
        } 
        ShowTutotrialDialog(character, Singleton.TextManager.GetText(lockitid));
    }
    
    protected override void HideInternal(float fadingTime)
    {
        base.HideInternal(fadingTime);
        // Raised after the base hide on every HideInternal call, whatever triggered it.
        OnPopupClosed();
    }
    
    private void ShowTutotrialDialog(StoryCharacter character, string text)
    {
        SetProperCharacterToDialog(character);
        // If the active box has no dialogTextLabel child, Find returns null and this line throws.
        MessageVariant.transform.Find("dialogTextLabel").GetComponent<TextFieldExtension>().SetTextOnLabel(text, true, false, false, false);
    }

    private void SetProperCharacterToDialog(StoryCharacter character)
    {
        string textureName = string.Empty;
        
        // Two characters share the boss texture; a value with no case leaves textureName empty.
        switch (character)
        {
            case StoryCharacter.GRANDALF_ANDRZEJ:
                textureName = "magik";
                break;
            case StoryCharacter.MUSTAGE_JANUSZ:
                textureName = "boss";
                break;
            case StoryCharacter.SHIELDMAIDEN_GRAZYNKA:
                textureName = "babeczka";
                break;
            case StoryCharacter.BUDOWNICZY_SEBA:
                textureName = "budowlaniec";
                break;
            case StoryCharacter.KOWAL_JUZEK:
                textureName = "blacksmith";
                break;
            case StoryCharacter.ZLY_KROL:
                textureName = "boss";
                break;
            case StoryCharacter.SZLAUFA_SABINA:
                textureName = "TentLady";
                break;
        }
        
        Usefull.Sprite.ChangeSprite(MessageVariant.transform.Find("dialogCharacter").gameObject, textureName, string.Empty);
    }

    protected override void OnWindowButtonClick(GameObject button)
    {
        base.OnWindowButtonClick(button);
        
        switch (button.name)
        {
            case "ExitClick":
                // Hides through the popup manager by popup type instead of calling Hide directly.
                Usefull.ShortCalls.HidePopup(PopupManager.EPopupType.STORY_CHARACTER_TEXT_POPUP, 0.2f);
                break;
            
            default: break;
        }
    }
    

    public class StoryCharacterTextPopupParams : PopupParams
    {
        public StoryCharacter CharacterType;
        public CharacterSide Side;
        public string LockitID;

        public StoryCharacterTextPopupParams(StoryCharacter character, CharacterSide side, string lockitid, float fadeTime = 0.2f) : base(fadeTime)
        {
            CharacterType = character;
            Side = side;
            LockitID = lockitid;
        }
    }
}
