/*
 * Fetches and saves the app's data over HTTP for the project and case kept in application
 * properties. Each call reads "Project" (and, for items, "Case") from
 * Application.Current.Properties, formats it into a URL template from Constants, and sends the
 * request through one shared HttpClient whose bearer token is fixed when the service is built. The
 * four lookup loaders also persist the raw JSON under their own property key before parsing it.
 * Each loader publishes its result through a matching list property. Failures inside the try
 * blocks are swallowed: loaders return an empty list, and save and delete return false.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TodoREST.Models;

namespace TodoREST
{
    public class RestService : IRestService
    {
        /// <summary>
        /// Shared by every request, so its Accept and Authorization headers apply to all of them.
        /// </summary>
        HttpClient client;

        /// <summary>
        /// Last to-do list from RefreshDataAsync; each call first replaces it with a new empty
        /// list, so a failed refresh leaves it empty.
        /// </summary>
        public List<TodoItem> Items { get; private set; }

        /// <summary>
        /// Each lookup list below is set only by its Refresh method and holds the parsed result of
        /// the last call, or an empty list after a failed request.
        /// </summary>
        public List<AppChoiseType> ItemsPlace { get; private set; }

        public List<AppChoiseType> ItemsPlacePartner { get; private set; }

        public List<AppChoiseType> ItemsCommunicationPartner { get; private set; }

        public List<AppChoiseType> ItemsMediaType { get; private set; }

        /// <summary>
        /// Reads the stored token only once, so a token saved after construction reaches requests
        /// only through a new instance.
        /// </summary>
        public RestService()
        {

            string token = "";
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("Token"))
            {
                token = Xamarin.Forms.Application.Current.Properties["Token"].ToString();
            }
            client = new HttpClient();
            // A response over 256000 bytes makes the request throw, which the methods below catch
            // like any other failure.
            client.MaxResponseContentBufferSize = 256000;
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
            // Sent as "Authorization: Bearer <token>" on every request from this client.
            client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
        }

        /// <summary>
        /// Loads the to-do items for the stored project and case; either id falls back to 0 when
        /// its key is absent.
        /// </summary>
        public async Task<List<TodoItem>> RefreshDataAsync()
        {
            Items = new List<TodoItem>();
            int caseID = 0;
            int project = 0;
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("Project"))
            {
                // The stored value must parse as an integer. This runs outside the try, so a bad
                // value throws to the caller.
                project = int.Parse(Xamarin.Forms.Application.Current.Properties["Project"].ToString());
            }
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("Case"))
            {
                caseID = int.Parse(Xamarin.Forms.Application.Current.Properties["Case"].ToString());
            }
            // Project fills format item {0} and case fills {1}, so project 3 with case 12 puts 3
            // and 12 into the template.
            var uri = new Uri(string.Format(Constants.RestUrl,project,caseID));

            try
            {
                var response = await client.GetAsync(uri);
                // A non-success status skips parsing and returns the empty list created above.
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    // Replaces the empty list with the parsed body; a parse error is caught, which
                    // leaves the empty list in place.
                    Items = JsonConvert.DeserializeObject<List<TodoItem>>(content);
                }
            }
            catch (Exception ex)
            {
            }

            return Items;
        }

        /// <summary>
        /// Loads the place choices for the stored project and keeps the raw JSON under "Place", so
        /// it persists across launches.
        /// </summary>
        public async Task<List<AppChoiseType>> RefreshPlaceDataAsync()
        {
            ItemsPlace = new List<AppChoiseType>();
            int project = 0;
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("Project"))
            {
                project = int.Parse(Xamarin.Forms.Application.Current.Properties["Project"].ToString());
            }
            // Only the project goes into this URL; the stored case is not read.
            var uri = new Uri(string.Format(Constants.PlaceUrl, project));

            try
            {
                var response = await client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                   var content = await response.Content.ReadAsStringAsync();
                   // The JSON is stored and saved before parsing, so malformed JSON is still
                   // persisted even though the call then returns an empty list.
                   Xamarin.Forms.Application.Current.Properties["Place"] = content;
                   await Xamarin.Forms.Application.Current.SavePropertiesAsync();
                        // The key was just written, so this branch is taken whenever execution
                        // gets past the save.
                        if (Xamarin.Forms.Application.Current.Properties.ContainsKey("Place"))
                        {
                            ItemsPlace = JsonConvert.DeserializeObject<List<AppChoiseType>>(Xamarin.Forms.Application.Current.Properties["Place"].ToString());
                        }
                   
                }
            }
            catch (Exception ex)
            {
            }

            return ItemsPlace;
        }

        /// <summary>
        /// Same flow as the place loader, with PlacePartnerUrl and the "PlacePartner" key.
        /// </summary>
        public async Task<List<AppChoiseType>> RefreshPlacePartnerDataAsync()
        {
            ItemsPlacePartner = new List<AppChoiseType>();
            int project = 0;
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("Project"))
            {
                project = int.Parse(Xamarin.Forms.Application.Current.Properties["Project"].ToString());
            }
            var uri = new Uri(string.Format(Constants.PlacePartnerUrl, project));
            try
            {
                var response = await client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                   var content = await response.Content.ReadAsStringAsync();
                   Xamarin.Forms.Application.Current.Properties["PlacePartner"] = content;
                  await Xamarin.Forms.Application.Current.SavePropertiesAsync();
                  if (Xamarin.Forms.Application.Current.Properties.ContainsKey("PlacePartner"))
                  {
                      ItemsPlacePartner = JsonConvert.DeserializeObject<List<AppChoiseType>>(Xamarin.Forms.Application.Current.Properties["PlacePartner"].ToString());
                  }
                   
                }
            }
            catch (Exception ex)
            {
            }

            return ItemsPlacePartner;
        }

        /// <summary>
        /// Same flow with CommunicationPartnerUrl and the "CommunicationPartner" key.
        /// </summary>
        public async Task<List<AppChoiseType>> RefreshCommunicationPartnerDataAsync()
        {
            ItemsCommunicationPartner = new List<AppChoiseType>();
            int project = 0;
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("Project"))
            {
                project = int.Parse(Xamarin.Forms.Application.Current.Properties["Project"].ToString());
            }
            var uri = new Uri(string.Format(Constants.CommunicationPartnerUrl, project));
            try
            {
                var response = await client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                   var content = await response.Content.ReadAsStringAsync();
                   Xamarin.Forms.Application.Current.Properties["CommunicationPartner"] = content;
                   await Xamarin.Forms.Application.Current.SavePropertiesAsync();
                   if (Xamarin.Forms.Application.Current.Properties.ContainsKey("CommunicationPartner")) 
                   {
                     ItemsCommunicationPartner = JsonConvert.DeserializeObject<List<AppChoiseType>>(Xamarin.Forms.Application.Current.Properties["CommunicationPartner"].ToString());
                   }
                   
                }
            }
            catch (Exception ex)
            {
            }

            return ItemsCommunicationPartner;
        }

        /// <summary>
        /// Same flow with MediaTypeUrl and the "MediaType" key, but the URL is built before the
        /// list is reset. A bad stored project therefore throws while ItemsMediaType still holds
        /// the previous result.
        /// </summary>
        public async Task<List<AppChoiseType>> RefreshMediaTypeDataAsync()
        {
            int project = 0;
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("Project"))
            {
                project = int.Parse(Xamarin.Forms.Application.Current.Properties["Project"].ToString());
            }
            var uri = new Uri(string.Format(Constants.MediaTypeUrl, project));
            ItemsMediaType = new List<AppChoiseType>();
            try
            {
                var response = await client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                   var content = await response.Content.ReadAsStringAsync();
                   Xamarin.Forms.Application.Current.Properties["MediaType"] = content;
                   await Xamarin.Forms.Application.Current.SavePropertiesAsync();
                   if (Xamarin.Forms.Application.Current.Properties.ContainsKey("MediaType"))
                   {
                     ItemsMediaType = JsonConvert.DeserializeObject<List<AppChoiseType>>(Xamarin.Forms.Application.Current.Properties["MediaType"].ToString());
                   }
                    
                }
            }
            catch (Exception ex)
            {

            }

            return ItemsMediaType;
        }
        /// <summary>
        /// Posting and putting use different URLs. New entries go to the collection URL, edits go
        /// to the entry URL. A failure gives false and is not retried.
        /// </summary>
        public async Task<bool> SaveTodoItemAsync(TodoItem item, bool isNewItem = false)
        {
            int caseID = 0;
            int project = 0;
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("Project"))
            {
                // Parsing runs before the try, so a non-numeric stored project or case throws to
                // the caller instead of giving false.
                project = int.Parse(Xamarin.Forms.Application.Current.Properties["Project"].ToString());
            }
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("Case"))
            {
                caseID = int.Parse(Xamarin.Forms.Application.Current.Properties["Case"].ToString());
            }
            var uri = new Uri(string.Format(Constants.RestUrl, project, caseID));

            try
            {
                // The whole item goes into the body as JSON, for both post and put.
                var json = JsonConvert.SerializeObject(item);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                HttpResponseMessage response = null;
                if (isNewItem)
                {
                    response = await client.PostAsync(uri, content);
                }
                else
                {
                    // UpdateUrl gets the project, the case and the item id as format items {0},
                    // {1} and {2}.
                    var updateUri = new Uri(string.Format(Constants.UpdateUrl, project, caseID,item.id));
                    response = await client.PutAsync(updateUri, content);
                }

                // Any non-success status, such as 404 or 500, falls through to return false.
                if (response.IsSuccessStatusCode)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
            }
            return false;
        }

        /// <summary>
        /// Deletes the entry with the given id under the stored project and case; returns true only
        /// for a success status.
        /// </summary>
        public async Task<bool> DeleteTodoItemAsync(int id)
        {
            int caseID = 0;
            int project = 0;
            // As in saving, a bad stored id throws rather than returning false.
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("Project"))
            {
                project = int.Parse(Xamarin.Forms.Application.Current.Properties["Project"].ToString());
            }
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("Case"))
            {
                caseID = int.Parse(Xamarin.Forms.Application.Current.Properties["Case"].ToString());
            }
            // DeleteUrl gets the project, the case and the entry id as format items {0}, {1} and
            // {2}.
            var uri = new Uri(string.Format(Constants.DeleteUrl, project, caseID, id));

            try
            {
                var response = await client.DeleteAsync(uri);

                if (response.IsSuccessStatusCode)
                {
                    return true;
                }

            }
            catch (Exception ex)
            {
            }
            // Reached on a non-success status or on any thrown exception.
            return false;
        }
    }
}
