using System;

namespace Brabefen.Licensing.LicenseServer.Service
{
    /// <summary>
    /// Kind of a licence.
    /// </summary>
    public enum LicenseType
    {
        Trial,
        Perpetual,
        Term,
        Unknown
    }

    /// <summary>
    /// Status of a licence at the licence service.
    /// </summary>
    public enum LicenseStatus
    {
        Unregistered,
        Registered,
        Expired,
        Disabled
    }

    /// <summary>
    /// What the client sends to the licence service (online, or as offline activation request).
    /// </summary>
    public class LicenseInfoRequest
    {
        public string Key { get; set; }
        public int UsedData { get; set; }
        public string Admin { get; set; }
        public string Server { get; set; }
        public int ProductCode { get; set; }
        public string ProductVersion { get; set; }
        public int ServerCount { get; set; }
        public string SystemInfo { get; set; }
    }

    /// <summary>
    /// The licence as the licence service grants it, bound to a product, an administrator account and a server id.
    /// </summary>
    public class LicenseData
    {
        public string Key { get; set; }
        public int ProductCode { get; set; }
        public string Admin { get; set; }
        public string Server { get; set; }
        public LicenseType Type { get; set; }
        public LicenseStatus Status { get; set; }
        public long UsedData { get; set; }
        /// <summary>-1 = unlimited</summary>
        public long LicensedData { get; set; }
        public string MaxAllowedSetupVersion { get; set; }
        public DateTime LicenseExpiration { get; set; }
        public DateTime MaintenanceExpiration { get; set; }
        public int OfflineRevalidationDays { get; set; }
    }

    /// <summary>
    /// The licence service's answer: the licence, when it was issued (UTC) and the service's RSA
    /// signature (Base64) over both.
    /// </summary>
    public class LicenseInfoResponse
    {
        public LicenseData License { get; set; }
        public DateTime Updated { get; set; }
        public string Signature { get; set; }
    }
}
