/*
 * Holds one entry's content, its begin and end times, four choice-and-text pairs and a linked
 * case, as settable properties with no logic of their own.
 */
using System;

using Xamarin.Forms;

using Newtonsoft.Json;

using System.Net.Http;
using TodoREST.Models;

namespace TodoREST
{
    public class TodoItem
    {
        public int id { get; set; }
        public string content { get; set; }
        public DateTime begin { get; set; }
        public DateTime end { get; set; }
        /// <summary>
        /// Each choice property is paired with the text property that follows it.
        /// </summary>
        public AppChoiseType placeChoice { get; set; }
        public string placeText { get; set; }
        public AppChoiseType communicationPartnerChoice { get; set; }
        public string communicationPartnerText { get; set; }
        public AppChoiseType placePartnerChoice { get; set; }
        public string placePartnerText { get; set; }
        public AppChoiseType mediaTypeChoice { get; set; }
        public string mediaTypeText { get; set; }
        /// <summary>
        /// The at sign lets the keyword case serve as the property name.
        /// </summary>
        public Case @case { get; set; }
    }
}
