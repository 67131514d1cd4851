/*
 * Gives font-program parsers and writers a shared byte buffer Data and a cursor Position. All
 * multi-byte values are read and written big-endian. The sequential readers and writers advance
 * Position; the "At" variants work on a given offset and leave Position unchanged. Writers grow
 * Data before storing, except WriteByte, so a subclass can build output without sizing the buffer
 * in advance.
 */
using System;


namespace Splash.PDF.Fonts
{
  /// <summary>
  /// Basis for font programs
  /// </summary>
  public abstract class FontProgram
  {
    /// <summary>
    /// Holds the font bytes being parsed, or the output being built. Writers may replace it with a
    /// larger array.
    /// </summary>
    protected byte[] Data;
    /// <summary>
    /// Index of the next byte to read or write for every method that is not suffixed "At".
    /// </summary>
    protected int Position;

    protected bool Parsed;

    /// <summary>
    /// Perform whatever parsing is necessary, populating the supports
    /// list and internal variables.
    /// </summary>
    public abstract void Parse();

    //Parse

    protected byte ReadByte()
    {
      // Reads one byte at the cursor. There is no bounds check beyond the array's own.
      return Data[Position++];
    }

    protected ushort ReadUInt16()
    {
      // C# evaluates operands left to right, so the first byte read is the high byte. For example,
      // bytes 0x01 0x02 give 0x0102 = 258.
      return (ushort)((Data[Position++] << 8) + Data[Position++]);
    }

    protected ushort ReadUInt16At(int pos)
    {
      return (ushort)((Data[pos++] << 8) + Data[pos]);
    }

    protected short ReadInt16()
    {
      // The 16-bit sum is reinterpreted as signed. For example, 0xFF 0xFE gives 65534, which
      // becomes -2.
      return (short)((Data[Position++] << 8) + Data[Position++]);
    }

    protected short ReadInt16At(int pos)
    {
      return (short)((Data[pos++] << 8) + Data[pos]);
    }

    protected uint ReadUInt24()
    {
      // Assembles three bytes, high first. For example, 0x01 0x00 0x02 gives 65538.
      return (uint)((Data[Position++] << 16) + (Data[Position++] << 8) + Data[Position++]);
    }

    protected uint ReadUInt32()
    {
      return (uint)((Data[Position++] << 24) + (Data[Position++] << 16) + (Data[Position++] << 8) + Data[Position++]);
    }

    protected int ReadInt32()
    {
      return (Data[Position++] << 24) + (Data[Position++] << 16) + (Data[Position++] << 8) + Data[Position++];
    }

    protected long ReadInt64()
    {
      // The high word comes first and is signed; the low word is added unsigned so its top bit is
      // not sign-extended. For example, 00 00 00 01 00 00 00 02 gives 4294967298.
      return ((long)ReadInt32() << 32) + ReadUInt32();
    }

    protected byte[] ReadBytesAt(int pos, int length)
    {
      var returnValue = new byte[length];
      Array.Copy(Data, pos, returnValue, 0, length);
      return returnValue;
    }

    //create

    protected void EnsureBuffer(int size)
    {
      if (Data.Length < size)
      {
        // Grows past the request to reduce repeated copies. For example, with a 100-byte buffer
        // and a request for 104 bytes, the new size is 104 + 100 + 500 = 704. Existing bytes keep
        // their offsets.
        int newSize = size + Data.Length + 500;
        var newData = new byte[newSize];
        Array.Copy(Data, newData, Data.Length);
        Data = newData;
      }
    }

    /// <summary>
    /// Ensure that <paramref name="bytes"/> are allocated *beyond* the current index position
    /// </summary>
    protected void EnsureRemainingBuffer(int bytes)
    {
      // Turns a relative count into an absolute end offset before comparing, then grows by the
      // same rule as EnsureBuffer.
      bytes += Position;
      if (Data.Length < bytes)
      {
        int newSize = bytes + Data.Length + 500;
        var newData = new byte[newSize];
        Array.Copy(Data, newData, Data.Length);
        Data = newData;
      }
    }

    protected void WriteByte(byte value)
    {
      // Does not grow the buffer. Callers must reserve space first, for example with
      // EnsureRemainingBuffer.
      Data[Position++] = value;
    }

    protected void WriteUInt32(uint value)
    {
      EnsureBuffer(Position + 4);
      Data[Position++] = (byte)(value >> 24);
      Data[Position++] = (byte)((value >> 16) & 0xFF);
      Data[Position++] = (byte)((value >> 8) & 0xFF);
      Data[Position++] = (byte)(value & 0xFF);
    }

    protected void WriteUInt16(ushort value)
    {
      EnsureBuffer(Position + 2);
      Data[Position++] = (byte)((value >> 8) & 0xFF);
      Data[Position++] = (byte)(value & 0xFF);
    }

    protected void WriteUInt16At(ushort value, int pos)
    {
      // Writes at a fixed offset for back-patching a value such as a length or offset; Position is
      // not moved.
      EnsureBuffer(pos + 2);
      Data[pos++] = (byte)((value >> 8) & 0xFF);
      Data[pos] = (byte)(value & 0xFF);
    }

    protected void WriteInt16(short value)
    {
      EnsureBuffer(Position + 2);
      Data[Position++] = (byte)((value >> 8) & 0xFF);
      Data[Position++] = (byte)(value & 0xFF);
    }

    protected void WriteInt32(int value)
    {
      EnsureBuffer(Position + 4);
      Data[Position++] = (byte)(value >> 24);
      Data[Position++] = (byte)((value >> 16) & 0xFF);
      Data[Position++] = (byte)((value >> 8) & 0xFF);
      Data[Position++] = (byte)(value & 0xFF);
    }

    protected void WriteInt64(long value)
    {
      // Writes the high 32 bits first, then the low 32 bits, matching the order ReadInt64 reads
      // them back.
      WriteInt32((int)(value >> 32));
      WriteUInt32((uint)(value & 0xFFFFFFFF));
    }

    protected void WriteUInt32At(uint value, int pos)
    {
      EnsureBuffer(pos + 4);
      Data[pos++] = (byte)(value >> 24);
      Data[pos++] = (byte)((value >> 16) & 0xFF);
      Data[pos++] = (byte)((value >> 8) & 0xFF);
      Data[pos++] = (byte)(value & 0xFF);
    }

    protected void WriteBytes(byte[] aData)
    {
      EnsureBuffer(Position + aData.Length);
      Array.Copy(aData, 0, Data, Position, aData.Length);
      Position += aData.Length;
    }




  }
}
