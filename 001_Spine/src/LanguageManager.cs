/*
 * Loads a key:text table for the system language from a Resources text asset, falls back to
 * English, and serves lookups from it. The singleton loads on first access, setLanguage can reload
 * it later, and getText marks missing keys instead of failing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class LanguageManager
{
    private static LanguageManager mInstance = null;
    public static LanguageManager getInstance()
    {
        if (mInstance == null)
        {
            mInstance = new LanguageManager();
        }
        return mInstance;
    }
    
    private Dictionary<string, string> mEntries;

    private string mCurrentLanguage;

    private LanguageManager()
    {
        mEntries = new Dictionary<string, string>();
        init();
    }

    public bool init()
    {
        string language = Application.systemLanguage.ToString();
        // Crap temporal
        if (language == "brazilian")
        {
            language = "portuguese";
        }
        this.setLanguage(language);
        return true;
    }

    private const string DefaultLanguage = "english";

    public void setLanguage(string language)
    {
        mCurrentLanguage = language;

        TextAsset textAsset = (TextAsset)Resources.Load("languages/" + mCurrentLanguage);
        if (textAsset == null)
        {
            // If the fallback asset is also absent, textAsset stays null and reading its text
            // throws.
            mCurrentLanguage = DefaultLanguage;
            textAsset = (TextAsset)Resources.Load("languages/" + mCurrentLanguage);
        }

        StringReader tr = new StringReader(textAsset.text);
        string line = null;
        while ((line = tr.ReadLine()) != null)
        {
            // Only the first colon splits, so "greet:Hi: there" gives the key "greet" and the text
            // "Hi: there"; lines without a colon are skipped.
            int splitIndex = line.IndexOf(':');
            if (splitIndex < 0)
            {
                continue;
            }
            string key = line.Substring(0, splitIndex);
            string text = line.Substring(splitIndex + 1);
            // Entries are not cleared first, so keys missing from a newly set language keep the
            // earlier language's text.
            mEntries[key] = text;
        }
    }

    public string getText(string tag)
    {
        if (mEntries.ContainsKey(tag))
        {
            return mEntries[tag];
        }

        // A missing key such as "score" comes back as "<score>".
        return "<" + tag + ">";
    }
}
