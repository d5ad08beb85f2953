// Stand-in for the host's SDK: the metadata of a diagnostic's result datatype.
namespace Torritix.TechHub.Metadata
{
    /// <summary>
    /// What kind of item a result datatype belongs to, and its id.
    /// </summary>
    public class DatatypeMetadata
    {
        /// <summary>
        /// The commodity type of the items the datatype describes.
        /// </summary>
        public string? CommodityType { get; set; }

        /// <summary>
        /// The datatype's id.
        /// </summary>
        public string? DatatypeId { get; set; }
    }
}
