/*
 * Keeps user names and password hashes in the forms credentials section of an XML configuration
 * file. Passwords are stored as uppercase hex MD5 digests of their ASCII bytes. addUserToFile
 * inserts a user element, removeUserFromFile deletes entries by name, and verifyUser looks a name
 * up and compares the stored hash. Each method reloads the file from the relative path and saves
 * its own changes, so calls share no in-memory state beyond the two constants.
 */
using System;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml;
using System.Text;
using System.Security;
using System.Security.Cryptography;

/// <summary>
///		Summary description for AuthenticationUtility.
/// </summary>
public class AuthenticationUtility:System.Web.UI.UserControl
{
    /// <summary>
    /// XPath of the forms element; addUserToFile adds a user to each of its child nodes.
    /// </summary>
    const string XML_NODE_LIST = "configuration/system.web/authentication/forms";
	const string CONFIG_FILE = "authentication/Web.Config";

    private byte[] getMD5Hash(byte[] data)
    {
        MD5 md5 = new MD5CryptoServiceProvider();
        byte[] result = md5.ComputeHash(data);
        return result;
    }

    private string getPasswordHashString(string password)
    {
        ASCIIEncoding ascii = new ASCIIEncoding();

        // ASCIIEncoding replaces characters outside 0–127 with '?', so such passwords hash as if
        // typed with question marks.
        byte[] passwordBytes = ascii.GetBytes(password);

        byte[] hash = getMD5Hash(passwordBytes);

        // BitConverter gives uppercase pairs such as "9F-86-D0"; stripping dashes leaves a
        // 32-character hex string for the 16-byte digest.
        string result = BitConverter.ToString(hash).Replace("-", "");
        return result;
    }

    public void addUserToFile(string newUser, string password) 
    {
        string pswd = this.getPasswordHashString(password);
    
		XmlDocument xmldoc = new XmlDocument();
		xmldoc.Load(CONFIG_FILE);
		XmlNodeList xmlnode = xmldoc.SelectSingleNode(XML_NODE_LIST).ChildNodes;
			
		// The file is saved after each insertion; a child with no children gets the element at its
		// start, since InsertAfter with a null reference inserts first.
		foreach(XmlNode credentials in xmlnode) 
		{
			XmlElement elem = xmldoc.CreateElement("user");
			XmlAttribute usr = elem.SetAttributeNode("name", "");
			usr.Value = newUser;
            XmlAttribute pas = elem.SetAttributeNode("password", "");
			pas.Value = pswd;
			credentials.InsertAfter(elem, credentials.FirstChild);
			xmldoc.Save(CONFIG_FILE);
		}
    }

	private void removeUserFromFile(String user) 
	{
        XmlDocument xmldoc = new XmlDocument();
	    xmldoc.Load(CONFIG_FILE);
		
		XmlNode credNode = xmldoc.SelectSingleNode("configuration/system.web/authentication/forms/credentials");
		XmlNodeList xmlnode = credNode.ChildNodes;
		Console.WriteLine(credNode.Name);
		
	    foreach(XmlNode userNode in xmlnode) 
		{
            Console.WriteLine(userNode.Attributes[0].Value);
			// The first attribute is taken as the name, compared case-sensitively.
			if (userNode.Attributes[0].Value.Equals(user)) 
			{
				Console.WriteLine(userNode.Name);
				Console.WriteLine("val=" + userNode.Attributes[0].Value);
				credNode.RemoveChild(userNode);
			}
			xmldoc.Save(CONFIG_FILE);
		}
	}

    public bool verifyUser(string username, string password)
    {
        string pwd = "";
        XmlDocument xmldoc = new System.Xml.XmlDocument();
        xmldoc.Load(CONFIG_FILE);
        XmlNodeList xNode = xmldoc.SelectSingleNode("configuration/system.web/authentication/forms/credentials").ChildNodes;

        foreach (XmlNode userNode in xNode)
        {
            Console.WriteLine(userNode.Attributes[0].Value);
            if (userNode.Attributes[0].Value.Equals(username))
            {
                // The second attribute is taken as the stored hash.
                pwd = userNode.Attributes[1].Value;
                break;
            }
        }

        // The comparison is case-sensitive, so stored hashes must be uppercase hex as produced by
        // getPasswordHashString.
        if (this.getPasswordHashString(password).Equals(pwd))
        {
            Console.Write("equals");
            return true;
        }
        else
        {
            Console.Write("NOT equals");
            return false;
        }
    }

    // Main -----------------------------------------------
    public static void Main(string[] args)
    {
    }
}
