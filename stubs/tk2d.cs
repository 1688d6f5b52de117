// Stand-in for 2D Toolkit (tk2d), the sprite plug-in: a sprite collection holds materials and sprite definitions
// (a name and a size each); a sprite keeps its colour and size, and draws nothing.
using System.Linq;
using UnityEngine;

public class tk2dSpriteDefinition
{
    public string name;
    public Vector3 size;
}

public class tk2dSpriteCollectionData
{
    public Material[] materials;
    public tk2dSpriteDefinition[] spriteDefinitions;
}

public class tk2dSprite : MonoBehaviour
{
    public Color color = Color.white;
    public Vector3 size;

    public Bounds GetBounds() => new Bounds(Vector3.zero, size);

    // the sprite, a renderer with the collection's material, and a collider of its size where there is none yet
    public static tk2dSprite AddComponent(GameObject gameObject, tk2dSpriteCollectionData collection, string spriteName)
    {
        var size = collection.spriteDefinitions.First(d => d.name == spriteName).size;
        var sprite = gameObject.AddComponent<tk2dSprite>();
        sprite.size = size;
        var renderer = gameObject.AddComponent<Renderer>();
        renderer.sharedMaterial = collection.materials[0];
        renderer.size = size;
        if (gameObject.collider == null) gameObject.AddComponent<BoxCollider>().size = size;
        return sprite;
    }
}
