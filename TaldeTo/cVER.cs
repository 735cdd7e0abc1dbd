/*
 * Holds two string settings that start as empty strings. They can be copied from another instance
 * at construction, and DeSerialize overwrites both from XML tags named like the fields.
 */
namespace TaldeTo
{
    public class cVER
    {
        public string seccodes;
        public string defaultseccode;

        public cVER(cVER source = null)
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
