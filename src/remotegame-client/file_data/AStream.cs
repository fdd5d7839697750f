/*
 * Gives a cursor-based byte stream over an IAMemory store, with typed reads and writes of bytes,
 * 16/24/32/64-bit unsigned integers, floats and variable-length records. Every call goes through
 * _Am, which holds both the bytes and the one shared cursor, so each method's effect on Position
 * matters to the next call. Read and Write methods advance the cursor. Get methods read and then
 * put the cursor back, and Set methods overwrite in place and put it back; the overloads taking
 * pos move there first. Multi-byte values go through BitConverter and so use the host's byte
 * order, and after Close, _Am is null and every other member fails.
 */
using System.Collections.Generic;
using System;
 
public sealed class AStream : IDisposable
{
	//一个文件对应一个AStream类对象。可视化操作流类，以流为主，实现文件操作与IO操作。v2.0.10

	string _name;
	/// <summary>
	/// Holds both the bytes and the cursor; every member below delegates here, and Close sets it to
	/// null.
	/// </summary>
	public IAMemory _Am;//IO数据类。必须是读取文件到内存流（类AMemory）方式。
	public object Tag;


	#region 构造函数
	public AStream()
	{
		_Am = new AMemory();
	}
	/// <summary>
	/// AMemory copies the array into a new list, so later changes to ba do not reach the stream.
	/// </summary>
	public AStream(byte[] ba)
	{
		_Am = new AMemory(ba);
	}
	/// <summary>
	/// AMemory keeps this list itself rather than a copy, so writes show up in the caller's list
	/// and Close empties it.
	/// </summary>
	public AStream(System.Collections.Generic.List<byte> LstB)
	{
		_Am = new AMemory(LstB);
	}
	/// <summary>
	/// Uses the given store as is; closing this stream also closes that store.
	/// </summary>
	public AStream(IAMemory Am)
	{
		_Am = Am;
	}
	#endregion 构造函数


	public string name
	{
		set
		{
			_name = value;
		}
		get
		{
			return _name;
		}
	}//结构Key。

	public long Position
	{
		set
		{
			// No bounds check here: a cursor past the end only fails on the next read or write.
			_Am.Position = value;
		}
		get
		{
			return _Am.Position;
		}
	}//当前位置。

	public long Length
	{
		get
		{
			return _Am.Length;
		}
	}//长度。


	#region 读写流
	public void Clear()
	{
		_Am.Clear();
	}//清空。


	/// <summary>
	/// 写入一个Byte的字节。并返回新的位置Position。
	/// </summary>
	/// <param name="b">字节。</param>
	/// <returns></returns>
	public long WriteByte(byte b)
	{
		_Am.WriteByte(b);

		// Read back from _Am, so it equals what AMemory.WriteByte returned: one past the old
		// cursor when overwriting, or the new length when appending.
		return Position;
	}
	/// <summary>
	/// 写入Byte Array的字符串，并返回新的位置Position。
	/// </summary>
	/// <param name="ba">byte Array的字符串。</param>
	/// <returns></returns>
	public long Write(byte[] ba)
	{
		_Am.Write(ba);

		return Position;
	}


	/// <summary>
	/// 从缓冲区中读取Position开始的1个字节，并使流的位置移动1字节。
	/// </summary>
	public byte ReadByte()
	{
		return _Am.ReadByte();
	}
	/// <summary>
	/// 从缓冲区中读取Position开始的length个字节，并使流的位置移动length字节。
	/// </summary>
	public byte[] Read(long length)
	{
		return _Am.Read(length);
	}


	/// <summary>
	/// 插入Byte Array的字符串。
	/// </summary>
	/// <param name="ba">byte Array的字符串。</param>
	public void Insert(byte[] ba)
	{
		_Am.Insert(ba);
	}
	/// <summary>
	/// 插入空格。
	/// </summary>
	/// <param name="len">空格长度。</param>
	public void Insert(long len)
	{
		_Am.Insert(len);
	}


	/// <summary>
	/// 删除该位置后面的count个字节。
	/// </summary>
	/// <param name="count">字节数。</param>
	public void Delete(long count)
	{
		_Am.Delete(count);
	}
	
	/// <summary>
	/// 跳过。
	/// </summary>
	/// <param name="length"></param>
	public void Skip(long length)
	{
		_Am.Skip(length);
	}


	/// <summary>
	/// 返回字符流。
	/// </summary>
	/// <returns></returns>
	public byte[] ToArray()
	{
		// AMemory throws on an empty store, so an empty stream raises an exception here instead of
		// returning an empty array.
		return _Am.ToArray();
	}
	#endregion 读写流

	#region byte数组
	/// <summary>
	/// 写入指定字节数组，从流的当前位置，不会影响流所在位置，用于修改并覆盖之前的数据。
	/// </summary>
	/// <param name="ba"></param>
	public void Set(byte[] ba)
	{
		long Position_BK = Position;
		// Write may lengthen the store if ba runs past the end; only the cursor is restored, not
		// the length.
		Write(ba);
		Position = Position_BK;
	}
	/// <summary>
	/// 写入指定字节数组，从指定位置开始，不会影响流所在位置，用于修改并覆盖之前的数据。
	/// </summary>
	/// <param name="ba"></param>
	/// <param name="pos"></param>
	public void Set(byte[] ba, long pos)
	{
		long Position_BK = Position;
		// A pos beyond the end of a non-empty store makes the write throw, and the cursor is then
		// left at pos.
		Position = pos;
		Write(ba);
		Position = Position_BK;
	}
	#endregion byte数组

	#region byte
	public byte GetByte()
	{
		byte Value = ReadByte();
		// Steps back one byte, so the cursor ends where it started.
		Position -= 1;
		return Value;
	}
	public byte GetByte(long pos)
	{
		long Position_BK = Position;

		Position = pos;
		byte Value = ReadByte();

		Position = Position_BK;
		return Value;
	}
	public void SetByte(byte b)
	{
		WriteByte(b);
		// Steps back so the cursor stays on the byte just written; at the end of the store the
		// write appends, so the stream grows by one.
		Position -= 1;
	}
	public void SetByte(byte b, long pos)
	{
		long Position_BK = Position;

		Position = pos;
		WriteByte(b);

		Position = Position_BK;
	}
	#endregion byte

	#region Int16 ushort
	public ushort ReadUInt16()
	{
		byte[] ba = Read(2);
		return BitConverter.ToUInt16(ba, 0);
	}
	public ushort GetUInt16()
	{
		long Position_BK = Position;

		byte[] ba = Read(2);
		ushort Value = BitConverter.ToUInt16(ba, 0);

		Position = Position_BK;
		return Value;
	}
	public ushort GetUInt16(long pos)
	{
		long Position_BK = Position;

		Position = pos;
		byte[] ba = Read(2);
		ushort Value = BitConverter.ToUInt16(ba, 0);

		Position = Position_BK;
		return Value;
	}

	public void WriteUInt16(ushort u)
	{
		byte[] ba = BitConverter.GetBytes(u);
		Write(ba);
	}
	public void SetUInt16(ushort u)
	{
		byte[] ba = BitConverter.GetBytes(u);
		Set(ba);
	}
	public void SetUInt16(ushort u, long pos)
	{
		byte[] ba = BitConverter.GetBytes(u);
		Set(ba, pos);
	}
	#endregion Int16 ushort

	#region u24
	public uint ReadUInt24()
	{
		byte[] ba = Read(3);
		// Pads the three bytes with a zero fourth byte; on a little-endian host the bytes 01 02 03
		// give 0x030201.
		return BitConverter.ToUInt32(new byte[] { ba[0], ba[1], ba[2], 0 }, 0);
	}
	public uint GetUInt24()
	{
		long Position_BK = Position;

		byte[] ba = Read(3);
		uint Value = BitConverter.ToUInt32(new byte[] { ba[0], ba[1], ba[2], 0 }, 0);

		Position = Position_BK;
		return Value;
	}
	public uint GetUInt24(long pos)
	{
		long Position_BK = Position;

		Position = pos;
		byte[] ba = Read(3);
		uint Value = BitConverter.ToUInt32(new byte[] { ba[0], ba[1], ba[2], 0 }, 0);

		Position = Position_BK;
		return Value;
	}

	public void WriteUInt24(uint u)
	{
		byte[] ba = BitConverter.GetBytes(u);
		// Keeps only the first three of the four bytes; on a little-endian host that drops the top
		// byte, so 0x01020304 is stored as 04 03 02 and reads back as 0x020304.
		Write(new byte[] { ba[0], ba[1], ba[2] });
	}
	public void SetUInt24(uint u)
	{
		byte[] ba = BitConverter.GetBytes(u);
		Set(new byte[] { ba[0], ba[1], ba[2] });
	}
	public void SetUInt24(uint u, long pos)
	{
		byte[] ba = BitConverter.GetBytes(u);
		Set(new byte[] { ba[0], ba[1], ba[2] }, pos);
	}
	#endregion u24

	#region Int32 uint
	public uint ReadUInt32()
	{
		byte[] ba = Read(4);
		return BitConverter.ToUInt32(ba, 0);
	}
	public uint GetUInt32()
	{
		long Position_BK = Position;

		byte[] ba = Read(4);
		uint Value = BitConverter.ToUInt32(ba, 0);

		Position = Position_BK;
		return Value;
	}
	public uint GetUInt32(long pos)
	{
		long Position_BK = Position;

		Position = pos;
		byte[] ba = Read(4);
		uint Value = BitConverter.ToUInt32(ba, 0);

		Position = Position_BK;
		return Value;
	}

	public void WriteUInt32(uint u)
	{
		byte[] ba = BitConverter.GetBytes(u);
		Write(ba);
	}
	public void SetUInt32(uint u)
	{
		byte[] ba = BitConverter.GetBytes(u);
		Set(ba);
	}
	public void SetUInt32(uint u, long pos)
	{
		byte[] ba = BitConverter.GetBytes(u);
		Set(ba, pos);
	}
	#endregion Int32 uint

	#region Int64 ulong
	public ulong ReadUInt64()
	{
		byte[] ba = Read(8);
		return BitConverter.ToUInt64(ba, 0);
	}
	public ulong GetUInt64()
	{
		long Position_BK = Position;

		byte[] ba = Read(8);
		ulong Value = BitConverter.ToUInt64(ba, 0);

		Position = Position_BK;
		return Value;
	}
	public ulong GetUInt64(long pos)
	{
		long Position_BK = Position;

		Position = pos;
		byte[] ba = Read(8);
		ulong Value = BitConverter.ToUInt64(ba, 0);

		Position = Position_BK;
		return Value;
	}

	public void WriteUInt64(ulong u)
	{
		byte[] ba = BitConverter.GetBytes(u);
		Write(ba);
	}
	public void SetUInt64(ulong u)
	{
		byte[] ba = BitConverter.GetBytes(u);

		Set(ba);
	}
	public void SetUInt64(ulong u, long pos)
	{
		byte[] ba = BitConverter.GetBytes(u);
		Set(ba, pos);
	}
	#endregion Int64 ulong

	#region float
	public float ReadFloat()
	{
		byte[] ba = Read(4);
		return BitConverter.ToSingle(ba, 0);
	}
	public float GetFloat()
	{
		long Position_BK = Position;

		byte[] ba = Read(4);
		float Value = BitConverter.ToSingle(ba, 0);

		Position = Position_BK;
		return Value;
	}
	public float GetFloat(long pos)
	{
		long Position_BK = Position;

		Position = pos;
		byte[] ba = Read(4);
		float Value = BitConverter.ToSingle(ba, 0);

		Position = Position_BK;
		return Value;
	}

	public void WriteFloat(float f)
	{
		byte[] ba = BitConverter.GetBytes(f);
		Write(ba);
	}
	public void SetFloat(float f)
	{
		byte[] ba = BitConverter.GetBytes(f);
		Set(ba);
	}
	public void SetFloat(float f, long pos)
	{
		byte[] ba = BitConverter.GetBytes(f);
		Set(ba, pos);
	}
	#endregion float

	#region LstGroupId
	public List<List<uint>> ReadLstGroupId()
	{
		// Peeks the first byte without moving the cursor: if its top bit is clear it is the whole
		// size, so 0x05 gives 5.
		int size = GetByte();
		if ((size & 0x80) == 0x80)
		{
			// With the top bit set, that byte's low 7 bits and the next two bytes form a 23-bit
			// size, high byte first, so 81 00 10 gives 0x010010 = 65552.
			size = (GetByte() & 0x7F) << 16;
			size |= GetByte(Position + 1) << 8;
			size |= GetByte(Position + 2);
		}

		// The cursor never moved past the size bytes, so the block handed to ACL starts with its
		// own size prefix, and the size counts those bytes too.
		return ACL.BAtoLstGroupId(Read(size));
	}
	public void SkipLstGroupId()
	{
		int size = GetByte();
		if ((size & 0x80) == 0x80)
		{
			size = (GetByte() & 0x7F) << 16;
			size |= GetByte(Position + 1) << 8;
			size |= GetByte(Position + 2);
		}

		// Moves by the same total that ReadLstGroupId consumes, without parsing the block.
		Position += size;
	}
	public long WriteLstGroupId(List<List<uint>> LstGroupId)
	{
		return Write(ACL.LstGroupIdToBA(LstGroupId));
	}
	#endregion LstGroupId

	#region Id
	public uint ReadId()
	{
		// The top bit of each byte marks a longer Id. A first byte of 0x05 is read alone and 85 03
		// is read as two bytes. When the first two bytes both have the top bit set, three bytes
		// are read, whatever the third holds.
		if ((GetByte() & 0x80) == 0x00) return ACL.BAtoId(Read(1));
		else if ((GetByte(Position + 1) & 0x80) == 0x00) return ACL.BAtoId(Read(2));
		else return ACL.BAtoId(Read(3));
	}
	public void SkipId()
	{
		// Same length rule as ReadId, applied to the cursor only.
		if ((GetByte() & 0x80) == 0x00) Position += 1;
		else if ((GetByte(Position + 1) & 0x80) == 0x00) Position += 2;
		else Position += 3;
	}
	public long WriteId(uint Id)
	{
		return Write(ACL.IdToBA(Id));
	}
	#endregion Id

	#region LstGroupVector
	public List<List<float>> ReadLstGroupVector()
	{
		// Same size rule as ReadLstGroupId: the prefix is peeked rather than consumed and is
		// counted in the bytes read.
		int size = GetByte();
		if ((size & 0x80) == 0x80)
		{
			size = (GetByte() & 0x7F) << 16;
			size |= GetByte(Position + 1) << 8;
			size |= GetByte(Position + 2);
		}

		return ACL.BAtoLstGroupVector(Read(size));
	}
	public void SkipLstGroupVector()
	{
		int size = GetByte();
		if ((size & 0x80) == 0x80)
		{
			size = (GetByte() & 0x7F) << 16;
			size |= GetByte(Position + 1) << 8;
			size |= GetByte(Position + 2);
		}

		Position += size;
	}
	public long WriteLstGroupVector(List<List<float>> LstGroupVector)
	{
		return Write(ACL.LstGroupVectorToBA(LstGroupVector));
	}
	#endregion LstGroupVector

	/// <summary>
	/// 释放资源。
	/// </summary>
	public void Close()
	{
		// The null check lets Close and Dispose be called more than once.
		if (_Am != null)
		{
			_Am.Close();
			_Am = null;
		}
	}

	public void Dispose()
	{
		Close();
	}
}
