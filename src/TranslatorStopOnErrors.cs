/*
 * Enumerates integer stop-on-errors choices for a translator; Unknown is zero.
 */
namespace ESRI.ArcGIS.GpMetadataFunctions
{
    public enum TranslatorStopOnErrors : int
    {
        Unknown = 0,
        Any = 1,
        No = 2,
        Yes = 3,
    }
}
