/*
 * Unity asset with a hidden, serialized sheet name and worksheet name, plus a visible array of
 * SpreadsheetGearData rows.
 */
using System;
using UnityEngine;

[Serializable]
public class SpreadsheetGear : ScriptableObject
{
    [SerializeField, HideInInspector] public string sheetName = string.Empty;
    [HideInInspector, SerializeField] public string worksheetName = string.Empty;
    public SpreadsheetGearData[] dataArray;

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
    /// When Unity creates or loads the asset, OnEnable turns a null dataArray into an empty array,
    /// so callers never have to handle null.
    /// </summary>
    void OnEnable()
    {
        if( dataArray == null )
        {
            dataArray = new SpreadsheetGearData[0];
        }
    }
}
