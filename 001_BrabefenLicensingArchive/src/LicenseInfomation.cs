using System;

namespace Brabefen.Licensing.Archive
{
    /// <summary>
    /// A copy of the licence state for callers and dialogs.
    /// </summary>
    public class LicenseInfomation
    {
        /// <summary>
        /// No licence: only the key (if any) and the reason.
        /// </summary>
        public LicenseInfomation(string key, string statusText)
            : this(key, LicenseType.Unknown, LicenseStatus.Unregistered, DateTime.MinValue, DateTime.MinValue, 0, 0, DateTime.MinValue, statusText, 0)
        {
        }

        public LicenseInfomation(string key, LicenseType type, LicenseStatus status, DateTime licenseExpiration, DateTime maintenanceExpiration,
                                 long licensedData, long usedData, DateTime updated, string statusText, int revalidationDaysLeft)
        {
            Key = key;
            Type = type;
            Status = status;
            LicenseExpirationDate = licenseExpiration;
            MaintenanceExpirationDate = maintenanceExpiration;
            LicensedData = licensedData;
            UsedData = usedData;
            Updated = updated;
            StatusText = statusText;
            RevalidationDaysLeft = revalidationDaysLeft;
        }

        /// <summary>
        /// True only for a registered licence that passed validation.
        /// </summary>
        public bool IsValid
        {
            get { return Status == LicenseStatus.Registered; }
        }

        public string Key { get; private set; }
        public LicenseType Type { get; private set; }
        public LicenseStatus Status { get; private set; }
        public DateTime LicenseExpirationDate { get; private set; }
        public DateTime MaintenanceExpirationDate { get; private set; }
        /// <summary>-1 = unlimited</summary>
        public long LicensedData { get; private set; }
        public long UsedData { get; private set; }
        public DateTime Updated { get; private set; }
        public string StatusText { get; private set; }
        public int RevalidationDaysLeft { get; private set; }

        public override string ToString()
        {
            return string.Format("Key: {0}, Status: {1}, Type: {2}, Expiration: {3}, MaintenanceExp: {4}, Licensed: {5}, Used: {6}, Updated: {7}, Revalidation days left: {8}, Text: {9}",
                                 Key, Status, Type, LicenseExpirationDate, MaintenanceExpirationDate, LicensedData, UsedData, Updated, RevalidationDaysLeft, StatusText);
        }
    }
}
