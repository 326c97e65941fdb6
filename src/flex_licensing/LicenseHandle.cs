namespace flex_licensing
{
    /// <summary>
    /// The native licence record: pointer slot 1 holds the feature buffer, slot 5 the string set by
    /// SetUserName, slot 6 the host name, slot 7 the job, and the vendor-code block follows at slot 8.
    /// </summary>
    internal unsafe struct LicenseHandle
    {
        public void ClearFeatures()
        {
            fixed (LicenseHandle* self = &this)
            {
                Module1.ClearLicenseEntries(self);
            }
        }

        public uint GetFeatureCount()
        {
            fixed (LicenseHandle* self = &this)
            {
                return Module1.CountEntries((std.FeatureBuffer*)((byte*)self + sizeof(void*)));
            }
        }

        public sbyte* GetFeature(uint index)
        {
            fixed (LicenseHandle* self = &this)
            {
                return Module1.GetEntryString(self, (int)index);
            }
        }
    }
}
