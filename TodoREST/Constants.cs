/*
 * Holds the REST endpoint templates, whose numbered placeholders are filled with string.Format. It
 * also holds a sentinel date and maps stock status codes to display text.
 */
using System;
using Torrarix.DataModelDto;

namespace TodoREST
{
	public static class Constants
	{
		// URL of REST service
		public static string RestUrl = "https://server.example/medtag2016/api/projects/{0}/cases/{1}/mobile_entries";
		/// <summary>
		/// Delete and update use the same template, and {2} selects the entry.
		/// </summary>
		public static string DeleteUrl = "https://server.example/medtag2016/api/projects/{0}/cases/{1}/mobile_entries/{2}";
		public static string UpdateUrl = "https://server.example/medtag2016/api/projects/{0}/cases/{1}/mobile_entries/{2}";
		public static string PlaceUrl = "https://server.example/medtag2016/api/projects/{0}/app_choices/place";
		public static string PlacePartnerUrl = "https://server.example/medtag2016/api/projects/{0}/app_choices/place_partner";
		public static string CommunicationPartnerUrl = "https://server.example/medtag2016/api/projects/{0}/app_choices/communication_partner";
		public static string MediaTypeUrl = "https://server.example/medtag2016/api/projects/{0}/app_choices/media_type";
		public static string TokenUrl = "https://tagserver.example/api/token";

		/// <summary>
		/// Marks a date that was never set; converters show it as blank.
		/// </summary>
		public static DateTime EmptyDate = new DateTime(1900, 1, 1);

		/// <summary>
		/// Any code other than the five listed returns an empty string instead of throwing.
		/// </summary>
		public static string GetStockStatusText(int status)
		{
			switch (status)
			{
				case DataConstants.Status.Stock.Available: return "Available";
				case DataConstants.Status.Stock.Reserved: return "Reserved";
				case DataConstants.Status.Stock.ReservedApproved: return "Reserved (Approved)";
				case DataConstants.Status.Stock.SPR: return "SPR";
				case DataConstants.Status.Stock.Unavailable: return "Unavailable";
				default: return string.Empty;
			}
		}
	}
}
