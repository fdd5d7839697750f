/*
 * Defines the byte-store contract AStream is built on, plus one implementation, AMemory, which
 * keeps the bytes in a List<byte> with a single long cursor. Writes overwrite from the cursor and
 * append whatever runs past the end, reads copy from the cursor, and both move it forward. Insert
 * and Delete change the list at the cursor but leave the cursor where it is. Failures are raised
 * as plain Exception objects carrying short codes, and Close drops the list, after which the other
 * members fail.
 */
using System;
using System.Collections.Generic;

public interface IAMemory
{
	long Position { get; set; }
	long Length { get; }
	void Clear();
	long WriteByte(byte b);
	long Write(byte[] ba);
	byte ReadByte();
	byte[] Read(long length);
	void Insert(byte[] ba);
	void Insert(long len);
	void Delete(long count);
	void Skip(long length);
	byte[] ToArray();
	void Close();
}

public sealed class AMemory : IAMemory
{
	#region Private Fields
	private long _Position;
	private List<byte> _LstByte;
	#endregion

	#region 构造函数
	public AMemory()
	{
		this.LstByte = new List<byte>();
	}

	public AMemory(byte[] ba)
	{
		if (ba == null)
		{
			this.LstByte = new List<byte>();
		}
		else
		{
			this.LstByte = new List<byte>(ba);
		}
	}

	public AMemory(byte[] ba, long pos)
	{
		if (ba == null)
		{
			this.LstByte = new List<byte>();
		}
		else
		{
			this.LstByte = new List<byte>(ba);
		}

		// The cursor is kept only when there is data; a null or empty array leaves it at 0.
		if (this.LstByte.Count > 0)
		{
			_Position = pos;
		}
	}

	public AMemory(List<byte> LstByte)
	{
		if (LstByte == null)
		{
			this.LstByte = new List<byte>();
		}
		else
		{
			// Keeps the caller's list itself, so both sides see each other's changes.
			this.LstByte = LstByte;
		}
	}
	#endregion 构造函数

	#region Properites
	/// <summary>
	/// 流的当前位置。
	/// </summary>
	public long Position
	{
		get
		{
			return this._Position;
		}
		set
		{
			_Position = value;
		}
	}

	/// <summary>
	/// 当前流的长度。
	/// </summary>
	public long Length
	{
		get
		{
			return this._LstByte.Count;
		}
	}

	/// <summary>
	/// 字节储存的列表。
	/// </summary>
	public List<byte> LstByte
	{
		get
		{
			return this._LstByte;
		}
		set
		{
			this._LstByte = value;
		}
	}
	#endregion Properites

	#region 读写流
	/// <summary>
	/// 清空流。
	/// </summary>
	public void Clear()
	{
		this.LstByte.Clear();
		// Resets the cursor too, so the next write starts at index 0.
		this._Position = 0;
	}

	/// <summary>
	/// 将单字节写入流中，并移动流的位置。
	/// </summary>
	public long WriteByte(byte b)
	{
		// An empty list takes the byte at index 0 whatever the cursor holds, and the cursor
		// becomes 1.
		if (this.LstByte.Count == 0)
		{
			this.LstByte.Add(b);
			_Position = this.LstByte.Count;
		}
		else if (this._Position == this.LstByte.Count)
		{
			this.LstByte.Add(b);
			_Position = this.LstByte.Count;
		}
		else if (this._Position < this.LstByte.Count)
		{
			this.LstByte[(int)_Position] = b;
			_Position++;
		}
		else
		{
			// Reached only when the cursor is past the end of a non-empty list.
			throw (new Exception("E73"));
		}


		return this._Position;
	}

	/// <summary>
	/// 将字节块从当前位置写入流中，覆盖已有字节，超出部分追加到结尾。
	/// </summary>
	public long Write(byte[] ba)
	{
		if (this.LstByte.Count == 0)
		{
			this.LstByte.AddRange(ba);
			_Position = this.LstByte.Count;
		}
		else if (this._Position == this.LstByte.Count)
		{
			this.LstByte.AddRange(ba);
			_Position = this.LstByte.Count;
		}
		else if (this._Position < this.LstByte.Count)
		{
			// An empty array leaves a mid-list cursor unchanged.
			if (ba.Length == 0) return _Position;

			int indx = 0;

			// Trace: with 4 bytes, cursor 2 and three bytes to write, indexes 2 and 3 are
			// overwritten and the loop ends at cursor 4. The third byte is then appended and the
			// cursor becomes 5. With a single byte, the early return gives 3.
			while (_Position < this.LstByte.Count)
			{
				this.LstByte[(int)_Position] = ba[indx++];

				if (indx == ba.Length)
				{
					return ++_Position;
				}

				_Position++;
			}

			for (; indx < ba.Length; indx++)
			{
				this.LstByte.Add(ba[indx]);
			}
			_Position = this.LstByte.Count;
		}
		else
		{
			throw (new Exception("E74"));
		}

		return this._Position;
	}

	/// <summary>
	/// 从流中读取下一字节，并使流的位置前移1个字节。
	/// </summary>
	public byte ReadByte()
	{
		if (LstByte.Count > 0)
		{
			return LstByte[(int)_Position++];
		}
		else
		{
			throw (new Exception("E75"));
		}
	}

	/// <summary>
	/// 从流中读取接下来的length个字节块，并使流的位置前移length个字节。
	/// </summary>
	public byte[] Read(long length)
	{
		byte[] ba = new byte[length];

		#region check
		// Checks run in order: empty list, length above the whole list, cursor past the end, then
		// fewer than length bytes left. Read(0) at the end of a non-empty list returns an empty
		// array.
		if (this.LstByte.Count == 0)
		{
			throw (new Exception("E76"));
		}
		if (this.LstByte.Count < length)
		{
			throw (new Exception("E77"));
		}
		if (this.LstByte.Count < _Position)
		{
			throw (new Exception("E78"));
		}
		if (this.LstByte.Count - _Position < length)
		{
			throw (new Exception("E79"));
		}
		#endregion check

		this.LstByte.CopyTo((int)_Position, ba, 0, ba.Length);
		_Position += length;

		return ba;
	}

	/// <summary>
	/// 在当前位置插入字节。
	/// </summary>
	public void Insert(byte[] ba)
	{
		if (_Position > Length) throw (new Exception("E7a"));

		// The cursor is not moved, so it now points at the first inserted byte.
		LstByte.InsertRange((int)_Position, ba);
	}

	/// <summary>
	/// 在当前位置插入空字节。
	/// </summary>
	public void Insert(long len)
	{
		if (_Position > Length) throw (new Exception("E7b"));

		// Inserts len zero bytes at the cursor, leaving the cursor on the first of them.
		this.LstByte.InsertRange((int)this._Position, new byte[len]);
	}

	/// <summary>
	/// 删除该位置后面的count个字节。
	/// </summary>
	/// <param name="count">字节数。</param>
	public void Delete(long count)
	{
		// The cursor stays put; List.RemoveRange throws if fewer than count bytes follow it.
		this.LstByte.RemoveRange((int)this._Position, (int)count);
	}

	/// <summary>
	/// 跳过。
	/// </summary>
	/// <param name="length"></param>
	public void Skip(long length)
	{
		if (LstByte.Count > 0)
		{
			// No upper bound check; overshooting shows up on the next read or write.
			_Position += length;
		}
		else
		{
			throw (new Exception("E7c"));
		}
	}

	/// <summary>
	/// 返回字符流。
	/// </summary>
	/// <returns></returns>
	public byte[] ToArray()
	{
		if (LstByte.Count > 0)
		{
			// Returns a copy, so changing the array leaves the list alone.
			return LstByte.ToArray();
		}
		else
		{
			throw (new Exception("E7d"));
		}
	}
	#endregion 读写流

	#region 释放资源
	public void Close()
	{
		// Later calls reach the null list and throw NullReferenceException; a second Close does
		// nothing.
		if (_LstByte != null)
		{
			_LstByte.Clear();
			_LstByte = null;
		}
	}
	#endregion 释放资源
}
