/*
 * Lists the choices for how location results are shown.
 */
namespace ItemTest
{
    public enum LocationModes
    {
        OnlyShowAverage,
        OnlyShowReadPoints,
        ShowBothAveragesAndReadPoints,
        ShowHeatMap
    }
}
