/*
 * Tests CKBL, which encodes an ACL tree as a byte array whose last byte is the chosen mode, then
 * reads and edits that array in place by node position. Each mode is round-tripped through several
 * entry points. The in-place readers and finders are compared with the source tree. Edits are
 * checked by encoding the expected tree afresh and demanding identical bytes. The sizes used sit
 * on the limits of each mode's length fields and child count.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

public class CKBLTests
{
    /// <summary>
    /// Returns consecutive byte values from first, so Bytes(3) is 1, 2, 3 and Bytes(2, 10) is 10,
    /// 11. The byte cast wraps values past 255 back to 0.
    /// </summary>
    static byte[] Bytes( int length, byte first = 1 )
    {
        return Enumerable.Range( first, length ).Select( i => (byte)i ).ToArray( );
    }

    // A tree that mode can hold, with the length fields and options of that mode in use.
    static ACL Tree( byte mode )
    {
        // Modes 255 and 254 use string fields with b from 3 to 70000 bytes, and 253 stores float
        // vector groups in l. Mode 194 stores a uint in l with b around 32 bytes, and any other
        // mode stores id groups in l.
        switch( mode )
        {
            case 255:
                return new ACL { text = new string( 'x', 300 ), t = "T", n = "n", k = "k", l = "l", b = Bytes( 300 ),
                                 LstC = { new ACL { text = "a", b = Bytes( 70000 ) }, new ACL { t = "U", C = new ACL { text = "c" } } } };
            case 254:
                return new ACL { text = "root", t = "T", n = "n", k = "k", l = "l", b = Bytes( 3 ),
                                 LstC = { new ACL { text = "a", b = Bytes( 300 ) }, new ACL { t = "U", C = new ACL { b = Bytes( 70000 ) } } } };
            case 253:
                return new ACL { text = "v", t = "T", n = "n",
                                 l = new List<List<float>> { new List<float> { 1.5f, -2f }, new List<float> { 1e9f } },
                                 LstC = Enumerable.Range( 1, 6 ).Select( c => new ACL { l = Enumerable.Range( 0, c ).Select( f => f + 0.25f ).ToList( ) } ).ToList( ) };
            case 194:
                return new ACL { b = Bytes( 40 ), l = 5u,
                                 LstC = { new ACL { b = Bytes( 32 ), l = 200u }, new ACL { b = Bytes( 8192 ), l = 20000u, C = new ACL { b = Bytes( 1 ) } } } };
            default:
                return new ACL { b = Bytes( 64 ), l = new List<List<uint>> { new List<uint> { 1, 300 }, new List<uint> { 0x41FFFFFF } },
                                 LstC = { new ACL { b = Bytes( 1 ) }, new ACL { b = Bytes( 2 ), l = new List<List<uint>> { new List<uint> { 70000 } } } } };
        }
    }

    [Theory]
    [InlineData( 255 )]
    [InlineData( 254 )]
    [InlineData( 253 )]
    [InlineData( 194 )]
    [InlineData( 10 )]
    public void RoundTripsEachMode( byte mode )
    {
        ACL C = Tree( mode );
        byte[] ckb = new CKBL( C, mode ).ToCKB( );

        // The mode is kept as the final byte.
        Assert.Equal( mode, ckb[ckb.Length - 1] );
        Assert.Equal( C.ToText( ), CKBL.FromCKB( ckb ).ToText( ) );
        // Decoding and encoding again must give identical bytes, not only equal text.
        Assert.Equal( ckb, new CKBL( CKBL.FromCKB( ckb ), mode ).ToCKB( ) );
        Assert.Equal( C.ToText( ), new CKBL( new AStream( ckb ) ).ToAC( ).ToText( ) );
        // Building the CKBL recorded each source node's position in p, so Read at that position
        // returns just that subtree.
        Assert.Equal( C.LstC[1].ToText( ), new CKBL( ckb ).Read( C.LstC[1].p ).ToText( ) );
    }

    [Fact]
    public void ReadsInPlace( )
    {
        // A complete CKB is stored as the root's b, so Read_b_asCKBL can parse it.
        byte[] inner = new CKBL( new ACL { text = "inner" }, 254 ).ToCKB( );
        ACL root = new ACL { text = "root", t = "R", n = "note", k = "key", l = "lab", b = inner,
                             LstC = { new ACL { text = "a", t = "T", b = Bytes( 2 ) },
                                      new ACL { text = "b", t = "T", b = Bytes( 1, 20 ), C = new ACL { text = "x" } },
                                      new ACL { text = "c", t = "U" } } };
        CKBL ckb = new CKBL( root, 254 );

        // ReadAttr at position 0 gives the root's own fields, printed without its children.
        ACL attr = ckb.ReadAttr( 0 );
        Assert.Equal( "C: t:R text:root n:note k:key l:lab b:" + System.BitConverter.ToString( inner ), attr.ToText( ) );
        Assert.Null( ckb.ReadAttrWithout_b( 0 ).b );
        Assert.Equal( "lab", ckb.ReadAttrWithout_b( 0 ).l );
        Assert.Equal( ("root", "R", "note"), (ckb.Read_text( 0 ), ckb.Read_t( 0 ), ckb.Read_n( 0 )) );
        Assert.Equal( ("key", "lab"), (ckb.Read_k( 0 ), ckb.Read_l( 0 )) );
        Assert.Equal( inner, ckb.Read_b( 0 ) );
        // Read_shortb keeps only the first byte of b.
        Assert.Equal( new[] { inner[0] }, ckb.Read_shortb( 0 ) );
        Assert.Equal( "inner", ckb.Read_b_asCKBL( 0 ).ToAC( ).text );

        // GetLstPos returns the children's positions in order, and the lists below carry the same
        // positions in p.
        List<long> pos = ckb.GetLstPos( 0 );
        Assert.Equal( new[] { "a", "b", "c" }, ckb.GetLst( 0 ).LstC.Select( c => c.text ) );
        Assert.Equal( pos, ckb.GetLst( 0 ).LstC.Select( c => c.p ) );
        // Short b holds just the first byte, so 'a' shows 1 and 'b' shows 20.
        Assert.Equal( new byte[] { 1, 20 }, ckb.GetLstCbshort( 0 ).LstC.Take( 2 ).Select( c => c.b[0] ) );
        Assert.All( ckb.GetLstCwithout_b( 0 ).LstC, c => Assert.Null( c.b ) );
        Assert.Equal( pos[1], ckb.GetByText( 0, "b" ).p );
        // GetByText returns an empty ACL on a miss, whereas GetByTextType returns null and
        // GetPosByTextType returns -1.
        Assert.Null( ckb.GetByText( 0, "z" ).text );
        Assert.Equal( new[] { "a", "b" }, ckb.GetByType( 0, "T" ).Select( c => c.text ) );
        Assert.Equal( pos[2], ckb.GetByTextType( 0, "c", "U" ).p );
        Assert.Null( ckb.GetByTextType( 0, "c", "T" ) );
        Assert.Equal( pos[1], ckb.GetPosByTextType( 0, "b", "T" ) );
        Assert.Equal( -1, ckb.GetPosByTextType( 0, "b", "U" ) );
        // ToCKB with a position exports that subtree as a standalone CKB that decodes to the same
        // text.
        Assert.Equal( root.LstC[1].ToText( ), CKBL.FromCKB( ckb.ToCKB( pos[1] ) ).ToText( ) );

        // A chain of nodes whose b values are 01, 0A-0B and 1E, each below the one before.
        CKBL tree = new CKBL( new ACL { b = Bytes( 1 ), LstC = { new ACL { b = Bytes( 2, 10 ), l = 7u, C = new ACL { b = Bytes( 1, 30 ), l = 8u } } } }, 194 );
        ACL found = new ACL( );
        // GetAllLst_l gives each node that has an l the b values on its path joined together,
        // starting below the given node. The child gets 0A-0B and the grandchild 0A-0B-1E, while
        // the root's 01 is left out.
        tree.GetAllLst_l( 0, found, new List<byte>( ) );
        Assert.Equal( "C:\n-C: l:7 b:0A-0B\n-C: l:8 b:0A-0B-1E", found.ToText( ) );
    }

    [Fact]
    public void EditsInPlace( )
    {
        ACL root = new ACL { text = "root", k = "key", l = "lab", b = Bytes( 3 ),
                             LstC = { new ACL { text = "a" }, new ACL { text = "b", C = new ACL { text = "x" } }, new ACL { text = "c" } } };
        CKBL ckb = new CKBL( root, 254 );
        // Positions are read once, before any edit.
        List<long> pos = ckb.GetLstPos( 0 );

        // The k and l rewrites keep their lengths, and the saved positions are then used from last
        // to first. RewriteCb, which grows b from 3 to 300 bytes, runs after every saved position
        // has been used.
        ckb.RewriteCk( 0, "KEY" );
        ckb.RewriteCl( 0, "LAB" );
        // Delete removes 'c' from the root, and ClearLst drops the children of 'b'. Insert at the
        // position of 'a' puts the new node there with 'a' as its child, and Add appends 'd' with
        // its child to the root.
        ckb.Delete( 0, pos[2] );
        ckb.ClearLst( pos[1] );
        ckb.Insert( new ACL { text = "in" }, pos[0] );
        ckb.Add( new ACL { text = "d", C = new ACL { text = "e" } }, 0 );
        ckb.RewriteCb( 0, Bytes( 300 ) );

        ACL expected = new ACL { text = "root", k = "KEY", l = "LAB", b = Bytes( 300 ),
                                 LstC = { new ACL { text = "in", C = new ACL { text = "a" } }, new ACL { text = "b" },
                                          new ACL { text = "d", C = new ACL { text = "e" } } } };
        // The edited bytes must match a fresh encoding of the expected tree.
        Assert.Equal( new CKBL( expected, 254 ).ToCKB( ), ckb.ToCKB( ) );
    }

    [Theory]
    [InlineData( 255 )]
    [InlineData( 254 )]
    public void RewriteCbMovesBetweenLengthFields( byte mode )
    {
        // Covers every move among sizes under 255, under 65535 and above it, in both directions
        // and to the same size.
        int[] sizes = { 10, 300, 70000 };
        foreach( int from in sizes )
            foreach( int to in sizes )
            {
                ACL C = new ACL { text = "r", l = "l", b = Bytes( from ), C = new ACL { text = "c" } };
                CKBL ckb = new CKBL( C, mode );
                ckb.RewriteCb( 0, Bytes( to, 5 ) );
                C.b = Bytes( to, 5 );
                Assert.Equal( new CKBL( C, mode ).ToCKB( ), ckb.ToCKB( ) );
            }
    }

    [Fact]
    public void RewriteCbCrosses32BytesInMode194( )
    {
        // Uses sizes below, at, just above and well above 32 bytes, each changed into every other.
        int[] sizes = { 5, 32, 33, 40, 8192 };
        foreach( int from in sizes )
            foreach( int to in sizes )
            {
                ACL C = new ACL { b = Bytes( from ), l = 300u, C = new ACL { b = Bytes( 1 ) } };
                CKBL ckb = new CKBL( C, 194 );
                ckb.RewriteCb( 0, Bytes( to, 5 ) );
                C.b = Bytes( to, 5 );
                Assert.Equal( new CKBL( C, 194 ).ToCKB( ), ckb.ToCKB( ) );
            }
    }

    [Theory]
    [InlineData( 255 )]
    [InlineData( 254 )]
    [InlineData( 194 )]
    [InlineData( 10 )]
    public void AddToParentWithAndWithoutChildren( byte mode )
    {
        ACL C = new ACL { b = Bytes( 1 ), LstC = { new ACL { b = Bytes( 1, 2 ) }, new ACL { b = Bytes( 1, 3 ) } } };
        CKBL ckb = new CKBL( C, mode );
        // The second child has no children, so Add here gives it its first one.
        long leaf = ckb.GetLstPos( 0 )[1];

        // Add returns the new node's position, which ReadAttr reads back.
        long added = ckb.Add( new ACL { b = Bytes( 2, 4 ), C = new ACL { b = Bytes( 1, 6 ) } }, leaf );
        Assert.Equal( new byte[] { 4, 5 }, ckb.ReadAttr( added ).b );
        added = ckb.Add( new ACL { b = Bytes( 1, 7 ) }, 0 );
        Assert.Equal( new byte[] { 7 }, ckb.ReadAttr( added ).b );

        C.LstC[1].C = new ACL { b = Bytes( 2, 4 ), C = new ACL { b = Bytes( 1, 6 ) } };
        C.C = new ACL { b = Bytes( 1, 7 ) };
        Assert.Equal( C.ToText( ), ckb.ToAC( ).ToText( ) );

        // The root already holds the child count the test treats as full for the mode: 255 in mode
        // 255, 256 otherwise.
        ACL full = new ACL { b = Bytes( 1 ), LstC = Enumerable.Range( 0, mode == 255 ? 255 : 256 ).Select( i => new ACL { b = Bytes( 1 ) } ).ToList( ) };
        CKBL ckbFull = new CKBL( full, mode );
        // Adding one more child must throw and leave the bytes as they were.
        Assert.ThrowsAny<System.Exception>( ( ) => ckbFull.Add( new ACL { b = Bytes( 1 ) }, 0 ) );
        Assert.Equal( new CKBL( full, mode ).ToCKB( ), ckbFull.ToCKB( ) );
    }

    [Theory]
    [InlineData( 255 )]
    [InlineData( 254 )]
    [InlineData( 194 )]
    [InlineData( 10 )]
    public void DeleteTheOnlyChild( byte mode )
    {
        // A single child with a grandchild, so deleting it removes a whole subtree and empties the
        // root's list.
        ACL C = new ACL { b = Bytes( 2 ), C = new ACL { b = Bytes( 1, 3 ), C = new ACL { b = Bytes( 1, 4 ) } } };
        CKBL ckb = new CKBL( C, mode );

        ckb.Delete( 0, ckb.GetLstPos( 0 )[0] );
        // The child set through C is the only entry in LstC, so clearing it gives the tree the CKB
        // should now hold.
        C.LstC.Clear( );
        Assert.Equal( new CKBL( C, mode ).ToCKB( ), ckb.ToCKB( ) );
    }
}
