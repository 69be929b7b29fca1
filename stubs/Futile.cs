// Stand-in for Futile, the game's sprite renderer: atlases and their elements, and a node tree that keeps
// its children in order. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public static class Futile
{
    public static FAtlasManager atlasManager = new FAtlasManager();
}

public class FAtlasElement
{
    public string name;
    public Vector2 sourcePixelSize = new Vector2(16f, 16f);
    public FAtlasElement(string name) => this.name = name;
}

public class FAtlasManager
{
    public readonly List<string> atlasNames = new List<string>();
    readonly Dictionary<string, FAtlasElement> elements = new Dictionary<string, FAtlasElement>();

    // The game's own elements are there from the start.
    public FAtlasManager()
    {
        foreach (string name in new[] { "Futile_White", "LizardScaleA3", "LizardScaleB3" })
            AddElement(name);
        for (int i = 0; i < 18; i++)
        {
            AddElement("HeadA" + i);
            AddElement("FaceA" + i);
            AddElement("KrakenMask" + i);
        }
    }

    void AddElement(string name) => elements[name] = new FAtlasElement(name);

    public bool DoesContainAtlas(string name) => atlasNames.Contains(name);

    // Reads the frame names of <path>.txt, the JSON frame list, from the folder the program runs from.
    public void LoadAtlas(string path)
    {
        string json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, path + ".txt"));
        foreach (Match frame in Regex.Matches(json, "\"([^\"]+?)(?:\\.png)?\"\\s*:\\s*\\{\\s*\"frame\""))
            AddElement(frame.Groups[1].Value);
        atlasNames.Add(Path.GetFileName(path));
    }

    public FAtlasElement GetElementWithName(string name) =>
        elements.TryGetValue(name, out FAtlasElement element) ? element : throw new ArgumentException("Couldn't find element named '" + name + "'");
}

public class FNode
{
    public float x, y, rotation, scaleX = 1f, scaleY = 1f;
    public bool isVisible = true;
    public FContainer container;

    public void SetPosition(Vector2 position) { x = position.x; y = position.y; }
    public Vector2 GetPosition() => new Vector2(x, y);

    // Moves this node to just after the other one among their container's children, so it is drawn in front.
    public void MoveInFrontOfOtherNode(FNode otherNode)
    {
        if (container == null || otherNode.container != container)
            return;
        container.children.Remove(this);
        container.children.Insert(container.children.IndexOf(otherNode) + 1, this);
    }
}

public class FContainer : FNode
{
    public readonly List<FNode> children = new List<FNode>();

    public void AddChild(FNode node)
    {
        node.container?.children.Remove(node);
        children.Add(node);
        node.container = this;
    }
}

public class FFacetElementNode : FNode
{
    public FAtlasElement element;
}

public class FSprite : FFacetElementNode
{
    public Color color = new Color(1f, 1f, 1f);
    public float anchorX = 0.5f, anchorY = 0.5f;
    public FSprite(string elementName) => element = Futile.atlasManager.GetElementWithName(elementName);
    public void SetAnchor(Vector2 anchor) { anchorX = anchor.x; anchorY = anchor.y; }
    public Vector2 GetAnchor() => new Vector2(anchorX, anchorY);
}

public class FFacetType
{
    public static readonly FFacetType Triangle = new FFacetType();
}

public class TriangleMesh : FSprite
{
    public struct Triangle
    {
        public int a, b, c;
        public Triangle(int a, int b, int c) { this.a = a; this.b = b; this.c = c; }
    }

    public Triangle[] triangles;
    public Vector2[] vertices, UVvertices;

    // Takes as many vertices as the highest index any triangle uses, plus one.
    public TriangleMesh(string elementName, Triangle[] triangles) : base(elementName)
    {
        this.triangles = triangles;
        int vertexCount = triangles.Max(t => Math.Max(t.a, Math.Max(t.b, t.c))) + 1;
        vertices = new Vector2[vertexCount];
        UVvertices = new Vector2[vertexCount];
        Init(FFacetType.Triangle, element, triangles.Length);
    }

    // Nothing is drawn, so there are no facet buffers to size: only the element is taken.
    public void Init(FFacetType facetType, FAtlasElement element, int numberOfFacetsNeeded) => this.element = element;

    public void MoveVertice(int vertice, Vector2 newPos) => vertices[vertice] = newPos;
}
