/*
 * Six user folders that can be selected, from Contacts through SavedSearches.
 */
namespace eDoctor.easyFileExplorer
{
    public enum KnownFolder
    {
        Contacts,
        Downloads,
        Favorites,
        Links,
        SavedGames,
        SavedSearches
    }
}
