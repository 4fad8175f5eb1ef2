/*
 * Helpers shared by the test classes: a fresh folder of this run, waiting for a condition, and an
 * FTP server on 127.0.0.1 (Debian's pyftpdlib, user olu, password olu) serving a folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Tests
{
    static class TestSupport
    {
        // A fresh folder of this run for one test.
        public static string NewDir(string strName)
        {
            string strDir = Path.Combine(Environment.GetEnvironmentVariable("TEST_RUN_DIR"), "dirs", strName);
            if (Directory.Exists(strDir)) { Directory.Delete(strDir, true); }
            return Directory.CreateDirectory(strDir).FullName;
        }

        public static bool WaitFor(Func<bool> pDone)
        {
            for (int i = 0; i < 400 && !pDone(); i++) { Thread.Sleep(100); }
            return pDone();
        }
    }

    // By default serves the sample source in stubs/olu-source (the class fixture of OnlineUpgradeServiceTests).
    public class OluFtpServer : IDisposable
    {
        public static readonly string m_strSample = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/olu-source"));
        public readonly string m_strSite;
        public readonly int m_iPort;
        readonly Process m_pServer;

        public OluFtpServer() : this(m_strSample) { }

        internal OluFtpServer(string strDir)
        {
            var pListener = new TcpListener(IPAddress.Loopback, 0);
            pListener.Start();
            m_iPort = ((IPEndPoint)pListener.LocalEndpoint).Port;
            pListener.Stop();
            m_pServer = Process.Start(new ProcessStartInfo("/usr/bin/python3", "-m pyftpdlib -i 127.0.0.1 -p " + m_iPort + " -u olu -P olu -d " + strDir)
                { UseShellExecute = false, RedirectStandardError = true });
            m_pServer.BeginErrorReadLine();
            m_strSite = "ftp://olu:olu@127.0.0.1:" + m_iPort;
            Assert.True(TestSupport.WaitFor(() => { try { new TcpClient("127.0.0.1", m_iPort).Close(); return true; } catch (SocketException) { return false; } }));
        }

        public void Dispose() { m_pServer.Kill(); m_pServer.WaitForExit(); }
    }
}
