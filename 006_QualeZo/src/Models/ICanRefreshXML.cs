/*
 * Lets an object request that its XML be refreshed, returning a bool result.
 */
namespace QualeZo.Models
{
    public interface ICanRefreshXML
    {
        bool RequestXMLRefresh();
    }
}
