namespace Elronia.ViewModels
{
    //PeopleNearby and nearby people will be together now
    public enum SearchType
    {
        /// <summary>
        /// None means no search filter; the combined value covers both nearby sources.
        /// </summary>
        None,
        PeopleNearbyOnly,
        NeighborsOnly,
        PeopleNearbyAndNeighbors
    }
}
