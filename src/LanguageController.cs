/*
 * Loads a language dictionary from an XML resource and looks up localized strings by key.
 * LanguageSchema is the XmlSerializer shape of that file: a Dictionary element holding
 * LanguageEntry items, each with KEY and VALUE. The controller registers itself in Awake, loads
 * English in Start, and after each load notifies ILanguageSetHandler implementers such as
 * GameViewData.
 */
using System;
using UnityEngine;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Collections.Generic;

[Serializable]
[XmlRoot("LanguageSchema")]
public class LanguageSchema {
    [XmlArray("Dictionary"), XmlArrayItem("LanguageEntry")]
    public List<LanguageEntry> Dictionary;

    [Serializable]
    public class LanguageEntry {
        [XmlElement("KEY")]
        public string key;
        [XmlElement("VALUE")]
        public string value;
    }

}

public class LanguageController : GameViewBehaviour {

    public enum Language { None, English, Finnish }

    public Language currentLanguage;
    List<LanguageSchema.LanguageEntry> currentDictionary;

    protected override void Awake() {
        base.Awake();
        GameViewBehaviour.languageController = this;
    }

    void Start() {
        SetLanguage(Language.English);
    }

    /// <summary>
    /// Only English and Finnish map to a file, under Resources at i18n/dictionary.en or
    /// i18n/dictionary.fi. Any other value returns without changing anything.
    /// </summary>
    void SetLanguage(Language newLanguage) {
        string key = string.Empty;
        switch (newLanguage)
        {
            case Language.English: key = "dictionary.en"; break;
            case Language.Finnish: key = "dictionary.fi"; break;
            default: return;
        }

        var file = Resources.Load("i18n/" + key) as TextAsset;

        using (var stream = new MemoryStream(file.bytes)) {
            XmlSerializer serializer = new XmlSerializer(typeof(LanguageSchema));
            LanguageSchema result = serializer.Deserialize(stream) as LanguageSchema;
            if (result == null) {
                Debug.LogError("schema not found! " + newLanguage);
            }

            currentDictionary = result.Dictionary;
        }

        // The language changes only after the new dictionary is in place, and handlers receive
        // both the old and the new language.
        Language oldLanguage = currentLanguage;
        currentLanguage = newLanguage;

        BroadcastToAllGameObjectsWithInterface<ILanguageSetHandler>(
            (x, y) => {
                x.OnLanguageSet(oldLanguage, newLanguage);
            }
        );
    }

    /// <summary>
    /// Finds the first entry whose key matches, ignoring case, and replaces %PLAYERNAME with
    /// StaticGameUtility.username. An unknown key, or having no dictionary loaded, returns the key
    /// itself.
    /// </summary>
    public string GetText(string fieldKey) {
        if (currentDictionary == null)
        {
            Debug.LogWarning("No dictionary!");
            return fieldKey;
        }
        for (int i = 0; i < currentDictionary.Count; i++) {
            if (currentDictionary[i].key.ToLower() == fieldKey.ToLower()) {
                var ret = currentDictionary[i].value;

                ret = ret.Replace("%PLAYERNAME", StaticGameUtility.username);

                return ret;
            }
        }
        Debug.LogWarning("no language field found! " + currentLanguage + " " + fieldKey);
        return fieldKey;
    }
}
