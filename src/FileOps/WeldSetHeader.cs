/*
 * Holds the fixed 64-byte header of a weld set file and converts it to and from raw bytes.
 * SetBytes parses a buffer by advancing an offset through magic, version, size, checksum and type,
 * then three 16-byte ASCII text fields, and GetBytes writes them back in the same order, so the
 * two must change together. Both ReadFromFile overloads fill a 64-byte buffer and hand it to
 * SetBytes. Erase builds a default header image, and an explicit cast fills a header from a
 * FileHeader.
 */
using System;
using System.IO;
using System.Text;

namespace GARSAREX.FileOps
{
	public class WeldSetHeader{
		public string magic;				// 2 bytes
		public ushort headerVersion; // 2 bytes
		public uint    size;				// 4 bytes - size of data area (header not included)
		public uint    checksum;			// 4 bytes

		public FileType type = FileType.WeldSetFormat11; // 4 bytes

		public string name;     // 16 bytes
		public string date;		// 16 bytes
		public string time;		// 16 bytes

		/// <summary>
		/// The field widths add up to this value: 2+2+4+4+4+16+16+16 = 64. It matches the buffer
		/// size used by every read and write method below.
		/// </summary>
		public uint WeldSetHeaderSize{ get { return 64; } }

		public WeldSetHeader()
		{
			magic = "LE";
			name = "Unknown";
			date = DateTime.Now.ToShortDateString();
			time = DateTime.Now.ToShortTimeString();
		}

		public void SetBytes(byte[] inBytes)
		{
			int i = 0;
			// Offsets follow the layout, with name at 16, date at 32 and time at 48, so inBytes
			// must hold at least 64 bytes.
			magic = Encoding.ASCII.GetString(inBytes, i, 2);
			i += 2;
			headerVersion = Functions.conv_endian(BitConverter.ToUInt16(inBytes, i));
			i += 2;
			size = Functions.conv_endian(BitConverter.ToUInt32(inBytes, i));
			i += 4;
			checksum = Functions.conv_endian(BitConverter.ToUInt32(inBytes, i));
			i += 4;
			type = (FileType)Functions.conv_endian(BitConverter.ToUInt32(inBytes, i));
			i += 4;
			name = Encoding.ASCII.GetString(inBytes, i, 16);
			i += 16;
			// Text fields are fixed 16-byte slots, and everything from the first NUL on is padding
			// that gets cut off. A slot with no NUL keeps all 16 characters.
			int s = name.IndexOf('\0');
			if(s >= 0)
				name = name.Substring(0, s);
			date = Encoding.ASCII.GetString(inBytes, i, 16);
			i += 16;
			s = date.IndexOf('\0');
			if(s >= 0)
				date = date.Substring(0, s);
			time = Encoding.ASCII.GetString(inBytes, i, 16);
			i += 16;
			s = time.IndexOf('\0');
			if(s >= 0)
				time = time.Substring(0, s);
		}

		public void ReadFromFile(string fileName)
		{
			using(FileStream f = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read)){
				byte[] buffer = new byte[64];

				f.Read(buffer, 0, 64);
				SetBytes(buffer);
			}
		}

		/// <summary>
		/// Reads from the stream's current position and advances it, leaving the stream open for
		/// the caller.
		/// </summary>
		public void ReadFromFile(FileStream f)
		{
			byte[] buffer = new byte[64];

			f.Read(buffer, 0, 64);
			SetBytes(buffer);
		}

		public byte[] GetBytes()
		{
			byte[] outBytes = new byte[64];
			int i = 0;

			Array.Copy(Encoding.ASCII.GetBytes(magic), outBytes, 2);
			i += 2;
			Array.Copy(BitConverter.GetBytes(Functions.conv_endian(headerVersion)), 0, outBytes, i, 2);
			i += 2;
			Array.Copy(BitConverter.GetBytes(Functions.conv_endian(size)), 0, outBytes, i, 4);
			i += 4;
			Array.Copy(BitConverter.GetBytes(Functions.conv_endian(checksum)), 0, outBytes, i, 4);
			i += 4;
			Array.Copy(BitConverter.GetBytes(Functions.conv_endian((UInt32)type)), 0, outBytes, i, 4);
			i += 4;
			// Text is copied at its own length into a zero-filled buffer, so a shorter string ends
			// up NUL-padded, and SetBytes strips that padding again.
			Array.Copy(Encoding.ASCII.GetBytes(name), 0, outBytes, i, name.Length);
			i += 16;
			Array.Copy(Encoding.ASCII.GetBytes(date), 0, outBytes, i, date.Length);
			i += 16;
			Array.Copy(Encoding.ASCII.GetBytes(time), 0, outBytes, i, time.Length);
			i += 16;

			return outBytes;
		}

		public static explicit operator WeldSetHeader(FileHeader fileHdr)
		{
			WeldSetHeader wsh = new WeldSetHeader();
			wsh.magic = fileHdr.magic;
			wsh.headerVersion = fileHdr.headerVersion;
			wsh.size = fileHdr.size;
			wsh.checksum = fileHdr.checksum;
			wsh.type = fileHdr.type;
			wsh.date = fileHdr.date;
			wsh.time = fileHdr.time;
			// The name slot is filled from the FileHeader's version string.
			wsh.name = fileHdr.version;
			return wsh;
		}
		
		/// <summary>
		/// The locals shadow the fields of the same name, so this returns a default 64-byte image
		/// and leaves the instance unchanged. That image has magic "LE", zero version, size and
		/// checksum, WeldSetFormat11, and all-NUL text.
		/// </summary>
		public byte[] Erase(){
			string magic = "LE";
			ushort headerVersion = 0;
			uint size = 0;
			uint checksum = 0;
			FileType fileType = FileType.WeldSetFormat11;
			string emptyField = string.Empty;
			for(int i = 0 ; i < 16; i++) {
				emptyField += "\0";
			}
			
			byte[] outBytes = new byte[64];
			int idx = 0;
			
			Array.Copy(Encoding.ASCII.GetBytes(magic), outBytes, 2);
			idx += 2;
			
			Array.Copy(BitConverter.GetBytes(Functions.conv_endian(headerVersion)), 0, outBytes, idx, 2);
			idx += 2;
			Array.Copy(BitConverter.GetBytes(Functions.conv_endian(size)), 0, outBytes, idx, 4);
			idx += 4;
			Array.Copy(BitConverter.GetBytes(Functions.conv_endian(checksum)), 0, outBytes, idx, 4);
			idx += 4;
			
			Array.Copy(BitConverter.GetBytes(Functions.conv_endian((UInt32)fileType)), 0, outBytes, idx, 4);
			idx += 4;
			Array.Copy(Encoding.ASCII.GetBytes(emptyField), 0, outBytes, idx, emptyField.Length);
			idx += 16;
			
			Array.Copy(Encoding.ASCII.GetBytes(emptyField), 0, outBytes, idx, emptyField.Length);
			idx += 16;
			
			Array.Copy(Encoding.ASCII.GetBytes(emptyField), 0, outBytes, idx, emptyField.Length);
			idx += 16;
			
			return outBytes;
		}
	}
}
