using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace GARSAREX
{
    /// <summary>
    /// Potential place to store the important values of the network a PC might have.
    /// </summary>
    public class NetworkAdapter
    {
        /// <summary>MAC address</summary>
        public byte[] adapterMAC;
        /// <summary>IP address</summary>
        public string adapterIP;
        /// <summary>Subnet mask</summary>
        public string adapterSubnet;
        /// <summary>Gateway</summary>
        public string adapterGateway;
        /// <summary>Interface name from system control panel</summary>
        public string name;
        /// <summary>Adapter driver name</summary>
        public string adapterDescription;
        /// <summary>Type of network</summary>
        public NetworkInterfaceType interfaceType;

        /// <summary>
        /// Construct a NetworkAdapter instance with zeroed-out defaults, which will be set by another function.
        /// </summary>
        public NetworkAdapter()
        {
            adapterIP = "0.0.0.0";
            adapterSubnet = "0.0.0.0";
            adapterGateway = "0.0.0.0";
            // A 6-byte zeroed MAC keeps MacToString from failing when it gets a default adapter.
            adapterMAC = new byte[6];
            name = string.Empty;
            adapterDescription = "Unknown Adapter";
            interfaceType = NetworkInterfaceType.Ethernet;
        }
    }

    /// <summary>
    /// Potential place to store the important values of a cached attribute read, for which the IP could be the same for the next read.
    /// </summary>
    public class CachedAttribute
    {
        /// <summary>Object address</summary>
        public int obj;

        /// <summary>Attribute ID</summary>
        public int alid;

        /// <summary>Type indicator</summary>
        public bool haveType;
        /// <summary>Data type</summary>
        public ArcLink.PropertyType attrType;

        /// <summary>Class indicator</summary>
        public bool haveClass;
        /// <summary>Attribute class</summary>
        public ArcLink.AttributeClass attrClass;

        /// <summary>Nonvolatile (EEROM) indicator</summary>
        public bool haveEE;
        /// <summary>Attribute writable?</summary>
        public ArcLink.AttributeEE attrEE;

        /// <summary>Name indicator</summary>
        public bool haveName;
        /// <summary>Attribute name (as well as chars allow)</summary>
        public string attrName;

        /// <summary>Display units indicator</summary>
        public bool haveUnits;
        /// <summary>Display units</summary>
        public ArcLink.Units attrUnits;

        /// <summary>
        /// Initialise an instance for the given object and attribute; the remaining values begin empty
        /// </summary>
        /// <param name="obj">Object ID</param>
        /// <param name="alid">Attribute ID</param>
        public CachedAttribute(int obj, int alid)
        {
            // All the have* flags start false, so the matching attr* values mean nothing until
            // their flag is set.
            this.obj = obj;
            this.alid = alid;
        }
    }
}
