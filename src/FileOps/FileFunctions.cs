using System;
using System.IO;

namespace GARSAREX.FileOps
{
	/// <summary>
	/// Summary description for FileFunctions.
	/// </summary>
	public static class FileFunctions
	{

		/// <summary>
		/// Determines whether the specified file is for zalberix.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		public static bool IsZalberixFile (string fileName)
		{
			FileHeader header = new FileHeader();
			header.ReadFromFile(fileName);
			// Only the two magic characters are compared. A file shorter than the header compares
			// whatever bytes were read.
			return (header.magic == "LE");
		}

		/// <summary>
		/// Gets the type of the file.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		/// <returns></returns>
		public static FileType GetFileType (string fileName)
		{
			FileHeader header = new FileHeader();
			header.ReadFromFile(fileName);
			return header.type;
		}
	}

	/// <summary>
	/// Class to define a file header.
	/// </summary>
	public class FileHeader
	{
		/// <summary>
		/// Constructor of FileHeader class.
		/// </summary>
		public FileHeader()
		{
			// The defaults describe a new file. Date and time use the current culture's short
			// formats.
			magic = "LE";
			version = "";
			date = DateTime.Now.ToShortDateString();
			time = DateTime.Now.ToShortTimeString();

		}

		/// <summary>
		/// Processes the arclink array of bytes into their meanings specific to this class.
		/// </summary>
		/// <param name="inBytes">The source array of arclink bytes.</param>
		public void SetBytes(byte[] inBytes)
		{
			int i=0;
			// The first two bytes select the layout.
			magic = System.Text.Encoding.ASCII.GetString(inBytes, i, 2);
			i += 2;
			if (magic.Equals("(C")) 
			{
				// A weld set file from Power Wave format data
				size = Functions.conv_endian(BitConverter.ToUInt32(inBytes, 56));
				checksum = Functions.conv_endian(BitConverter.ToUInt32(inBytes, 60));
			}
			else 
			{
				headerVersion = Functions.conv_endian(BitConverter.ToUInt16(inBytes, i));
				i += 2;
				size = Functions.conv_endian(BitConverter.ToUInt32(inBytes, i));
				i += 4;
				checksum = Functions.conv_endian(BitConverter.ToUInt32(inBytes, i));
				i += 4;
				type = (GARSAREX.FileOps.FileType)Functions.conv_endian(BitConverter.ToUInt32(inBytes, i));
				i += 4;
				// This raw type value is mapped to WeldManager.
				if (type == (FileType)0x65000000)
					type = FileType.WeldManager;
				// Version, date and time are 16-byte ASCII fields, cut at the first zero. A full
				// 16-character field has no terminator and is kept whole.
				version = System.Text.Encoding.ASCII.GetString(inBytes, i, 16);
				i += 16;
				int ind = version.IndexOf('\0');
				if (ind >= 0)
					version = version.Substring(0, ind);			
				date = System.Text.Encoding.ASCII.GetString(inBytes, i, 16);
				i += 16;
				ind = date.IndexOf('\0');
				if (ind >= 0)
					date = date.Substring(0, ind);			
				time = System.Text.Encoding.ASCII.GetString(inBytes, i, 16);
				i += 16;
				ind = time.IndexOf('\0');
				if (ind >= 0)
					time = time.Substring(0, ind);			
			}
		}
	
		/// <summary>
		/// Reads the header from a file.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		public void ReadFromFile(string fileName)
		{
			using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read,  FileShare.Read))
			{
				// Reading uses a single Read call. If fewer than 64 bytes arrive, the rest stay
				// zero and are decoded as such.
				byte[] data = new byte[64];
				fs.Read(data, 0, 64);
				SetBytes (data);
			}
		}

		/// <summary>
		/// Reads the header from a file.
		/// </summary>
		/// <param name="f">The file to read the header from.</param>
		public void ReadFromFile(FileStream f)
		{
			byte[] data = new byte[64];
			// The read advances the stream past the header, so file content reads can continue
			// from here.
			f.Read(data, 0, 64);
			SetBytes (data);
		}

		/// <summary>
		/// Outputs the header into ArcLink bytes.
		/// </summary>
		/// <returns></returns>
		public byte[] GetBytes()
		{
			// The 64 bytes are made up of 2 magic, 2 header version, 4 size, 4 checksum and 4 type
			// bytes, then three 16-byte strings.
			byte[] outBytes = new byte[64];
			int i = 0;
			// Exactly two magic characters are written. The magic string must have at least two
			// ASCII characters.
			System.Array.Copy(System.Text.Encoding.ASCII.GetBytes(magic), outBytes, 2);
			i += 2;
			Array.Copy(BitConverter.GetBytes(Functions.conv_endian(headerVersion)), 0, outBytes, i, 2);
			i += 2;
			Array.Copy(BitConverter.GetBytes(Functions.conv_endian(size)), 0, outBytes, i, 4);
			i += 4;
			Array.Copy(BitConverter.GetBytes(Functions.conv_endian(checksum)), 0, outBytes, i, 4);
			i += 4;
			Array.Copy(BitConverter.GetBytes(Functions.conv_endian((uint)type)), 0, outBytes, i, 4);
			i += 4;
			// Each string must be at most 16 characters or the copy overruns into the next field.
			// Shorter strings are padded with zeros.
			System.Array.Copy(System.Text.Encoding.ASCII.GetBytes(version), 0, outBytes, i, version.Length);
			i += 16;
			System.Array.Copy(System.Text.Encoding.ASCII.GetBytes(date), 0, outBytes, i, date.Length);
			i += 16;
			System.Array.Copy(System.Text.Encoding.ASCII.GetBytes(time), 0, outBytes, i, time.Length);
			i += 16;
			return outBytes;

		}

		/// <summary>
		/// The weld set name is carried in the version field, and every other field is copied one
		/// to one.
		/// </summary>
		public static explicit operator FileHeader(WeldSetHeader wsHdr)
		{
			FileHeader wmHdr = new FileHeader();
			wmHdr.magic = wsHdr.magic;
			wmHdr.headerVersion = wsHdr.headerVersion;
			wmHdr.size = wsHdr.size;
			wmHdr.checksum = wsHdr.checksum;
			wmHdr.type = wsHdr.type;
			wmHdr.date = wsHdr.date;
			wmHdr.time = wsHdr.time;
			wmHdr.version = wsHdr.name;
			return wmHdr;
		}
		
		/// <summary>
		/// The size of the file header.
		/// </summary>
		public uint FileHeaderSize 
		{ 
			get 
			{
				// A fixed value that matches the buffers used by ReadFromFile and GetBytes.
				return 64;
			}
		}

		/// <summary>
		/// The version of this file header.
		/// </summary>
		public ushort headerVersion;
		/// <summary>
		/// The size all combined components of the file, does not include file header.
		/// </summary>
		public uint size;
		/// <summary>
        /// Checksum of the file starting after the file-header's checksum. 
        /// The value stored in the file header does not add up to the overall checksum.
		/// </summary>
		public uint checksum;
		/// <summary>
		/// The version of the program that created this file.
		/// </summary>
		public string version;
		/// <summary>
		/// The stored date when the file was created.
		/// </summary>
		public string date;
		/// <summary>
		/// The stored time when the file was created.
		/// </summary>
		public string time;
		/// <summary>
		/// The type of file, e.g. snapshot, weld manager procedure .
		/// </summary>
		public FileType type = FileType.SnapShot;
		/// <summary>
		/// The protocol magic string, must be LE.
		/// </summary>
		public string magic;		

	}
}
