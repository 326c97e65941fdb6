using System;
using System.Collections;
using System.Runtime.InteropServices;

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
            retVal = 1;
            try
            {
                retVal = ELSC.ELSC_create_managers();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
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
            retVal = 1;
            try
            {
                retVal = ELSC.ELS_close_managers();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                retVal = 0;
            }
            return (retVal);
        }
        public unsafe void ClearFeatures()
        {
           pClasslibLicenseManager->ClearFeatures();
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
                for (nNumFeatures = 0; nNumFeatures < pClasslibLicenseManager->GetFeatureCount(); nNumFeatures++)
                {
                    sFeature = new string(pClasslibLicenseManager->GetFeature(nNumFeatures));
                    list.Add(sFeature);
                }
                return (list);
            }
        }
        public void Dispose()
        {
            GC.SuppressFinalize(this); Finalize();
        }
        /// <summary>
        /// Allocates the native record, zeroed: eight pointer slots, then the vendor-code block.
        /// </summary>
        public unsafe CLicenseManager()
        {
            int size = 8 * sizeof(void*) + sizeof(bz);
            byte* record = (byte*)Module1.AllocateMemory((uint)size);
            for (int i = 0; i < size; i++)
            {
                record[i] = 0;
            }
            pClasslibLicenseManager = (LicenseHandle*)record;
        }
        /// <summary>
        /// Appends a copy of feature to the feature buffer in slot 1. A full buffer is first moved
        /// into storage twice its size.
        /// </summary>
        private unsafe void AddFeature(string feature)
        {
            std.FeatureBuffer* buffer = (std.FeatureBuffer*)((byte*)pClasslibLicenseManager + sizeof(void*));
            std.basic_string** last = (std.basic_string**)((byte*)buffer + 2 * sizeof(void*));
            uint count = Module1.CountEntries(buffer);
            if (count == Module1.CountUsedSlots(buffer))
            {
                std.basic_string* oldFirst = *(std.basic_string**)((byte*)buffer + sizeof(void*));
                std.basic_string* oldLast = *last;
                Module1.Reserve(buffer, count == 0 ? 1u : 2 * count);
                *last = Module1.MoveRangeTo(buffer, oldFirst, oldLast, *last);
                Module1.DestroyRange(buffer, oldFirst, oldLast);
                Module1.ReleaseAt((std.allocator*)buffer, oldFirst, count);
            }
            IntPtr text = Marshal.StringToHGlobalAnsi(feature);
            Module1.InitStringFrom(*last, (sbyte*)text);
            Marshal.FreeHGlobal(text);
            (*last)++;
        }
        /// <summary>
        /// Frees the feature buffer, the name copies, any job and the record; later calls do nothing.
        /// </summary>
        private unsafe void Finalize()
        {
            if (pClasslibLicenseManager != null)
            {
                byte* record = (byte*)pClasslibLicenseManager;
                Module1.ReleaseLicense(pClasslibLicenseManager);
                Module1.ClearLicenseEntries(pClasslibLicenseManager);
                Module1.FreeMemory(*(void**)(record + 5 * sizeof(void*)));
                Module1.FreeMemory(*(void**)(record + 6 * sizeof(void*)));
                Module1.FreeMemory(record);
                pClasslibLicenseManager = null;
            }
        }
        /// <summary>
        /// Checks out the feature at index and returns it at once: 0, -600 for an index outside the
        /// features, or the licence library's error.
        /// </summary>
        public unsafe int AcquireLicense(int index)
        {
            return Module1.AcquireLicense(pClasslibLicenseManager, index);
        }
        /// <summary>
        /// The licence server, as port@host, for the next checkout. name must not be null.
        /// </summary>
        public unsafe void SetHostName(string name)
        {
            IntPtr text = Marshal.StringToHGlobalAnsi(name);
            Module1.SetHostName(pClasslibLicenseManager, (sbyte*)text);
            Marshal.FreeHGlobal(text);
        }
        /// <summary>
        /// The string that the checkout passes on with the feature. name must not be null.
        /// </summary>
        public unsafe void SetUserName(string name)
        {
            IntPtr text = Marshal.StringToHGlobalAnsi(name);
            Module1.SetUserName(pClasslibLicenseManager, (sbyte*)text);
            Marshal.FreeHGlobal(text);
        }
    }
}
