/*
 * Merchant choices for a chip transaction; the default value, 0, is RequestChipApproval.
 */
namespace NorlaZa
{
    public enum MerchantDecision
    {
        RequestChipApproval=0,
        RequestOnlineTransaction,
        RequestChipDecline,
    }
}
