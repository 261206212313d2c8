/*
 * One serializable row that pairs a from level name and spawn id with a to level name and spawn
 * id, each kept in a private serialized field and read or written through its property.
 */
using System;
using UnityEngine;

[Serializable]
public class SpreadsheetConnectionsData
{
    /// <summary>
    /// The setters store whatever string they are given, with no checks for null, empty or
    /// duplicate values, so any rules about matching levels or spawn ids are up to the code that
    /// reads these rows.
    /// </summary>
    [SerializeField]
    private string fromlevelname;
    [SerializeField]
    private string fromspawnid;
    [SerializeField]
    private string tolevelname;
    [SerializeField]
    private string tospawnid;

    [ExposeProperty]
    public string Fromlevelname
    {
        get
        {
            return this.fromlevelname;
        }
        set
        {
            this.fromlevelname = value;
        }
    }

    [ExposeProperty]
    public string Fromspawnid
    {
        get
        {
            return this.fromspawnid;
        }
        set
        {
            this.fromspawnid = value;
        }
    }

    [ExposeProperty]
    public string Tolevelname
    {
        get
        {
            return this.tolevelname;
        }
        set
        {
            this.tolevelname = value;
        }
    }

    [ExposeProperty]
    public string Tospawnid
    {
        get
        {
            return this.tospawnid;
        }
        set
        {
            this.tospawnid = value;
        }
    }
}
