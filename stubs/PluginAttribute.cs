// Stand-in for the host's SDK: the attribute by which the host finds a plug-in class.
using System;

namespace Torritix.Client.Framework.Common.Annotations
{
    /// <summary>
    /// Marks the class that the host loads from a plug-in assembly.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
        public PluginAttribute(string id, string name)
        {
            Id = id;
            Name = name;
        }

        /// <summary>
        /// The plug-in's id.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// The plug-in's display name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The plug-in's version.
        /// </summary>
        public string? Version { get; set; }

        /// <summary>
        /// What the plug-in does.
        /// </summary>
        public string? Description { get; set; }
    }
}
