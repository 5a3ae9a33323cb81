/*
 * Declares the asynchronous calls for the item list, for four pick lists of AppChoiseType, and for
 * saving and deleting an item, each of the last two reporting its result as a bool.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TodoREST.Models;

namespace TodoREST
{
    /// <summary>
    /// The case-entry service that TodoItemManager passes its calls to.
    /// </summary>
    public interface IRestService
    {
        Task<List<TodoItem>> RefreshDataAsync();
        Task<List<AppChoiseType>> RefreshPlaceDataAsync();
        Task<List<AppChoiseType>> RefreshPlacePartnerDataAsync();
        Task<List<AppChoiseType>> RefreshCommunicationPartnerDataAsync();
        Task<List<AppChoiseType>> RefreshMediaTypeDataAsync();
        Task<bool> SaveTodoItemAsync(TodoItem item, bool isNewItem);
        Task<bool> DeleteTodoItemAsync(int id);
    }
}
