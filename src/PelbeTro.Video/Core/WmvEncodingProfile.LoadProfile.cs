namespace PelbeTro.Video.Core
{
    public partial class WmvEncodingProfile
    {
        /// <summary>
        /// Fills the settings from the system profile, or when there is none from the profile file
        /// ProfilePath (relative to ProfilesFolder). False when the profile cannot be read.
        /// </summary>
        public unsafe bool LoadProfile()
        {
            wm_profile_info info;
            int hr;
            if (SystemProfile != WmvSysProfile.WMProfile_None)
            {
                _GUID guid = GuidFromSysProfile(SystemProfile);
                hr = NativeModule.LoadSystemProfile(&guid, &info);
            }
            else
            {
                hr = NativeModule.LoadProfileFile(System.IO.Path.Combine(ProfilesFolder ?? "", ProfilePath ?? ""), &info);
            }
            if (hr != 0)
                return false;

            FillFromInfo(&info);
            return true;
        }
    }
}
