/*
 * Declares a store of string values by string key that can be read, written and enumerated as
 * pairs.
 */
using System.Collections.Generic;

namespace PriveTec
{
    public interface IDataStore
    {
        string this[ string key ] { get; set; }
        IEnumerable<KeyValuePair<string, string>> Items { get; }
    }
}
