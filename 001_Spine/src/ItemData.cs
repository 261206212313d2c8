/*
 * Abstract serializable base that stores an item id and a cost in protected fields Unity
 * serializes; subclasses add their own fields and may override the virtual properties.
 */
using System;
using UnityEngine;

[Serializable] //abstract class
public abstract class ItemData
{
    [SerializeField]
    protected string itemid;
    [SerializeField]
    protected int cost;

    [ExposeProperty]
    public virtual string Itemid
    {
        get
        {
            return this.itemid;
        }
        set
        {
            this.itemid = value;
        }
    }

    [ExposeProperty]
    public virtual int Cost
    {
        get
        {
            return this.cost;
        }
        set
        {
            this.cost = value;
        }
    }
}
