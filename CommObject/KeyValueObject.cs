/// <summary>
/// Serializable key/value pair used as one entry of CommObjectFunctions' table.
/// </summary>
[System.Serializable]
public class KeyValueObject 
{
	public System.Object keyObject=null;
	public System.Object valueObject=null;
}
