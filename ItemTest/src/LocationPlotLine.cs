namespace ItemTest
{
    /// <summary>
    /// A line drawn from a tag's plot point on the location display.
    /// </summary>
    public class LocationPlotLine
    {
    }
}
