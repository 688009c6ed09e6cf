/*
 * Wraps one Android SharedPreferences file, named by the prefix, as a typed key-value store. Reads
 * choose the Android getter from the requested type parameter. Writes choose the putter from each
 * value's runtime type, so a key should be read with the type it was written with. Each write
 * batches its keys in one editor and commits synchronously.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Newtonsoft.Json;
using LorneVex.Core.Mobile.Interfaces;

namespace WorkingTimer.AndroidCommon.Implementations
{
    public class PreferenceStore : IPreferenceStore
    {
        /// <summary>
        /// A reserved key: asking GetValue for it returns every stored entry as one JSON object
        /// instead of a single value.
        /// </summary>
        public const string PREFS_DUMP = "dump";
        
        private readonly string _prefix;

        private readonly Context _context;

        public PreferenceStore(Context context, string prefix)
        {
            _prefix = prefix;
            _context = context;
        }

        /// <summary>
        /// Keys that are absent are simply skipped by Remove, and all removals land in one commit.
        /// </summary>
        public void ClearValues(params string[] keys)
        {
            var editor = GetPrefs().Edit();
            foreach (var key in keys)
            {
                editor.Remove(key);
            }
            editor.Commit();
        }

        public TResult GetValue<TResult>(string key, TResult defVal = default)
        {
            var prefs = GetPrefs();
            if (key == PREFS_DUMP)
            {
                var dump = new Dictionary<string, object>();
                foreach (var pair in prefs.All)
                {
                    // Every value is converted to its string form, so numbers and booleans appear
                    // as JSON strings.
                    dump.Add(pair.Key, pair.Value.ToString());
                }

                // The JSON string is cast to TResult, so the dump must be read as string or
                // object. Any other type throws InvalidCastException.
                return (TResult) (object) JsonConvert.SerializeObject(dump);
            }
            var type = typeof(TResult);
            if (type == typeof(int))
            {
                return (TResult)(object)prefs.GetInt(key, (int)(object)defVal);
            }
            if (type == typeof(long))
            {
                return (TResult)(object)prefs.GetLong(key, (long)(object)defVal);
            }
            if (type == typeof(string))
            {
                return (TResult)(object)prefs.GetString(key, (string)(object)defVal);
            }
            if (type == typeof(float))
            {
                return (TResult)(object)prefs.GetFloat(key, (float)(object)defVal);
            }
            if (type == typeof(bool))
            {
                return (TResult)(object)prefs.GetBoolean(key, (bool)(object)defVal);
            }
            // This matches ICollection<string> and its base types, such as IEnumerable<string>,
            // and also object. Object lands here because the scalar checks above did not match it.
            if (type.IsAssignableFrom(typeof(ICollection<string>)))
            {
                return (TResult)(object)prefs.GetStringSet(key, (ICollection<string>)(object)defVal);
            }
            // Any type not listed, such as double, is never read and returns the default.
            return defVal;
        }

        public void SetValue(string key, object value)
        {
            var dict = new Dictionary<string, object>()
            {
                {key, value}
            };
            SetValues(dict);
        }

        public void SetValues(Dictionary<string, object> values)
        {
            var editor = GetPrefs().Edit();
            foreach (var pair in values)
            {
                // Values must not be null, because their runtime type is read here.
                var type = pair.Value.GetType();
                if (type == typeof(int))
                {
                    editor.PutInt(pair.Key, (int) pair.Value);
                } else if (type == typeof(long))
                {
                    editor.PutLong(pair.Key, (long) pair.Value);
                } else if (type == typeof(float))
                {
                    editor.PutFloat(pair.Key, (float) pair.Value);
                } else if (type == typeof(bool))
                {
                    editor.PutBoolean(pair.Key, (bool) pair.Value);
                } else if (typeof(ICollection<string>).IsAssignableFrom(type))
                {
                    editor.PutStringSet(pair.Key, (ICollection<string>) pair.Value);
                }
                else
                {
                    // Any type not matched above must be a string. Other types, such as double,
                    // fail this cast before the commit, so nothing in the batch is saved.
                    editor.PutString(pair.Key, (string) pair.Value);
                }
            }
            editor.Commit();
        }

        private ISharedPreferences GetPrefs()
        {
            // The prefix names the preference file.
            return _context.GetSharedPreferences(_prefix, FileCreationMode.Private);
        }
    }
}
