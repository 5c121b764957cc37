/// <summary>
/// Keeps six named fields in a Hashtable, seeded from a default list of KeyValueObject pairs, and
/// converts that table to and from KeyValueObject lists or arrays. The constructor calls
/// initHashtable, which builds defaultValues and passes each pair to addElement, so every default
/// key exists before any setHashtable call. setHashtable overwrites matching keys and adds new ones
/// without clearing the rest. getArrayList and getObjectArrayList return the table's entries in
/// Hashtable enumeration order, which need not match insertion order.
/// </summary>
public class CommObjectFunctions
{
	private const int START_PROB = 0;
	
	private const int NO_OF_PROBS = 1;
	
	
	private System.Collections.Hashtable probTable;
	private System.Collections.ArrayList defaultValues=null;
	
	
	
	private string displayStr="";
	
	public CommObjectFunctions()
	{
		initHashtable();
	}
	
	
	private void setDefaultArrayList()
	{
		//Set the Default Values
		this.defaultValues= new System.Collections.ArrayList();
		
		KeyValueObject keyVal=new KeyValueObject();
		keyVal.keyObject="nonce";
		// nonce defaults to the string "-1" while cpuLoad defaults to the boxed int -1, so callers
		// reading them must cast to different types.
		keyVal.valueObject="-1";
		this.defaultValues.Add(keyVal);
		
		
		keyVal=new KeyValueObject();
		keyVal.keyObject="cpuLoad";
		keyVal.valueObject=-1;
		this.defaultValues.Add(keyVal);
		
		
		keyVal=new KeyValueObject();
		System.Collections.ArrayList temp=new System.Collections.ArrayList();
		
		// Inserting at 0 and then at 1 into the empty list appends, giving problemList [0, 10];
		// inserting at index 1 first would throw because it exceeds Count.
		temp.Insert( START_PROB, 0 );
		temp.Insert( NO_OF_PROBS, 10);
		
		keyVal.keyObject="problemList";
		keyVal.valueObject=temp;
		this.defaultValues.Add(keyVal);
		
		
		keyVal=new KeyValueObject();
		keyVal.keyObject="serArr";
		// A null value is stored under serArr, so getElement cannot tell this default apart from a
		// missing key.
		keyVal.valueObject=null;
		this.defaultValues.Add(keyVal);
		
		keyVal=new KeyValueObject();
		keyVal.keyObject="errMsg";
		keyVal.valueObject="";
		this.defaultValues.Add(keyVal);
		
		
		keyVal=new KeyValueObject();
		keyVal.keyObject="appName";
		keyVal.valueObject="";
		this.defaultValues.Add(keyVal);
		
	}
	
	private int getLength()
	{
		return this.defaultValues.Count;
	}
	
	
 	private void initHashtable()
	{
		setDefaultArrayList();
		
		this.probTable= new System.Collections.Hashtable();
		for( int i=0;i<getLength();i++ ) 
		{
			KeyValueObject tempObj= (KeyValueObject) this.defaultValues[i];
			addElement(tempObj.keyObject,tempObj.valueObject);
		}
		
	}
	
	/// <summary>
	/// Each item must be a KeyValueObject or the cast throws; later items with the same key
	/// overwrite earlier ones, and keys absent from the list keep their current values.
	/// </summary>
	public void setHashtable(System.Collections.ArrayList list)
	{
		System.Collections.IEnumerator  en = list.GetEnumerator();
		
		while(en.MoveNext())
		{
			KeyValueObject tempObj= (KeyValueObject) en.Current;
			this.addElement(tempObj.keyObject,tempObj.valueObject);
		}
	}
	
	public void setHashtable(object[] objectArray)
	{
		System.Collections.ArrayList list= new System.Collections.ArrayList();
		for( int i=0;i<objectArray.Length;i++ )
		{
			list.Add(objectArray[i]);
		}
		
		setHashtable(list);
	}
	
	public System.Collections.Hashtable getHashtable()
	{
		return this.probTable;
	}
	
	public System.Collections.ArrayList getArrayList()
	{
		System.Collections.ArrayList list= new System.Collections.ArrayList();
		System.Collections.IDictionaryEnumerator  en = this.probTable.GetEnumerator();
		
		while(en.MoveNext())
		{
			KeyValueObject tempObj= new KeyValueObject();
			tempObj.keyObject=en.Key;
			tempObj.valueObject=en.Value;
			
			list.Add(tempObj);
		}
		
		return list;
	}
	
	public System.Object[] getObjectArrayList()
	{
		object[] objArray= new System.Object[this.probTable.Count];
		int i=0;
		System.Collections.IDictionaryEnumerator  en = this.probTable.GetEnumerator();
		
		while(en.MoveNext())
		{
			KeyValueObject tempObj= new KeyValueObject();
			tempObj.keyObject=en.Key;
			tempObj.valueObject=en.Value;
			
			objArray[i++]=tempObj;
		}
		
		return objArray;
	}
	
	
	public System.Object getElement(System.Object keyObj)
	{
		System.Object o=null;
		if(this.probTable.ContainsKey(keyObj))
		{
			o=this.probTable[keyObj];
		}
		return o;
	}
	
	
	public void addElement(object keyObj,object valueObj)
	{
		// Hashtable.Add throws on an existing key, so removing first turns this into an overwrite.
		if(this.hasKey(keyObj))
		{
			removeElement(keyObj);
		}
		
		this.probTable.Add(keyObj,valueObj);
	}
	
	public bool hasKey(object keyObj)
	{
		return this.probTable.Contains(keyObj);
	}
	
	
	public void removeElement(object keyObj)
	{
		if(this.probTable.ContainsKey(keyObj))
		{
			this.probTable.Remove(keyObj);
		}
	}
	
	public string toString()
	{
		// Reset on every call; with the defaults the result is "-1 \tcpuLoad-1startProb and
		// noofprobs : 010 \tserArr: \terrMsg: \tappName:", since null concatenates as empty and
		// list items get no separator.
		displayStr=""+getElement("nonce");
		
		displayStr+=" \tcpuLoad";

		this.displayStr+=getElement("cpuLoad");
 		
		this.displayStr+="startProb and noofprobs : ";
		// An ArrayList on the server, an object[] on the client; throws if problemList was removed,
		// since getElement then returns null.
		System.Collections.IEnumerable list=(System.Collections.IEnumerable)getElement("problemList");
		System.Collections.IEnumerator en=list.GetEnumerator();
		while(en.MoveNext())
		{
			this.displayStr+=""+(en.Current);
		}
		 
		this.displayStr+=" \tserArr:";
		this.displayStr+=getElement("serArr");
 		 
		this.displayStr+=" \terrMsg:";
		this.displayStr+=getElement("errMsg");
 		
		this.displayStr+=" \tappName:";
		this.displayStr+=getElement("appName");
 		
		
		return this.displayStr;
	}
	 
	
	public static void Main(System.String[] args)
	{
		
	}
}
