namespace galvadex.Client
{
    /// <summary>The icons a provider (PEN) can supply, as CIconList keys them.</summary>
    public enum EPenIconId
    {
        pinPenIcon24x
    }
}
