using System;
using System.Collections;

namespace flex_licensing
{
    public partial class CLicenseManager
    {
        private unsafe LicenseHandle* pClasslibLicenseManager;

        /// <summary>
        /// Returns the native result, or 0 if a managed exception escapes the call; the message
        /// goes only to the console.
        /// </summary>
        public static int minitialize()
        {
            int retVal;
            Exception exObject = null;
            retVal = 1;
            try
            {
                retVal = ELSC.ELSC_create_managers();
            }
            catch (Exception e)
            {
                exObject = e;
                Console.WriteLine(exObject.Message);
                retVal = 0;
            }
            return (retVal);
        }
        /// <summary>
        /// As in minitialize, 0 also comes back when a managed exception was caught.
        /// </summary>
        public static int mterminate()
        {
            int retVal;
            Exception exObject = null;
            retVal = 1;
            try
            {
                retVal = ELSC.ELS_close_managers();
            }
            catch (Exception e)
            {
                exObject = e;
                Console.WriteLine(exObject.Message);
                retVal = 0;
            }
            return (retVal);
        }
        public unsafe void ClearFeatures()
        {
           pClasslibLicenseManager->Clear_license_paths();
        }
        public unsafe ArrayList Features
        {
            set
            {
                // Each element must be a string or the cast throws; these add to the registered
                // features rather than replacing them.
                for(int i=0;i<value.Count;i++)
                {
                    string strTest = (string)value[i];
                    AddFeature(strTest);
                }
            }

            get
            {
                uint nNumFeatures;
                ArrayList list = null;
                string sFeature = null;
                // A new list is built on every read, so editing it leaves the registered features
                // unchanged.
                list = new ArrayList();
                for (nNumFeatures = 0; nNumFeatures < pClasslibLicenseManager->Get_num_lic(); nNumFeatures++)
                {
                    sFeature = new string(pClasslibLicenseManager->Get_feature(nNumFeatures));
                    list.Add(sFeature);
                }
                return (list);
            }
        }
        public void Dispose()
        {
            GC.SuppressFinalize(this); Finalize();
        }
    }
}
