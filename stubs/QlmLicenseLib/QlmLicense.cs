// Stand-in for the QLM licence client (not served): it always refuses. It stores and makes no key,
// never activates or validates a licence, and reads no product receipt.
using System.Xml;

namespace QlmLicenseLib
{
    /// <summary>
    /// Client of the QLM licence server. Here no server answers, no key is stored and every
    /// activation, validation and release fails.
    /// </summary>
    public class QlmLicense
    {
        public ELicenseBinding LicenseBinding { get; set; } = ELicenseBinding.ComputerName;

        public string Version { get; set; }

        public string ComputerIdentifier { get; set; }

        /// <summary>
        /// Always false: no server is asked.
        /// </summary>
        public bool ValidateOnServer => false;

        /// <summary>
        /// Accepts the settings document and uses none of it.
        /// </summary>
        public void LoadSettings(XmlDocument settings)
        {
        }

        /// <summary>
        /// Always false: no keys are stored.
        /// </summary>
        public bool ReadKeys(ref string activationKey, ref string computerKey)
        {
            return false;
        }

        /// <summary>
        /// Stores nothing.
        /// </summary>
        public void StoreKeys(string activationKey, string computerKey)
        {
        }

        public void DeleteKeys()
        {
        }

        public string GetComputerID(ELicenseBinding binding)
        {
            return ComputerIdentifier;
        }

        /// <summary>
        /// Always gives an empty server answer: no licence server is reached.
        /// </summary>
        public bool ActivateLicenseEx(string webServiceUrl, string activationKey, string computerID, string computerName,
            string qlmVersion, string userData1, string affiliateID, out string response)
        {
            response = null;
            return false;
        }

        /// <summary>
        /// Always gives an empty server answer: no licence server is reached.
        /// </summary>
        public bool ReleaseLicense(string webServiceUrl, string activationKey, string computerID, string computerKey,
            out string response)
        {
            response = null;
            return false;
        }

        /// <summary>
        /// Always false: no answer is accepted, so <paramref name="licenseInfo"/> carries no key.
        /// </summary>
        public bool ParseResults(string response, ref ILicenseInfo licenseInfo, ref string message)
        {
            message = "No licence server answer.";
            return false;
        }

        /// <summary>
        /// Always false: no receipt is written.
        /// </summary>
        public bool WriteProductPropertiesFile(string activationKey, string path, out string message)
        {
            message = "No licence to write.";
            return false;
        }

        /// <summary>
        /// Always null: no receipt is read.
        /// </summary>
        public QlmProductProperties ReadProductPropertiesFile(string path, out string message)
        {
            message = "No licence to read.";
            return null;
        }

        /// <summary>
        /// Leaves the status invalid.
        /// </summary>
        public void ValidateLicenseEx3(string computerKey, ELicenseBinding binding, bool isServer, bool writeProductFile)
        {
        }

        /// <summary>
        /// Always <see cref="ELicenseStatus.EKeyInvalid"/>.
        /// </summary>
        public ELicenseStatus GetStatus()
        {
            return ELicenseStatus.EKeyInvalid;
        }

        /// <summary>
        /// Always false: no server is asked.
        /// </summary>
        public bool ValidateLicenseOnServerEx2(string webServiceUrl, string activationKey, string computerKey,
            string computerID, string computerName, bool needsActivation, ref ILicenseInfo licenseInfo,
            out string response, out string message)
        {
            response = null;
            message = "No licence server answer.";
            return false;
        }

        /// <summary>
        /// Always null: there is no licence.
        /// </summary>
        public string GetLicenseDetails(string activationKey, string computerKey)
        {
            return null;
        }
    }
}
