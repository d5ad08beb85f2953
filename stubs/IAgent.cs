// Stand-in for the host's SDK: the agent that the host hands each plug-in it creates.
namespace Torritix.Client.Framework.Interfaces
{
    /// <summary>
    /// The host agent that creates a plug-in.
    /// </summary>
    public interface IAgent
    {
    }
}
