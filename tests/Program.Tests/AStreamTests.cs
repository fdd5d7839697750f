/*
 * Checks AStream's typed writes and reads over an AMemory, and its offset-based Get and Set, which
 * leave Position alone. Also checks byte insertion and deletion, and that AMemory returns the new
 * position after each write.
 */
using System.Collections.Generic;
using Xunit;

public class AStreamTests
{
    [Fact]
    public void WritesReadsAndEditsAtPositions()
    {
        AStream As = new AStream( new AMemory( ) );
        As.WriteByte( 7 );
        As.WriteUInt16( 0x1234 );
        As.WriteUInt24( 0x123456 );
        As.WriteUInt32( 0x89ABCDEF );
        As.WriteUInt64( 0x0102030405060708 );
        As.WriteFloat( 1.5f );
        As.WriteId( 300 );
        As.WriteLstGroupId( new List<List<uint>> { new List<uint> { 1, 70000 } } );
        As.WriteLstGroupVector( new List<List<float>> { new List<float> { 2.5f, -1f } } );
        // After writing, Position sits at the end, so it equals Length.
        long end = As.Position;
        Assert.Equal( As.Length, end );

        As.Position = 0;
        Assert.Equal( 7, As.ReadByte( ) );
        Assert.Equal( 0x1234, As.ReadUInt16( ) );
        Assert.Equal( 0x123456u, As.ReadUInt24( ) );
        Assert.Equal( 0x89ABCDEFu, As.ReadUInt32( ) );
        Assert.Equal( 0x0102030405060708ul, As.ReadUInt64( ) );
        Assert.Equal( 1.5f, As.ReadFloat( ) );
        Assert.Equal( 300u, As.ReadId( ) );
        Assert.Equal( new List<uint> { 1, 70000 }, As.ReadLstGroupId( )[0] );
        Assert.Equal( new List<float> { 2.5f, -1f }, As.ReadLstGroupVector( )[0] );
        Assert.Equal( end, As.Position );

        // Set and Get take an explicit offset; offset 1 is the UInt16 written after the first
        // byte.
        As.SetUInt16( 0xBEEF, 1 );
        As.SetFloat( -2f, 17 );
        Assert.Equal( 0xBEEF, As.GetUInt16( 1 ) );
        Assert.Equal( -2f, As.GetFloat( 17 ) );
        Assert.Equal( end, As.Position );

        // Insert puts bytes at Position without moving it. Skip(2) steps over them, and GetUInt16
        // then reads the 0xBEEF that moved from offset 1 to 3.
        As.Position = 1;
        As.Insert( new byte[] { 9, 9 } );
        As.Skip( 2 );
        Assert.Equal( 0xBEEF, As.GetUInt16( ) );
        As.Position = 1;
        // Deleting the two inserted bytes and inserting one leaves a zero byte before 0xBEEF,
        // stored low byte first. The stream ends one byte longer.
        As.Delete( 2 );
        As.Insert( 1 );
        Assert.Equal( new byte[] { 7, 0, 0xEF, 0xBE }, As.ToArray( )[0..4] );
        Assert.Equal( end + 1, As.Length );

        As.Clear( );
        Assert.Equal( 0, As.Length );
        Assert.Equal( 0, As.Position );
    }

    [Fact]
    public void AMemoryWriteReturnsTheNewPosition( )
    {
        AMemory Am = new AMemory( new byte[] { 1, 2, 3, 4 } );
        Am.Position = 1;
        // Writing at 1 overwrites bytes 1 and 2. The next write overwrites byte 3 and extends the
        // array to 5 bytes, and each call returns the new Position.
        Assert.Equal( 3, Am.Write( new byte[] { 9, 9 } ) );
        Assert.Equal( 3, Am.Position );
        Assert.Equal( 5, Am.Write( new byte[] { 8, 8 } ) );
        Assert.Equal( 6, Am.WriteByte( 7 ) );
        Am.Position = 2;
        // An empty write leaves Position at 2 and the contents as they were.
        Assert.Equal( 2, Am.Write( new byte[0] ) );
        Assert.Equal( new byte[] { 1, 9, 9, 8, 8, 7 }, Am.ToArray( ) );
    }
}
