/*
 * Decides whether the process two levels above the current one (its grandparent) is an
 * Adobe-signed Lightroom or Photoshop executable. ValidateParent walks two parent links through
 * WMI, then matches the grandparent's id against a WMI process listing to get its executable path.
 * CheckParent verifies that file's embedded signature, builds its certificate chain and inspects
 * the signer's subject name. A match also records, in shared static YarlsConstants state, which
 * product id to use afterwards, so callers should read that id only after validation succeeds.
 */
namespace JALRIVIO.JPEGmini.JPEGminiTool.Certification
{
    using System;
    using System.Linq;
    using System.Diagnostics;
    using System.Management;
    using System.Security.Cryptography.X509Certificates;
    using JALRIVIO.JPEGMini.Common;
    using JALRIVIO.JPEGmini.Common.Certification;
    using JALRIVIO.JPEGMini.Common.YarlsLicense.Utils;

    public class ParentCertificationCheck : ICertificationCheck
    {
        public bool Validate()
        {
            // Returns ValidateParent's result unchanged.
            return ValidateParent();
        }
        bool CheckParent(string filename)
        {
            // The embedded Authenticode signature is checked before the certificate is read, so an
            // unsigned or tampered file is rejected early.
            if (!JALRIVIO.JPEGmini.Common.Certification.WinTrust.VerifyEmbeddedSignature(filename))
            {
                LoggerService.Current.LogFatal(@"CheckParent: File [" + filename + "] has invalid signature");
                return false;
            }

            try
            {
                // Loading a signed executable this way yields its signer certificate; a file
                // without one throws CryptographicException, handled below.
                X509Certificate2 cert = new X509Certificate2(filename);


                X509Chain chain = new X509Chain();
                // The chain is built without revocation lookups and accepts expired or
                // not-yet-valid certificates, so only the chain's structure decides the result.
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                chain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreNotTimeValid;

                if (!chain.Build(cert))
                {
                    LoggerService.Current.LogFatal(@"File [" + filename + @"] has invalid certificate");
                    return false;
                }

                string subjectName = cert.SubjectName.Name;
                if (!IsAdobe(subjectName))
                {
                    LoggerService.Current.LogFatal(@"Incorrect host (not Adobe) " + subjectName);
                    return false;
                }

                // Lightroom is tested first and short-circuits, so a subject naming both products
                // records the Lightroom product id.
                if (!IsLightroom(subjectName) && !IsPhotoshop(subjectName))
                {
                    LoggerService.Current.LogFatal(@"Incorrect host " + subjectName);
                    return false;
                }

                LoggerService.Current.LogDebug(@"Parent [" + filename + @"] is valid");
                return true;
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                LoggerService.Current.LogFatal(@"File [" + filename + @"] is missing certificate");
                return false;
            }
        }

        static bool IsAdobe(string subjectName)
        {
            return subjectName.Contains("CN=Adobe Systems Incorporated") 
                || subjectName.Contains("CN=Adobe Inc.");
        }


        static readonly string _yarlsLightRoomId = "JM_LIGHTROOM_PLUGIN";
        static readonly string _yarlsPhotoshopId = "JM_PHOTOSHOP_PLUGIN";
        static bool IsLightroom(string subjectName)
        {
            if (!subjectName.Contains("Lightroom")) return false;
            
            // Side effect: overwrites the shared product id as soon as the subject matches, before
            // the caller has finished its checks.
            YarlsConstants.JPEGMINI_YARLS_PRODUCT_ID = _yarlsLightRoomId;
            return true;
        }
        static bool IsPhotoshop(string subjectName)
        {
            if (!subjectName.Contains("Photoshop")) return false;
    
            YarlsConstants.JPEGMINI_YARLS_PRODUCT_ID = _yarlsPhotoshopId;
            return true;
        }

        uint GetParentProcessId(uint myId)
        {
            // Queries WMI for the single process with the given id; an empty result throws, so a
            // missing or exited process ends validation through the caller's catch.
            string strQuery = string.Format("SELECT ParentProcessId FROM Win32_Process WHERE ProcessId = {0}", myId);
            ManagementObjectSearcher search = new ManagementObjectSearcher("root\\CIMV2", strQuery);
            var managementObjectCollectionEnumerator = search.Get().GetEnumerator();
            if (!managementObjectCollectionEnumerator.MoveNext())
                throw new Exception("Huh?");
            return (uint)managementObjectCollectionEnumerator.Current["ParentProcessId"];
        }

        public bool ValidateParent()
        {
            try
            {
                // Two lookups climb from this process to its parent and then to the grandparent,
                // which is the host being validated.
                var myId = (uint)Process.GetCurrentProcess().Id;
                var parentId = GetParentProcessId(myId);
                var hostId = GetParentProcessId(parentId);
            

                using (var searcher = new ManagementObjectSearcher(@"SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                using (var results = searcher.Get())
                {
                    // Joins the live process list with the WMI rows on process id, so only
                    // processes present in both snapshots take part.
                    var query = from p in Process.GetProcesses()
                                join mo in results.Cast<ManagementObject>()
                                    on p.Id equals (int)(uint)mo["ProcessId"]
                                select new
                                {
                                    Process = p,
                                    Path = (string)mo["ExecutablePath"],
                                    CommandLine = (string)mo["CommandLine"]
                                };

                    var result = query.FirstOrDefault(a => a.Process.Id == hostId); 
                    // A host that exited between the lookups has no joined entry and fails
                    // validation.
                    if (null == result) return false;

                    LoggerService.Current.LogInfo("Parent process: " + result.Path);

                    return CheckParent(result.Path);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including WMI errors and the exception from GetParentProcessId, is
                // logged and treated as an invalid parent.
                LoggerService.Current.LogFatal(string.Format(@"Failed to validate parent. Error: [{0}]", ex));
                return false;
            }
        }
    }
}
