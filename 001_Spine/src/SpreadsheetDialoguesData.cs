/*
 * One serializable row with six string fields and one bool, each kept in a private serialized
 * field and exposed through a property that reads or writes it with no checks.
 */
using System;
using UnityEngine;

[Serializable]
public class SpreadsheetDialoguesData
{
    /// <summary>
    /// Dialogueid is stored as given; nothing here makes ids unique across rows or checks that one
    /// is set.
    /// </summary>
    [SerializeField]
    private string dialogueid;
    [SerializeField]
    private string charactername;
    [SerializeField]
    private string charactersprite;
    [SerializeField]
    private string placement;
    [SerializeField]
    private string block;
    /// <summary>
    /// closewithfire is the only non-string field and is false unless set.
    /// </summary>
    [SerializeField]
    private bool closewithfire;
    /// <summary>
    /// Nothing in this class checks or resolves the value stored in next, so whatever it names is
    /// left to the reading code.
    /// </summary>
    [SerializeField]
    private string next;

    [ExposeProperty]
    public string Dialogueid
    {
        get
        {
            return this.dialogueid;
        }
        set
        {
            this.dialogueid = value;
        }
    }

    [ExposeProperty]
    public string Charactername
    {
        get
        {
            return this.charactername;
        }
        set
        {
            this.charactername = value;
        }
    }

    [ExposeProperty]
    public string Charactersprite
    {
        get
        {
            return this.charactersprite;
        }
        set
        {
            this.charactersprite = value;
        }
    }

    [ExposeProperty]
    public string Placement
    {
        get
        {
            return this.placement;
        }
        set
        {
            this.placement = value;
        }
    }

    [ExposeProperty]
    public string Block
    {
        get
        {
            return this.block;
        }
        set
        {
            this.block = value;
        }
    }

    [ExposeProperty]
    public bool Closewithfire
    {
        get
        {
            return this.closewithfire;
        }
        set
        {
            this.closewithfire = value;
        }
    }

    [ExposeProperty]
    public string Next
    {
        get
        {
            return this.next;
        }
        set
        {
            this.next = value;
        }
    }
}
