/*
 * Writes a stat's category name and value into two text labels through their TextFieldExtension
 * components.
 */
using UnityEngine;

public class SecondaryStatControl : BaseControlContainer {
	
	public GameObject StatCategoryText;
	public GameObject StatValueText;
	

	public SecondaryStatControl() {
		
	}
	
	public void SetSecondaryStat(string categoryName, string value) {		
		StatCategoryText.GetComponent<TextFieldExtension>().SetTextOnLabel(categoryName);
		StatValueText.GetComponent<TextFieldExtension>().SetTextOnLabel(value);
	}
}
