namespace GalreTor.UserControls.Custom
{
    /// <summary>
    /// Which counterparties ContragentSelect offers: one radio button each.
    /// </summary>
    public enum ContragentSelectScope
    {
        Client,
        Agent,
        Carrier
    }
}
