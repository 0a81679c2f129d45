/*
 * Reads one attribute's metadata and values from a GARSAREX_Connection and stores them as a
 * fixed-layout binary record. Populate fills the public fields from the connection, AppendToStream
 * writes them out, and GetFromStream reads them back in the same order. Both stream methods work
 * out the size of the value section from attrType and attrClass, so the three methods must keep
 * the same type groups and order. Attributes of class CommandSMem or ReferenceSMem hold 16 values,
 * one for each WeldSeqState index from 0 to 15. Every other attribute holds one value.
 */
using System;
using System.IO;
using System.Text;

namespace GARSAREX
{
  public class SnapShotAttributeContainer
  {
    public string name = "";
    public int obj;
    public uint errNum;
    public int errType;
    public ushort alid;
    public ArcLink.PropertyType attrType;
    public ArcLink.AttributeClass attrClass = ArcLink.AttributeClass.Config;
    public ArcLink.Units attrUnits;
    public byte attrDecimal;
    public ArcLink.AttributeEE attrEE;
    public byte[] valueByte;
    public byte hilimByte;
    public byte lolimByte;
    public ushort[] valueShort;
    public ushort hilimShort;
    public ushort lolimShort;
    public uint[] valueLong;
    public uint hilimLong;
    public uint lolimLong;
    public string valueString = "";
    public SnapShotAttributeContainer()
    {
      // Sized 16 so the 16-pass loops for CommandSMem and ReferenceSMem can fill indices 0 to 15.
      // Other classes use only index 0.
      valueByte = new byte[16];
      valueShort = new ushort[16];
      valueLong = new uint[16];
    }
    /// <summary>
    /// obj and alid are stored before any read, so the record still names its attribute when a
    /// later read fails. errType and errNum stay 0 when every read succeeds.
    /// </summary>
    public void Populate(GARSAREX_Connection cnx, int obj, ushort alid)
    {
      this.obj = obj;
      this.alid = alid;
      try
      {
        // Any error below ends population early and is kept in errType and errNum; fields
        // not yet read keep their earlier values.
        name = cnx.ReadAttributeName(obj, alid);
        attrType = cnx.ReadAttributeType(obj, alid);
        attrClass = cnx.ReadAttributeClass(obj, alid);
        try
        {
          // Units and decimal places are optional. A failure here is swallowed, so they keep their
          // earlier values (0 on a fresh object) and population goes on.
          attrUnits = cnx.ReadAttributeUnits(obj, alid);
          attrDecimal = (byte)cnx.ReadAttributeDecimal(obj, alid);
        }
        catch
        {
        }
        attrEE = cnx.ReadAttributeEE(obj, alid);
        int iterations = 1;
        // Only the two SMem classes read 16 values. Any other class makes one pass with state
        // index 0.
        if ((attrClass == ArcLink.AttributeClass.CommandSMem) || (attrClass == ArcLink.AttributeClass.ReferenceSMem))
          iterations = 16;
        for (int i = 0; i < iterations; i++)
        {
          if ((attrType == ArcLink.PropertyType.Bitmap1) || (attrType == ArcLink.PropertyType.Custom) || (attrType == ArcLink.PropertyType.Enumerated1) || (attrType == ArcLink.PropertyType.Signed1) || (attrType == ArcLink.PropertyType.Unsigned1))
          {
            // The value is read for state index i. The limits are read once, on the first pass,
            // and always for the Idle state.
            valueByte[i] = cnx.ReadByteAttribute(obj, alid, (ArcLink.WeldSeqState)i);
            // A failed limit read is ignored, so the value still counts even when the attribute
            // has no high or low limit.
            try
            {
              if (i == 0)
                hilimByte = cnx.ReadByteAttribute(obj, alid, ArcLink.WeldSeqState.Idle, ArcLink.Property.HighLimit, false);
              if (i == 0)
                lolimByte = cnx.ReadByteAttribute(obj, alid, ArcLink.WeldSeqState.Idle, ArcLink.Property.LowLimit, false);
            }
            catch
            {
            }
          }
          else if ((attrType == ArcLink.PropertyType.Bitmap2) || (attrType == ArcLink.PropertyType.Enumerated2) || (attrType == ArcLink.PropertyType.Signed2) || (attrType == ArcLink.PropertyType.Unsigned2))
          {
            valueShort[i] = cnx.ReadShortAttribute(obj, alid, (ArcLink.WeldSeqState)i);
            try
            {
              if (i == 0)
                hilimShort = cnx.ReadShortAttribute(obj, alid, ArcLink.WeldSeqState.Idle, ArcLink.Property.HighLimit, false);
              if (i == 0)
                lolimShort = cnx.ReadShortAttribute(obj, alid, ArcLink.WeldSeqState.Idle, ArcLink.Property.LowLimit, false);
            }
            catch
            { }
          }
          else if ((attrType == ArcLink.PropertyType.Bitmap4) || (attrType == ArcLink.PropertyType.Enumerated4) || (attrType == ArcLink.PropertyType.Signed4) || (attrType == ArcLink.PropertyType.Unsigned4) || (attrType == ArcLink.PropertyType.Float))
          {
            valueLong[i] = cnx.ReadLongAttribute(obj, alid, (ArcLink.WeldSeqState)i);
            try
            {
              if (i == 0)
                hilimLong = cnx.ReadLongAttribute(obj, alid, ArcLink.WeldSeqState.Idle, ArcLink.Property.HighLimit, false);
              if (i == 0)
                lolimLong = cnx.ReadLongAttribute(obj, alid, ArcLink.WeldSeqState.Idle, ArcLink.Property.LowLimit, false);
            }
            catch
            {
            }
          }
          else if (attrType == ArcLink.PropertyType.Ascii)
          {
            // The string is read only once, even for SMem classes. A type outside all four groups
            // reads no value.
            if (i == 0)
              valueString = cnx.ReadStringAttribute(obj, alid);
          }
        }
      }
      catch (ArcLinkError e)
      {
        // Type 5 marks a protocol error whose code is in errNum; other exceptions are kept as type
        // 4, a server error (a timeout is one), with the ServerError in errNum.
        errType = 5;
        errNum = (uint)e.error;
      }
      catch (Exception e)
      {
        errType = 4;
        errNum = (uint)((e as ServerException)?.error ?? ServerError.Unknown);
      }
    }
    /// <summary>
    /// Header of 263 bytes: obj as 1 byte, alid as 2, name zero-padded to 240, errNum as 4, errType
    /// as 4, 7 zero bytes, then type, class, units, decimal and EE as 1 byte each. Example: an
    /// Unsigned4 SMem attribute adds 4+4+16*4 = 72 bytes, for 335 in all.
    /// </summary>
    public void AppendToStream(Stream s)
    {
      byte[] pad = new byte[255];
      Array.Clear(pad, 0, 255);
      s.WriteByte((byte)this.obj);
      s.Write(BitConverter.GetBytes(this.alid), 0, 2);
      // Only the first 240 bytes of pad are written. A shorter name is followed by zeros, which
      // GetFromStream uses as its terminator.
      Array.Copy(Encoding.ASCII.GetBytes(this.name), pad, this.name.Length);
      s.Write(pad, 0, 240);
      s.Write(BitConverter.GetBytes(this.errNum), 0, 4);
      s.Write(BitConverter.GetBytes(this.errType), 0, 4);
      // Cleared again because pad still holds the name bytes. It is reused for the 7 reserved
      // bytes and for the string field.
      Array.Clear(pad, 0, 255);
      s.Write(pad, 0, 7);
      s.WriteByte((byte)this.attrType);
      s.WriteByte((byte)this.attrClass);
      s.WriteByte((byte)this.attrUnits);
      s.WriteByte(this.attrDecimal);
      s.WriteByte((byte)this.attrEE);
      // Must use the same iteration rule as Populate and GetFromStream, or the record size will
      // not match on reading.
      int iterations = 1;
      if ((this.attrClass == ArcLink.AttributeClass.CommandSMem) || (this.attrClass == ArcLink.AttributeClass.ReferenceSMem))
        iterations = 16;
      for (int i = 0; i < iterations; i++)
      {
        if ((this.attrType == ArcLink.PropertyType.Bitmap1) || (this.attrType == ArcLink.PropertyType.Custom) || (this.attrType == ArcLink.PropertyType.Enumerated1) || (this.attrType == ArcLink.PropertyType.Signed1) || (this.attrType == ArcLink.PropertyType.Unsigned1))
        {
          // Both limits come before the first value. A 1-byte SMem record is hi, lo, v0 to v15,
          // which is 18 bytes.
          if (i == 0)
            s.WriteByte(this.hilimByte);
          if (i == 0)
            s.WriteByte(this.lolimByte);
          s.WriteByte(this.valueByte[i]);
        }
        else if ((this.attrType == ArcLink.PropertyType.Bitmap2) || (this.attrType == ArcLink.PropertyType.Enumerated2) || (this.attrType == ArcLink.PropertyType.Signed2) || (this.attrType == ArcLink.PropertyType.Unsigned2))
        {
          if (i == 0)
            s.Write(BitConverter.GetBytes(this.hilimShort), 0, 2);
          if (i == 0)
            s.Write(BitConverter.GetBytes(this.lolimShort), 0, 2);
          s.Write(BitConverter.GetBytes(this.valueShort[i]), 0, 2);
        }
        else if ((this.attrType == ArcLink.PropertyType.Bitmap4) || (this.attrType == ArcLink.PropertyType.Enumerated4) || (this.attrType == ArcLink.PropertyType.Signed4) || (this.attrType == ArcLink.PropertyType.Unsigned4) || (this.attrType == ArcLink.PropertyType.Float))
        {
          if (i == 0)
            s.Write(BitConverter.GetBytes(this.hilimLong), 0, 4);
          if (i == 0)
            s.Write(BitConverter.GetBytes(this.lolimLong), 0, 4);
          s.Write(BitConverter.GetBytes(this.valueLong[i]), 0, 4);
        }
        else if (this.attrType == ArcLink.PropertyType.Ascii)
        {
          if (i == 0)
          {
            // The string field is always 255 bytes. The bytes after the text are zero because pad
            // was cleared above.
            Array.Copy(Encoding.ASCII.GetBytes(this.valueString), pad, this.valueString.Length);
            s.Write(pad, 0, 255);
          }
        }
      }

    }
    /// <summary>
    /// Reads the layout that AppendToStream writes, field by field. Type and class must be read
    /// before the value section, because they decide how many bytes follow.
    /// </summary>
    public void GetFromStream(Stream s)
    {
      // The reader is not disposed, so s stays open for the caller.
      var reader = new BinaryReader(s);
      byte[] str;
      obj = reader.ReadByte();
      alid = reader.ReadUInt16();
      str = reader.ReadBytes(240);
      name = Encoding.ASCII.GetString(str);
      // The name ends at the first NUL. A name that fills all 240 bytes has no NUL and is kept
      // whole.
      int stop = name.IndexOf('\0');
      if (stop >= 0) name = name.Substring(0, stop);
      errNum = reader.ReadUInt32();
      errType = reader.ReadInt32();
      // Skips the 7 reserved bytes that AppendToStream writes as zeros.
      reader.ReadBytes(7);

      attrType = (ArcLink.PropertyType)reader.ReadByte();
      attrClass = (ArcLink.AttributeClass)reader.ReadByte();
      attrUnits = (ArcLink.Units)reader.ReadByte();
      attrDecimal = reader.ReadByte();
      attrEE = (ArcLink.AttributeEE)reader.ReadByte();
      int iterations = 1;
      // The same rule as in the writer: 16 values for the SMem classes, otherwise one.
      if ((attrClass == ArcLink.AttributeClass.CommandSMem) || (attrClass == ArcLink.AttributeClass.ReferenceSMem))
        iterations = 16;
      for (int i = 0; i < iterations; i++)
      {
        if ((attrType == ArcLink.PropertyType.Bitmap1) || (attrType == ArcLink.PropertyType.Custom) || (attrType == ArcLink.PropertyType.Enumerated1) || (attrType == ArcLink.PropertyType.Signed1) || (attrType == ArcLink.PropertyType.Unsigned1))
        {
          // The limits are taken only on the first pass, matching their position in front of value
          // 0.
          if (i == 0)
            hilimByte = reader.ReadByte();
          if (i == 0)
            lolimByte = reader.ReadByte();
          // Reads value byte i directly from s, after the two limit bytes on pass 0.
          valueByte[i] = (byte)s.ReadByte();
        }
        else if ((attrType == ArcLink.PropertyType.Bitmap2) || (attrType == ArcLink.PropertyType.Enumerated2) || (attrType == ArcLink.PropertyType.Signed2) || (attrType == ArcLink.PropertyType.Unsigned2))
        {
          if (i == 0)
            hilimShort = reader.ReadUInt16();
          if (i == 0)
            lolimShort = reader.ReadUInt16();
          valueShort[i] = reader.ReadUInt16();
        }
        else if ((attrType == ArcLink.PropertyType.Bitmap4) || (attrType == ArcLink.PropertyType.Enumerated4) || (attrType == ArcLink.PropertyType.Signed4) || (attrType == ArcLink.PropertyType.Unsigned4) || (attrType == ArcLink.PropertyType.Float))
        {
          if (i == 0)
            hilimLong = reader.ReadUInt32();
          if (i == 0)
            lolimLong = reader.ReadUInt32();
          valueLong[i] = reader.ReadUInt32();
        }
        else if (attrType == ArcLink.PropertyType.Ascii)
        {
          if (i == 0)
          {
            // The string field takes a fixed 255 bytes. The text ends at the first NUL, as with
            // the name.
            str = reader.ReadBytes(255);
            valueString = Encoding.ASCII.GetString(str);
            stop = valueString.IndexOf('\0');
            if (stop >= 0) valueString = valueString.Substring(0, stop);
          }
        }
      }
    }
  }
}
