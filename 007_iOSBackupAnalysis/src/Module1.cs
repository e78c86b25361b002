/*
 * Classifies a file name into an AttachmentType by its extension, checks names and paths against
 * the platform's invalid characters, splits off a path's last segment or extension, releases
 * native memory through msvcrt imports, and maps a Base64 alphabet byte to its 6-bit value. The
 * methods share no state, and ParseAttachmentType leans on HasExtension for case-insensitive
 * matching.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using TS.Foundation.Data.Attachment;

internal class Module1
{
	[DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void free(void* p0);

	[DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void ReleaseBlock(void* p0);

	internal static AttachmentType ParseAttachmentType(string pathOrName)
	{
		if (pathOrName == null || pathOrName.Length == 0)
		{
			return AttachmentType.Unknown;
		}
		// Only the text after the last dot counts, so "photo.backup.JPG" gives "JPG" and maps to
		// Image.
		int num = pathOrName.LastIndexOf('.');
		if (-1 == num)
		{
			return AttachmentType.Unknown;
		}
		string text = pathOrName.Substring(num + 1);
		if (HasExtension(text, "png", "jpg", "jpeg", "bmp", "gif", "tiff"))
		{
			return AttachmentType.Image;
		}
		if (HasExtension(text, "mov", "mp4", "3gp", "m4v"))
		{
			return AttachmentType.Video;
		}
		if (HasExtension(text, "mp3", "amr", "aac"))
		{
			return AttachmentType.Audio;
		}
		if (HasExtension(text, "txt", "epub"))
		{
			return AttachmentType.Text;
		}
		if (HasExtension(text, "doc", "docx"))
		{
			return AttachmentType.Word;
		}
		if (HasExtension(text, "ppt", "pptx"))
		{
			return AttachmentType.PowerPoint;
		}
		if (HasExtension(text, "xls", "xlsx"))
		{
			return AttachmentType.Excel;
		}
		if (HasExtension(text, "pdf"))
		{
			return AttachmentType.Pdf;
		}
		return AttachmentType.Unknown;
	}

	/// <summary>
	/// Ordinal, case-insensitive equality against each candidate, so "Mp4" matches "mp4".
	/// </summary>
	private static bool HasExtension(string extension, params string[] candidates)
	{
		foreach (string candidate in candidates)
		{
			if (0 == string.Compare(extension, candidate, StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The bool is marshalled as a single byte. A null fn throws NullReferenceException at IndexOf.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool ValidFileName(string fn)
	{
		char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
		int num = 0;
		if (0 < invalidFileNameChars.Length)
		{
			while (true)
			{
				char value = invalidFileNameChars[num];
				// The first forbidden character found ends the scan with false.
				if (-1 != fn.IndexOf(value))
				{
					break;
				}
				num++;
				if (num >= invalidFileNameChars.Length)
				{
					return true;
				}
			}
			return false;
		}
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool ValidFilePath(string path)
	{
		char[] invalidPathChars = Path.GetInvalidPathChars();
		int num = 0;
		if (0 < invalidPathChars.Length)
		{
			while (true)
			{
				char value = invalidPathChars[num];
				if (-1 != path.IndexOf(value))
				{
					break;
				}
				num++;
				if (num >= invalidPathChars.Length)
				{
					return true;
				}
			}
			return false;
		}
		return true;
	}

	internal static string GetFileNameEx(string path)
	{
		if (path == null)
		{
			return "";
		}
		// Both separators are accepted. "C:\\dir\\a.txt" gives "a.txt", while "dir/" has nothing
		// after the separator and comes back whole.
		int num = path.LastIndexOfAny(new char[2] { '\\', '/' });
		if (-1 != num)
		{
			int startIndex = num + 1;
			if (startIndex < path.Length)
			{
				return path.Substring(startIndex);
			}
		}
		return path;
	}

	internal static string GetExtensionEx(string path)
	{
		if (path == null)
		{
			return "";
		}
		// The dot is not checked against separators: "v1.2/file" gives "2/file". With no dot, or
		// with a trailing dot, the whole path is returned.
		int num = path.LastIndexOf('.');
		if (-1 != num)
		{
			int startIndex = num + 1;
			if (startIndex < path.Length)
			{
				return path.Substring(startIndex);
			}
		}
		return path;
	}

	/// <summary>
	/// Memory passed here must come from the same C runtime's allocator.
	/// </summary>
	internal unsafe static void ts_free(void* pointer)
	{
		if (pointer != null)
		{
			free(pointer);
		}
	}

	/// <summary>
	/// After this call the pointer must not be used again.
	/// </summary>
	internal unsafe static void FreeNoteData(NotesContentInfo* contentInfo)
	{
		ReleaseBlock((void*)contentInfo);
	}

	/// <summary>
	/// Standard Base64 alphabet: 'C' gives 2, 'c' gives 28 and '5' gives 57. Any other byte,
	/// including '=' padding, gives 0.
	/// </summary>
	internal static sbyte GetCharIndex(sbyte c)
	{
		if (c >= 'A' && c <= 'Z')
		{
			return (sbyte)(c - 'A');
		}
		if (c >= 'a' && c <= 'z')
		{
			return (sbyte)(c - 'a' + 26);
		}
		if (c >= '0' && c <= '9')
		{
			return (sbyte)(c - '0' + 52);
		}
		if (c == '+')
		{
			return 62;
		}
		if (c == '/')
		{
			return 63;
		}
		return 0;
	}
}
