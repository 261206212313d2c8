/*
 * One serializable row with a name and three integer stats, life, coinvalue and meleedamage, each
 * in a private serialized field behind a property that reads or writes it.
 */
using System;
using UnityEngine;

[Serializable]
public class SpreadsheetEnemiesData
{
    [SerializeField]
    private string name;
    /// <summary>
    /// The int setters accept any value, including zero or negatives, and unset fields stay 0.
    /// </summary>
    [SerializeField]
    private int life;
    [SerializeField]
    private int coinvalue;
    [SerializeField]
    private int meleedamage;

    [ExposeProperty]
    public string Name
    {
        get
        {
            return this.name;
        }
        set
        {
            this.name = value;
        }
    }

    [ExposeProperty]
    public int Life
    {
        get
        {
            return this.life;
        }
        set
        {
            this.life = value;
        }
    }

    [ExposeProperty]
    public int Coinvalue
    {
        get
        {
            return this.coinvalue;
        }
        set
        {
            this.coinvalue = value;
        }
    }

    [ExposeProperty]
    public int Meleedamage
    {
        get
        {
            return this.meleedamage;
        }
        set
        {
            this.meleedamage = value;
        }
    }
}
