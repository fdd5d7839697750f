/*
 * Tests RCCL, a repository of themes in which words are tied to groups of contents, stored either
 * plainly or with n set to ACL. Words are searched exactly or by prefix with the mask forms.
 * Helpers build word nodes and flatten results to 'word=content|content' strings, so each case
 * compares plain arrays. The tests cover a new repository's attributes, theme upkeep, both ways of
 * storing associations, search and listing, clearing, long contents and reopening from bytes.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

public class RCCLTests
{
    /// <summary>
    /// Word bytes go in b of a node typed A, with one child typed GC. Each assignment to gc.C adds
    /// another C child, so every content becomes one entry.
    /// </summary>
    static ACL Word( string word, params byte[][] contents )
    {
        ACL gc = new ACL { t = "GC" };
        foreach( byte[] content in contents ) gc.C = new ACL { t = "C", b = content };
        return new ACL { t = "A", b = ACL.ToBA( word ), C = gc };
    }

    /// <summary>
    /// The theme name W travels in text and the store form in n.
    /// </summary>
    static void Associate( RCCL r, string n, string word, params string[] contents )
    {
        r.AssociateGroupContent( new ACL { text = "W", n = n, C = Word( word, contents.Select( ACL.ToBA ).ToArray( ) ) } );
    }

    // Each word found, with its content: "word=content|content".
    static string[] Found( ACL result )
    {
        // Words come from b of each found node, and contents from the children of its GC children,
        // joined with '|'.
        return result.LstC.Select( a => ACL.ToStr( a.b ) + "="
            + string.Join( "|", a.LstC.SelectMany( gc => gc.LstC ).Select( c => ACL.ToStr( c.b ) ) ) ).ToArray( );
    }

    static string[] Search( RCCL r, string n, string word )
    {
        return Found( r.SearchGroupContent( new ACL { text = "W", n = n, C = new ACL { b = ACL.ToBA( word ) } } ) );
    }

    /// <summary>
    /// apple and apply share 'appl', ape shares only 'ap', and banana shares nothing, which gives
    /// the prefix searches their shape.
    /// </summary>
    static RCCL Fruit( string n )
    {
        RCCL r = new RCCL( "rep", "note" );
        r.AddTheme( "W", null );
        Associate( r, n, "apple", "red" );
        Associate( r, n, "apply", "verb" );
        Associate( r, n, "ape", "primate" );
        Associate( r, n, "banana", "yellow" );
        return r;
    }

    [Fact]
    public void NewRepositoryHasItsAttributesAndReopens( )
    {
        RCCL r = new RCCL( "rep", "note" );
        // A new repository starts with Label 000001 and reports its length as the decimal text of
        // its encoded size.
        Assert.Equal( ("rep", "RCCL", "note", "c2,a,fe", "000001"), (r.Name, r.Type, r.Note, r.Mode, r.Label) );
        Assert.Equal( r.ToCKB( ).Length.ToString( ), r.Length );
        // The crypt store starts as a CKB whose root b is a single zero byte.
        Assert.Equal( new byte[] { 0 }, CKBL.FromCKB( r.GetCrypt( ) ).b );
        Assert.Equal( "rep", new RCCL( r.ToCKB( ) ).Name );
        Assert.Equal( "note", new RCCL( new AStream( r.ToCKB( ) ) ).Note );
    }

    [Fact]
    public void ThemesAreAddedListedRenamedAndDeleted( )
    {
        RCCL r = new RCCL( "rep", null );
        r.AddTheme( "W", "words" );
        // Adding an existing theme again is ignored, and the first note stays.
        r.AddTheme( "W", "again" );
        r.AddTheme( "X", null );
        Assert.Equal( new[] { "W", "X" }, r.LstTheme( ).LstC.Select( c => c.text ) );
        Assert.Equal( "words", r.GetTheme( "W" ).n );

        r.RenameTheme( "W", "V" );
        // Renaming can also set a new note. Deleting a theme makes GetTheme return null.
        r.RenameTheme( "X", "Y", "why" );
        r.DeleteTheme( "V" );
        Assert.Equal( new[] { "Y" }, r.LstTheme( ).LstC.Select( c => c.text ) );
        Assert.Equal( "why", r.GetTheme( "Y" ).n );
        Assert.Null( r.GetTheme( "V" ) );
    }

    [Fact]
    public void StoresAssociationsInBothForms( )
    {
        RCCL r = new RCCL( "rep", null );
        r.AddTheme( "W", null );
        ACL word = Word( "hi", ACL.ToBA( "hello" ) );
        r.AssociateGroupContent( new ACL { text = "W", C = word } );
        Associate( r, "ACL", "hey", "hello", "there" );
        // Storing the association writes the assigned content ids back into the word's l.
        Assert.Equal( new List<List<uint>> { new List<uint> { 1 } }, word.l );
        // After these two calls Label reads 000003, and the next content stored through AddToCrypt
        // gets id 3.
        Assert.Equal( "000003", r.Label );

        ACL crypt = new ACL { C = new ACL { t = "C", b = ACL.ToBA( "bye" ) } };
        // AddToCrypt stores the content alone and sets l to its ids. AddAssociate then ties a new
        // word to those ids without storing the content again.
        r.AddToCrypt( crypt );
        Assert.Equal( new List<uint> { 3 }, crypt.l );
        r.AddAssociate( new ACL { text = "W", C = new ACL { t = "A", b = ACL.ToBA( "ciao" ), l = new List<List<uint>> { (List<uint>)crypt.l } } } );
        Assert.Equal( new[] { "ciao=bye" }, Search( r, null, "ciao" ) );
        Assert.Equal( new[] { "hey=hello|there" }, Search( r, null, "hey" ) );
    }

    [Fact]
    public void SearchesAndListsAll( )
    {
        RCCL r = Fruit( null );
        Assert.Equal( new[] { "apple=red" }, Search( r, null, "apple" ) );
        // null and ACL search exactly. mask and maskACL accept a prefix, so 'ban' and even 'b'
        // find banana.
        Assert.Equal( new[] { "ape=primate" }, Search( r, "ACL", "ape" ) );
        Assert.Equal( new[] { "banana=yellow" }, Search( r, "mask", "ban" ) );
        Assert.Equal( new[] { "banana=yellow" }, Search( r, "maskACL", "b" ) );

        // Words and contents come back in the order they were added, not sorted.
        Assert.Equal( new[] { "apple", "apply", "ape", "banana" }, r.GetAllAssociate( "W" ).LstC.Select( a => ACL.ToStr( a.b ) ) );
        Assert.Equal( new[] { "red", "verb", "primate", "yellow" }, r.GetAllContent( ).LstC.Select( c => ACL.ToStr( c.b ) ) );
        string[] all = { "apple=red", "apply=verb", "ape=primate", "banana=yellow" };
        Assert.Equal( all, Found( r.GetAllAssociateContent( "W", false ) ) );
        Assert.Equal( all, Found( r.GetAllAssociateContent( "W", true ) ) );
        // A content's l holds its id, which GetContent turns back into the bytes.
        Assert.Equal( "verb", ACL.ToStr( r.GetContent( (uint)r.GetAllContent( ).LstC[1].l ) ) );
    }

    [Fact]
    public void ClearsUnderARootOrAll( )
    {
        RCCL r = Fruit( null );
        // Clearing under the root 'ap' removes the three words below it. A null root clears all
        // words, while the four contents stay stored.
        r.ClearAssociate( "W", ACL.ToBA( "ap" ) );
        Assert.Equal( new[] { "banana" }, r.GetAllAssociate( "W" ).LstC.Select( a => ACL.ToStr( a.b ) ) );
        r.ClearAssociate( "W", null );
        Assert.Empty( r.GetAllAssociate( "W" ).LstC );
        Assert.Equal( 4, r.GetAllContent( ).LstC.Count );
    }

    [Theory]
    [InlineData( null )]
    [InlineData( "ACL" )]
    public void SearchFindsAWordNotAPrefixNorAMiss( string store )
    {
        // Each store form is searched in each exact form. Only a whole stored word matches, not a
        // prefix, a longer string or a miss.
        foreach( string n in new[] { null, "ACL" } )
        {
            RCCL r = Fruit( store );
            Assert.Equal( new[] { "apply=verb" }, Search( r, n, "apply" ) );
            Assert.Empty( Search( r, n, "ap" ) );
            Assert.Empty( Search( r, n, "applex" ) );
            Assert.Empty( Search( r, n, "apx" ) );
            Assert.Empty( Search( r, n, "cherry" ) );
        }
    }

    [Theory]
    [InlineData( null )]
    [InlineData( "ACL" )]
    public void MaskSearchFindsEveryWordUnderAPrefix( string store )
    {
        foreach( string n in new[] { "mask", "maskACL" } )
        {
            RCCL r = Fruit( store );
            // When several words lie under the prefix, the first result is a bare entry for the
            // longest prefix they share, and each word with its content follows. 'ap' gives 'ap'
            // and 'app' gives 'appl', while a whole word gives just that word.
            string[] ap = { "ap=", "apple=red", "apply=verb", "ape=primate" };
            Assert.Equal( ap, Search( r, n, "ap" ) );
            Assert.Equal( new[] { "appl=", "apple=red", "apply=verb" }, Search( r, n, "app" ) );
            Assert.Equal( new[] { "apple=red" }, Search( r, n, "apple" ) );
            Assert.Empty( Search( r, n, "apx" ) );
            Assert.Empty( Search( r, n, "cherry" ) );
        }
    }

    [Fact]
    public void LongAndOneByteContentComeBackWhole( )
    {
        // A content of 9003 bytes and a one-byte content are stored in both forms and searched in
        // both exact forms.
        string longText = new string( 'z', 9000 ) + "end";
        foreach( string n in new[] { null, "ACL" } )
        {
            RCCL r = new RCCL( "rep", null );
            r.AddTheme( "W", null );
            Associate( r, n, "long", longText, "!" );
            Associate( r, n, "longer", longText + "+" );
            foreach( string search in new[] { null, "ACL" } )
            {
                Assert.Equal( new[] { "long=" + longText + "|!" }, Search( r, search, "long" ) );
                Assert.Equal( new[] { "longer=" + longText + "+" }, Search( r, search, "longer" ) );
            }
            // The one-byte content is also read back by the fixed id asserted here.
            Assert.Equal( ACL.ToBA( "!" ), r.GetContent( 0x21FFFFFF ) );
        }
    }

    [Fact]
    public void RenamedThemeKeepsItsAssociations( )
    {
        RCCL r = Fruit( null );
        // Associations follow the theme to its new name.
        r.RenameTheme( "W", "V" );
        Assert.Equal( new[] { "apple=red" }, Found( r.SearchGroupContent( new ACL { text = "V", C = new ACL { b = ACL.ToBA( "apple" ) } } ) ) );
    }

    [Fact]
    public void ReopenedRepositoryAnswersTheSame( )
    {
        RCCL r = Fruit( "ACL" );
        // A repository reopened from its bytes or from an AStream over them gives the same
        // listing. It also takes a new plainly stored association, which the ACL search form then
        // finds.
        foreach( RCCL reopened in new[] { new RCCL( r.ToCKB( ) ), new RCCL( new AStream( r.ToCKB( ) ) ) } )
        {
            Assert.Equal( Found( r.GetAllAssociateContent( "W", false ) ), Found( reopened.GetAllAssociateContent( "W", false ) ) );
            Associate( reopened, null, "apricot", "orange" );
            Assert.Equal( new[] { "apricot=orange" }, Search( reopened, "ACL", "apricot" ) );
        }
    }
}
