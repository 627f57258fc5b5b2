/*
 * Finds and, when needed, provisions the HTTPS server certificate for the web host.
 * LoadCertificateFromStore searches the local machine's personal store by host name and friendly
 * name. When that finds nothing, RunCertificationCompanion starts an external helper elevated and
 * blocks the calling thread until the helper's Exited handler stores its exit code and signals the
 * event. That event and the exit-code field are static and shared by every call.
 * GetHttpsCertSecretFromConfigFile separately turns an encoded key file into a password string.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Collections.Concurrent;
using System.Diagnostics;
using VisuPress.Extensions;
using VisuPress.Serializing;
using Microsoft.Extensions.FileProviders;
using System.IO;
using System.Runtime.InteropServices;

namespace SolleVo
{
    public static class Certification
    {
        /// <summary>
        /// Created signalled. RunCertificationCompanion resets it before starting the helper, and
        /// OnCertCompanion_Exited sets it again, which releases the waiting thread.
        /// </summary>
        private static System.Threading.ManualResetEvent SignalEvent_CertCompanionFinished = new System.Threading.ManualResetEvent(true);
        /// <summary>
        /// Holds the last exit code written by OnCertCompanion_Exited; -1 remains until an exit has
        /// been recorded.
        /// </summary>
        private static int m_nExitCode = -1;

        /* Wrapper Classes für Win32 Funktionen */
        private enum WTS_CONNECTSTATE_CLASS
        {
            /// <summary>
            /// Implicit values start at 0 and count up in declaration order, matching the native
            /// WTS connect-state integers.
            /// </summary>
            WTSActive,
            WTSConnected,
            WTSConnectQuery,
            WTSShadow,
            WTSDisconnected,
            WTSIdle,
            WTSListen,
            WTSReset,
            WTSDown,
            WTSInit
        }

        private struct WTS_SESSION_INFO
        {
            public UInt32 SessionID;
            public String pWinStationName;
            public WTS_CONNECTSTATE_CLASS State;
        }

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSEnumerateSessions(
            IntPtr hServer,
            int Reserved,
            int Version,
            ref IntPtr ppSessionInfo,
            ref Int32 pCount);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern void WTSFreeMemory(IntPtr pMemory);

        //Required to get the user token of the user logged on the console/RDP session.
        [DllImport("wtsapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool WTSQueryUserToken(uint sessionId, out IntPtr Token);

        /// <summary>
        /// Reads the whole file as text, Base64-decodes it, decompresses the bytes with
        /// ByteCompress, decodes them as UTF-8 and deserializes that JSON as a string. A null file
        /// yields null. Any failure along the way, such as bad Base64, a decompression or JSON
        /// error, or an unreadable file, is swallowed and also yields null, so callers cannot tell
        /// a missing file from a corrupt one.
        /// </summary>
        public static async System.Threading.Tasks.Task<string> GetHttpsCertSecretFromConfigFile(IFileInfo certKeyFile)
        {
            if (certKeyFile == null)
            {
                return null;
            }

            string sPassword = null;

            try
            {
                string sCommonKeyGuid = null;
                using (Stream fileStream = certKeyFile.CreateReadStream())
                {
                    StreamReader fsReader = new StreamReader(fileStream);
                    sCommonKeyGuid = fsReader.ReadToEnd();
                }

                if(sCommonKeyGuid != null)
                {
                    var splittedBytes = Convert.FromBase64String(sCommonKeyGuid);
                    var compressedBytes = ByteCompress.Decompress(splittedBytes);

                    sCommonKeyGuid = Encoding.UTF8.GetString(compressedBytes);
                }

                var pwd = await CustomSerializer.DeserializeJson<string>(sCommonKeyGuid, false);
                sPassword = pwd;
            }
            catch (Exception)
            {
                return null;
            }

            return sPassword;
        }

        /// <summary>
        /// Returns the first certificate in LocalMachine\My whose subject contains "CN=" plus the
        /// host name, whose friendly name matches exactly, and whose NotAfter is later than local
        /// now; otherwise it returns null. The Contains test also accepts longer names: for host
        /// srv01, a subject of CN=srv01.corp passes.
        /// </summary>
        public static X509Certificate2 LoadCertificateFromStore(string hostname, string certificateFriendlyNameToSearch)
        {
            X509Certificate2 resultingCert = null;

            try
            {
                using (X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine))
                {
                    store.Open(OpenFlags.ReadOnly);
                    X509Certificate2Collection certCollection = store.Certificates
                        .Find(X509FindType.FindBySubjectName, hostname, true);

                    foreach (X509Certificate2 cert in certCollection)
                    {
                        if (cert.Subject.Contains("CN=" + hostname) && cert.FriendlyName == certificateFriendlyNameToSearch && cert.NotAfter > DateTime.Now)
                        {
                            return cert;
                        }
                    }
                }
            }
            catch (System.Security.Cryptography.CryptographicException cexc)
            {
                Console.WriteLine($@"LoadCertificateFromStore() failed!", cexc);
                // Errors are rethrown after printing, so callers such as the Kestrel setup see the
                // failure instead of a null result.
                throw;
            }
            catch (Exception exc) 
            {
                Console.WriteLine($@"LoadCertificateFromStore() failed unexpected!", exc);
                throw;
            }

            return resultingCert;
        }

        /// <summary>
        /// Starts the helper executable with the host name and both friendly names as three quoted
        /// arguments, then blocks until it exits and returns its exit code. For example, srv01, Web
        /// and Root become the argument line "srv01" "Web" "Root".
        /// </summary>
        public static int RunCertificationCompanion(string filePathToCertCompExe, string certificationHostname, string certificationFriendlyName, string rootCertificationFriendlyName)
        {
            // Reset Event
            SignalEvent_CertCompanionFinished.Reset();

            ProcessStartInfo processStartInfo = new ProcessStartInfo();
            processStartInfo.FileName = filePathToCertCompExe;
            // The runas verb only takes effect through the shell, so UseShellExecute must stay
            // true for the elevation prompt to appear.
            processStartInfo.UseShellExecute = true;
            processStartInfo.Verb = "runas";
            processStartInfo.Arguments = $@"""{certificationHostname}"" ""{certificationFriendlyName}"" ""{rootCertificationFriendlyName}""";
            
            Process compProcess = Process.Start(processStartInfo);

            if (compProcess != null)
            {
                // Exited is raised only when EnableRaisingEvents is true; without it the wait
                // below would never be released.
                compProcess.EnableRaisingEvents = true;
                compProcess.Exited += OnCertCompanion_Exited;
            }

            // Blocks the calling thread, which in Startup is the Kestrel options callback, until
            // OnCertCompanion_Exited sets the event.
            SignalEvent_CertCompanionFinished.WaitOne();

            return m_nExitCode;
        }

        /// <summary>
        /// Runs when the helper exits. It records the exit code before setting the event, so the
        /// released thread reads the new value.
        /// </summary>
        private static async void OnCertCompanion_Exited(object sender, EventArgs e)
        {
            Process myProc = (sender as Process);

            // Store Result Code
            if (myProc != null)
            {
                m_nExitCode = myProc.ExitCode;
            }

            // Set Event
            SignalEvent_CertCompanionFinished.Set();
        }
    }
}
