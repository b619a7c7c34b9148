/*
 * An empty settings contract that declares no members for implementers to supply.
 */
namespace DGC.Client.Contract.Settings
{
    public interface ISessionSettings
    {
    }
}
