// Connects to a power source, lists its objects, writes an attribute and reads it back.
// Usage: ListObjects [address] [port]
using System;
using GARSAREX;
using GARSAREX.ArcLink;

namespace ListObjects
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : "127.0.0.1";
            // An argument that is not a whole number makes int.Parse throw; with no arguments the
            // port defaults to 4321 and the address to 127.0.0.1.
            int port = args.Length > 1 ? int.Parse(args[1]) : 4321;

            GARSAREX_TcpConnection cnx = new GARSAREX_TcpConnection(address, port);
            cnx.Connect();
            foreach (int obj in cnx.SearchObjects())
            {
                // A class number with no matching ObjectClass member prints as its number.
                ObjectClass objClass = (ObjectClass)cnx.ReadShortAttribute(obj, Attributes.General.ClassID);
                // Objects without a ModuleModelName attribute still get a line, with an empty
                // model.
                string model = cnx.AttributeExists(obj, Attributes.General.ModuleModelName) ? cnx.ReadStringAttribute(obj, Attributes.General.ModuleModelName) : "";
                Console.WriteLine("Object {0}: {1} {2}", obj, objClass, model);
            }

            // The workpoint is written as text, and the read-back shows the value the device
            // actually holds.
            int wc = cnx.SearchForObject(ObjectClass.WeldCont);
            Console.WriteLine("{0} = {1}", cnx.ReadAttributeName(wc, Attributes.WeldController.Workpoint), cnx.ReadAttribute(wc, Attributes.WeldController.Workpoint));
            cnx.WriteAttribute(wc, Attributes.WeldController.Workpoint, "275.5");
            Console.WriteLine("Written 275.5, read back {0}", cnx.ReadAttribute(wc, Attributes.WeldController.Workpoint));
            cnx.Disconnect();
        }
    }
}
