using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Postman.JsonModels;

namespace Postman.JsonGeneratedClasses
{
    /// <summary>
    /// A field of a JSON document: its value is text.
    /// </summary>
    public class JSField
    {
        public string value { get; set; }
    }

    /// <summary>
    /// A list field of a JSON document.
    /// </summary>
    public class JSList<T>
    {
        public List<T> value { get; set; } = new List<T>();
    }

    /// <summary>
    /// A JSON document of the service (a prescription, a referral, a visit, a reference) or one
    /// item of its lists.
    /// </summary>
    public abstract class JSObject
    {
        public static T DeepClone<T>(T source)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source));
        }

        /// <summary>
        /// Marks every text field, in the lists too, as not set, so that only what the caller fills
        /// afterwards counts.
        /// </summary>
        public void ResetFields()
        {
            Reset(this);
        }

        private static void Reset(object node)
        {
            foreach (PropertyInfo property in node.GetType().GetProperties())
            {
                object child = property.GetValue(node, null);
                if (child is JSField)
                {
                    ((JSField)child).value = JSON_OBJ_SPECIAL_VALUES.NOT_SET.GetEnumDescription();
                }
                else if (child != null && property.PropertyType.IsGenericType && property.PropertyType.GetGenericTypeDefinition() == typeof(JSList<>))
                {
                    foreach (object item in (System.Collections.IEnumerable)property.PropertyType.GetProperty("value").GetValue(child, null))
                    {
                        Reset(item);
                    }
                }
            }
        }
    }
}
