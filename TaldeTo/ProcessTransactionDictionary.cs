/*
 * Supplies a ValidatedDictionary with its allowed and forbidden key lists. The constructor
 * registers two factory methods. Each factory asks Load for the stored list of its kind. When Load
 * reports failure, the factory fills the list from Default_Keys and hands it to Save before
 * returning it. Only the allowed side has built-in defaults.
 */
using System.Collections.Generic;

using System.Web;

namespace TaldeTo
{
    public class ProcessTransactionDictionary : ValidatedDictionary
    {

        /// <summary>
        /// The base receives nulls and the rules are set in the body instead, because instance
        /// method groups such as AllowedKeyFactory cannot be referenced in a constructor
        /// initializer.
        /// </summary>
        public ProcessTransactionDictionary() :
            base(null, null, false)
        {
            SetRules(AllowedKeyFactory, ForbiddenKeyFactory, false);
        }

        protected List<string> AllowedKeyFactory()
        {
            List<string> keys = AllowedKeys;
            // A false result from Load triggers the fallback: defaults are appended to the list
            // from AllowedKeys, and that list is then passed to Save.
            if (!Load(true))
            {
                Default_Keys(true, keys);
                Save(true, keys);
            }
            return keys;
        }

        protected List<string> ForbiddenKeyFactory()
        {
            List<string> keys = ForbiddenKeys;
            // Same flow as the allowed factory, but Default_Keys adds nothing when its flag is
            // false, so Save receives the list exactly as ForbiddenKeys returned it.
            if (!Load(false))
            {
                Default_Keys(false, keys);
                Save(false, keys);
            }
            return keys;
        }

        /// <summary>
        /// Appends to the given list with List.Add rather than replacing it, so any entries already
        /// in the list are kept.
        /// </summary>
        protected void Default_Keys(bool allowed, List<string> keys)
        {
            if (allowed)
            {
                // 52 transaction field names, added in this fixed order.
                keys.Add("AmtClinic4W");
                keys.Add("AmtDental4X");
                keys.Add("AmtHealth4S");
                keys.Add("AmtPrescr4U");
                keys.Add("AmtVision4V");
                keys.Add("Auditadjust");
                keys.Add("auditno");
                keys.Add("chargetype");
                keys.Add("checkindate");
                keys.Add("checkintime");
                keys.Add("checkoutdate");
                keys.Add("checkouttime");
                keys.Add("customercode");
                keys.Add("duplicates_window");
                keys.Add("ebt");
                keys.Add("ebt_transid");
                keys.Add("egoodsindicator");
                keys.Add("extracharge");
                keys.Add("feeusagetype");
                keys.Add("IIASindicator");
                keys.Add("IIASVerified");
                keys.Add("match_window");
                keys.Add("nonroomcharge");
                keys.Add("noshow");
                keys.Add("prestigiousind");
                keys.Add("quasicash");
                keys.Add("RentalAgrmntNbr");
                keys.Add("rentalcity");
                keys.Add("RentalClassID");
                keys.Add("rentaldate");
                keys.Add("rentaldistance");
                keys.Add("rentaldistanceunit");
                keys.Add("rentallocationdba");
                keys.Add("rentalreturndate");
                keys.Add("rentalreturntime");
                keys.Add("rentalstate");
                keys.Add("rentaltime");
                keys.Add("rentername");
                keys.Add("retrievalrefno");
                keys.Add("returncity");
                keys.Add("returnlocationid");
                keys.Add("returnstate");
                keys.Add("roomamount");
                keys.Add("roomnumber");
                keys.Add("roomrate");
                keys.Add("roomratetax");
                keys.Add("roomtax");
                keys.Add("shipdate");
                keys.Add("stayduration");
                keys.Add("use_pooled");
                keys.Add("vehicleclassid");
                keys.Add("voucherno");
            }
        }

    }
}
