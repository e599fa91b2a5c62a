using System;

/// <summary>
/// A reference to a text entry of the localisation data.
/// </summary>
[Serializable]
public class StringItemReference
{
    public string Reference;
}
