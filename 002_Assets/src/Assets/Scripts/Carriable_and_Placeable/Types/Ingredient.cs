/*
 * Serializable carriable item flagged as topping or filling, with a mixing colour that defaults to
 * white.
 */
using System;
using UnityEngine;

[Serializable]
public class Ingredient : CarriableItem
{
    public bool isTopping;
    public bool isFilling;
    public Color mixingColor = Color.white;

    public Ingredient(string id, string category, string prefabPath) : base(id, category, prefabPath)
    {
    }
}
