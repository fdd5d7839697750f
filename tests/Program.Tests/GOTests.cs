/*
 * Checks GO's scene helpers against a camera object named Main Camera at z -10 that carries Init.
 * The start and update indicator bars are placed in front of the camera and parked away from it.
 * Sprites are built from a colour or from image bytes. CreateSMBL puts a symbol's object and two
 * numbers into the ACL it is given.
 */
using UnityEngine;
using Xunit;

// GO keeps its bars in statics: these tests run one after another in this class.
public class GOTests
{
    /// <summary>
    /// xUnit builds a new instance per test, so each test makes its own camera, and Init's Awake
    /// points Init.cameraGO at it.
    /// </summary>
    readonly GameObject camera = new GameObject( "Main Camera" );

    public GOTests( )
    {
        camera.transform.position = new Vector3( 0, 0, -10 );
        camera.AddComponent<Init>( );
    }

    /// <summary>
    /// Every sprite built here must have the given pixel size and tint and be marked static.
    /// </summary>
    static void AssertSprite( GameObject gameObject, float width, float height, Color32 color )
    {
        SpriteRenderer renderer = gameObject.GetComponent<SpriteRenderer>( );
        Assert.Equal( (width, height), (renderer.sprite.rect.width, renderer.sprite.rect.height) );
        Assert.Equal( color, renderer.color );
        Assert.True( gameObject.isStatic );
    }

    [Fact]
    public void InitOnTheCameraSetsCameraGO( )
    {
        Assert.Same( camera, Init.cameraGO );
    }

    [Fact]
    public void IndicatorsShowInFrontOfTheCameraAndHide( )
    {
        // With the camera at z -10, both bars appear at z -3, 7 units in front. Turning them off
        // parks both at (100, 10, 10).
        GO.ONrepStart( );
        GO.ONrepUpdate( );
        GameObject start = GameObject.Find( "repStart" );
        GameObject update = GameObject.Find( "repUpdate" );
        AssertSprite( start, 440, 10, new Color32( 255, 0, 0, 255 ) );
        AssertSprite( update, 440, 10, new Color32( 148, 0, 211, 255 ) );
        Assert.Equal( -3f, start.transform.position.z );
        Assert.Equal( new Vector3( 0, 0, -3 ), update.transform.position );

        GO.OFFrepStart( );
        GO.OFFrepUpdate( );
        Assert.Equal( new Vector3( 100, 10, 10 ), start.transform.position );
        Assert.Equal( new Vector3( 100, 10, 10 ), update.transform.position );

        // With the camera at -20, the same objects are reused and placed at -13, again camera z
        // plus 7.
        camera.transform.position = new Vector3( 0, 0, -20 );
        GO.ONrepStart( );
        GO.ONrepUpdate( );
        Assert.Same( start, GameObject.Find( "repStart" ) );
        Assert.Equal( -13f, start.transform.position.z );
        Assert.Equal( new Vector3( 0, 0, -13 ), update.transform.position );
    }

    [Fact]
    public void CreateSpriteFromColourAndFromImage( )
    {
        // With the last argument true, the sprite gets a BoxCollider 0.1 deep.
        GameObject bar = GO.CreateSprite( "bar", GO.ColorMarker, new Vector3( 1, 2, 3 ), 30, 4, true );
        AssertSprite( bar, 30, 4, GO.ColorMarker );
        Assert.Equal( new Vector3( 1, 2, 3 ), bar.transform.position );
        Assert.Equal( 0.1f, bar.GetComponent<BoxCollider>( ).size.z );

        byte[] png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52, 0, 0, 1, 2, 0, 0, 0, 9 };
        // From image bytes, the size comes from the image and the tint stays white. The scale is
        // set on the transform, and false leaves out the collider.
        GameObject image = GO.CreateSprite( "image", png, new Vector3( 0, 0, 0 ), new Vector3( 2, 2, 1 ), false );
        AssertSprite( image, 258, 9, new Color32( 255, 255, 255, 255 ) );
        Assert.Equal( new Vector3( 2, 2, 1 ), image.transform.localScale );
        Assert.Null( image.GetComponent<BoxCollider>( ) );
    }

    [Fact]
    public void CreateSMBLReadsTheSymbolFromRes( )
    {
        ACL C = new ACL( );
        // CreateSMBL stores the created object in k and two numbers in n and l: 16 and 24 for '0',
        // and 8 and 24 for '1'.
        GO.CreateSMBL( "0", new Vector3( 5, 0, 0 ), new Vector3( 1, 1, 1 ), C );
        GameObject symbol = (GameObject)C.k;
        Assert.Equal( ("0", 16, 24), (symbol.name, C.n, C.l) );
        Assert.Equal( new Vector2( 0, 0.5f ), symbol.GetComponent<SpriteRenderer>( ).sprite.pivot );
        Assert.Equal( new Vector3( 5, 0, 0 ), symbol.transform.position );

        GO.CreateSMBL( "1", new Vector3( 0, 0, 0 ), new Vector3( 1, 1, 1 ), C );
        Assert.Equal( (8, 24), (C.n, C.l) );

        ACL none = new ACL( );
        // An unknown symbol creates nothing and leaves k null.
        GO.CreateSMBL( "x", new Vector3( 0, 0, 0 ), new Vector3( 1, 1, 1 ), none );
        Assert.Null( none.k );
        Assert.Null( GameObject.Find( "x" ) );
    }
}
