/*
 * Holds ten configuration values, all stored as raw strings, including the flags and the prompt
 * floor, so any parsing into booleans or numbers is left to the caller. An instance starts empty
 * or as a field-by-field copy of another instance, and is then filled from a single XML fragment
 * by DeSerialize.
 */
namespace TaldeTo
{
    public class cECC
    {
        public string active;
        public string date_of_birth_enabled;
        public string auth_only_enabled;
        public string phone10_enabled;
        public string service_type;
        public string imaging_check_reader;
        public string conversion_only;
        public string swipe_dl_dob_prompt_enabled;
        public string swipe_dl_dob_prompt_floor;
        public string certegy_merchant_id;

        /// <summary>
        /// Clear runs before the copy so that a null source leaves all ten fields as empty strings
        /// rather than null. With a source, each field is copied, and because .NET strings are
        /// immutable the two instances share no mutable state.
        /// </summary>
        public cECC(cECC source = null)
        {
            Clear();
            if (source != null)
            {
                active = source.active;
                date_of_birth_enabled = source.date_of_birth_enabled;
                auth_only_enabled = source.auth_only_enabled;
                phone10_enabled = source.phone10_enabled;
                service_type = source.service_type;
                imaging_check_reader = source.imaging_check_reader;
                conversion_only = source.conversion_only;
                swipe_dl_dob_prompt_enabled = source.swipe_dl_dob_prompt_enabled;
                swipe_dl_dob_prompt_floor = source.swipe_dl_dob_prompt_floor;
                certegy_merchant_id = source.certegy_merchant_id;
            }
        }

        public void Clear()
        {
            active = "";
            date_of_birth_enabled = "";
            auth_only_enabled = "";
            phone10_enabled = "";
            service_type = "";
            imaging_check_reader = "";
            conversion_only = "";
            swipe_dl_dob_prompt_enabled = "";
            swipe_dl_dob_prompt_floor = "";
            certegy_merchant_id = "";
        }

        /// <summary>
        /// Each field is read from its own tag, so nothing from an earlier load or copy remains
        /// after this call. The string literals, not the field names, decide which elements are
        /// read, so renaming a field does not change the mapping.
        /// </summary>
        public void DeSerialize(string xml)
        {
            active = Utility.XMLExtract(xml, "active");
            date_of_birth_enabled = Utility.XMLExtract(xml, "date_of_birth_enabled");
            auth_only_enabled = Utility.XMLExtract(xml, "auth_only_enabled");
            phone10_enabled = Utility.XMLExtract(xml, "phone10_enabled");
            service_type = Utility.XMLExtract(xml, "service_type");
            imaging_check_reader = Utility.XMLExtract(xml, "imaging_check_reader");
            conversion_only = Utility.XMLExtract(xml, "conversion_only");
            swipe_dl_dob_prompt_enabled = Utility.XMLExtract(xml, "swipe_dl_dob_prompt_enabled");
            swipe_dl_dob_prompt_floor = Utility.XMLExtract(xml, "swipe_dl_dob_prompt_floor");
            certegy_merchant_id = Utility.XMLExtract(xml, "certegy_merchant_id");
        }
    }
}
