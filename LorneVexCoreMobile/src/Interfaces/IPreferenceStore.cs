/*
 * Key-value storage used by SpecterIdentity. GetValue takes a fallback defVal, which defaults to
 * the type's default value.
 */
using System.Collections.Generic;

namespace LorneVex.Core.Mobile.Interfaces
{
    public interface IPreferenceStore
    {
        TResult GetValue<TResult>(string key, TResult defVal = default(TResult));

        void SetValues(Dictionary<string, object> values);

        void SetValue(string key, object value);

        void ClearValues(params string[] keys);
    }
}
