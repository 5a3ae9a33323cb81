/*
 * Declares two enums: one listing REST controller kinds by lowercase name, and one listing
 * database sync modes.
 */
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TodoREST
{
    /// <summary>
    /// Members are lowercase, so calling ToString on a value yields exactly that spelling.
    /// </summary>
    public enum RestUrlControllerType
    {
        users,
        userlogin,
        listcontents,
        userattendances,
        pricelist,
        stocks,
        forms,
        followups,
        assignments
    }

    public enum SyncDBMode
    {
        SyncFromServer,
        SyncToServer,
        SyncQuickCheck
    }
}
