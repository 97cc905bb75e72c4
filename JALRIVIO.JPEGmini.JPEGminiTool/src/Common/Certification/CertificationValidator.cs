using System.Collections.Generic;
using JALRIVIO.JPEGMini.Common;

namespace JALRIVIO.JPEGmini.Common.Certification
{
    /// <summary>
    /// Runs every added check in order; validation passes only when all of them pass, and the
    /// first one that fails is logged and ends it.
    /// </summary>
    public class CertificationValidator
    {
        private readonly List<ICertificationCheck> _checks = new List<ICertificationCheck>();

        public static CertificationValidator Current { get; } = new CertificationValidator();

        public void AddChecks(IEnumerable<ICertificationCheck> checks)
        {
            _checks.AddRange(checks);
        }

        public bool Validate()
        {
            foreach (var check in _checks)
            {
                if (!check.Validate())
                {
                    LoggerService.Current.LogFatal($"Certification check {check.GetType().Name} failed");
                    return false;
                }
            }

            return true;
        }
    }
}
