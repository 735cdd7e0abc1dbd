/*
 * Online processing reachability; a zero or default value reads as OnlineProcessingDown.
 */
namespace NorlaZa
{
    public enum ProcessingConnecvitityStatus
    {
        OnlineProcessingDown=0,
        OnlineProcessingAvailable,
    }
}
