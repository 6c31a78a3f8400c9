using System.Collections.Generic;
using UnityEngine;

public class BackstoryElement
{
    public string title { get; set; }
    public string description { get; set; }
    public BackstoryElementTypes elementType { get; set; }
    public int pointChange { get; set; }
    public int age { get; set; }
    /// <summary>
    /// Nested entries allow an element to be made of smaller elements; starts empty, never null.
    /// </summary>
    public List<BackstoryElement> childBackstoryElements = new List<BackstoryElement>(); //in case the "description" is a series of smaller elements
}
