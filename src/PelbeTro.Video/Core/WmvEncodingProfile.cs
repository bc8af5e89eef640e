/*
 * Describes a WMV encoding profile that can be identified by a profile file path, a profile
 * string, a numeric id or a built-in system profile. FillFromInfo copies frame size, bitrates,
 * frame rate, the VBR flag and quality from a native wm_profile_info struct into the base profile
 * properties. GuidFromSysProfile maps a system profile value to a native profile GUID. Only Path
 * and SystemProfile are written as XML attributes.
 */
using System.Windows;
using System.Xml.Serialization;

namespace PelbeTro.Video.Core
{
public	partial class	WmvEncodingProfile : EncodingProfile
{
	private string _profileString;
	private int    _profileId;
	private WmvSysProfile _sysProfile;

    /// <summary>
    /// The pointer is dereferenced without any check, so the caller must pass a valid, filled
    /// struct. IsVBR is true only when isVBR is exactly 1.
    /// </summary>
    private unsafe void FillFromInfo(wm_profile_info* Info)
    {
    	unsafe
    	{
        VideoWidth = Info->width;
        VideoHeight = Info->height;
        VideoBitrate = Info->videobitrate;
        AudioBitrate = Info->audiobitrate;
        
        
        Fps = Info->fps;
        if (Info->isVBR == 1)
            IsVBR = true;
        else
        	IsVBR = false;
            
        Quality = Info->quality;
        }
    }
    /// <summary>
    /// A new profile starts with id -1 and WMProfile_None until a caller sets them.
    /// </summary>
    public WmvEncodingProfile()
    {
        this._profileId = -1;
        this._sysProfile = WmvSysProfile.WMProfile_None;
    }
    
    
	
    public static DependencyProperty ProfilePathProperty = 
    	DependencyProperty.Register("ProfilePath", typeof(string), typeof(WmvEncodingProfile));

	[XmlAttribute("Path")]
	public string	ProfilePath
    {
    	get
    	{
    		return (string)GetValueSafe(ProfilePathProperty);
    	}
        set 
        {
        	SetValueSafe(ProfilePathProperty, value);
        }
    }
    
    
    [XmlIgnore]
    public string ProfileString
    {
    	get
    	{
    		return this._profileString;
    	}
    	set
    	{
    		this._profileString = value;
    	}
    }
    [XmlIgnore]
    public int ProfileId
    {
    	get
    	{
    		return this._profileId;
    	}
    	set
    	{
    		this._profileId = value;
    	}
    }

    [XmlAttribute]
    public WmvSysProfile SystemProfile
    {
    	get
    	{
    		return this._sysProfile;
    	}
    	set
    	{
    		this._sysProfile = value;
    	}
    }


    public static _GUID GuidFromSysProfile(WmvSysProfile sysProfile)
    {
    	unsafe
    	{
	    	// The value is decremented before the switch, so each case label is one below the
	    	// value passed in. For example, a value one above WMProfile_None matches the first
	    	// case and returns the 28856 MBR GUID.
	    	switch (--sysProfile)
	    	{
	    	case WmvSysProfile.WMProfile_None:
	    		return NativeModule.WMProfile_V80_28856VideoMBR;
	    	case WmvSysProfile.WMProfile_V80_28856VideoMBR:
	    		return NativeModule.WMProfile_V80_100768VideoMBR;
	    	case WmvSysProfile.WMProfile_V80_100768VideoMBR:
	    		return NativeModule.WMProfile_V80_288100VideoMBR;
	    	case WmvSysProfile.WMProfile_V80_288100VideoMBR:
	    		return NativeModule.WMProfile_V80_288Video;
	    	case WmvSysProfile.WMProfile_V80_288Video:
	    		return NativeModule.WMProfile_V80_56Video;
	    	case WmvSysProfile.WMProfile_V80_56Video:
	    		return NativeModule.WMProfile_V80_100Video;
	    	case WmvSysProfile.WMProfile_V80_100Video:
	    		return NativeModule.WMProfile_V80_256Video;
	    	case WmvSysProfile.WMProfile_V80_256Video:
	    		return NativeModule.WMProfile_V80_384Video;
	    	case WmvSysProfile.WMProfile_V80_384Video:
	    		return NativeModule.WMProfile_V80_768Video;
	    	case WmvSysProfile.WMProfile_V80_768Video:
	    		return NativeModule.WMProfile_V80_700NTSCVideo;
	    	case WmvSysProfile.WMProfile_V80_700NTSCVideo:
	    		return NativeModule.WMProfile_V80_1400NTSCVideo;
			case WmvSysProfile.WMProfile_V80_1400NTSCVideo:
	    		return NativeModule.WMProfile_V80_384PALVideo;
	    	case WmvSysProfile.WMProfile_V80_384PALVideo:
	    		return NativeModule.WMProfile_V80_700PALVideo;
	    	}
	    	
	    	
	    	// Any decremented value that matches no case falls back to the same GUID as the first
	    	// case.
	    	return NativeModule.WMProfile_V80_28856VideoMBR;
    	}
    }
	
    /// <summary>
    /// Shared by all instances. As a static field it is not part of an instance's XML.
    /// </summary>
    public static string ProfilesFolder;
}
}
