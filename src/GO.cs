/*
 * Builds Unity sprite objects from either a flat colour or encoded image bytes, and shows or hides
 * two coloured marker bars in front of the camera. Each marker is created on its first show and
 * then reused: later shows only reposition it, and hiding parks it at a fixed far-off spot instead
 * of destroying it. CreateSMBL gets image bytes for a symbol name from a resource container that
 * is loaded on first use, then writes the new object and its pixel size into the caller's ACL.
 * Init.cameraGO must exist before any ON method runs.
 */
using UnityEngine;

public class GO : MonoBehaviour
{
    public static Color32 Color_bg = new Color32( 250, 246, 237, 255 );
    public static Color32 ColorRed = new Color32( 255, 0, 0, 255 );
    public static Color32 ColorDarkViolet = new Color32( 148, 0, 211, 255 );
    public static Color32 ColorMarker = new Color32( 148, 0, 211, 255 );

    /// <summary>
    /// Built from Res.rccSMBL on the first GetSMBL call and kept for all later lookups.
    /// </summary>
    private static RCCL rccSMBL = null;

    /// <summary>
    /// Both stay null until their ON method first runs; after that the same object is moved, never
    /// recreated.
    /// </summary>
    private static GameObject GOrepStart = null;
    private static GameObject GOrepUpdate = null;

    public static void ONrepStart(  )
    {
        if( GOrepStart == null )
        {
            // Placed 7 units past the camera's z, at y 0.5, which puts it above the update marker
            // at y 0.
            GOrepStart = CreateSprite(
                            "repStart", ColorRed,
                            new Vector3( 0.0f, 0.5f, Init.cameraGO.transform.position.z + 7.0f ),
                            440, 10, false );
        }
        else
        {
            GOrepStart.transform.position = 
                new Vector3( 0.0f, 0.5f, Init.cameraGO.transform.position.z + 7.0f );
        }
    }
    public static void OFFrepStart(  )
    {
        if( GOrepStart != null )
        {
            // Hiding moves the object to (100, 10, 10) and leaves it alive, so the next ONrepStart
            // only has to reposition it.
            GOrepStart.transform.position = new Vector3( 100, 10, 10 );
        }
    }

    public static void ONrepUpdate(  )
    {
        if( GOrepUpdate == null )
        {
            GOrepUpdate = CreateSprite(
                            "repUpdate", ColorDarkViolet,
                            new Vector3( 0.0f, 0.0f, Init.cameraGO.transform.position.z + 7.0f ),
                            440, 10, false );
        }
        else
        {
            GOrepUpdate.transform.position = 
                new Vector3( 0.0f, 0.0f, Init.cameraGO.transform.position.z + 7.0f );
        }
    }
    public static void OFFrepUpdate(  )
    {
        if( GOrepUpdate != null )
        {
            GOrepUpdate.transform.position = new Vector3( 100, 10, 10 );
        }
    }



    public static GameObject CreateSprite( string name, Color32 color, Vector3 position,
                                           int width,
                                           int height,
                                           bool fCollider )
    {
        GameObject gameObject = new GameObject( name );
        gameObject.transform.position = position;
        gameObject.transform.localScale = new Vector3( 1, 1, 1 );

        SpriteRenderer renderer = gameObject.AddComponent<SpriteRenderer>( );

        Texture2D texture = new Texture2D( width, height );
        // The sprite covers the whole width-by-height texture with a centred pivot, and the colour
        // reaches it only through the renderer tint set below.
        renderer.sprite = Sprite.Create(
          texture,
          new Rect( 0, 0,
              texture.width, texture.height ),
          new Vector2( 0.5f, 0.5f ) );
        renderer.color = color;

        if( fCollider == true )
        {
            BoxCollider boxCollider = gameObject.AddComponent<BoxCollider>( );
            // Keeps the x and y size that AddComponent gave the collider and flattens its depth to
            // 0.1.
            boxCollider.size = new Vector3( boxCollider.size.x, boxCollider.size.y, 0.1f );
        }

        gameObject.isStatic = true;

        return gameObject;
    }

    public static GameObject CreateSprite( string name, byte[] image, Vector3 position, Vector3 scale, bool fCollider )
    {
        GameObject gameObject = new GameObject( name );
        gameObject.transform.position = position;
        gameObject.transform.localScale = scale;

        SpriteRenderer renderer = gameObject.AddComponent<SpriteRenderer>( );

        // A 0 by 0 texture is enough here because LoadImage resizes it to the decoded image, so
        // the Rect below gets the real size.
        Texture2D texture = new Texture2D( 0, 0 );
        texture.LoadImage( image );
        renderer.sprite = Sprite.Create(
          texture,
          new Rect( 0, 0,
              texture.width, texture.height ),
          new Vector2( 0.5f, 0.5f ) );

        if( fCollider == true )
        {
            BoxCollider boxCollider = gameObject.AddComponent<BoxCollider>( );
            boxCollider.size = new Vector3( boxCollider.size.x, boxCollider.size.y, 0.1f );
        }

        gameObject.isStatic = true;

        return gameObject;
    }

    /// <summary>
    /// If no bytes are found for smbl, no object is created and C is left unchanged.
    /// </summary>
    public static void CreateSMBL( string smbl, Vector3 position, Vector3 scale, ACL C )
    {
        byte[] image = GetSMBL( smbl );
        if( image != null )
        {
            GameObject gameObject = new GameObject( smbl );
            gameObject.transform.position = position;
            gameObject.transform.localScale = scale;

            SpriteRenderer renderer = gameObject.AddComponent<SpriteRenderer>( );

            Texture2D texture = new Texture2D( 0, 0 );
            texture.LoadImage( image );
            // The pivot (0, 0.5) is on the left edge, so position marks the symbol's left end
            // rather than its centre.
            renderer.sprite = Sprite.Create(
                texture,
                new Rect( 0, 0, texture.width, texture.height ),
                new Vector2( 0.0f, 0.5f ) );
            gameObject.isStatic = true;

            // Passes back the object in k and its pixel width and height in n and l.
            C.k = gameObject;
            C.n = texture.width;
            C.l = texture.height;
        }
    }

    private static byte[] GetSMBL( string smbl )
    {
        if( rccSMBL == null )
            rccSMBL = new RCCL( Res.rccSMBL );

        // Searches the SMBL group for an entry keyed by smbl converted with ACL.ToBA, and returns
        // the bytes of the first third-level child found, or null if any level is empty.
        foreach( ACL C1 in rccSMBL.SearchGroupContent(
                    new ACL { text = "SMBL", n = "ACL", C = new ACL { b = ACL.ToBA( smbl ) } } ).LstC )
        {
            foreach( ACL C2 in C1.LstC )
            {
                foreach( ACL C3 in C2.LstC )
                    return C3.b;
            }
        }

        return null;
    }
}
