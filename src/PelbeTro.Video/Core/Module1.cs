/*
 * Holds low-level helpers that work on native memory through raw pointers and fixed byte offsets.
 * They cover a growable array of 88-byte elements, an array of 640-byte elements that is streamed
 * through a CArchive, and thin wrappers over GDI+ flat API calls for bitmaps, graphics, pens,
 * points, rectangles and colors. Pointers are stored and read as 32-bit ints, so every layout here
 * assumes a 32-bit process. The GDI+ wrappers keep the native handle in one int of the wrapper and
 * write any non-Ok status into a later int, so an error stays recorded until another one replaces
 * it. The managed helpers convert WPF colors to and from comma-separated text and packed RGB
 * values, copy strings into fixed wide-char buffers, and expose a native timecode's four bytes as
 * properties.
 */
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Media;
using ATL;
using Microsoft.VisualC;

[NativeCppClass, MiscellaneousBits(64)]
internal struct NativeCopyHelper
{
	/// <summary>
	/// Passes both pointers straight to Module1.aqp, target first.
	/// </summary>
	public unsafe static void Assign(NativeCopyHelper* target, NativeCopyHelper* source)
	{
		Module1.aqp(target, source);
	}
}
internal partial class Module1
{
	/// <summary>
	/// The array header keeps the buffer pointer at offset 4, the element count at 8, the capacity
	/// at 12 and the grow step at 16, and elements are 88 bytes. A negative newSize throws, and a
	/// negative growBy leaves the stored step unchanged.
	/// </summary>
	internal unsafe static void SetArraySize(hu* array, int newSize, int growBy)
	{
		if (newSize < 0)
		{
			Module1.AfxThrowInvalidArgException();
		}
		if (growBy >= 0)
		{
			*(int*)((byte*)array + 16) = growBy;
		}
		// Size zero releases the buffer and resets count and capacity to zero, but it keeps the
		// grow step for the next allocation.
		if (newSize == 0)
		{
			if (*(int*)((byte*)array + 4) != 0)
			{
				Module1.bcy((void*)*(int*)((byte*)array + 4));
				*(int*)((byte*)array + 4) = 0;
			}
			*(int*)((byte*)array + 12) = 0;
			*(int*)((byte*)array + 8) = 0;
			return;
		}
		// On the first allocation the capacity is the larger of newSize and the grow step, and the
		// whole block is zeroed. For example, newSize 3 with step 10 gives capacity 10 and count
		// 3.
		if (*(int*)((byte*)array + 4) == 0)
		{
			int allocCount;
			if (newSize > *(int*)((byte*)array + 16))
			{
				allocCount = newSize;
			}
			else
			{
				allocCount = *(int*)((byte*)array + 16);
			}
			uint capacity = (uint)allocCount;
			byte* value = (byte*)Module1.bib(unchecked(capacity * 88u));
			*(int*)((byte*)array + 4) = (int)value;
			Module1.memset((void*)*(int*)((byte*)array + 4), 0, unchecked(capacity * 88u));
			*(int*)((byte*)array + 8) = newSize;
			*(int*)((byte*)array + 12) = (int)capacity;
			return;
		}
		// When newSize exceeds capacity and the step is 0, an automatic step of count/8 is used,
		// clamped to 4..1024, so count 40 gives 5 and count 10 gives 4. The new capacity is
		// capacity plus step unless newSize is larger: capacity 40, step 5 and newSize 41 give 45.
		if (newSize > *(int*)((byte*)array + 12))
		{
			int grow = *(int*)((byte*)array + 16);
			if (grow == 0)
			{
				grow = *(int*)((byte*)array + 8) / 8;
				if (grow < 4)
				{
					grow = 4;
				}
				else if (grow > 1024)
				{
					grow = 1024;
				}
			}
			int newMax;
			if (newSize < *(int*)((byte*)array + 12) + grow)
			{
				newMax = *(int*)((byte*)array + 12) + grow;
			}
			else
			{
				newMax = newSize;
			}
			if (newMax < *(int*)((byte*)array + 12))
			{
				Module1.AfxThrowInvalidArgException();
			}
			ma_filter_info* ptr = (ma_filter_info*)Module1.bib(unchecked((uint)(newMax * 88)));
			// The old count's elements are copied into the new block, and only the slots from the
			// old count up to newSize are zeroed before the old buffer is passed to bcy and
			// replaced.
			Module1.aum((void*)ptr, unchecked((uint)(newMax * 88)), (void*)*(int*)((byte*)array + 4), unchecked((uint)(*(int*)((byte*)array + 8) * 88)));
			Module1.memset((byte*)ptr + *(int*)((byte*)array + 8) * 88, 0, unchecked((uint)((newSize - *(int*)((byte*)array + 8)) * 88)));
			Module1.bcy((void*)*(int*)((byte*)array + 4));
			*(int*)((byte*)array + 4) = (int)ptr;
			*(int*)((byte*)array + 8) = newSize;
			*(int*)((byte*)array + 12) = newMax;
			return;
		}
		// Within capacity, newly exposed slots are zeroed when growing. Shrinking keeps the
		// capacity and leaves the bytes past the new count untouched.
		if (newSize > *(int*)((byte*)array + 8))
		{
			Module1.memset((void*)(*(int*)((byte*)array + 4) + *(int*)((byte*)array + 8) * 88), 0, unchecked((uint)((newSize - *(int*)((byte*)array + 8)) * 88)));
		}
		*(int*)((byte*)array + 8) = newSize;
	}

	internal unsafe static char** GetBstrAddress(CComBSTR* bstr)
	{
		return (char**)bstr;
	}

	internal unsafe static CComBSTR* ClearBstr(CComBSTR* bstr)
	{
		*(int*)bstr = 0;
		return bstr;
	}

	internal unsafe static me* GetFtPointer(ft* holder)
	{
		return (me*)(*(int*)holder);
	}

	internal unsafe static ft* ClearFt(ft* holder)
	{
		*(int*)holder = 0;
		return holder;
	}

	internal unsafe static fu* ClearFu(fu* holder)
	{
		Module1.ClearFt((ft*)holder);
		return holder;
	}

	internal unsafe static void ReleaseTv(tv* holder)
	{
		Module1.bav((tw*)holder);
	}

	internal unsafe static tv* InitTv(tv* holder)
	{
		Module1.ClearTwPointer((tw*)holder);
		return holder;
	}

	internal unsafe static IAnim3DVideoSource* GetVideoSource(tw* holder)
	{
		return (IAnim3DVideoSource*)(*(int*)holder);
	}

	internal unsafe static tx* GetTxPointer(tw* holder)
	{
		return (tx*)(*(int*)holder);
	}

	internal unsafe static tw* ClearTwPointer(tw* holder)
	{
		*(int*)holder = 0;
		return holder;
	}

	/// <summary>
	/// The -1 keeps the stored grow step while size 0 drops the buffer.
	/// </summary>
	internal unsafe static void FreeArray(hu* array)
	{
		Module1.SetArraySize(array, 0, -1);
	}

	/// <summary>
	/// Must receive the same BitmapData that LockBitmap filled, as GDI+ requires for unlocking.
	/// </summary>
	internal unsafe static Gdiplus.Status UnlockBitmap(Gdiplus.Bitmap* bitmap, Gdiplus.BitmapData* lockedBitmapData)
	{
		return Module1.StoreImageStatus((Gdiplus.Image*)bitmap, Module1.GdipBitmapUnlockBits((Gdiplus.GpBitmap*)(*(int*)((byte*)bitmap + 4)), lockedBitmapData));
	}

	internal unsafe static Gdiplus.Rect* SetRect(Gdiplus.Rect* rect, int x, int y, int width, int height)
	{
		*(int*)rect = x;
		*(int*)((byte*)rect + 4) = y;
		*(int*)((byte*)rect + 8) = width;
		*(int*)((byte*)rect + 12) = height;
		return rect;
	}

	/// <summary>
	/// The native bitmap handle sits at offset 4 of the wrapper, and a failing status is also kept
	/// at offset 8 through StoreImageStatus.
	/// </summary>
	internal unsafe static Gdiplus.Status LockBitmap(Gdiplus.Bitmap* bitmap, Gdiplus.Rect* rect, uint flags, int format, Gdiplus.BitmapData* lockedBitmapData)
	{
		return Module1.StoreImageStatus((Gdiplus.Image*)bitmap, Module1.GdipBitmapLockBits((Gdiplus.GpBitmap*)(*(int*)((byte*)bitmap + 4)), rect, flags, format, lockedBitmapData));
	}

	internal unsafe static void DisposeBitmap(Gdiplus.Bitmap* bitmap)
	{
		Module1.bbl((Gdiplus.Image*)bitmap);
	}

	/// <summary>
	/// Only nonzero (non-Ok) statuses are written, so a later success never clears an earlier
	/// error. The status is returned unchanged in both cases.
	/// </summary>
	internal unsafe static Gdiplus.Status StoreImageStatus(Gdiplus.Image* image, Gdiplus.Status status)
	{
		if (status != 0)
		{
			*(int*)((byte*)image + 8) = (int)status;
			return status;
		}
		return status;
	}

	internal unsafe static void FreeNativeBuffer(void* in_pVoid)
	{
		Module1.GdipFree(in_pVoid);
	}

	internal unsafe static void SetNativeImage(Gdiplus.Image* image, Gdiplus.GpImage* nativeImage)
	{
		*(int*)((byte*)image + 4) = (int)nativeImage;
	}

	internal unsafe static void ReleaseNativeBuffer(void* in_pVoid)
	{
		Module1.GdipFree(in_pVoid);
	}

	internal unsafe static void* AllocNativeBuffer(uint in_size)
	{
		return Module1.GdipAlloc(in_size);
	}

	/// <summary>
	/// Always deletes the native graphics handle. The wrapper's own memory is freed only when bit 0
	/// of flags is set, and the pointer is returned either way.
	/// </summary>
	internal unsafe static void* DestroyGraphics(Gdiplus.Graphics* graphics, uint flags)
	{
		Module1.DeleteGraphicsHandle(graphics);
		if ((flags & 1u) != 0u)
		{
			Module1.ReleaseNativeBuffer(graphics);
		}
		return graphics;
	}

	internal unsafe static void DeleteGraphicsHandle(Gdiplus.Graphics* graphics)
	{
		Module1.GdipDeleteGraphics((Gdiplus.GpGraphics*)(*(int*)graphics));
	}

	internal unsafe static Gdiplus.Point* SetPoint(Gdiplus.Point* point, int x, int y)
	{
		*(int*)point = x;
		*(int*)((byte*)point + 4) = y;
		return point;
	}

	/// <summary>
	/// A null image passes a null native image to GDI+, leaving the error to GdipDrawImageI.
	/// Failures are kept at offset 4 of the graphics wrapper.
	/// </summary>
	internal unsafe static Gdiplus.Status DrawImage(Gdiplus.Graphics* graphics, Gdiplus.Image* image, int x, int y)
	{
		Gdiplus.GpImage* nativeImage;
		if (image != null)
		{
			nativeImage = (Gdiplus.GpImage*)(*(int*)((byte*)image + 4));
		}
		else
		{
			nativeImage = null;
		}
		return Module1.StoreGraphicsStatus(graphics, Module1.GdipDrawImageI((Gdiplus.GpGraphics*)(*(int*)graphics), nativeImage, x, y));
	}

	internal unsafe static Gdiplus.Status DrawImage(Gdiplus.Graphics* graphics, Gdiplus.Image* image, Gdiplus.Point* point)
	{
		// The point stores x at offset 0 and y at offset 4, matching SetPoint.
		return Module1.DrawImage(graphics, image, *(int*)point, *(int*)((byte*)point + 4));
	}

	internal unsafe static Gdiplus.Status StoreGraphicsStatus(Gdiplus.Graphics* graphics, Gdiplus.Status status)
	{
		if (status != 0)
		{
			*(int*)((byte*)graphics + 4) = (int)status;
			return status;
		}
		return status;
	}

	internal unsafe static Gdiplus.Status DrawRectangle(Gdiplus.Graphics* graphics, Gdiplus.Pen* pen, int x, int y, int width, int height)
	{
		return Module1.StoreGraphicsStatus(graphics, Module1.GdipDrawRectangleI((Gdiplus.GpGraphics*)(*(int*)graphics), (Gdiplus.GpPen*)(*(int*)pen), x, y, width, height));
	}

	/// <summary>
	/// Uses the same rule as StoreImageStatus, but writes to offset 4 of the pen.
	/// </summary>
	internal unsafe static Gdiplus.Status StorePenStatus(Gdiplus.Pen* pen, Gdiplus.Status status)
	{
		if (status != 0)
		{
			*(int*)((byte*)pen + 4) = (int)status;
			return status;
		}
		return status;
	}

	internal unsafe static Gdiplus.Status SetPenAlignment(Gdiplus.Pen* pen, Gdiplus.PenAlignment penAlignment)
	{
		return Module1.StorePenStatus(pen, Module1.GdipSetPenMode((Gdiplus.GpPen*)(*(int*)pen), penAlignment));
	}

	internal unsafe static void DeletePenHandle(Gdiplus.Pen* pen)
	{
		Module1.GdipDeletePen((Gdiplus.GpPen*)(*(int*)pen));
	}

	internal static uint MakeArgb(byte alpha, byte red, byte green, byte blue)
	{
		// Packs the channels as 0xAARRGGBB. Alpha 0xFF, red 0x12, green 0x34 and blue 0x56 give
		// 0xFF123456.
		return unchecked((uint)blue | (uint)green << 8 | (uint)red << 16 | (uint)alpha << 24);
	}

	internal unsafe static Gdiplus.Color* SetColorArgb(Gdiplus.Color* color, byte alpha, byte red, byte green, byte blue)
	{
		*(int*)color = unchecked((int)Module1.MakeArgb(alpha, red, green, blue));
		return color;
	}

	internal unsafe static uint GetColorArgb(Gdiplus.Color* color)
	{
		return unchecked((uint)(*(int*)color));
	}

	/// <summary>
	/// The handle slot is zeroed first, so a failed creation leaves it null. Unlike StorePenStatus,
	/// the status is written to offset 4 even when it is Ok.
	/// </summary>
	internal unsafe static Gdiplus.Pen* CreatePen(Gdiplus.Pen* pen, Gdiplus.Color* color, float width)
	{
		*(int*)pen = 0;
		*(int*)((byte*)pen + 4) = (int)Module1.GdipCreatePen1(Module1.GetColorArgb(color), width, 0, (Gdiplus.GpPen**)pen);
		return pen;
	}

	internal unsafe static void SetGraphicsHandle(Gdiplus.Graphics* target, Gdiplus.GpGraphics* graphics)
	{
		*(int*)target = (int)graphics;
	}

	/// <summary>
	/// This array's header keeps the buffer at offset 4 and the count at 8, with 640-byte elements.
	/// </summary>
	internal unsafe static int GetElementCount(hv* array)
	{
		return *(int*)((byte*)array + 8);
	}

	internal unsafe static MA_DYNAMIC_EFFECT* GetElementAt(hv* array, int nIndex)
	{
		return Module1.GetElementPointer(array, nIndex);
	}

	internal unsafe static void Serialize(hv* array, CArchive* archive)
	{
		// When auo returns nonzero, the count is passed to bid. Otherwise the value from bic goes
		// to ban, and the elements are then handled with the buffer and count as they stand after
		// that call.
		Module1.aup((CObject*)array, archive);
		if (Module1.auo(archive) != 0)
		{
			Module1.bid(archive, unchecked((uint)(*(int*)((byte*)array + 8))));
		}
		else
		{
			uint num = Module1.bic(archive);
			Module1.ban(array, (int)num, -1);
		}
		Module1.SerializeElements(archive, (MA_DYNAMIC_EFFECT*)(*(int*)((byte*)array + 4)), *(int*)((byte*)array + 8));
	}

	internal unsafe static MA_DYNAMIC_EFFECT* GetElementPointer(hv* array, int nIndex)
	{
		// Valid indexes are 0 to count-1, so index 2 gives buffer+1280. Any other index throws,
		// and the null return follows the throw.
		if (nIndex >= 0 && nIndex < *(int*)((byte*)array + 8))
		{
			return (MA_DYNAMIC_EFFECT*)(*(int*)((byte*)array + 4) + nIndex * 640);
		}
		Module1.AfxThrowInvalidArgException();
		return null;
	}

	/// <summary>
	/// A nonzero count with a null buffer throws, while count 0 does nothing. Both directions
	/// process at most 3355443 elements per call: 3355443 × 640 = 2,147,483,520 bytes, which is
	/// just under 2^31.
	/// </summary>
	internal unsafe static void SerializeElements(CArchive* ar, MA_DYNAMIC_EFFECT* pElements, int nCount)
	{
		if (nCount != 0 && pElements == null)
		{
			Module1.AfxThrowInvalidArgException();
		}
		uint remaining = unchecked((uint)nCount);
		byte* current = (byte*)pElements;
		if (Module1.auo(ar) != 0)
		{
			while (remaining > 0u)
			{
				uint chunk = remaining < 3355443u ? remaining : 3355443u;
				Module1.bia(ar, current, chunk * 640u);
				remaining -= chunk;
				current += chunk * 640u;
			}
		}
		else
		{
			while (remaining > 0u)
			{
				uint chunk = remaining < 3355443u ? remaining : 3355443u;
				Module1.aul(ar, current, chunk * 640u);
				remaining -= chunk;
				current += chunk * 640u;
			}
		}
	}

	internal unsafe static void* AllocateMemory(uint nSize)
	{
		return Module1.@new(nSize);
	}
}
namespace PelbeTro.Video.Core
{
	public class Utilities
	{
		/// <summary>
		/// Dest is set to an empty string first, so a null Src leaves it empty. The text goes
		/// through a temporary HGlobal copy that is freed after wcscpy_s copies it within DestSize
		/// characters.
		/// </summary>
		internal unsafe static void StringToAnsiUnicode(string Src, char* Dest, int DestSize)
		{
			*(short*)Dest = 0;
			if (Src != null)
			{
				char* ptr = (char*)Marshal.StringToHGlobalUni(Src).ToPointer();
				if (ptr != null)
				{
					Module1.wcscpy_s(Dest, (uint)DestSize, ptr);
					IntPtr intPtr = new IntPtr((void*)ptr);
					Marshal.FreeHGlobal(intPtr);
				}
			}
		}

		/// <summary>
		/// Joins the converted colors with commas and trims the trailing ones, so an empty array
		/// yields "". A null array throws on Length.
		/// </summary>
		internal static string ColorsArrayToString(Color[] colors)
		{
			ColorConverter colorConverter = null;
			string text = null;
			colorConverter = new ColorConverter();
			text = "";
			int i = 0;
			while (i < colors.Length)
			{
				text = text + colorConverter.ConvertToString(colors[i]);
				text += ",";
				i++;
			}
			return text.TrimEnd(new char[]
			{
				','
			});
		}

		/// <summary>
		/// An empty string yields a single black entry, so an empty array passed through
		/// ColorsArrayToString and back returns one black color rather than none.
		/// </summary>
		internal static Color[] StringToColorsArray(string str)
		{
			string[] array = null;
			Color[] array2 = null;
			array = str.Split(new char[]
			{
				','
			});
			Color[] result;
			if (array.Length == 0 || str.Length == 0)
			{
				array2 = new Color[1];
				array2[0] = Colors.Black;
				result = array2;
			}
			else
			{
				array2 = new Color[array.Length];
				int i = 0;
				while (i < array.Length)
				{
					array2[i] = (Color)ColorConverter.ConvertFromString(array[i]);
					i++;
				}
				result = array2;
			}
			return result;
		}

		/// <summary>
		/// Writes min(colors.Length, cbSize) entries, so cbSize counts elements, not bytes. Each
		/// entry is 0x00BBGGRR without alpha, so R 0x12, G 0x34 and B 0x56 give 0x00563412.
		/// </summary>
		internal unsafe static void ColorsArrayToRGBArray(Color[] colors, uint* rgbArray, int cbSize)
		{
			int i = 0;
			while (i < Math.Min(colors.Length, cbSize))
			{
				*(int*)(rgbArray + i) = ((int)colors[i].R | (int)colors[i].G << 8 | (int)colors[i].B << 16);
				i++;
			}
		}
	}
}
namespace PelbeTro.Video.Capture
{
	/// <summary>
	/// DefaultMember names the inherited Item indexer as the default member.
	/// </summary>
	[DefaultMember("Item")]
	public class CompatibleDeviceList : ObservableCollection<CompatibleDevice>
	{
	}
}
namespace PelbeTro.Video.Capture
{
	/// <summary>
	/// Each property reads or writes one byte of the pointed-to struct directly, at offsets 0 to 3
	/// for hours, minutes, seconds and frames, with no range check. m_pTimeCode must be set before
	/// any property is used.
	/// </summary>
	public class Timecode
	{
		internal unsafe tagDVD_HMSF_TIMECODE* m_pTimeCode;

		public unsafe byte Hours
		{
			get
			{
				return *(byte*)this.m_pTimeCode;
			}
			set
			{
				*(byte*)this.m_pTimeCode = value;
			}
		}

		public unsafe byte Minutes
		{
			get
			{
				return *((byte*)this.m_pTimeCode + 1);
			}
			set
			{
				*((byte*)this.m_pTimeCode + 1) = value;
			}
		}

		public unsafe byte Seconds
		{
			get
			{
				return *((byte*)this.m_pTimeCode + 2);
			}
			set
			{
				*((byte*)this.m_pTimeCode + 2) = value;
			}
		}

		public unsafe byte Frames
		{
			get
			{
				return *((byte*)this.m_pTimeCode + 3);
			}
			set
			{
				*((byte*)this.m_pTimeCode + 3) = value;
			}
		}
	}
}
namespace msclr
{
	internal struct _detail_class
	{
		/// <summary>
		/// _safe_true refers to a non-null string and _safe_false is null, so the two differ only
		/// by whether they are null.
		/// </summary>
		public static string _safe_true = _detail_class.dummy_struct.dummy_string;

		public static string _safe_false = null;
		public struct dummy_struct
		{
			public static readonly string dummy_string = "";
		}
	}
}
