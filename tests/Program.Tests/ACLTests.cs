/*
 * Exercises ACL, a tree node with fields such as t, text, n and l and children reached through C
 * and LstC, together with its static helpers. The first tests check tree search, printing and
 * deletion. The next ones check string masks, number formatting, time-stamped keys, sorting and
 * byte-string conversion. The rest check the byte codecs for id groups, single ids and float
 * vector groups, both through ACL and through AStream readers on the same bytes. Several cases sit
 * exactly on the codecs' size limits, so the expected lengths and bits record where the encoding
 * changes form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

public class ACLTests
{
    [Fact]
    public void TreeFindsDeletesAndPrints( )
    {
        // The tree is two levels deep on purpose. The second 'a' sits under 'b' with type U, so
        // the lookups below show that searches descend into children and that text alone does not
        // pick a node.
        ACL root = new ACL { text = "root", t = "R" };
        root.C = new ACL { text = "a", t = "T", n = "1" };
        // The printed tree below shows the child set through C staying first and the list given to
        // LstC following it. The null entry is skipped when printing.
        root.LstC = new List<ACL> { new ACL { text = "b", t = "T", C = new ACL { text = "a", t = "U", l = 5 } }, null };

        // Content by type returns the first match in order, so the 'a' with n 1 wins over 'b',
        // which is also typed T.
        Assert.Equal( "1", root.Content( "T" ).n );
        Assert.Equal( 5, root.Content( "a", "U" ).l );
        Assert.Equal( "T", root.ContentByText( "b" ).t );
        // A miss yields an empty ACL rather than null, so callers can read its fields without a
        // null check.
        Assert.Null( root.Content( "X" ).t );
        Assert.Equal( new[] { "a", "b" }, root.LstContent( "T" ).Select( c => c.text ) );
        List<ACL> found = new List<ACL>( );
        // This overload fills the caller's list. It finds the nested node, which the search by
        // text and type reaches only by going below 'b'.
        root.LstContent( "a", "U", found );
        Assert.Equal( 5, found.Single( ).l );
        // ToText writes one line per node with one dash per depth level. It prints only the fields
        // that are set, in the order t, text, n, l.
        Assert.Equal( "C: t:R text:root\n-C: t:T text:a n:1\n-C: t:T text:b\n--C: t:U text:a l:5", root.ToText( ) );
        Assert.Equal( "R root", root.ToString( ) );

        // Text with a value and a type adds a child of that type at the end of the list, as the
        // final printout shows. Reading with a type that no child has gives null.
        root.Text( "new", "N" );
        Assert.Equal( "new", root.Text( "N" ) );
        Assert.Null( root.Text( "Z" ) );
        // DeleteContent removes the nested U node even though it is not a direct child.
        // DeleteContentByText then removes the top-level 'a', leaving 'b' with no children.
        root.DeleteContent( "U" );
        root.DeleteContentByText( "a" );
        Assert.Equal( "C: t:R text:root\n-C: t:T text:b\n-C: t:N text:new", root.ToText( ) );
    }

    [Fact]
    public void HelpersCompareFormatKeyAndConvert( )
    {
        Assert.True( ACL.CompareMask( "apple", "ap*" ) );
        Assert.Equal( "1 234 567", ACL.FormattedNumber( 1234567 ) );
        // A fresh key passes IsKey and carries its creation time, which must fall within the two
        // seconds before the check.
        string key = ACL.GetKey( );
        Assert.True( ACL.IsKey( key ) );
        Assert.InRange( ACL.KeyToDateTime( key ), DateTime.Now.AddSeconds( -2 ), DateTime.Now );

        // LstC is filled through a collection initializer, which adds to the list the new ACL
        // already holds.
        ACL C = new ACL { LstC = { new ACL { text = "b" }, new ACL { text = "c" }, new ACL { text = "a" } } };
        Assert.Equal( new[] { "a", "b", "c" }, ACL.SortLstC( C ).LstC.Select( c => c.text ) );

        // Non-ASCII text survives the trip to bytes and back.
        Assert.Equal( "ключ", ACL.ToStr( ACL.ToBA( "ключ" ) ) );
        // BAtoText turns b into text on the node and on its child, and the child's b is cleared
        // afterwards.
        C = ACL.BAtoText( new ACL { b = ACL.ToBA( "x" ), C = new ACL { b = ACL.ToBA( "y" ) } } );
        Assert.Equal( ("x", "y", null), (C.text, C.C.text, C.C.b) );
    }

    [Fact]
    public void CodecsRoundTripAndPrint( )
    {
        List<List<uint>> ids = new List<List<uint>> { new List<uint> { 1, 300 }, new List<uint> { 70000 } };
        Assert.Equal( ids, ACL.BAtoLstGroupId( ACL.LstGroupIdToBA( ids ) ) );
        // The text form writes ids in hex, with ';' between ids of one group and '/' between
        // groups: 300 is 12c and 70000 is 11170.
        Assert.Equal( "1;12c/11170", ACL.LstGroupIdToStr( ids ) );
        Assert.Equal( 300u, ACL.BAtoId( ACL.IdToBA( 300 ) ) );

        List<List<float>> vectors = new List<List<float>> { new List<float> { 1.5f, -2f }, new List<float> { 0.1f } };
        Assert.Equal( vectors, ACL.BAtoLstGroupVector( ACL.LstGroupVectorToBA( vectors ) ) );
        // The decimal separator follows the current culture, so commas are turned into points
        // before comparing.
        Assert.Equal( "1.5;-2/0.1", ACL.LstGroupVectorToStr( vectors ).Replace( ',', '.' ) );

        // 70000 already forms a group, so adding it changes nothing. Of the two groups added next,
        // only {1} is new, and it goes to the end, giving three groups.
        ACL.AddGroupId( ids, new List<uint> { 70000 } );
        ACL.AddLstGroupId( ids, new List<List<uint>> { new List<uint> { 1, 300 }, new List<uint> { 1 } } );
        Assert.Equal( "1;12c/11170/1", ACL.LstGroupIdToStr( ids ) );
    }

    [Fact]
    public void CompareStringOrdersAPrefixFirst( )
    {
        // CompareString ranks a string after its own prefix and returns exactly 1, -1 or 0.
        Assert.Equal( 1, ACL.CompareString( "ab", "a" ) );
        Assert.Equal( -1, ACL.CompareString( "a", "ab" ) );
        Assert.Equal( 0, ACL.CompareString( "ab", "ab" ) );
        ACL C = new ACL { LstC = { new ACL { text = "ab" }, new ACL { text = "a" } } };
        // SortLstC follows that order, putting 'a' before 'ab'.
        Assert.Equal( new[] { "a", "ab" }, ACL.SortLstC( C ).LstC.Select( c => c.text ) );
    }

    /// <summary>
    /// Plain masks match case-insensitively, and a lone '*' matches anything including null. Two
    /// nulls match. A '*' at the end or the start matches a prefix or suffix that may be the whole
    /// string. ';' or '#' separate alternatives.
    /// </summary>
    [Theory]
    [InlineData( "abc", "abc", true )]
    [InlineData( "ABC", "abc", true )]
    [InlineData( "abc", "abd", false )]
    [InlineData( "abc", "*", true )]
    [InlineData( null, "*", true )]
    [InlineData( null, null, true )]
    [InlineData( "abc", null, false )]
    [InlineData( null, "abc", false )]
    [InlineData( "abc", "ab*", true )]
    [InlineData( "ab", "ab*", true )]
    [InlineData( "ab", "abx*", false )]
    [InlineData( "axc", "ab*", false )]
    [InlineData( "abc", "*bc", true )]
    [InlineData( "bc", "*bc", true )]
    [InlineData( "bc", "*xbc", false )]
    [InlineData( "b", "a;b", true )]
    [InlineData( "c", "a;b", false )]
    [InlineData( "b", "a#b", true )]
    public void CompareMaskForms( string str, string mask, bool expected )
    {
        Assert.Equal( expected, ACL.CompareMask( str, mask ) );
    }

    /// <summary>
    /// Digits are grouped in threes from the right with spaces. The minus sign stays outside the
    /// groups, so -1234 gives '-1 234'.
    /// </summary>
    [Theory]
    [InlineData( 0, "0" )]
    [InlineData( 999, "999" )]
    [InlineData( 1000, "1 000" )]
    [InlineData( 123456, "123 456" )]
    [InlineData( -999, "-999" )]
    [InlineData( -1234, "-1 234" )]
    public void FormattedNumberGroupsDigitsByThree( long number, string expected )
    {
        Assert.Equal( expected, ACL.FormattedNumber( number ) );
    }

    [Fact]
    public void KeysAreUniqueAndOthersAreNotKeys( )
    {
        // Two keys made back to back still differ.
        Assert.NotEqual( ACL.GetKey( ), ACL.GetKey( ) );
        // The bare prefix alone is not a key, and a null gives false rather than an exception.
        Assert.False( ACL.IsKey( "KEYNIS007" ) );
        Assert.False( ACL.IsKey( null ) );
        // The time is read from the digits after the prefix. A string that is not a key gives
        // DateTime.MinValue.
        Assert.Equal( new DateTime( 2024, 2, 29, 13, 5, 9 ), ACL.KeyToDateTime( "KEYNIS0072402291305090001" ) );
        Assert.Equal( DateTime.MinValue, ACL.KeyToDateTime( "KEYNIS007" ) );
    }

    [Fact]
    public void GroupIdCodecAtItsSizeBoundaries( )
    {
        // The values lie on both sides of 255, 65535 and 0x00FFFFFF, plus the uint maximum, so
        // each width boundary is crossed in both directions.
        List<uint> edges = new List<uint> { 0, 255, 256, 65535, 65536, 16777214, 0x00FFFFFF, 0x41FFFFFF, 0xFFFFFFFF };
        List<List<uint>> ids = new List<List<uint>> { edges, new List<uint> { 7 } };
        Assert.Equal( ids, ACL.BAtoLstGroupId( ACL.LstGroupIdToBA( ids ) ) );

        // This is a single group of 200 ids, each a multiple of 1000 up to 199000.
        List<List<uint>> longList = new List<List<uint>> { Enumerable.Range( 0, 200 ).Select( i => (uint)i * 1000 ).ToList( ) };
        byte[] ba = ACL.LstGroupIdToBA( longList );
        // A group this long sets the high bit of the first byte.
        Assert.Equal( 0x80, ba[0] & 0x80 );
        Assert.Equal( longList, ACL.BAtoLstGroupId( ba ) );
        // AStream must read the same data and stop exactly at the end, consuming as many bytes as
        // the encoder wrote.
        AStream As = new AStream( ba );
        Assert.Equal( longList, As.ReadLstGroupId( ) );
        Assert.Equal( ba.Length, As.Position );

        // An empty list round-trips to an empty list, while a null list encodes to null rather
        // than to bytes.
        Assert.Empty( ACL.BAtoLstGroupId( ACL.LstGroupIdToBA( new List<List<uint>>( ) ) ) );
        Assert.Null( ACL.LstGroupIdToBA( null ) );
    }

    /// <summary>
    /// The lengths show 7, 14 and 22 usable bits. 127 and 16383 are the last values that fit in one
    /// and two bytes, and 0x3FFFFF is the largest id of all.
    /// </summary>
    [Theory]
    [InlineData( 0u, 1 )]
    [InlineData( 127u, 1 )]
    [InlineData( 128u, 2 )]
    [InlineData( 16383u, 2 )]
    [InlineData( 16384u, 3 )]
    [InlineData( 0x3FFFFFu, 3 )]
    public void IdTakesOneToThreeBytes( uint id, int length )
    {
        byte[] ba = ACL.IdToBA( id );
        Assert.Equal( length, ba.Length );
        Assert.Equal( id, ACL.BAtoId( ba ) );
        Assert.Equal( id, new AStream( ba ).ReadId( ) );
    }

    [Fact]
    public void IdAbove22BitsHasNoBytes( )
    {
        // 0x400000 is one past the 22-bit range, and the encoder gives null rather than a longer
        // form.
        Assert.Null( ACL.IdToBA( 0x400000 ) );
    }

    [Fact]
    public void VectorCodecStoresOneToFourBytes( )
    {
        // Values that keep 2, 3 and 4 bytes; the encoder keeps at least 2, so the 1-byte form is only read.
        List<float> values = new List<float> { 0f, 1.5f, BitConverter.Int32BitsToSingle( 0x3F800100 ), 0.1f, -7.25e-12f };
        // A second group of 140 values sits beside the short one.
        List<List<float>> vectors = new List<List<float>> { values, Enumerable.Range( 0, 140 ).Select( i => i * 0.1f ).ToList( ) };
        byte[] ba = ACL.LstGroupVectorToBA( vectors );
        Assert.Equal( vectors, ACL.BAtoLstGroupVector( ba ) );
        Assert.Equal( vectors, new AStream( ba ).ReadLstGroupVector( ) );

        // Hand-built bytes in a form the encoder does not write must still decode, here to a
        // single 0.5.
        Assert.Equal( new List<float> { 0.5f }, ACL.BAtoLstGroupVector( new byte[] { 4, 1, 0, 0x3F } )[0] );
    }
}
