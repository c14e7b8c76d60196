/*
 * Reads an INI-style file from a resource once, at construction, into a flat dictionary. Typed
 * getters then look up a section and key case-insensitively and parse the stored text. They return
 * the caller's fallback when the key is missing or the text does not parse. Repeated keys are kept
 * under numbered names, and getters only see the first occurrence.
 */
using CitizenFX.Core;
using CitizenFX.Core.Native;
using System.Collections.Generic;
using System.IO;

namespace Config.Reader
{
    public class iniconfig
    {
        /// <summary>
        /// Keys are lowercased "[section]name", so for example [Settings] DesyncKey is stored as
        /// "[settings]desynckey"; values keep their case.
        /// </summary>
        private Dictionary<string, string> dict = new Dictionary<string, string>();

        public iniconfig(string resourceName, string file)
        {
            Read(resourceName, file);
        }

        private void Read(string resourceName, string file)
        {
            // A null or empty file leaves the dictionary empty, so every getter returns its
            // fallback.
            string content = Function.Call<string>(Hash.LOAD_RESOURCE_FILE, resourceName, file);
            if (content != null && content != "")
            {
                using (StringReader stringReader = new StringReader(content))
                {
                    string line = null;
                    string section = "";
                    while ((line = stringReader.ReadLine()) != null)
                    {
                        // Lines are trimmed first, so indented comments and headers are still
                        // recognised.
                        line = line.Trim();
                        if (line.Length == 0)
                        {
                            continue;
                        }
                        if (line.StartsWith(";"))
                        {
                            continue;
                        }
                        // Any line starting with '[' and containing ']' is a header, even if it
                        // also has '='. The section name is the trimmed text up to the first ']',
                        // and keys before any header go into the section "".
                        if (line.StartsWith("[") && line.Contains("]"))
                        {
                            section = line.Substring(1, line.IndexOf(']') - 1).Trim();
                        }
                        else if (line.Contains("="))
                        {
                            // Splitting at the first '=' lets values contain '=': "a = b=c" gives
                            // name "a" and value "b=c".
                            string name = line.Substring(0, line.IndexOf('=')).Trim();
                            string value = line.Substring(line.IndexOf('=') + 1).Trim();
                            string key = $"[{section}]{name}".ToLower();
                            // A repeated key is stored as key-2, then key-3 and so on, because
                            // number starts at 1 and is incremented before use.
                            if (dict.ContainsKey(key))
                            {
                                int number = 1;
                                while (true)
                                {
                                    string numberedKey = $"{key}-{++number}";
                                    if (!dict.ContainsKey(numberedKey))
                                    {
                                        dict.Add(numberedKey, value);
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                dict.Add(key, value);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Inputs are lowercased to match the stored form, and the raw value string is returned as
        /// is.
        /// </summary>
        public string GetStringValue(string section, string key, string fallBack)
        {
            section = section.ToLower();
            key = key.ToLower();
            if (dict.ContainsKey("[" + section + "]" + key))
            {
                return dict["[" + section + "]" + key];
            }
            else
            {
                return fallBack;
            }
        }

        /// <summary>
        /// TryParse uses the current culture here, so the decimal separator it accepts depends on
        /// the client's locale.
        /// </summary>
        public double GetDoubleValue(string section, string key, double fallBack)
        {
            section = section.ToLower();
            key = key.ToLower();
            if (dict.ContainsKey("[" + section + "]" + key))
            {
                if (double.TryParse(dict["[" + section + "]" + key], out double result))
                {
                    return result;
                }
                else
                {
                    return fallBack;
                }
            }
            else
            {
                return fallBack;
            }
        }

        public float GetFloatValue(string section, string key, float fallBack)
        {
            section = section.ToLower();
            key = key.ToLower();
            if (dict.ContainsKey("[" + section + "]" + key))
            {
                if (float.TryParse(dict["[" + section + "]" + key], out float result))
                {
                    return result;
                }
                else
                {
                    return fallBack;
                }
            }
            else
            {
                return fallBack;
            }
        }

        /// <summary>
        /// Text that is not a whole number, such as "8.5", returns the fallback rather than a
        /// rounded value.
        /// </summary>
        public int GetIntValue(string section, string key, int fallBack)
        {
            section = section.ToLower();
            key = key.ToLower();
            if (dict.ContainsKey("[" + section + "]" + key))
            {
                if (int.TryParse(dict["[" + section + "]" + key], out int result))
                {
                    return result;
                }
                else
                {
                    return fallBack;
                }
            }
            else
            {
                return fallBack;
            }
        }

        /// <summary>
        /// bool.TryParse accepts only "true" or "false", in any letter case; values such as "1" or
        /// "yes" return the fallback.
        /// </summary>
        public bool GetBoolValue(string section, string key, bool fallBack)
        {
            section = section.ToLower();
            key = key.ToLower();
            if (dict.ContainsKey("[" + section + "]" + key))
            {
                if (bool.TryParse(dict["[" + section + "]" + key], out bool result))
                {
                    return result;
                }
                else
                {
                    return fallBack;
                }
            }
            else
            {
                return fallBack;
            }
        }
    }
}
