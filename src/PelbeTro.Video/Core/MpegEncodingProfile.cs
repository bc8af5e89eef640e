/*
 * Describes MPEG encoding profiles, with six shared presets for DVD, SVCD and VCD in PAL and NTSC
 * that the static constructor builds once. Each preset sets frame size, a 4:3 aspect ratio, frame
 * rate and the Pal flag. Type is kept in a plain field, while Pal lives in a WPF dependency
 * property reached through the base class's GetValueSafe and SetValueSafe; both are written as XML
 * attributes. A static helper turns an MPEG type into a numeric bitrate code and asks the native
 * module for a size estimate.
 */
using System.Windows;
using System.Xml.Serialization;

namespace PelbeTro.Video.Core
{
public	class	MpegEncodingProfile : EncodingProfile
{
	#region Static 

	/// <summary>
	/// Each preset is a single instance held in a static field, so any change to its properties is
	/// seen by every caller that reads that field.
	/// </summary>
	public static MpegEncodingProfile DvdPalProfile;
	public static MpegEncodingProfile DvdNtscProfile;
	public static MpegEncodingProfile VcdPalProfile;
	public static MpegEncodingProfile VcdNtscProfile;
	public static MpegEncodingProfile SvcdPalProfile;
	public static MpegEncodingProfile SvcdNtscProfile;

	#endregion

	

	/// <summary>
	/// Runs once, before the class is first used. PAL presets get 25 fps with 576 or 288 lines, and
	/// NTSC presets get 30 fps with 480 or 240 lines.
	/// </summary>
	static MpegEncodingProfile ()
	{
		// Dvd Pal
		DvdPalProfile		= new MpegEncodingProfile();
		DvdPalProfile.Type	 = MpegTypeEnum.Dvd;
		DvdPalProfile.VideoWidth		= 720;
		DvdPalProfile.VideoHeight    	= 576;		
		DvdPalProfile.AspectRatio		= EncodingAspectRatioEnum.Aspect4x3;
		DvdPalProfile.Fps 				= 25.0;
		DvdPalProfile.Pal 				= true;

		// Dvd Ntsc
		DvdNtscProfile 					= new MpegEncodingProfile();
		DvdNtscProfile.Type				= MpegTypeEnum.Dvd;
		DvdNtscProfile.VideoWidth		= 720;
		DvdNtscProfile.VideoHeight    	= 480;		
		DvdNtscProfile.AspectRatio		= EncodingAspectRatioEnum.Aspect4x3;
		DvdNtscProfile.Fps 				= 30.0;
		DvdNtscProfile.Pal 				= false;

		// Svcd Pal		
		SvcdPalProfile 					= new MpegEncodingProfile();
		SvcdPalProfile.Type					= MpegTypeEnum.Svcd;
		SvcdPalProfile.VideoWidth			= 480;
		SvcdPalProfile.VideoHeight    		= 576;		
		SvcdPalProfile.AspectRatio			= EncodingAspectRatioEnum.Aspect4x3;
		SvcdPalProfile.Fps 					= 25.0;
		SvcdPalProfile.Pal 					= true;

		// Svcd Ntsc
		SvcdNtscProfile 					= new MpegEncodingProfile();
		SvcdNtscProfile.Type				= MpegTypeEnum.Svcd;
		SvcdNtscProfile.VideoWidth			= 480;
		SvcdNtscProfile.VideoHeight    		= 480;		
		SvcdNtscProfile.AspectRatio			= EncodingAspectRatioEnum.Aspect4x3;
		SvcdNtscProfile.Fps 				= 30.0;
		SvcdNtscProfile.Pal 				= false;

		// Vcd Pal		
		VcdPalProfile 					= new MpegEncodingProfile();
		VcdPalProfile.Type				= MpegTypeEnum.Vcd;
		VcdPalProfile.VideoWidth			= 352;
		VcdPalProfile.VideoHeight    		= 288;		
		VcdPalProfile.AspectRatio			= EncodingAspectRatioEnum.Aspect4x3;
		VcdPalProfile.Fps 					= 25.0;
		VcdPalProfile.Pal 					= true;

		// Vcd Ntsc
		VcdNtscProfile 					= new MpegEncodingProfile();
		VcdNtscProfile.Type					= MpegTypeEnum.Vcd;
		VcdNtscProfile.VideoWidth			= 352;
		VcdNtscProfile.VideoHeight    		= 240;		
		VcdNtscProfile.AspectRatio			= EncodingAspectRatioEnum.Aspect4x3;
		VcdNtscProfile.Fps 					= 30.0;
		VcdNtscProfile.Pal 					= false;
	}

	protected MpegTypeEnum	_type;
    
	/// <summary>
	/// The default metadata value is true, so a profile whose Pal is never set reads as PAL.
	/// </summary>
	public static DependencyProperty PalProperty =
		DependencyProperty.Register("Pal",typeof(bool),typeof(MpegEncodingProfile), new PropertyMetadata(true));

	[XmlAttribute("Type")]
	public MpegTypeEnum Type
	{
		get
		{ return _type; }
		set
		{ _type = value; }
	}

	[XmlAttribute("Pal")]
	public bool Pal
	{
		get
		{ return (bool)GetValueSafe(PalProperty); }
		set
		{ SetValueSafe(PalProperty,value);}
	}

    /// <summary>
    /// Returns the native bip result for the mapped code divided by 8.0. For example, Svcd maps to
    /// code 3, so the result is bip(3, duration) / 8.0.
    /// </summary>
    public static double GetEstimatedSize(MpegTypeEnum type, double duration)
    {
        // The starting value of 4 is the code for any type the switch does not name, so such types
        // are estimated the same way as Dvd.
        int bitratetype = 4;
        double estimate;
        switch (type)
        {
            case MpegTypeEnum.Mpeg1:
                bitratetype = 0;
                break;
            case MpegTypeEnum.Vcd:
                bitratetype = 1;
                break;
            case MpegTypeEnum.Mpeg2:
                bitratetype = 2;
                break;
            case MpegTypeEnum.Svcd:
                bitratetype = 3;
                break;
            case MpegTypeEnum.Dvd:
                bitratetype = 4;
                break;
            // Both HD types share code 25.
            case MpegTypeEnum.HD720p:
            case MpegTypeEnum.HD1080p:
                bitratetype = 25;
                break;
        }

        estimate = NativeModule.bip(bitratetype, duration) / 8.0;

        return estimate;
    }
    }
}
