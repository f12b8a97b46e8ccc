/*
 * Holds one connection record's settings, device counts, site address and two contacts as public
 * fields, with each field starting at a known default.
 */
using System.Web;
using System.Web.SessionState;
using System.Windows.Forms;

/// <summary>
/// Summary description for SimplicityConnection.
/// </summary>
public class SimplicityConnection
{
	public int serialPort, numberDevices, deviceType, ipaddress;
	public string name, SNID, buildingName, addressLine1, addressLine2, city, state, 
		zipCode, contact1, contact1Office, contact1Mobile, contact1Fax,
		contact2, contact2Office, contact2Mobile, contact2Fax;
	public int securityLevel;

	/// <summary>
	/// Sets every string field to "" and every int field to 0, so callers can read any field
	/// without checking for null.
	/// </summary>
	public SimplicityConnection()
	{
		serialPort = 0;
		numberDevices = 0;
		deviceType = 0;
		ipaddress = 0;
		name = "";
		SNID = "";
		buildingName = "";
		addressLine1 = "";
		addressLine2 = "";
		city = "";
		state = "";
		zipCode = "";
		contact1 = "";
		contact1Office = "";
		contact1Mobile = "";
		contact1Fax = "";
		contact2 = "";
		contact2Office = "";
		contact2Mobile = "";
		contact2Fax = "";
		securityLevel = 0;
	}
}
