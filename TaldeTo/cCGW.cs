/*
 * Holds four string settings. The constructor resets them all to empty strings and then copies
 * them from another instance if one is given. DeSerialize overwrites each field from the XML tag
 * of the same name.
 */
namespace TaldeTo
{
    public class cCGW
    {
        public string seccodes;
        public string defaultseccode;
        public string defaulttranstype;
        public string popverificationonly;
        public cCGW(cCGW source = null)
        {
            Clear();
            if (source != null)
            {
                seccodes = source.seccodes;
                defaultseccode = source.defaultseccode;
                defaulttranstype = source.defaulttranstype;
                popverificationonly = source.popverificationonly;
            }
        }

        public void Clear()
        {
            seccodes = "";
            defaultseccode = "";
            defaulttranstype = "";
            popverificationonly = "";
        }

        /// <summary>
        /// Every field is assigned here, so no earlier value survives the call and calling Clear
        /// first adds nothing. The tag literals must match the XML element names exactly.
        /// </summary>
        public void DeSerialize(string xml)
        {
            seccodes = Utility.XMLExtract(xml, "seccodes");
            defaultseccode = Utility.XMLExtract(xml, "defaultseccode");
            defaulttranstype = Utility.XMLExtract(xml, "defaulttranstype");
            popverificationonly = Utility.XMLExtract(xml, "popverificationonly");
        }
    }
}
