// Stand-in for the Unity engine, which cannot run here: only the types and members
// that Program, its example and its tests call. It holds values; nothing draws.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3( float x, float y, float z )
        {
            this.x = x; this.y = y; this.z = z;
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2( float x, float y )
        {
            this.x = x; this.y = y;
        }
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32( byte r, byte g, byte b, byte a )
        {
            this.r = r; this.g = g; this.b = b; this.a = a;
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect( float x, float y, float width, float height )
        {
            this.x = x; this.y = y; this.width = width; this.height = height;
        }
    }

    public class Component
    {
        public GameObject gameObject { get; internal set; }
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform
    {
        public Vector3 position;
        public Vector3 localScale = new Vector3( 1, 1, 1 );
    }

    public class GameObject
    {
        private static readonly List<GameObject> all = new List<GameObject>( );
        private readonly List<Component> components = new List<Component>( );

        public string name;
        public bool isStatic;
        public Transform transform { get; } = new Transform( );

        public GameObject( string name )
        {
            this.name = name;
            lock( all ) all.Add( this );
        }

        // As the engine does: the component knows its GameObject, then its Awake runs.
        public T AddComponent<T>( ) where T : Component, new()
        {
            T component = new T( );
            component.gameObject = this;
            components.Add( component );
            typeof( T ).GetMethod( "Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                                   null, Type.EmptyTypes, null )?.Invoke( component, null );
            return component;
        }

        public T GetComponent<T>( ) where T : Component
        {
            foreach( Component component in components )
                if( component is T found ) return found;
            return null;
        }

        public static GameObject Find( string name )
        {
            // Any object ever made with the name can be returned, the earliest first, and none is
            // ever removed; Unity's Find returns only active objects.
            lock( all ) return all.Find( g => g.name == name );
        }
    }

    public class Texture2D
    {
        public int width;
        public int height;

        public Texture2D( int width, int height )
        {
            this.width = width;
            this.height = height;
        }

        // Takes the size from the PNG header; data that is not a PNG changes nothing.
        public bool LoadImage( byte[] data )
        {
            byte[] signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            if( data == null || data.Length < 24 ) return false;
            for( int i = 0; i < signature.Length; i++ )
                if( data[i] != signature[i] ) return false;
            if( data[12] != 'I' || data[13] != 'H' || data[14] != 'D' || data[15] != 'R' ) return false;
            // Only the size is read and no pixels are kept, unlike Unity, whose LoadImage decodes
            // the pixels and also accepts JPG data.
            width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
            height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            return true;
        }
    }

    public class Sprite
    {
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        public static Sprite Create( Texture2D texture, Rect rect, Vector2 pivot )
        {
            // The texture argument is dropped in this stub, unlike Unity, where the sprite keeps
            // it as its texture.
            return new Sprite { rect = rect, pivot = pivot };
        }
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Color32 color = new Color32( 255, 255, 255, 255 );
    }

    public class BoxCollider : Component
    {
        public Vector3 size = new Vector3( 1, 1, 1 );
    }
}
