/*
 * Carries request values as one flat bag of settable properties: site, owner and address details,
 * system, board and port identifiers, IP settings, paging and search fields, and name and phone
 * lists. It holds no logic or validation, so unset properties keep their defaults of null, zero or
 * false, and a reader cannot tell an unset ID from a real 0.
 */
using System.Collections.Generic;


namespace AldaNia.ConnectivityModel
{
    /// <summary>
    /// Summary description for ValueModel
    /// </summary>
    public class ValueModel
    {
        public string PathUrlHostName { get; set; }
        public string EmailId { get; set; }
        public string userId { get; set; }
        public string userCode { get; set; }
        public string CommandAction { get; set; }
        public long SystemID { get; set; }
        public int connectionType { get; set; }
        public int PortNo { get; set; }
        public string PartNumber { get; set; }
        public string previousOperator { get; set; }
        public string selectedOperatorName { get; set; }
        public string systemName { get; set; }
        public int maintenanceType { get; set; }
        public string Detail { get; set; }
        public int PositionID { get; set; }
        public string isloginPage { get; set; }
        public int SiteID { get; set; }
        /// <summary>
        /// String twin of SiteID, as sSystemId and sPolicyID are for SystemID and PolicyID; the
        /// class never keeps any pair in step.
        /// </summary>
        public string sSiteID { get; set; }
        /// <summary>
        /// Null until assigned, not an empty list.
        /// </summary>
        public List<int> lSiteId { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        /// <summary>
        /// NoOfRows and Offset are not range-checked here; zero or negative values pass through
        /// unchanged.
        /// </summary>
        public int NoOfRows { get; set; }
        public int Offset { get; set; }
        public string Searchtext { get; set; }
        public bool  callSB { get; set; }
        public bool IsStartup { get; set; }
        public bool IsRestart { get; set; }
        public long AlarmID { get; set; }
        public long ReportID { get; set; }
        public int PolicyID { get; set; }
        public string SiteName { get; set; }
        public string SiteOwnerFirstname { get; set; }
        public string SiteOwnerLastname { get; set; }
        public string Company { get; set; }
        public string Address { get; set; }
        public string AddressDetail { get; set; }
        public string Town { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Country { get; set; }
        public string Phone { get; set; }
        public bool IsNewSysFlow { get; set; }
        /// <summary>
        /// Separate from SiteOwnerFirstname and SiteOwnerLastname; setting one pair leaves the
        /// other unchanged.
        /// </summary>
        public string SiteOwnerfname { get; set; }
        public string SiteOwnerlname { get; set; }
        public string Override { get; set; }
        public string sSystemId { get; set; }
        public string sPolicyID { get; set; }
        public int Auto{ get; set; }
        public string IPAdd { get; set; }
        public string SubMask { get; set; }
        public string Gateway{ get; set; }
        public string DNSServer { get; set; }
        public int BoardId { get; set; }
        public int PortStatusCheck { get; set; }
        /// <summary>
        /// These three arrays are independent; nothing ties their lengths, so callers pairing
        /// entries by index must check each length.
        /// </summary>
        public string[] FirstNameList { get; set; }
        public string[] LastNameList { get; set; }
        public string[] PhoneNumberList { get; set; }
        public string action { get; set; }
        public string currentUrl { get; set; }
        public bool isQ4000 { get; set; }
    }
}
