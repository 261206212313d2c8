/*
 * Row type that extends ItemData with a locked flag and a prefabname string, both in private
 * serialized fields; locked is false unless set.
 */
using System;
using UnityEngine;

[Serializable]
public class SpreadsheetWeaponsData : ItemData
{
    [SerializeField]
    private bool locked;
    [SerializeField]
    private string prefabname;

    [ExposeProperty]
    public bool Locked
    {
        get
        {
            return this.locked;
        }
        set
        {
            this.locked = value;
        }
    }

    [ExposeProperty]
    public string Prefabname
    {
        get
        {
            return this.prefabname;
        }
        set
        {
            this.prefabname = value;
        }
    }
}
