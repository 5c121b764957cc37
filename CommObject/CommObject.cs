/*
 * Serializable holder for an untyped parameter list and a display string; Main only constructs
 * one.
 */
using System.Collections;
using System;

[Serializable]
public class CommObject {
    public ArrayList parameterList;
    public string displayStr;

    static public void Main(string [] args)
    {
	    CommObject commObject = new CommObject();
    }

    public CommObject()
    {
    }
}
