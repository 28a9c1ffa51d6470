/*
 * Defines six key prefix strings and collects them in one shared array so callers can test a key
 * against every prefix.
 */
namespace FenbeRex.BelveRex
{
	public static class MonitoringKeyDictionary
	{
		public const string PR_ = "pr_";
		public const string SER_ = "ser_";
		public const string PER_ = "per_";
		public const string CUST_ = "cust";
		public const string NETWORK_ACTIVITY_ = "network_activity_";
        public const string COMP_UPDATE = "comp_update";

        /// <summary>
        /// CUST_ has no trailing underscore, so any key starting with "cust" matches it.
        /// </summary>
        public static string[] m_PrefixDelim = { PR_, SER_, PER_, CUST_, NETWORK_ACTIVITY_, COMP_UPDATE };
	}
}
