// Stand-in for the host's SDK: how a plug-in describes an item it can test.
using System.Collections.Generic;

namespace Torritix.TechHub.Common
{
    /// <summary>
    /// An item that a plug-in can test.
    /// </summary>
    public class CommodityDataCommonFormat
    {
        /// <summary>
        /// The item's name.
        /// </summary>
        public string? Name { get; set; }

        /// <summary>
        /// What the item is.
        /// </summary>
        public string? Description { get; set; }

        /// <summary>
        /// The item's id, as the plug-in's GetItemIds returns it.
        /// </summary>
        public string? DeviceItemId { get; set; }

        /// <summary>
        /// The item's commodity type.
        /// </summary>
        public string? DeviceType { get; set; }

        /// <summary>
        /// The id of the item's result datatype.
        /// </summary>
        public string? MetadataId { get; set; }

        /// <summary>
        /// What the item can be tested for.
        /// </summary>
        public List<string>? Capability { get; set; }

        /// <summary>
        /// True when the item can be tested.
        /// </summary>
        public bool IsTestable { get; set; }
    }
}
