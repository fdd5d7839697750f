/*
 * Stands in for the engine: it builds a camera with Init on it, makes GO's calls in order, and
 * after each call prints the found object's position, sprite size and colour. Each command-line
 * argument then goes to GO.CreateSMBL with a fresh ACL, and the outcome is printed.
 */
using System;
using UnityEngine;

// Plays the engine's part: the scene's camera with Init on it, then GO's calls.
public static class Example
{
    public static void Main( string[] args )
    {
        GameObject camera = new GameObject( "Main Camera" );
        camera.transform.position = new Vector3( 0, 0, -10 );
        // AddComponent runs Init's Awake, so Init.cameraGO is set before the GO calls below.
        camera.AddComponent<Init>( );

        GO.ONrepStart( );
        Print( "ONrepStart", GameObject.Find( "repStart" ) );
        GO.ONrepUpdate( );
        Print( "ONrepUpdate", GameObject.Find( "repUpdate" ) );
        GO.OFFrepStart( );
        Print( "OFFrepStart", GameObject.Find( "repStart" ) );

        for( int i = 0; i < args.Length; i++ )
        {
            ACL C = new ACL( );
            // Argument i is placed at x = i, so the third argument sits at (2, 0, 0).
            GO.CreateSMBL( args[i], new Vector3( i, 0, 0 ), new Vector3( 1, 1, 1 ), C );
            if( C.k == null )
                Console.WriteLine( "no symbol " + args[i] );
            else
                Console.WriteLine( "symbol " + args[i] + ": " + C.n + "x" + C.l );
        }
    }

    static void Print( string call, GameObject gameObject )
    {
        SpriteRenderer renderer = gameObject.GetComponent<SpriteRenderer>( );
        Vector3 p = gameObject.transform.position;
        Color32 c = renderer.color;
        Console.WriteLine( call + ": " + gameObject.name + " at (" + p.x + ", " + p.y + ", " + p.z + "), "
                           + renderer.sprite.rect.width + "x" + renderer.sprite.rect.height
                           + ", colour (" + c.r + ", " + c.g + ", " + c.b + ", " + c.a + ")" );
    }
}
