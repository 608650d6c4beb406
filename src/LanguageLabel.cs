/*
 * Caches the Text component's starting string in Awake as a lookup key. When a language is set, it
 * replaces the shown text with GetLocalizedText of that key.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class LanguageLabel : GameViewBehaviour, ILanguageSetHandler
{
	string fieldKey;
	Text text = null;

	void Awake()
	{
		base.Awake();

		text = GetComponent<Text>();
		fieldKey = text.text;
	}

	void OnEnable()
	{

	}

	public string GetFieldKey()
	{
		// An empty cached key falls back to the component's current text, fetching the component
		// first if Awake has not run yet.
		if(!string.IsNullOrEmpty(fieldKey))
		{
			return fieldKey;
		}

		if(text == null)
		{
			text = GetComponent<Text>();
		}
		return text.text;
	}

	public void OnLanguageSet(LanguageController.Language oldLanguage, LanguageController.Language newLanguage)
	{
        text.text = GetLocalizedText(fieldKey);
	}
}
