/*
 * Starts KSoIntebServer under mono on a free localhost port with a temporary database file, as an
 * xUnit class fixture. Port and file stay fixed across Detener and Iniciar, so a restart keeps
 * both data and address.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Xunit;

namespace KSoIntebBD.Tests
{
    /// <summary>
    /// Runs the stand-in server with mono on a free port of localhost and a temporary database.
    /// </summary>
    public class Servidor : IDisposable
    {
        public string Puerto { get; }
        readonly string baseDatos = Path.GetTempFileName();
        Process proceso;

        public Servidor()
        {
            Puerto = PuertoLibre();
            Iniciar();
        }

        /// <summary>
        /// Port 0 makes the system pick a free port, which is released before returning, so another
        /// process could take it before the server binds.
        /// </summary>
        public static string PuertoLibre()
        {
            var escucha = new TcpListener(IPAddress.Loopback, 0);
            escucha.Start();
            var puerto = ((IPEndPoint)escucha.LocalEndpoint).Port;
            escucha.Stop();
            return puerto.ToString();
        }

        public void Iniciar()
        {
            var exe = typeof(Servidor).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "KSoIntebServer").Value;
            proceso = Process.Start(new ProcessStartInfo("mono", new[] { Path.GetFullPath(exe), Puerto, baseDatos }) { RedirectStandardOutput = true });
            // Waits for the server's first output line, printed once its host is open, so tests
            // never connect too early; null means the process ended first.
            Assert.NotNull(proceso.StandardOutput.ReadLine());
        }

        public void Detener()
        {
            proceso.Kill();
            proceso.WaitForExit();
        }

        public void Dispose()
        {
            Detener();
            File.Delete(baseDatos);
        }

        /// <summary>
        /// A KSoInteb joined as the desktop client joins it: Set_Appserver, then ProgramLogin.
        /// </summary>
        public KSoInteb Conectar()
        {
            var k = new KSoInteb();
            k.Set_Appserver("localhost", Puerto);
            Assert.Equal(0, k.ProgramLogin(new object[] { "ADMIN", "ADMIN" }, out _, out _));
            return k;
        }
    }
}
