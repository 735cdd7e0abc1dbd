/*
 * Holds two string settings. Clear sets them to empty strings, the constructor can copy them from
 * another instance, and DeSerialize replaces both from matching XML tags on every call.
 */
namespace TaldeTo
{
    public class cGMS
    {
        public string seccodes;
        public string defaultseccode;

        public cGMS(cGMS source = null)
        {
            Clear();
            if (source != null)
            {
                seccodes = source.seccodes;
                defaultseccode = source.defaultseccode;
            }
        }

        public void Clear()
        {
            seccodes = "";
            defaultseccode = "";
        }

        public void DeSerialize(string xml)
        {
            seccodes = Utility.XMLExtract(xml, "seccodes");
            defaultseccode = Utility.XMLExtract(xml, "defaultseccode");
        }
    }
}
