using System;
using System.IO;
using PowerSource;

namespace GARSAREX.Tests
{
    /// <summary>The stand-in power source, started in-process on a free 127.0.0.1 port.</summary>
    public sealed class StandIn : IDisposable
    {
        public readonly PowerSourceServer Server;
        public Machine Machine => Server.Machine;

        public StandIn(Machine machine = null)
        {
            Server = new PowerSourceServer(machine ?? DefaultMachine()).Start();
        }

        /// <summary>The machine in the stand-in's data file.</summary>
        public static Machine DefaultMachine() => Machine.Load(Path.Combine(AppContext.BaseDirectory, "machine.json"));

        public GARSAREX_TcpConnection Tcp()
        {
            GARSAREX_TcpConnection cnx = new GARSAREX_TcpConnection("127.0.0.1", Server.Port);
            cnx.Connect();
            return cnx;
        }

        public void Dispose() => Server.Dispose();
    }
}
