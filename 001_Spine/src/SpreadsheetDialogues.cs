/*
 * Unity asset holding a sheet name and a worksheet name, both serialized but hidden in the
 * Inspector, plus a visible array of SpreadsheetDialoguesData rows.
 */
using System;
using UnityEngine;

[Serializable]
public class SpreadsheetDialogues : ScriptableObject
{
    [SerializeField, HideInInspector] public string sheetName = string.Empty;
    [HideInInspector, SerializeField] public string worksheetName = string.Empty;
    public SpreadsheetDialoguesData[] dataArray;

    [ExposeProperty]
    public string SheetName
    {
        get
        {
            return this.sheetName;
        }
        set
        {
            this.sheetName = value;
        }
    }

    [ExposeProperty]
    public string WorksheetName
    {
        get
        {
            return this.worksheetName;
        }
        set
        {
            this.worksheetName = value;
        }
    }

    /// <summary>
    /// OnEnable runs when Unity creates or loads the asset, so dataArray is replaced with an empty
    /// array if it is null.
    /// </summary>
    void OnEnable()
    {
        if( dataArray == null )
        {
            dataArray = new SpreadsheetDialoguesData[0];
        }
    }
}
