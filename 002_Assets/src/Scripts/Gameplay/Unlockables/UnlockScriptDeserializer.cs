/*
 * Turns the bundled unlock script XML into UnlockScript objects. A static constructor fills a
 * factory that maps each expression class's runtime name to a constructor, and
 * UnlockCacheDeserializer uses the same table. Reading walks an UnlockScripts root of Item
 * elements, each holding a Name, an EvaluationTrigger and an Expressions list; each Expression's
 * Type attribute picks a factory entry, and the new instance then reads its own properties.
 * Unregistered types become a shared NullExpression, so a script keeps one entry per element.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

public class UnlockScriptDeserializer
{
    /// <summary>
    /// Runs once, before the first use of ExpressionFactory or Deserialize, so the table is full
    /// before any lookup; keys come from typeof(...).Name, so renaming a class changes the XML name
    /// it answers to.
    /// </summary>
    static UnlockScriptDeserializer()
    {
        var checkIntName = typeof(CheckInt).Name;
        var checkBoolName = typeof(CheckBool).Name;
        var checkDateName = typeof(CheckDate).Name;
        var checkStringName = typeof(CheckString).Name;
        var checkDateRangeName = typeof(CheckDateRange).Name;
        var checkHasKeyValue = typeof(CheckKeyHasValue).Name;
        var checkAppVersionName = typeof(CheckAppVersion).Name;

        var setIntName = typeof(SetInt).Name;
        var setBoolName = typeof(SetBool).Name;
        var setStringName = typeof(SetString).Name;

        var unlockToyName = typeof(UnlockToy).Name;
        var unlockEdibleName = typeof(UnlockEdible).Name;
        var unlockBathToyName = typeof(UnlockBathToy).Name;
        var unlockSeedName = typeof(UnlockSeed).Name;
        var unlockClothingName = typeof(UnlockClothing).Name;
        var unlockFishName = typeof(UnlockFishItem).Name;
        var unlockSnuffyToy = typeof(UnlockSnuffyToy).Name;
        var unlockBubbleBath = typeof(UnlockBubbleBath).Name;
        var unlockFremiumEdible = typeof(UnlockFremiumEdible).Name;
        var unlockFremiumSnuffyTreat = typeof(UnlockFremiumSnuffyTreat).Name;

        // Dictionary.Add throws on a duplicate key, so two registered classes with the same simple
        // name would make this static constructor fail and leave the type unusable.
        ExpressionFactory = new Dictionary<string, Func<ScriptExpression>>();

        ExpressionFactory.Add(checkIntName, () => new CheckInt());
        ExpressionFactory.Add(checkBoolName, () => new CheckBool());
        ExpressionFactory.Add(checkDateName, () => new CheckDate());
        ExpressionFactory.Add(checkStringName, () => new CheckString());
        ExpressionFactory.Add(checkDateRangeName, () => new CheckDateRange());
        ExpressionFactory.Add(checkHasKeyValue, () => new CheckKeyHasValue());
        ExpressionFactory.Add(checkAppVersionName, () => new CheckAppVersion());

        ExpressionFactory.Add(setIntName, () => new SetInt());
        ExpressionFactory.Add(setBoolName, () => new SetBool());
        ExpressionFactory.Add(setStringName, () => new SetString());

        // A new expression class must be added here, or both deserializers log an error and leave
        // it out.
        ExpressionFactory.Add(unlockToyName, () => new UnlockToy());
        ExpressionFactory.Add(unlockEdibleName, () => new UnlockEdible());
        ExpressionFactory.Add(unlockBathToyName, () => new UnlockBathToy());
        ExpressionFactory.Add(unlockSeedName, () => new UnlockSeed());
        ExpressionFactory.Add(unlockClothingName, () => new UnlockClothing());
        ExpressionFactory.Add(unlockFishName, () => new UnlockFishItem());

        ExpressionFactory.Add(unlockSnuffyToy, () => new UnlockSnuffyToy());
        ExpressionFactory.Add(unlockBubbleBath, () => new UnlockBubbleBath());
        ExpressionFactory.Add(unlockFremiumEdible, () => new UnlockFremiumEdible());
        ExpressionFactory.Add(unlockFremiumSnuffyTreat, () => new UnlockFremiumSnuffyTreat());
    }

    /// <summary>
    /// Keyed by simple class name and public, so UnlockCacheDeserializer looks up cache entries in
    /// this same table.
    /// </summary>
    public static Dictionary<string, Func<ScriptExpression>> ExpressionFactory;

    /// <summary>
    /// Wraps the stream in an XmlReader with the shared reader settings and disposes that reader
    /// once the list is built.
    /// </summary>
    public static List<UnlockScript> Deserialize(MemoryStream stream)
    {
        using (var xmlReader = XmlReader.Create(stream, XmlExtensions.ReaderSettings))
        {
            return Deserialize(new XmlDataReader(xmlReader));
        }
    }

    static List<UnlockScript> Deserialize(XmlDataReader reader)
    {
        var scripts = new List<UnlockScript>();

        // A missing or self-closing root is skipped and gives an empty list, so the manager then
        // has no scripts to run.
        if (reader.Instance.IsStartElement("UnlockScripts") && !reader.Instance.IsEmptyElement)
        {
            reader.Instance.ReadStartElement("UnlockScripts");

            // Stops at the first child not named Item; ReadEndElement below then expects the
            // root's end tag.
            while (reader.Instance.IsStartElement("Item"))
            {
                scripts.Add(ReadItem(reader));
            }

            reader.Instance.ReadEndElement();
        }
        else
        {
            reader.Instance.Skip();
        }

        return scripts;
    }

    /// <summary>
    /// Expects the Item's children as Name, then EvaluationTrigger, then Expressions, the order
    /// UnlockScriptSerializer writes them.
    /// </summary>
    static UnlockScript ReadItem(XmlDataReader reader)
    {
        UnlockScript script = new UnlockScript();

        // read 'Item' element
        reader.Instance.ReadStartElement("Item");
        // get name, evalTrigger:
        script.Name = reader.Instance.ReadElement("Name");
        script.EvaluationTrigger = reader.Instance.ReadEvaluationTrigger("EvaluationTrigger");
        // get expressions
        if (!reader.Instance.IsEmptyElement)
        {
            // Only reached when Expressions has children; a self-closing Expressions element is
            // skipped below and the script gets no expressions.
            reader.Instance.ReadStartElement("Expressions");

            while (reader.Instance.IsStartElement("Expression"))
            {
                script.Expressions.Add(ReadExpression(reader));
            }

            reader.Instance.ReadEndElement();
        }
        else
        {
            reader.Instance.Skip();
        }

        // Closes the Item element so the loop in Deserialize sees the next sibling.
        reader.Instance.ReadEndElement();
        return script;
    }

    /// <summary>
    /// Reads the 'Expression' XML element.
    /// </summary>
    /// <param name="reader">Reader object.</param>
    static ScriptExpression ReadExpression(XmlDataReader reader)
    {
        // GetAttribute returns null when Type is absent, and TryGetValue throws
        // ArgumentNullException for a null key, so each Expression element needs a Type attribute.
        var exprType = reader.Instance.GetAttribute("Type");
        Func<ScriptExpression> func = null;

        if(!ExpressionFactory.TryGetValue(exprType, out func))
        {
            Debug.LogError(string.Format("UnlockManager::ReadExpression - " +
					"An expression of type '{0}' was encountered but not registered in the ExpressionFactory.", exprType));
            reader.Instance.Skip();
            // Returns the shared NullExpression instance rather than null, so the script's list
            // holds no null entries.
            return NullExpression.Instance;
        }
        // Each element gets a new instance, so no two scripts share expression state.
        var expr = func();

        // ReadProperties runs with the type name before the expression's own Deserialize; a
        // self-closing element skips both and keeps constructor defaults.
        if (!reader.Instance.IsEmptyElement)
        {
            // read 'Expression' element
            reader.Instance.ReadStartElement("Expression");
            // read properties:
            reader.ReadProperties(exprType);
            // read expressions:
            expr.Deserialize(reader);

            reader.Instance.ReadEndElement();
        }
        else
        {
            reader.Instance.Skip();
        }

        return expr;
    }
}
