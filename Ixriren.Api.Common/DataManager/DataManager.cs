/*
 * Keeps a JSON round-tripped snapshot of an object beside the live instance, so the two can be
 * compared property by property. The diff maps each property name whose values differ to its value
 * in the updated object.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Reflection;

namespace Ixriren.Api.Common.DataManager
{
    public class DataManager<T>
    {
        private T _original;
        public T Original 
        { 
            get { return _original; } 
            private set 
            { 
                // Serializing and deserializing with Json.NET yields a separate instance, so edits
                // made later through Updated, which is the caller's own object, leave this
                // snapshot unchanged; only state that survives JSON round-tripping is kept.
                _original = JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value)); 
            } 
        }
        public T Updated{get; private set;}

        public DataManager(T obj)
        {
            Updated = obj;
            Original = obj;
        }

        public void GetModifications()
        {
            GetModifications(Original, Updated);
        }

        Dictionary<string,object> GetModifications(object o, object u)
        {
            Dictionary<string, object> changes = new Dictionary<string, object>();

            // Properties come from the runtime type of o and are read from u as well, so both
            // arguments must be of that type.
            var properties = o.GetType().GetRuntimeProperties();
            foreach (PropertyInfo oprop in properties)
            {
                var name = oprop.Name;
                var valo = oprop.GetValue(o);
                var valu = oprop.GetValue(u);

                // object.Equals compares by value for strings and value types and calls the type's
                // own Equals otherwise.
                if (!Equals(valo, valu))
                    changes.Add(name, valu);
            }

            return changes;
        }
    }
}
