namespace SydaVio.Zentevel.WorldStream.Grid
{
    // An object the stream controller keeps by its GUID.
    public interface IGuid
    {
        /// <summary>
        /// The returned string is the key the stream controller's GUID tables use.
        /// </summary>
        string GetGUID();
    }
}
