/*
 * Row type that extends ItemData, inheriting its id and cost fields, and adds one serialized
 * spritename string.
 */
using System;
using UnityEngine;

[Serializable]
public class SpreadsheetGearData : ItemData
{
    [SerializeField]
    private string spritename;

    [ExposeProperty]
    public string Spritename
    {
        get
        {
            return this.spritename;
        }
        set
        {
            this.spritename = value;
        }
    }
}
