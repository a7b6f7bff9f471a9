/*
 * Static helpers behind the scanner workflow, all of which read and write the local parameter
 * table through TALLETODatabase. RefreshParameterOK fetches every setting from the web service,
 * trying this scanner's own name first and a shared key second, then checks the values and stores
 * the accepted ones locally. CheckScan and SetScannerOptions read those stored parameters again on
 * each call, to validate a scanned string and to limit the barcode formats ZXing looks for.
 * Server-side changes therefore reach them only after a successful refresh. AssetDBToHashtable
 * flattens one asset record into string entries keyed by field name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using talleto.Droid.Database;
using ZXing.Mobile;
using ZXing;
using ZXing.Common;
using System.Xml.Serialization;

namespace talleto.Droid
{
    public static class Main
    {
        /// <summary>
        /// Returns false when any service call throws, or when any local write throws; it returns
        /// true otherwise, even when the service supplied no values at all. All reads happen before
        /// any write, so a failed read leaves the local table exactly as it was. Each setting is
        /// looked up under this scanner's name, and a null reply is retried under the shared key.
        /// </summary>
        public static bool RefreshParameterOK()
        {
            //Web-Service von Serveer lessen
            TALLETODatabase talletoDB = new TALLETODatabase();
            // The endpoint comes from the locally stored SERVICE_URL parameter, which must
            // therefore exist before this method is called.
            WebReference.DataService svc = new WebReference.DataService();
            svc.Url = talletoDB.GetXvalueParameterDB("SERVICE_URL");
            // Shared key used for a second lookup whenever the service has no value stored under
            // this scanner's own name.
            string key = "$$TALLETO";
            // The scanner name currently stored locally; it is the first key for every lookup
            // below and is not changed until the writes further down.
            string name = talletoDB.GetXvalueParameterDB("SCANNERNAME");
            bool serviceOK = false;

            //SCANNERNAME
            string scanner = null;
            //PASSWORT
            string password = null;
            // Every setting starts as null; a value still null after the reads means "not
            // supplied", and its local parameter is then left untouched.
            string timesynch = null;
            string deletedays = null;
            string regex = null;
            string welcome = null;
            string fixed_scan_string_length = null;
            string split_parameter = null;
            string company_code_fix_value = null;
            string company_code_length = null;
            string company_code_offset = null;
            string company_code_location = null;
            string asset_length = null;
            string asset_offset = null;
            string asset_location = null;
            string min_asset_length = null;
            string subnumber_fix_value = null;
            string subnumber_length = null;
            string subnumber_offset = null;
            string subnumber_location = null;
            string min_subnumber_length = null;
            string equipment_fix_value = null;
            string equipment_length = null;
            string equipment_offset = null;
            string equipment_location = null;
            string min_equipment_length = null;
            string dolog = null;
            string dateformat = null;
            string location = null;
            string showprintbutton = null;
            string barcodeFormat = null;
            try
            {
                // SCANNERNAME is the only setting read under the scanner's name without a fallback
                // to the shared key.
                scanner = svc.GetXvalue(name, "SCANNERNAME");
                password = svc.GetXvalue(name, "PASSWORD");
                if (password == null)
                {
                    password = svc.GetXvalue(key, "PASSWORD");
                }
                //TIMESYNCH 
                timesynch = svc.GetXvalue(name, "TIMESYNCH");
                if (timesynch == null)
                {
                    timesynch = svc.GetXvalue(key, "TIMESYNCH");

                }
                // Only an exact YES or NO is turned into "true" or "false"; any other reply is
                // later stored exactly as the service sent it.
                if (timesynch != null && timesynch == "YES")
                {
                    timesynch = "true";

                    // Only the call itself matters here: its result is checked for null to decide
                    // on a second call under the shared key and is not used after that.
                    var informationResult = svc.Information("TIME", name, "", "");//WebService Status Abfrage

                    if (informationResult == null)
                    {
                        informationResult = svc.Information("TIME", key, "", "");
                    }
                }
                else if (timesynch != null && timesynch == "NO")
                {
                    timesynch = "false";
                }
                //DELETEDAYS
                deletedays = svc.GetXvalue(name, "DELETEDAYS");
                if (deletedays == null)
                {
                    deletedays = svc.GetXvalue(key, "DELETEDAYS");
                }
                //REGEX

                regex = svc.GetXvalue(name, "REGEX");
                if (regex == null)
                {
                    regex = svc.GetXvalue(key, "REGEX");
                }
                //WELCOME
                welcome = svc.GetXvalue(key, "WELCOME");

                //FIXED_SCAN_STRING_LENGTH
                fixed_scan_string_length = svc.GetXvalue(name, "FIXED_SCAN_STRING_LENGTH");
                if (fixed_scan_string_length == null)
                {
                    fixed_scan_string_length = svc.GetXvalue(key, "FIXED_SCAN_STRING_LENGTH");
                }
                //SPLIT_PARAMETER
                split_parameter = svc.GetXvalue(name, "SPLIT_PARAMETER");
                if (split_parameter == null)
                {
                    split_parameter = svc.GetXvalue(key, "SPLIT_PARAMETER");
                }
                //COMPANY_CODE_FIX_VALUE
                company_code_fix_value = svc.GetXvalue(name, "COMPANY_CODE_FIX_VALUE");
                if (company_code_fix_value == null)
                {
                    company_code_fix_value = svc.GetXvalue(key, "COMPANY_CODE_FIX_VALUE");
                }
                //COMPANY_CODE_LENGTH
                company_code_length = svc.GetXvalue(name, "COMPANY_CODE_LENGTH");
                if (company_code_length == null)
                {
                    company_code_length = svc.GetXvalue(key, "COMPANY_CODE_LENGTH");
                }
                //COMPANY_CODE_OFFSET
                company_code_offset = svc.GetXvalue(name, "COMPANY_CODE_OFFSET");
                if (company_code_offset == null)
                {
                    company_code_offset = svc.GetXvalue(key, "COMPANY_CODE_OFFSET");
                }
                //COMPANY_CODE_LOCATION
                company_code_location = svc.GetXvalue(name, "COMPANY_CODE_LOCATION");
                if (company_code_location == null)
                {
                    company_code_location = svc.GetXvalue(key, "COMPANY_CODE_LOCATION");
                }
                //ASSET_LENGTH
                asset_length = svc.GetXvalue(name, "ASSET_LENGTH");
                if (asset_length == null)
                {
                    asset_length = svc.GetXvalue(key, "ASSET_LENGTH");
                }
                //ASSET_OFFSET
                asset_offset = svc.GetXvalue(name, "ASSET_OFFSET");
                if (asset_offset == null)
                {
                    asset_offset = svc.GetXvalue(key, "ASSET_OFFSET");
                }
                //ASSET_LOCATION
                asset_location = svc.GetXvalue(name, "ASSET_LOCATION");
                if (asset_location == null)
                {
                    asset_location = svc.GetXvalue(key, "ASSET_LOCATION");
                }
                //MIN_ASSET_LENGTH
                min_asset_length = svc.GetXvalue(name, "MIN_ASSET_LENGTH");
                if (min_asset_length == null)
                {
                    min_asset_length = svc.GetXvalue(key, "MIN_ASSET_LENGTH");
                }
                //SUBNUMBER_FIX_VALUE
                subnumber_fix_value = svc.GetXvalue(name, "SUBNUMBER_FIX_VALUE");
                if (subnumber_fix_value == null)
                {
                    subnumber_fix_value = svc.GetXvalue(key, "SUBNUMBER_FIX_VALUE");
                }
                //SUBNUMBER_LENGTH
                subnumber_length = svc.GetXvalue(name, "SUBNUMBER_LENGTH");
                if (subnumber_length == null)
                {
                    subnumber_length = svc.GetXvalue(key, "SUBNUMBER_LENGTH");
                }
                //SUBNUMBER_OFFSET
                subnumber_offset = svc.GetXvalue(name, "SUBNUMBER_OFFSET");
                if (subnumber_offset == null)
                {
                    subnumber_offset = svc.GetXvalue(key, "SUBNUMBER_OFFSET");
                }
                //SUBNUMBER_LOCATION
                subnumber_location = svc.GetXvalue(name, "SUBNUMBER_LOCATION");
                if (subnumber_location == null)
                {
                    subnumber_location = svc.GetXvalue(key, "SUBNUMBER_LOCATION");
                }
                //MIN_SUBNUMBER_LENGTH
                min_subnumber_length = svc.GetXvalue(name, "MIN_SUBNUMBER_LENGTH");
                if (min_subnumber_length == null)
                {
                    min_subnumber_length = svc.GetXvalue(key, "MIN_SUBNUMBER_LENGTH");
                }
                //EQUIPMENT_FIX_VALUE
                equipment_fix_value = svc.GetXvalue(name, "EQUIPMENT_FIX_VALUE");
                if (equipment_fix_value == null)
                {
                    equipment_fix_value = svc.GetXvalue(key, "EQUIPMENT_FIX_VALUE");
                }
                //EQUIPMENT_LENGTH
                equipment_length = svc.GetXvalue(name, "EQUIPMENT_LENGTH");
                if (equipment_length == null)
                {
                    equipment_length = svc.GetXvalue(key, "EQUIPMENT_LENGTH");
                }
                //EQUIPMENT_OFFSET
                equipment_offset = svc.GetXvalue(name, "EQUIPMENT_OFFSET");
                if (equipment_offset == null)
                {
                    equipment_offset = svc.GetXvalue(key, "EQUIPMENT_OFFSET");
                }
                //EQUIPMENT_LOCATION
                equipment_location = svc.GetXvalue(name, "EQUIPMENT_LOCATION");
                if (equipment_location == null)
                {
                    equipment_location = svc.GetXvalue(key, "EQUIPMENT_LOCATION");
                }
                //MIN_EQUIPMENT_LENGTH
                min_equipment_length = svc.GetXvalue(name, "MIN_EQUIPMENT_LENGTH");
                if (min_equipment_length == null)
                {
                    min_equipment_length = svc.GetXvalue(key, "MIN_EQUIPMENT_LENGTH");
                }
                //DOLOG
                dolog = svc.GetXvalue(name, "DOLOG");
                if (dolog == null)
                {
                    dolog = svc.GetXvalue(key, "DOLOG");
                }
                //DATEFORMAT
                dateformat = svc.GetXvalue(name, "DATEFORMAT");
                if (dateformat == null)
                {
                    dateformat = svc.GetXvalue(key, "DATEFORMAT");
                }

                //LOCATION
                location = svc.GetXvalue(name, "LOCATION");
                if (location == null)
                {
                    location = svc.GetXvalue(key, "LOCATION");
                }

                //SHOWPRINTBUTTON
                showprintbutton = svc.GetXvalue(name, "SHOWPRINTBUTTON");
                if (showprintbutton == null)
                {
                    showprintbutton = svc.GetXvalue(key, "SHOWPRINTBUTTON");
                }

                //BARCODE_FORMAT
                barcodeFormat = svc.GetXvalue(name, "BARCODE_FORMAT");
                if (barcodeFormat == null)
                {
                    barcodeFormat = svc.GetXvalue(key, "BARCODE_FORMAT");
                }

                // Reached only when every call above has returned without throwing; null results
                // are allowed and just skip their write.
                serviceOK = true;
            }
            catch (Exception)
            {
                // Returning here means no parameter has been written yet, so the device keeps its
                // previous configuration in full.
                serviceOK = false;
                return false;
            }
            if (serviceOK)
            {
                try
                {
                    //neue Parameter ausreichend?
                    if (scanner != null)
                    {
                        // The stored scanner name is replaced only when the service returned one;
                        // it becomes the lookup name on the next refresh.
                        talletoDB.SetXvalueParameterDB("SCANNERNAME", scanner);
                    }
                    //neues Passwort vorhanden?
                    if (password != null)
                    {
                        talletoDB.SetXvalueParameterDB("PASSWORD", password);
                    }
                    //neue Löschungstage vorhanden?
                    if (deletedays != null)
                    {
                        // DELETEDAYS is stored only when it parses as a number: "30" is stored,
                        // while "thirty" is dropped and the old local value stays in place.
                        if (IsNumeric(deletedays))
                        {
                            talletoDB.SetXvalueParameterDB("DELETEDAYS", deletedays);
                        }
                    }
                    //neue REGEX-Textausdruck vorhanden?
                    if (regex != null)
                    {
                        // REGEX and WELCOME are stored as given, with no check of their content;
                        // an empty string counts as a value and overwrites the old one.
                        talletoDB.SetXvalueParameterDB("REGEX", regex);
                    }
                    //neue Welcomemeldung vorhanden?
                    if (welcome != null)
                    {
                        talletoDB.SetXvalueParameterDB("WELCOME", welcome);
                    }

                    //neue Parameter ausreichend?
                    if (dolog != null)
                    {
                        // For DOLOG, LOCATION, SHOWPRINTBUTTON and FIXED_SCAN_STRING_LENGTH only
                        // exact, upper-case YES or NO are stored, as "true" or "false". A reply
                        // such as "yes" writes nothing, and the old local value stays.
                        if (dolog == "YES") { talletoDB.SetXvalueParameterDB("DOLOG", "true"); }
                        else if (dolog == "NO") { talletoDB.SetXvalueParameterDB("DOLOG", "false"); }
                    }
                    if (location != null)
                    {
                        if (location == "YES") { talletoDB.SetXvalueParameterDB("LOCATION", "true"); }
                        else if (location == "NO") { talletoDB.SetXvalueParameterDB("LOCATION", "false"); }
                    }
                    if (showprintbutton != null)
                    {
                        if (showprintbutton == "YES") { talletoDB.SetXvalueParameterDB("SHOWPRINTBUTTON", "true"); }
                        else if (showprintbutton == "NO") { talletoDB.SetXvalueParameterDB("SHOWPRINTBUTTON", "false"); }
                    }
                    if (fixed_scan_string_length != null)
                    {
                        // CheckScan picks its parsing mode from this stored "true" or "false";
                        // while neither has ever been stored, every non-empty scan is answered
                        // with an error message.
                        if (fixed_scan_string_length == "YES") { talletoDB.SetXvalueParameterDB("FIXED_SCAN_STRING_LENGTH", "true"); }
                        else if (fixed_scan_string_length == "NO") { talletoDB.SetXvalueParameterDB("FIXED_SCAN_STRING_LENGTH", "false"); }
                    }
                    // The separator and the fix values are only checked for null, so an empty
                    // string from the service does overwrite the local value.
                    if (split_parameter != null) { talletoDB.SetXvalueParameterDB("SPLIT_PARAMETER", split_parameter); }
                    if (company_code_fix_value != null) { talletoDB.SetXvalueParameterDB("COMPANY_CODE_FIX_VALUE", company_code_fix_value); }
                    // Offsets, lengths and locations are stored only when IsNumeric accepts them;
                    // a rejected value keeps the previous local setting.
                    if (company_code_offset != null && IsNumeric(company_code_offset)) { talletoDB.SetXvalueParameterDB("COMPANY_CODE_OFFSET", company_code_offset); }
                    if (company_code_length != null && IsNumeric(company_code_length)) { talletoDB.SetXvalueParameterDB("COMPANY_CODE_LENGTH", company_code_length); }
                    if (company_code_location != null && IsNumeric(company_code_location)) { talletoDB.SetXvalueParameterDB("COMPANY_CODE_LOCATION", company_code_location); }
                    if (asset_offset != null && IsNumeric(asset_offset)) { talletoDB.SetXvalueParameterDB("ASSET_OFFSET", asset_offset); }
                    if (asset_length != null && IsNumeric(asset_length)) { talletoDB.SetXvalueParameterDB("ASSET_LENGTH", asset_length); }
                    if (asset_location != null && IsNumeric(asset_location)) { talletoDB.SetXvalueParameterDB("ASSET_LOCATION", asset_location); }
                    if (min_asset_length != null && IsNumeric(min_asset_length))
                    {
                        // Minimum lengths must also be at least 1: "0" and "-2" are skipped even
                        // though they are numeric.
                        if (Convert.ToDouble(min_asset_length) >= 1) { talletoDB.SetXvalueParameterDB("MIN_ASSET_LENGTH", min_asset_length); }
                    }
                    if (subnumber_fix_value != null) { talletoDB.SetXvalueParameterDB("SUBNUMBER_FIX_VALUE", subnumber_fix_value); }
                    if (subnumber_offset != null && IsNumeric(subnumber_offset)) { talletoDB.SetXvalueParameterDB("SUBNUMBER_OFFSET", subnumber_offset); }
                    if (subnumber_length != null && IsNumeric(subnumber_length)) { talletoDB.SetXvalueParameterDB("SUBNUMBER_LENGTH", subnumber_length); }
                    if (subnumber_location != null && IsNumeric(subnumber_location)) { talletoDB.SetXvalueParameterDB("SUBNUMBER_LOCATION", subnumber_location); }
                    if (min_subnumber_length != null && IsNumeric(min_subnumber_length))
                    {
                        if (Convert.ToDouble(min_subnumber_length) >= 1) { talletoDB.SetXvalueParameterDB("MIN_SUBNUMBER_LENGTH", min_subnumber_length); }
                    }
                    if (equipment_fix_value != null) { talletoDB.SetXvalueParameterDB("EQUIPMENT_FIX_VALUE", equipment_fix_value); }
                    if (equipment_offset != null && IsNumeric(equipment_offset)) { talletoDB.SetXvalueParameterDB("EQUIPMENT_OFFSET", equipment_offset); }
                    if (equipment_length != null && IsNumeric(equipment_length)) { talletoDB.SetXvalueParameterDB("EQUIPMENT_LENGTH", equipment_length); }
                    if (equipment_location != null && IsNumeric(equipment_location)) { talletoDB.SetXvalueParameterDB("EQUIPMENT_LOCATION", equipment_location); }
                    if (min_equipment_length != null && IsNumeric(min_equipment_length))
                    {
                        if (Convert.ToDouble(min_equipment_length) >= 1) { talletoDB.SetXvalueParameterDB("MIN_EQUIPMENT_LENGTH", min_equipment_length); }
                    }
                    // DATEFORMAT uses IsNullOrEmpty, so unlike the fix values an empty reply is
                    // ignored here.
                    if (!String.IsNullOrEmpty(dateformat)) {talletoDB.SetXvalueParameterDB("DATEFORMAT", dateformat); }
                    //TIMESYNCH
                    if (timesynch != null) { talletoDB.SetXvalueParameterDB("TIMESYNCH", timesynch); }

                    // A missing or empty BARCODE_FORMAT resets the local value to ALL, which
                    // SetScannerOptions treats as no restriction on formats.
                    if (!String.IsNullOrEmpty(barcodeFormat))
                    {
                        talletoDB.SetXvalueParameterDB("BARCODE_FORMAT", barcodeFormat);
                    }
                    else
                    {
                        talletoDB.SetXvalueParameterDB("BARCODE_FORMAT", "ALL");
                    }
                }
                catch
                {
                    // A write that throws ends the method with false; parameters written before it
                    // remain stored.
                    return false;
                }
            }
            return true;			//alles OK
        }

        /// <summary>
        /// Returns false for null and for a DateTime, and true at once for boxed short, int, long,
        /// decimal and double. Any other value counts as numeric only if its text parses with
        /// Double.Parse under the current culture. Examples: "12" and "1e3" pass, while "", "abc"
        /// and "12 kg" fail.
        /// </summary>
        public static bool IsNumeric(object Expression)
        {
            // Wenn die Eingabe null oder Datum ist  ==> nicht numerisch
            if (Expression == null || Expression is DateTime)
                return false;

            // Types not listed here, such as float or byte, fall through to the parse below, which
            // accepts their text.
            if (Expression is Int16 || Expression is Int32 || Expression is Int64 || Expression is Decimal || Expression is Double)
                return true;

            try
            {
                // A string is parsed as it stands; any other object is parsed through its ToString
                // text.
                if (Expression is string)
                    Double.Parse(Expression as string);
                else
                    Double.Parse(Expression.ToString());
                return true;
            }
            catch { } // Etwas umständliche Methode 
            // Reached when parsing threw; the exception is swallowed and only reported as "not
            // numeric".
            return false;
        }

        /// <summary>
        /// Returns "" when the scan passes its checks or is null or empty, and otherwise a German
        /// error message for display. The stored FIXED_SCAN_STRING_LENGTH selects the mode: "true"
        /// slices fields at fixed offsets, "false" splits on SPLIT_PARAMETER, and any other value
        /// yields an error. The asset, subnumber and equipment values are built only inside this
        /// method, so callers learn only whether the scan passed and why not.
        /// </summary>
        public static string CheckScan(string pScanText)
        {
            TALLETODatabase talletoDB = new TALLETODatabase();
            // A null or empty scan skips every check and returns "".
            if (!String.IsNullOrEmpty(pScanText))
            {
                string asset = "";
                string subnumber = "";
                string equipment = "";

                if (talletoDB.GetXvalueParameterDB("FIXED_SCAN_STRING_LENGTH") == "true")
                {
                    try
                    {
                        // feste Stelle der Felder wird aus Stellenanzahl und Position berechnet
                        // an der Stelle Position FELDNAME kann das Feld gefunden und der Anfang ermittelt werden
                        int company_code_length = Convert.ToInt32(talletoDB.GetXvalueParameterDB("COMPANY_CODE_LENGTH"));
                        int company_code_offset = Convert.ToInt32(talletoDB.GetXvalueParameterDB("COMPANY_CODE_OFFSET"));

                        int asset_length = Convert.ToInt32(talletoDB.GetXvalueParameterDB("ASSET_LENGTH"));
                        int asset_offset = Convert.ToInt32(talletoDB.GetXvalueParameterDB("ASSET_OFFSET"));

                        int subnumber_length = Convert.ToInt32(talletoDB.GetXvalueParameterDB("SUBNUMBER_LENGTH"));
                        int subnumber_offset = Convert.ToInt32(talletoDB.GetXvalueParameterDB("SUBNUMBER_OFFSET"));

                        int equipment_length = Convert.ToInt32(talletoDB.GetXvalueParameterDB("EQUIPMENT_LENGTH"));
                        int equipment_offset = Convert.ToInt32(talletoDB.GetXvalueParameterDB("EQUIPMENT_OFFSET"));

                        int max_offset = System.Math.Max(System.Math.Max(company_code_offset, asset_offset), System.Math.Max(subnumber_offset, equipment_offset));
                        int max_length = System.Math.Max(System.Math.Max(company_code_length, asset_length), System.Math.Max(subnumber_length, equipment_length));
                        // The width to pad to is the largest offset plus the largest length, which
                        // is at least offset plus length for every single field. Example: offsets
                        // 0, 4, 14, 18 and lengths 4, 10, 4, 18 give 18 + 18 = 36.
                        int scan_length = max_offset + max_length;

                        // Padding with spaces keeps the Substring calls below inside the string
                        // for short scans; a scan longer than scan_length is not cut. Example:
                        // "1000" padded to 36 leaves the asset slice at offset 4 entirely blank.
                        pScanText = pScanText.PadRight(scan_length, ' '); // auffüllen, falls Barcode zu kurz ist

                        // The company code slice is taken so that a negative offset or length
                        // fails here, but its value is not used afterwards.
                        string buchungsKreis = pScanText.Substring(company_code_offset, company_code_length);

                        asset = pScanText.Substring(asset_offset, asset_length);
                        subnumber = pScanText.Substring(subnumber_offset, subnumber_length);
                        equipment = pScanText.Substring(equipment_offset, equipment_length);
                    }
                    catch (Exception ex)
                    {
                        // Any exception from reading or slicing, such as a negative offset, is
                        // reported with its message instead of being rethrown.
                        return ("Fehler bei der Bearbeitung den Barcode: " + ex.Message);
                    }
                }
                //Splitten
                else if (talletoDB.GetXvalueParameterDB("FIXED_SCAN_STRING_LENGTH") == "false")
                {
                    // The separator is read fresh on each call; an empty or missing value leads to
                    // the error message in the else branch.
                    string split = talletoDB.GetXvalueParameterDB("SPLIT_PARAMETER");
                    if (!String.IsNullOrEmpty(split))
                    {
                        try
                        {
                            // The LOCATION parameters are zero-based indexes into the parts
                            // produced by the split below.
                            int pos_company_code_start = Convert.ToInt32(talletoDB.GetXvalueParameterDB("COMPANY_CODE_LOCATION"));

                            int pos_asset_start = Convert.ToInt32(talletoDB.GetXvalueParameterDB("ASSET_LOCATION"));

                            int pos_subnumber_start = Convert.ToInt32(talletoDB.GetXvalueParameterDB("SUBNUMBER_LOCATION"));

                            int pos_equipment_start = Convert.ToInt32(talletoDB.GetXvalueParameterDB("EQUIPMENT_LOCATION"));

                            // These lengths are upper limits on the parts in this mode, and for
                            // asset, subnumber and numeric equipment also the width they are
                            // zero-padded to.
                            int comp_length_param = Convert.ToInt32(talletoDB.GetXvalueParameterDB("COMPANY_CODE_LENGTH"));
                            int asset_length_param = Convert.ToInt32(talletoDB.GetXvalueParameterDB("ASSET_LENGTH"));
                            int subn_length_param = Convert.ToInt32(talletoDB.GetXvalueParameterDB("SUBNUMBER_LENGTH"));
                            int equip_length_param = Convert.ToInt32(talletoDB.GetXvalueParameterDB("EQUIPMENT_LENGTH"));

                            // StringSplitOptions.None keeps empty parts, so two separators in a
                            // row still count as a field and the locations stay aligned. Example:
                            // "1000;4711;;0" split on ";" gives "1000", "4711", "" and "0".
                            string[] strSplit = pScanText.Split(new string[] { split }, StringSplitOptions.None);

                            // A location beyond the last part skips that field, which then stays
                            // empty; this one only checks the company code length and never keeps
                            // the value.
                            if (strSplit.Length > pos_company_code_start)
                            {
                                if (strSplit[pos_company_code_start].Length > comp_length_param)
                                { return ("Buchungskreis-Feld zu lang: " + strSplit[pos_company_code_start].Length); }
                            }

                            // A field longer than its configured length stops the check with an
                            // error giving the actual length: "12345" with ASSET_LENGTH 4 reports
                            // 5.
                            if (strSplit.Length > pos_asset_start)
                            {
                                if (strSplit[pos_asset_start].Length <= asset_length_param)
                                {
                                    asset = strSplit[pos_asset_start];
                                }
                                else
                                { return ("Anlagennummer-Feld zu lang: " + strSplit[pos_asset_start].Length); }
                            }
                            if (strSplit.Length > pos_subnumber_start)
                            {
                                if (strSplit[pos_subnumber_start].Length <= subn_length_param)
                                {
                                    subnumber = strSplit[pos_subnumber_start];
                                }
                                else
                                { return ("Anlagen-Unternummer-Feld zu lang: " + strSplit[pos_subnumber_start].Length); }
                            }
                            if (strSplit.Length > pos_equipment_start)
                            {
                                if (strSplit[pos_equipment_start].Length <= equip_length_param)
                                {
                                    equipment = strSplit[pos_equipment_start];

                                }
                                else
                                { return ("Equipment-Nummer-Feld zu lang: " + strSplit[pos_equipment_start].Length); }
                            }

                            // Asset and subnumber are left-padded with zeros up to their full
                            // lengths: "4711" with ASSET_LENGTH 12 becomes "000000004711", and an
                            // absent asset becomes twelve zeros.
                            while (asset.Length < asset_length_param)
                            {
                                asset = "0" + asset;
                            }
                            // With SUBNUMBER_LENGTH 4, a subnumber "0" becomes "0000", and an
                            // absent one becomes "0000" as well.
                            while (subnumber.Length < subn_length_param)
                            {
                                subnumber = "0" + subnumber;
                            }

                            // An empty equipment or a lone "0" means no equipment and is cleared.
                            // A numeric one such as "123" with EQUIPMENT_LENGTH 18 becomes fifteen
                            // zeros followed by "123", while an alphanumeric one keeps its length.
                            if (String.IsNullOrEmpty(equipment) || equipment == "0")
                            {
                                equipment = "";
                            }
                            else
                            {
                                if (IsNumeric(equipment))
                                {
                                    while (equipment.Length < equip_length_param)
                                    {
                                        equipment = "0" + equipment;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any exception in this branch, including a location index below zero,
                            // is returned as text rather than thrown to the caller.
                            return ("Fehler bei der Bearbeitung den Barcode: " + ex.Message);
                        }
                    }
                    else { return ("Fehler bei der Bearbeitung den Barcode. Der Parameter SPLIT_PARAMETER wurde nicht eingegeben."); }
                }
                else { return ("Fehler bei der Bearbeitung den Barcode. Der Parameter FIXED_SCAN_STRING_LENGTH wurde nicht eingegeben."); }
            }
            // Reached after a successful parse in either mode, and also for a null or empty scan.
            return "";
        }

        /// <summary>
        /// Changes the passed options in place and returns the same object. BARCODE_FORMAT is split
        /// on comma, space, semicolon or colon. If the list contains ALL, or the value is empty, or
        /// reading it throws, PossibleFormats is left as it came in. Otherwise it is replaced with
        /// the named ZXing formats; names must match exactly, and unknown ones are skipped, so a
        /// list holding only unknown names leaves an empty format list.
        /// </summary>
        public static MobileBarcodeScanningOptions SetScannerOptions(MobileBarcodeScanningOptions pOptions)
        {
            TALLETODatabase talletoDB = new TALLETODatabase();
            bool mAll = true;
            List<string> mFormat = new List<string>();
            try
            {
                string cBarcode = talletoDB.GetXvalueParameterDB("BARCODE_FORMAT");
                if (!String.IsNullOrEmpty(cBarcode))
                {
                    // Example: "QR_CODE, EAN_13" splits into "QR_CODE", "" and "EAN_13"; the empty
                    // entry matches no case in the switch below and adds nothing.
                    mFormat = cBarcode.Split(new char[] { ',', ' ', ';', ':' }).ToList();
                }
                // An empty list leaves mAll at its starting value of true, the same result as an
                // explicit ALL.
                if (mFormat.Count() > 0)
                {
                    // ALL wins over any other names in the same list, so "ALL,QR_CODE" does not
                    // restrict anything.
                    if (mFormat.Contains("ALL"))
                    {
                        mAll = true;
                    }
                    else
                    {
                        mAll = false;
                    }
                }
            }
            catch { }
            if (mAll == false)
            {
                // A new list replaces any formats the caller set before, so only the stored names
                // take effect.
                pOptions.PossibleFormats = new List<BarcodeFormat>();
                foreach (string m in mFormat)
                {
                    switch (m)
                    {
                        case "AZTEC":
                            {
                                pOptions.PossibleFormats.Add(ZXing.BarcodeFormat.AZTEC);
                                break;
                            }
                        case "CODABAR":
                            {
                                pOptions.PossibleFormats.Add(ZXing.BarcodeFormat.CODABAR);
                                break;
                            }
                        case "CODE_39":
                            {
                                pOptions.PossibleFormats.Add(ZXing.BarcodeFormat.CODE_39);
                                break;
                            }
                        case "CODE_93":
                            {
                                pOptions.PossibleFormats.Add(ZXing.BarcodeFormat.CODE_93);
                                break;
                            }
                        case "CODE_128":
                            {
                                pOptions.PossibleFormats.Add(ZXing.BarcodeFormat.CODE_128);
                                break;
                            }
                        case "DATA_MATRIX":
                            {
                                pOptions.PossibleFormats.Add(ZXing.BarcodeFormat.DATA_MATRIX);
                                break;
                            }
                        case "EAN_8":
                            {
                                pOptions.PossibleFormats.Add(ZXing.BarcodeFormat.EAN_8);
                                break;
                            }
                        case "EAN_13":
                            {
                                pOptions.PossibleFormats.Add(ZXing.BarcodeFormat.EAN_13);
                                break;
                            }
                        case "ITF":
                            {
                                pOptions.PossibleFormats.Add(ZXing.BarcodeFormat.ITF);
                                break;
                            }
                        case "MAXICODE":
                            {
                                pOptions.PossibleFormats.Add(ZXing.BarcodeFormat.MAXICODE);
                                break;
                            }
                        case "PDF_417":
                            {
                                pOptions.PossibleFormats.Add(ZXing.BarcodeFormat.PDF_417);
                                break;
                            }
                        case "QR_CODE":
                            {
                                pOptions.PossibleFormats.Add(ZXing.BarcodeFormat.QR_CODE);
                                break;
                            }
                        case "RSS_14":
                            {
                                pOptions.PossibleFormats.Add(ZXing.BarcodeFormat.RSS_14);
                                break;
                            }
                        case "RSS_EXPANDED":
                            {
                                pOptions.PossibleFormats.Add(ZXing.BarcodeFormat.RSS_EXPANDED);
                                break;
                            }
                        case "UPC_A":
                            {
                                pOptions.PossibleFormats.Add(ZXing.BarcodeFormat.UPC_A);
                                break;
                            }
                        case "UPC_E":
                            {
                                pOptions.PossibleFormats.Add(ZXing.BarcodeFormat.UPC_E);
                                break;
                            }
                        // Unlike the other names, All_1D is matched in this mixed case exactly as
                        // written; "ALL_1D" would be skipped as unknown.
                        case "All_1D":
                            {
                                pOptions.PossibleFormats.Add(ZXing.BarcodeFormat.All_1D);
                                break;
                            }
                        case "UPC_EAN_EXTENSION":
                            {
                                pOptions.PossibleFormats.Add(ZXing.BarcodeFormat.UPC_EAN_EXTENSION);
                                break;
                            }
                        case "MSI":
                            {
                                pOptions.PossibleFormats.Add(ZXing.BarcodeFormat.MSI);
                                break;
                            }
                        case "PLESSEY":
                            {
                                pOptions.PossibleFormats.Add(ZXing.BarcodeFormat.PLESSEY);
                                break;
                            }
                        case "IMB":
                            {
                                pOptions.PossibleFormats.Add(ZXing.BarcodeFormat.IMB);
                                break;
                            }
                    }
                }
            }

            // These three settings are applied in every case, whether or not the format list was
            // restricted.
            pOptions.DelayBetweenContinuousScans = 1000;		//der nächste Wert wird erst nach 1 Sekunde gescannt
            pOptions.AutoRotate = true;						//bei schlechter Wert, wird das Teil gedreht
            pOptions.TryHarder = true;                          //gründlicher scannen, um evtl. ein besseres Ergebnis zu bekommen

            return pOptions;
        }
        /// <summary>
        /// Sets up the scanner's default, non-custom overlay with fixed German guidance texts,
        /// calls AutoFocus before any scan has started, and returns the same instance. MainActivity
        /// calls it right after MobileBarcodeScanner.Initialize and before Scan.
        /// </summary>
        public static MobileBarcodeScanner SetScanner(MobileBarcodeScanner pScanner)
        {
            pScanner.UseCustomOverlay = false;				//kein Overlay, Scanner mit vollem Bild. Schwierig mit Overlay das richtige Abstand zu finden
            pScanner.TopText = "Ca 15 cm Abstand vom Barcode";			//TEXT, über den Barcode
            pScanner.BottomText = "Barcode wird automatisch gescannt werden";		//TEXT, unter dem Barcode
            pScanner.AutoFocus();							//neu Focusieren
            return pScanner;
        }
        /// <summary>
        /// Copies each listed AssetDB property into a new Hashtable under its upper-case field
        /// name, always as a string produced by ToString. Each key is added once, so Add cannot
        /// fail on a duplicate key. A property holding a null reference would make ToString throw,
        /// so the record must be fully filled before it is converted.
        /// </summary>
        public static Hashtable AssetDBToHashtable(AssetDB pAssetDB)
        {
            Hashtable assetSapHash = new Hashtable();
            assetSapHash.Add("ID", pAssetDB.ID.ToString());
            assetSapHash.Add("ASSET", pAssetDB.ASSET.ToString());            //Anlage
            assetSapHash.Add("SUBNUMBER", pAssetDB.SUBNUMBER.ToString());    //Anlage unter Nr.
            assetSapHash.Add("ASSETCLASS", pAssetDB.ASSETCLASS.ToString());    //Anlageklasse
            assetSapHash.Add("DESCRIPT", pAssetDB.DESCRIPT.ToString());    //Beschreibung
            assetSapHash.Add("DESCRIPT2", pAssetDB.DESCRIPT2.ToString());    //Beschreibung2
            assetSapHash.Add("SERIAL_NO", pAssetDB.SERIAL_NO.ToString());    //Serial Number
            assetSapHash.Add("INVENT_NO", pAssetDB.INVENT_NO.ToString());    //Inventory Number
            assetSapHash.Add("QUANTITY", pAssetDB.QUANTITY.ToString());    //Quantity
            assetSapHash.Add("BASE_UOM_ISO", pAssetDB.BASE_UOM_ISO.ToString());
            assetSapHash.Add("HISTORY", pAssetDB.HISTORY.ToString());      //ob eine Anlagenbewegung durchgeführt werden kann
            assetSapHash.Add("MAIN_DESCRIPT", pAssetDB.MAIN_DESCRIPT.ToString());    //Beschreibung der Hauptanlage
            assetSapHash.Add("ACCT_DETRM", pAssetDB.ACCT_DETRM.ToString());    //Kontenfindung
            assetSapHash.Add("BASE_UOM", pAssetDB.BASE_UOM.ToString());    //Basiseinheit
            assetSapHash.Add("XDATE", pAssetDB.XDATE.ToString());    //Xdatum
            assetSapHash.Add("XNOTE", pAssetDB.XNOTE.ToString());    //Xnotiz
            assetSapHash.Add("INCLUDE_IN_LIST", pAssetDB.INCLUDE_IN_LIST.ToString());    //inkludieren in Liste
            assetSapHash.Add("TALLETO_STATUS", pAssetDB.TALLETO_STATUS.ToString());    //talleto-Status
            assetSapHash.Add("ROOM", pAssetDB.ROOM.ToString());    //Raum
            assetSapHash.Add("COSTCENTER", pAssetDB.COSTCENTER.ToString());    //Kostenstelle
            assetSapHash.Add("SAPERROR", pAssetDB.SAPERROR.ToString());    //SAP-Fehlermeldung
            assetSapHash.Add("SCANNER_STATUS", pAssetDB.SCANNER_STATUS.ToString()); //Scanner-Status
            assetSapHash.Add("SCANNER_NAME", pAssetDB.SCANNER_NAME.ToString()); //Scanner-Name
            assetSapHash.Add("LATITUDE", pAssetDB.LATITUDE.ToString()); //GPS Breitengrad
            assetSapHash.Add("LONGITUDE", pAssetDB.LONGITUDE.ToString()); //GPS Længengrad
            assetSapHash.Add("ALTITUDE", pAssetDB.ALTITUDE.ToString()); //GPS Höhe
            assetSapHash.Add("INVENTORY_ID", pAssetDB.INVENTORY_ID.ToString()); //Inventory ID (Inventory)
            assetSapHash.Add("COMPANYCODE", pAssetDB.COMPANYCODE.ToString()); //Buchungskreis
            assetSapHash.Add("TYPE", pAssetDB.TYPE.ToString()); //Datentyp
            return assetSapHash;
        }



    }
}
