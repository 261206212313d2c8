/*
 * Unity asset holding a sheet name, a worksheet name and an array of SpreadsheetConnectionsData
 * rows; the two name fields are serialized but hidden in the Inspector, while the row array stays
 * visible.
 */
using System;
using UnityEngine;

[Serializable]
public class SpreadsheetConnections : ScriptableObject
{
    [HideInInspector, SerializeField] public string sheetName = string.Empty;
    [SerializeField, HideInInspector] public string worksheetName = string.Empty;
    public SpreadsheetConnectionsData[] dataArray;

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
    /// Unity calls OnEnable when the asset is created or loaded, so code reading dataArray gets an
    /// empty array instead of null.
    /// </summary>
    void OnEnable()
    {
        if( dataArray == null )
        {
            dataArray = new SpreadsheetConnectionsData[0];
        }
    }
}
