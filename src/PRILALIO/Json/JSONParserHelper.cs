/*
 * Reads typed values out of a JSONObject by key, for scalar fields, child objects and key/value
 * arrays. Each reader tells apart a missing key, a null field and a wrong type, appending a line
 * to message and setting error. Nothing here sets error back to false, so a caller can run many
 * reads with shared flags and check once at the end. Failed reads leave the target untouched,
 * except the int reader, which assigns its rounded value even when it reports a fraction. The
 * overloads without error and message wrap the full ones and return whether that one read
 * succeeded.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Prilalio.Json
{

    public class JSONParserHelper
    {
        /// <summary>
        /// Expects an array of objects, each holding a string key and a numeric value; values ends
        /// up holding exactly the valid entries.
        /// </summary>
        public static void TryGetDictionary(JSONObject data, Dictionary<string, int> values, string key, ref bool error, ref string message)
        {
            // The checks run in a fixed order, missing then null then wrong type, so each failed
            // read adds exactly one message.
            if (data.HasField(key))
            {
                JSONObject jfield = data.GetField(key);
                if (!jfield.IsNull)
                {
                    if (jfield.IsArray)
                    {
                        // Cleared only once the field is known to be an array, so a failed read
                        // keeps the previous contents.
                        values.Clear();

                        // An empty array clears values and adds nothing, without an error.
                        foreach (var jpair in jfield.list)
                        {
                            // Malformed entries are skipped without setting error.
                            if (!jpair.IsNull && jpair.HasField("key") && jpair.HasField("value"))
                            {
                                JSONObject jkey = jpair.GetField("key");
                                JSONObject jvalue = jpair.GetField("value");
                                if (jkey.IsString && jvalue.IsNumber)
                                {
                                    // The cast truncates toward zero, so 2.9 becomes 2, and unlike
                                    // the int TryParseField no message is added. A repeated key
                                    // makes Add throw ArgumentException.
                                    values.Add(jkey.str, (int)jvalue.n);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Each appended line begins with a newline and names the key, such as "
                        // costs not an array." for key costs.
                        message += string.Format("\n {0} not an array.", key);
                        error = true;
                    }
                }
                else
                {
                    message += string.Format("\n {0} is null.", key);
                    error = true;
                }
            }
            else
            {
                message += string.Format("\n {0} not found.", key);
                error = true;
            }
        }

        public static void TryGetDictionary(JSONObject data, Dictionary<string, string> values, string key, ref bool error, ref string message)
        {
            if (data.HasField(key))
            {
                JSONObject jfield = data.GetField(key);
                if(!jfield.IsNull)
                {
                    if(jfield.IsArray)
                    {
                        values.Clear();

                        foreach(var jpair in jfield.list)
                        {
                            if(!jpair.IsNull && jpair.HasField("key") && jpair.HasField("value"))
                            {
                                JSONObject jkey = jpair.GetField("key");
                                JSONObject jvalue = jpair.GetField("value");
                                // Only string values are kept; a pair with a numeric value is
                                // skipped rather than converted.
                                if(jkey.IsString && jvalue.IsString)
                                {
                                    values.Add(jkey.str, jvalue.str);
                                }
                            }
                        }
                    }
                    else
                    {
                        message += string.Format("\n {0} not an array.", key);
                        error = true;
                    }
                }
                else
                {
                    message += string.Format("\n {0} is null.", key);
                    error = true;
                }
            }
            else
            {
                message += string.Format("\n {0} not found.", key);
                error = true;
            }
        }

        /// <summary>
        /// Keeps each value as its raw JSONObject whatever its type, so callers can parse nested
        /// data later.
        /// </summary>
        public static void TryGetDictionary(JSONObject data, Dictionary<string, JSONObject> values, string key, ref bool error, ref string message)
        {
            if (data.HasField(key))
            {
                JSONObject jfield = data.GetField(key);
                if(!jfield.IsNull)
                {
                    if(jfield.IsArray)
                    {
                        values.Clear();

                        foreach (var jpair in jfield.list)
                        {
                            if (!jpair.IsNull && jpair.HasField("key") && jpair.HasField("value"))
                            {
                                JSONObject jkey = jpair.GetField("key");
                                JSONObject jvalue = jpair.GetField("value");
                                // Only the key is type-checked here.
                                if (jkey.IsString)
                                {
                                    values.Add(jkey.str, jvalue);
                                }
                            }
                        }
                    }
                    else
                    {
                        message += string.Format("\n {0} not an array.", key);
                        error = true;
                    }
                }
                else
                {
                    message += string.Format("\n {0} is null.", key);
                    error = true;
                }
            }
            else
            {
                message += string.Format("\n {0} not found.", key);
                error = true;
            }
        }

        /// <summary>
        /// Converts each value to a plain C# object through GetValue, so the result holds strings,
        /// numbers, bools, nested JSONObjects or lists.
        /// </summary>
        public static void TryGetDictionary(JSONObject data, Dictionary<string, object> values, string key, ref bool error, ref string message)
        {
            if (data.HasField(key))
            {
                JSONObject jfield = data.GetField(key);
                if (!jfield.IsNull)
                {
                    if (jfield.IsArray)
                    {
                        values.Clear();

                        foreach (var jpair in jfield.list)
                        {
                            if (!jpair.IsNull && jpair.HasField("key") && jpair.HasField("value"))
                            {
                                JSONObject jkey = jpair.GetField("key");
                                JSONObject jvalue = jpair.GetField("value");
                                if (jkey.IsString)
                                {
                                    // A pair whose value is a JSON null is still added, with a
                                    // null entry.
                                    values.Add(jkey.str, GetValue(jvalue));
                                }
                            }
                        }
                    }
                    else
                    {
                        message += string.Format("\n {0} not an array.", key);
                        error = true;
                    }
                }
                else
                {
                    message += string.Format("\n {0} is null.", key);
                    error = true;
                }
            }
            else
            {
                message += string.Format("\n {0} not found.", key);
                error = true;
            }
        }

        /// <summary>
        /// Maps the JSON type to a boxed value. Numbers come from the numeric field n, objects stay
        /// as the JSONObject and arrays become its list of children; any type not listed returns
        /// null.
        /// </summary>
        private static object GetValue(JSONObject jsonObject)
        {
            object toReturn = null;

            switch(jsonObject.type)
            {
                case JSONObject.Type.NULL:
                    {
                        toReturn = null;
                        break;
                    }
                case JSONObject.Type.STRING:
                    {
                        toReturn = jsonObject.str;
                        break;
                    }
                case JSONObject.Type.NUMBER:
                    {
                        toReturn = jsonObject.n;
                        break;
                    }
                case JSONObject.Type.OBJECT:
                    {
                        toReturn = jsonObject;
                        break;
                    }
                case JSONObject.Type.ARRAY:
                    {
                        toReturn = jsonObject.list;
                        break;
                    }
                case JSONObject.Type.BOOL:
                    {
                        toReturn = jsonObject.b;
                        break;
                    }
                case JSONObject.Type.BAKED:
                    {
                        // BAKED values are not converted; the case is logged and the entry gets
                        // null.
                        Debug.LogError("No implementation for BAKED");
                        toReturn = null;
                        break;
                    }
            }

            return toReturn;
        }

        /// <summary>
        /// Convenience form that throws away the message; the bool result alone says whether child
        /// was set.
        /// </summary>
        public static bool TryGetChildObject(JSONObject data, string key, ref JSONObject child)
        {
            bool error = false;
            string message = string.Empty;
            return TryGetChildObject(data, key, ref child, ref error, ref message);
        }

        public static bool TryGetChildObject(JSONObject data, string key, ref JSONObject child, ref bool error, ref string message)
        {
            // Unlike the other readers, there is no type check: a number, string, array or object
            // each counts as a child.
            if (data.HasField(key))
            {
                JSONObject jfield = data.GetField(key);
                if (!jfield.IsNull)
                {
                    // child is written only on success; on failure it keeps the caller's value.
                    child = jfield;
                    return true;
                }
                else
                {
                    message += string.Format("\n {0} is null.", key);
                    error = true;
                }
            }
            else
            {
                message += string.Format("\n {0} not found.", key);
                error = true;
            }

            return false;
        }

        public static bool TryParseField(JSONObject data, string key, ref string value)
        {
            // The flags are fresh for each call, so this overload reports on this one read only.
            bool error = false;
            string message = string.Empty;
            TryParseField(data, key, ref value, ref error, ref message);
            // Inverts the flag so that true means the string was read.
            return !error;
        }

        public static void TryParseField(JSONObject data, string key, ref string value, ref bool error, ref string message)
        {
            if (data.HasField(key))
            {
                JSONObject jfield = data.GetField(key);
                if (!jfield.IsNull)
                {
                    // A number is not accepted as a string; it is reported instead.
                    if (jfield.IsString)
                    {
                        value = jfield.str;
                    }
                    else
                    {
                        message += string.Format("\n {0} is not a string.", key);
                        error = true;
                    }
                }
                else
                {
                    message += string.Format("\n {0} is null.", key);
                    error = true;
                }
            }
            else
            {
                message += string.Format("\n {0} not found.", key);
                error = true;
            }
        }

        public static bool TryParseField(JSONObject data, string key, ref float value)
        {
            bool error = false;
            string message = string.Empty;
            // Returns false when the field is missing, null or not a number.
            TryParseField(data, key, ref value, ref error, ref message);
            return !error;
        }

        public static void TryParseField(JSONObject data, string key, ref float value, ref bool error, ref string message)
        {
            if (data.HasField(key))
            {
                JSONObject jfield = data.GetField(key);
                if (!jfield.IsNull)
                {
                    if (jfield.IsNumber)
                    {
                        // Any JSON number is accepted, including whole numbers.
                        value = jfield.n;
                    }
                    else
                    {
                        message += string.Format("\n {0} is not a float.", key);
                        error = true;
                    }
                }
                else
                {
                    message += string.Format("\n {0} is null.", key);
                    error = true;
                }
            }
            else
            {
                message += string.Format("\n {0} not found.", key);
                error = true;
            }
        }

        public static bool TryParseField(JSONObject data, string key, ref int value)
        {
            bool error = false;
            string message = string.Empty;
            // Also returns false when the number had a fraction, even though value was still set.
            TryParseField(data, key, ref value, ref error, ref message);
            return !error;
        }

        public static void TryParseField(JSONObject data, string key, ref int value, ref bool error, ref string message)
        {
            if(data.HasField(key))
            {
                JSONObject jfield = data.GetField(key);
                if(!jfield.IsNull)
                {
                    if(jfield.IsNumber)
                    {
                        // Convert.ToInt32 rounds to the nearest integer, ties to even, and throws
                        // OverflowException for values outside the int range.
                        value = System.Convert.ToInt32(jfield.n);
                        // A fraction farther than 0.0001 from the rounded value is reported, but
                        // the rounded value is still assigned: 3.7 gives value 4 with the line "
                        // count float value (3.7000) truncated to (4)." for key count.
                        if (System.Math.Abs(jfield.n - value) > 0.0001f)
                        {
                            message += string.Format("\n {0} float value ({1:0.0000}) truncated to ({2}).", key, jfield.n, value);
                            error = true;
                        }
                    }
                    else
                    {
                        message += string.Format("\n {0} is not a number.", key);
                        error = true;
                    }
                }
                else
                {
                    message += string.Format("\n {0} is null.", key);
                    error = true;
                }
            }
            else
            {
                message += string.Format("\n {0} not found.", key);
                error = true;
            }
        }

        public static bool TryParseField(JSONObject data, string key, ref long value)
        {
            bool error = false;
            string message = string.Empty;
            // Returns true for any number, since the long reader never reports a fraction.
            TryParseField(data, key, ref value, ref error, ref message);
            return !error;
        }

        public static void TryParseField(JSONObject data, string key, ref long value, ref bool error, ref string message)
        {
            if (data.HasField(key))
            {
                JSONObject jfield = data.GetField(key);
                if (!jfield.IsNull)
                {
                    if (jfield.IsNumber)
                    {
                        // Rounds the same way as the int reader but never checks for a lost
                        // fraction, so 2.5 silently becomes 2.
                        value = System.Convert.ToInt64(jfield.n);
                    }
                    else
                    {
                        message += string.Format("\n {0} is not a number.", key);
                        error = true;
                    }
                }
                else
                {
                    message += string.Format("\n {0} is null.", key);
                    error = true;
                }
            }
            else
            {
                message += string.Format("\n {0} not found.", key);
                error = true;
            }
        }

        public static bool TryParseField(JSONObject data, string key, ref bool value)
        {
            bool error = false;
            string message = string.Empty;
            // Returns whether a real boolean was read; otherwise value keeps its earlier content.
            TryParseField(data, key, ref value, ref error, ref message);
            return !error;
        }

        public static void TryParseField(JSONObject data, string key, ref bool value, ref bool error, ref string message)
        {
            if (data.HasField(key))
            {
                JSONObject jfield = data.GetField(key);
                if (!jfield.IsNull)
                {
                    // Only a JSON boolean passes; 0, 1 or the string "true" are reported as not a
                    // boolean.
                    if (jfield.IsBool)
                    {
                        value = jfield.b;
                    }
                    else
                    {
                        message += string.Format("\n {0} is not a boolean.", key);
                        error = true;
                    }
                }
                else
                {
                    message += string.Format("\n {0} is null.", key);
                    error = true;
                }
            }
            else
            {
                message += string.Format("\n {0} not found.", key);
                error = true;
            }
        }
    }
}
