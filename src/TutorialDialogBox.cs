/*
 * Shows the tutorial's dialog popup. For each dialog state it activates the box, plays the popup
 * sound, picks a speaker and sets the label text from a text key. SetProperCharacterToDialog turns
 * the speaker into a portrait sprite name on dialogCharacter. A maintainer adding a new dialog
 * step adds a case in ShowTutotrialDialog that pairs a speaker with a text key.
 */
using UnityEngine;

public class TutorialDialogBox : BaseControlContainer {
	
	/// <summary>
	/// Speaker choices, each mapped to one portrait sprite name in SetProperCharacterToDialog.
	/// </summary>
	public enum TutorialDialogCharacterType { 
		SHIELDMAIDEN_GRAZYNKA, 
		MUSTAGE_JANUSZ, 
		GRANDALF_ANDRZEJ, 
		BUDOWNICZY_SEBA, 
		KOWAL_JUZEK, 
		SZLAUFA_SABINA, 
		
	}; 
	
	/// <summary>
	/// Holds the TextFieldExtension that receives the dialog's text key.
	/// </summary>
	public GameObject dialogLabel;
	/// <summary>
	/// Holds the portrait sprite that is swapped for each speaker.
	/// </summary>
	public GameObject dialogCharacter;
	
	/// <summary>
	/// Call this once per dialog state. The box and its sound appear even for states without a
	/// case, because both happen before the switch.
	/// </summary>
	public void ShowTutotrialDialog(TutorialManager.ETutorialState tutorialControlState) {
		// Activates the box before the text is set, so an unlisted state shows the box with
		// whatever text and portrait it last had.
		gameObject.GetComponent<BaseControl>().Activate(true);
		
		SoundManager.PlaySFX("fxTutorialDialogPopup");
		
		// Each case sets the portrait first and then the text, and both are overwritten on every
		// call.
		switch (tutorialControlState) {
		case (TutorialManager.ETutorialState.DIALOG_BOX_1):
			SetProperCharacterToDialog(TutorialDialogCharacterType.GRANDALF_ANDRZEJ);
			dialogLabel.GetComponent<TextFieldExtension>().SetTextOnLabel("TUTORIALDIALOG_1", true, false, false, false);
			break;
		case (TutorialManager.ETutorialState.DIALOG_BOX_2):
			SetProperCharacterToDialog(TutorialDialogCharacterType.GRANDALF_ANDRZEJ);
			dialogLabel.GetComponent<TextFieldExtension>().SetTextOnLabel("TUTORIALDIALOG_2", true, false, false, false);
			break;
		case (TutorialManager.ETutorialState.DIALOG_BOX_3):
			SetProperCharacterToDialog(TutorialDialogCharacterType.SHIELDMAIDEN_GRAZYNKA);
			dialogLabel.GetComponent<TextFieldExtension>().SetTextOnLabel("TUTORIALDIALOG_3", true, false, false, false);
			break;
		case (TutorialManager.ETutorialState.DIALOG_BOX_4):
			SetProperCharacterToDialog(TutorialDialogCharacterType.MUSTAGE_JANUSZ);
			dialogLabel.GetComponent<TextFieldExtension>().SetTextOnLabel("TUTORIALDIALOG_4", true, false, false, false);
			break;
		case (TutorialManager.ETutorialState.DIALOG_BOX_5):
			SetProperCharacterToDialog(TutorialDialogCharacterType.MUSTAGE_JANUSZ);
			dialogLabel.GetComponent<TextFieldExtension>().SetTextOnLabel("TUTORIALDIALOG_5", true, false, false, false);
			break;
		case (TutorialManager.ETutorialState.DIALOG_BOX_6):
			SetProperCharacterToDialog(TutorialDialogCharacterType.SHIELDMAIDEN_GRAZYNKA);
			dialogLabel.GetComponent<TextFieldExtension>().SetTextOnLabel("TUTORIALDIALOG_6", true, false, false, false);
			break;
		case (TutorialManager.ETutorialState.DIALOG_BOX_7):
			SetProperCharacterToDialog(TutorialDialogCharacterType.SHIELDMAIDEN_GRAZYNKA);
			dialogLabel.GetComponent<TextFieldExtension>().SetTextOnLabel("TUTORIALDIALOG_7", true, false, false, false);
			break;
		// From here on, text keys no longer follow the state number. State 8 shows key 20, states
		// 9 to 20 show keys 8 to 19, and states 21 to 25 match again. Check this table before
		// adding or reordering steps.
		case (TutorialManager.ETutorialState.DIALOG_BOX_8):
			SetProperCharacterToDialog(TutorialDialogCharacterType.SHIELDMAIDEN_GRAZYNKA);
			dialogLabel.GetComponent<TextFieldExtension>().SetTextOnLabel("TUTORIALDIALOG_20", true, false, false, false);
			break;
		case (TutorialManager.ETutorialState.DIALOG_BOX_9):
			SetProperCharacterToDialog(TutorialDialogCharacterType.SHIELDMAIDEN_GRAZYNKA);
			dialogLabel.GetComponent<TextFieldExtension>().SetTextOnLabel("TUTORIALDIALOG_8", true, false, false, false);
			break;
		case (TutorialManager.ETutorialState.DIALOG_BOX_10):
			SetProperCharacterToDialog(TutorialDialogCharacterType.MUSTAGE_JANUSZ);
			dialogLabel.GetComponent<TextFieldExtension>().SetTextOnLabel("TUTORIALDIALOG_9", true, false, false, false);
			break;
		case (TutorialManager.ETutorialState.DIALOG_BOX_11):
			SetProperCharacterToDialog(TutorialDialogCharacterType.BUDOWNICZY_SEBA);
			dialogLabel.GetComponent<TextFieldExtension>().SetTextOnLabel("TUTORIALDIALOG_10", true, false, false, false);
			break;
		case (TutorialManager.ETutorialState.DIALOG_BOX_12):
			SetProperCharacterToDialog(TutorialDialogCharacterType.SHIELDMAIDEN_GRAZYNKA);
			dialogLabel.GetComponent<TextFieldExtension>().SetTextOnLabel("TUTORIALDIALOG_11", true, false, false, false);
			break;
		case (TutorialManager.ETutorialState.DIALOG_BOX_13):
			SetProperCharacterToDialog(TutorialDialogCharacterType.SHIELDMAIDEN_GRAZYNKA);
			dialogLabel.GetComponent<TextFieldExtension>().SetTextOnLabel("TUTORIALDIALOG_12", true, false, false, false);
			break;
		case (TutorialManager.ETutorialState.DIALOG_BOX_14):
			SetProperCharacterToDialog(TutorialDialogCharacterType.SHIELDMAIDEN_GRAZYNKA);
			dialogLabel.GetComponent<TextFieldExtension>().SetTextOnLabel("TUTORIALDIALOG_13", true, false, false, false);
			break;
		case (TutorialManager.ETutorialState.DIALOG_BOX_15):
			SetProperCharacterToDialog(TutorialDialogCharacterType.KOWAL_JUZEK);
			dialogLabel.GetComponent<TextFieldExtension>().SetTextOnLabel("TUTORIALDIALOG_14", true, false, false, false);
			break;
		case (TutorialManager.ETutorialState.DIALOG_BOX_16):
			SetProperCharacterToDialog(TutorialDialogCharacterType.SHIELDMAIDEN_GRAZYNKA);
			dialogLabel.GetComponent<TextFieldExtension>().SetTextOnLabel("TUTORIALDIALOG_15", true, false, false, false);
			break;
		case (TutorialManager.ETutorialState.DIALOG_BOX_17):
			SetProperCharacterToDialog(TutorialDialogCharacterType.SHIELDMAIDEN_GRAZYNKA);
			dialogLabel.GetComponent<TextFieldExtension>().SetTextOnLabel("TUTORIALDIALOG_16", true, false, false, false);
			break;
		case (TutorialManager.ETutorialState.DIALOG_BOX_18):
			SetProperCharacterToDialog(TutorialDialogCharacterType.SHIELDMAIDEN_GRAZYNKA);
			dialogLabel.GetComponent<TextFieldExtension>().SetTextOnLabel("TUTORIALDIALOG_17", true, false, false, false);
			break;
		case (TutorialManager.ETutorialState.DIALOG_BOX_19):
			SetProperCharacterToDialog(TutorialDialogCharacterType.SHIELDMAIDEN_GRAZYNKA);
			dialogLabel.GetComponent<TextFieldExtension>().SetTextOnLabel("TUTORIALDIALOG_18", true, false, false, false);
			break;
		case (TutorialManager.ETutorialState.DIALOG_BOX_20):
			SetProperCharacterToDialog(TutorialDialogCharacterType.SHIELDMAIDEN_GRAZYNKA);
			dialogLabel.GetComponent<TextFieldExtension>().SetTextOnLabel("TUTORIALDIALOG_19", true, false, false, false);
			break;
		case (TutorialManager.ETutorialState.DIALOG_BOX_21):
			SetProperCharacterToDialog(TutorialDialogCharacterType.SHIELDMAIDEN_GRAZYNKA);
			dialogLabel.GetComponent<TextFieldExtension>().SetTextOnLabel("TUTORIALDIALOG_21", true, false, false, false);
			break;
		case (TutorialManager.ETutorialState.DIALOG_BOX_22):
			SetProperCharacterToDialog(TutorialDialogCharacterType.SHIELDMAIDEN_GRAZYNKA);
			dialogLabel.GetComponent<TextFieldExtension>().SetTextOnLabel("TUTORIALDIALOG_22", true, false, false, false);
			break;
		case (TutorialManager.ETutorialState.DIALOG_BOX_23):
			SetProperCharacterToDialog(TutorialDialogCharacterType.SHIELDMAIDEN_GRAZYNKA);
			dialogLabel.GetComponent<TextFieldExtension>().SetTextOnLabel("TUTORIALDIALOG_23", true, false, false, false);
			break;
		case (TutorialManager.ETutorialState.DIALOG_BOX_24):
			SetProperCharacterToDialog(TutorialDialogCharacterType.GRANDALF_ANDRZEJ);
			dialogLabel.GetComponent<TextFieldExtension>().SetTextOnLabel("TUTORIALDIALOG_24", true, false, false, false);
			break;
		case (TutorialManager.ETutorialState.DIALOG_BOX_25):
			SetProperCharacterToDialog(TutorialDialogCharacterType.GRANDALF_ANDRZEJ);
			dialogLabel.GetComponent<TextFieldExtension>().SetTextOnLabel("TUTORIALDIALOG_25", true, false, false, false);
			break;
		// Any state without a case leaves the label and portrait unchanged.
		default:
			break;
		}
	}
	
	/// <summary>
	/// Translates a speaker into a sprite name and applies it. A new enum value needs a case here,
	/// or the name stays at its initial value.
	/// </summary>
	private void SetProperCharacterToDialog(TutorialDialogCharacterType character) {
		string characterFileName = string.Empty;
		
		switch(character) {
		case (TutorialDialogCharacterType.GRANDALF_ANDRZEJ):
			characterFileName = "magik";
			break;
		case (TutorialDialogCharacterType.MUSTAGE_JANUSZ):
			characterFileName = "boss";
			break;
		case (TutorialDialogCharacterType.SHIELDMAIDEN_GRAZYNKA):
			characterFileName = "babeczka";
			break;
		case (TutorialDialogCharacterType.BUDOWNICZY_SEBA):
			characterFileName = "budowlaniec";
			break;
		case (TutorialDialogCharacterType.KOWAL_JUZEK):
			characterFileName = "blacksmith";
			break;
		case (TutorialDialogCharacterType.SZLAUFA_SABINA):
			characterFileName = "TentLady";
			break;
		}
		
		// Swaps the portrait by sprite name on every call, even when the speaker is the same as
		// before.
		Usefull.Sprite.ChangeSprite(dialogCharacter, characterFileName, string.Empty);
	}
}
