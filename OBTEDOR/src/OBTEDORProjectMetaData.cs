/*
 * Holds one project's world settings and moves them to and from a JSON file. Both constructors
 * reset the fields through setDefaults, and the file-path constructor then calls LoadFromFile.
 * That constructor drops LoadFromFile's false result, so a missing or bad file leaves the defaults
 * or a partial load. SaveToFile writes every value as a JSON string, and LoadFromFile reads them
 * back through SimpleJSON's AsInt and AsBool.
 */
using UnityEngine;
using System;
using SimpleJSON;
using System.IO;

public class OBTEDORProjectMetaData
{
    public string projectID;
    public string worldTitle;
    public string worldStatus;
    public bool didCompleteTheWorld;
    public bool deniedByModeration;
    public int worldCharacterTheme;
    public int worldCharacterChoice;
    public OBTEDORProjectCompletionState complete;
    private const int METADATA_FILE_VERSION = 2;

    public OBTEDORProjectMetaData()
    {
        this.setDefaults();
    }

    public OBTEDORProjectMetaData(string filePath)
    {
        this.setDefaults();
        this.LoadFromFile(filePath);
    }

    /// <summary>
    /// Formats theme and choice as two zero-padded three-digit parts. A theme of 0 or below gives
    /// 001-001, and a choice of 0 or below becomes 1, so theme 12 with choice 0 yields 012-001.
    /// </summary>
    public static string CharacterStringForChoice(int theme, int choice)
    {
        string result = "001-001";

        if (theme > 0) {
            int newChoice = (choice > 0 ? choice : 1);
            result = theme.ToString("D3") + "-" + newChoice.ToString("D3");
        }

        return result;
    }

    public string CharacterString()
    {
        return OBTEDORProjectMetaData.CharacterStringForChoice(this.worldCharacterTheme,this.worldCharacterChoice);
    }
    
    /// <summary>
    /// projectID and complete are not set here, so they keep their field defaults: null and the
    /// enum's zero value.
    /// </summary>
    private void setDefaults()
    {
        this.worldTitle = "My New World";
        this.worldStatus = "local";
        this.worldCharacterTheme = 0;
        this.worldCharacterChoice = 0;
        this.didCompleteTheWorld = false;
        this.deniedByModeration = false;
    }

    public bool LoadFromFile(string filePath)
    {
        JSONNode n = null;

        string content;
        try {
            content = File.ReadAllText(filePath);
        } catch (Exception) {
            return false;
        }

        try {
            n = JSON.Parse(content);
        } catch (System.SystemException e) {
            Debug.Log("ERROR Parsing MetaData: "+e.Message);
            return false;
        }
        // Fields are assigned one by one, so an exception partway through leaves the earlier ones
        // updated. didCompleteTheWorld is stored under the key userTested, and deniedByModeration
        // under denied.
        try {
            this.worldCharacterTheme = n["worldCharacterTheme"].AsInt;
            this.worldCharacterChoice = n["worldCharacterChoice"].AsInt;
            this.worldTitle = n["worldTitle"].Value;
            this.worldStatus = n["worldStatus"].Value;
            this.didCompleteTheWorld = n["userTested"].AsBool;
            this.deniedByModeration = n["denied"].AsBool;
            this.complete = (OBTEDORProjectCompletionState)n["complete"].AsInt;

        } catch (System.Exception) {
            Debug.Log("ERROR Loading MetaData file: " + filePath);
            return false;
        }
        return true;
    }

    public bool SaveToFile(string filePath)
    {
        bool result = true;
        try
        {
            string content = "{}";
            JSONNode n = JSON.Parse(content);

            int worldTitle_length = (this.worldTitle != null ? this.worldTitle.Length : 0);
            int worldStatus_length = (this.worldStatus != null ? this.worldStatus.Length : 0);

            n["META_DATA_FILE_VERSION"] = OBTEDORProjectMetaData.METADATA_FILE_VERSION.ToString();

            // An empty or null title or status is left out of the written file, so that file has
            // no such key.
            if (worldTitle_length > 0) {
                n["worldTitle"] = this.worldTitle;
            }
            if (worldStatus_length > 0) {
                n["worldStatus"] = this.worldStatus;
            }
            n["worldCharacterTheme"] = this.worldCharacterTheme.ToString();
            n["worldCharacterChoice"] = this.worldCharacterChoice.ToString();
            // Booleans are stored through bool.ToString, which gives True or False.
            n["userTested"] = this.didCompleteTheWorld.ToString();
            n["denied"] = this.deniedByModeration.ToString();
            n["complete"] = ((int)this.complete).ToString();

            File.WriteAllText(filePath, n.ToString());
        } catch (System.Exception e) {
            Debug.Log("ERROR Saving metadata to: "+filePath+" ("+e.ToString()+")");
            result = false;
        }
        
        return result;
    }

}
