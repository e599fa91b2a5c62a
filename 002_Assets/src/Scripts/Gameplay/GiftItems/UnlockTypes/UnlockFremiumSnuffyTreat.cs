/*
 * Adds a random chance to the snuffy-toy treat unlock and saves that chance as a Probability
 * property ahead of the base fields.
 */
using System;
using UnityEngine;

public class UnlockFremiumSnuffyTreat : UnlockSnuffyToy
{
    public float Probability;

    public UnlockFremiumSnuffyTreat()
    {
        SnuffyToyType = SnuffyToyType.Treat;
    }

    public override bool Evaluate(UnlockManager manager)
    {
        // Returns false, which stops the enclosing script, only when the roll passes and the base
        // check returns true; with Probability 0.3 a roll of 0.5 returns true without calling the
        // base check, because && short-circuits.
        if(UnityEngine.Random.Range(0.0f, 1.0f) <= Probability && base.Evaluate(manager))
        {
            return false;
        }

        return true;
    }

    public override void Deserialize(IDataReader reader)
    {
        reader.ReadProperty("Probability", ref Probability);
        base.Deserialize(reader);
    }

    public override void Serialize(IDataWriter writer)
    {
        writer.WriteProperty("Probability", Probability);
        base.Serialize(writer);
    }
}
