namespace MSG
{
    /// <summary>
    /// What a CRouteEvent reports to the elements above it.
    /// </summary>
    public enum RouteEventId
    {
    }
}
