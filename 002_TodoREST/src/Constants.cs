namespace TodoREST
{
	/// <summary>
	/// Placeholders: {0} is the project id, {1} the case id, {2} the entry id, filled by string
	/// formatting.
	/// </summary>
	public static class Constants
	{
		// URL of REST service
		public static string RestUrl = "https://server.example/medtag2016/api/projects/{0}/cases/{1}/mobile_entries";
		/// <summary>
		/// Delete and update share one entry URL, so the HTTP method must tell the operations
		/// apart.
		/// </summary>
		public static string DeleteUrl = "https://server.example/medtag2016/api/projects/{0}/cases/{1}/mobile_entries/{2}";
		public static string UpdateUrl = "https://server.example/medtag2016/api/projects/{0}/cases/{1}/mobile_entries/{2}";
		/// <summary>
		/// The choice-list URLs take only the project id, not a case.
		/// </summary>
		public static string PlaceUrl = "https://server.example/medtag2016/api/projects/{0}/app_choices/place";
		public static string PlacePartnerUrl = "https://server.example/medtag2016/api/projects/{0}/app_choices/place_partner";
		public static string CommunicationPartnerUrl = "https://server.example/medtag2016/api/projects/{0}/app_choices/communication_partner";
		public static string MediaTypeUrl = "https://server.example/medtag2016/api/projects/{0}/app_choices/media_type";
	}
}
