using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmNoemaBD;
using Xunit;

namespace KNmNoemaBD.Tests
{
    /// <summary>
    /// Each test drives KNmNoema as the desktop application does, against the stand-in application
    /// server opened in this process on a free loopback port.
    /// </summary>
    public class KNmNoemaTests : IDisposable
    {
        readonly int port = FreePort();
        readonly ServiceHost host;
        readonly KNmNoema noema = new KNmNoema();

        public KNmNoemaTests()
        {
            host = KNmNoemaWCF.Program.Open(port);
        }

        public void Dispose()
        {
            host.Abort();
        }

        static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        void Login(string user = "ana")
        {
            noema.Set_Appserver("localhost", port.ToString());
            object dataOut;
            string error;
            Assert.Equal(0, noema.ProgramLogin(new object[] { user, "clave" }, out dataOut, out error));
        }

        object[] Sql(params object[] dataIn)
        {
            object dataOut;
            string error;
            Assert.Equal(0, noema.EjecutarSQL(dataIn, out dataOut, out error));
            return (object[])dataOut;
        }

        [Fact]
        public void LoginAcceptsUserAndRejectsEmptyOne()
        {
            noema.Set_Appserver("localhost", port.ToString());
            object dataOut;
            string error;
            Assert.Equal(1, noema.ProgramLogin(new object[] { "", "clave" }, out dataOut, out error));
            Assert.Equal("Usuario requerido", error);

            Assert.Equal(0, noema.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, (object[])dataOut);
            Assert.Equal(new object[] { 42L, "ANA" }, Sql("SELECT 6 * 7, upper(?)", "ana"));
        }
    }
}
