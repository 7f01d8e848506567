/*
 * Fills the localised strings into a credits Text once, in Awake. Placeholder keys written in the
 * Text's content are replaced with their translations from the localisation table, and the whole
 * string is assigned back in a single step.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class CreditsLocalisation : MonoBehaviour {

	public Text m_CreditsText;
	public int m_NumberOfTitles=24;


	void Awake () {
		string partOfKey="CreditTitle";
		string newText=m_CreditsText.text;
		string keyText;
		string looseTranslationText;
		
		keyText=ScriptLocalization.Get("Legal1");
		newText=newText.Replace("Legal1",keyText);
		// Each title placeholder is matched together with the "<" that follows it, so
		// "CreditTitle1<" cannot match inside "CreditTitle12<". The fallbacks for 25 and 26 only
		// run if m_NumberOfTitles is at least that large; the default of 24 stops at 24.
		for (int i = 1; i < (m_NumberOfTitles+1); i++) {
			keyText=ScriptLocalization.Get(partOfKey+i.ToString());
			// When the translation is blank, the placeholder stays in the text, except for the two
			// indices that have English fallbacks.
			if(keyText.Trim()!=string.Empty){
				newText=newText.Replace(partOfKey+i.ToString()+"<",keyText+"<");
			}else{
				if(i==25){
					looseTranslationText="Original Concept";
					newText=newText.Replace(partOfKey+i.ToString()+"<",looseTranslationText+"<");
				}
				if(i==26){
					looseTranslationText="Audio";
					newText=newText.Replace(partOfKey+i.ToString()+"<",looseTranslationText+"<");
				}

			}
		}
		m_CreditsText.text=newText;
	}
}
