/*
 * Holds two string settings taken from an XML fragment. A new instance built without a source has
 * empty strings, not nulls, and DeSerialize replaces both fields from matching tags.
 */
namespace TaldeTo
{
    public class cCER
    {
        public string merchantid;
        public string transtype;
        public cCER(cCER source = null)
        {
            Clear();
            if (source != null)
            {
                merchantid = source.merchantid;
                transtype = source.transtype;
            }
        }

        public void Clear()
        {
            merchantid = "";
            transtype = "";
        }

        public void DeSerialize(string xml)
        {
            merchantid = Utility.XMLExtract(xml, "merchantid");
            transtype = Utility.XMLExtract(xml, "transtype");
        }
    }
}
