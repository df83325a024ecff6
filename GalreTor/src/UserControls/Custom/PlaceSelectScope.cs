namespace GalreTor.UserControls.Custom
{
    /// <summary>
    /// Which places PlaceSelect offers: one radio button each.
    /// </summary>
    public enum PlaceSelectScope
    {
        All,
        Country,
        Region,
        City
    }
}
