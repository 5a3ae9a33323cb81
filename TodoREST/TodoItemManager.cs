/*
 * Passes page-level calls straight through to the IRestService given at construction and returns
 * its tasks without awaiting them. Results, errors and defaults are therefore exactly those of the
 * service's methods.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TodoREST.Models;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http.Headers;
using Xamarin.Forms;

namespace TodoREST
{
    public class TodoItemManager
    {
        IRestService restService;

        public TodoItemManager(IRestService service)
        {
            restService = service;
        }

        public Task<List<TodoItem>> GetTasksAsync()
        {
            return restService.RefreshDataAsync();
        }


        public Task<List<AppChoiseType>> GetPlaceTasksAsync()
        {
            return restService.RefreshPlaceDataAsync();
        }

        public Task<List<AppChoiseType>> GetPlacePartnerTasksAsync()
        {
            return restService.RefreshPlacePartnerDataAsync();
        }


        public Task<List<AppChoiseType>> GetCommunicationPartnerTasksAsync()
        {
            return restService.RefreshCommunicationPartnerDataAsync();
        }


        public Task<List<AppChoiseType>> GetMediaTypeTasksAsync()
        {
            return restService.RefreshMediaTypeDataAsync();
        }

        /// <summary>
        /// isNewItem defaults to false, so a call without it is sent as an update.
        /// </summary>
        public Task<bool> SaveTaskAsync(TodoItem item, bool isNewItem = false)
        {
            return restService.SaveTodoItemAsync(item, isNewItem);
        }

        public Task<bool> DeleteTaskAsync(TodoItem item)
        {
            // Only the item's id is passed on; a null item throws NullReferenceException here,
            // before any request.
            return restService.DeleteTodoItemAsync(item.id);
        }
    }
}
