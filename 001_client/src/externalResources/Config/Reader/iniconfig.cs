using CitizenFX.Core;
using CitizenFX.Core.Native;
using System.Collections.Generic;
using System.IO;

namespace Config.Reader
{
    public class iniconfig
    {
        private Dictionary<string, string> dict = new Dictionary<string, string>();

        public iniconfig(string resourceName, string file)
        {
            Read(resourceName, file);
        }

        private void Read(string resourceName, string file)
        {
            string text = Function.Call<string>(Hash.LOAD_RESOURCE_FILE, resourceName, file);
            if (text != null && text != "")
            {
                using (StringReader stringReader = new StringReader(text))
                {
                    string text2 = null;
                    string text3 = "";
                    while ((text2 = stringReader.ReadLine()) != null)
                    {
                        text2 = text2.Trim();
                        if (text2.Length == 0)
                        {
                            continue;
                        }
                        if (!string.IsNullOrEmpty(";") && text2.StartsWith(";"))
                        {
                            continue;
                        }
                        if (text2.StartsWith("[") && text2.Contains("]"))
                        {
                            text3 = text2.Substring(1, text2.IndexOf(']') - 1).Trim();
                        }
                        else if (text2.Contains("="))
                        {
                            string text4 = text2.Substring(0, text2.IndexOf('=')).Trim();
                            string text5 = text2.Substring(text2.IndexOf('=') + 1).Trim();
                            string key = $"[{text3}]{text4}".ToLower();
                            if (dict.ContainsKey(key))
                            {
                                int num = 1;
                                while (true)
                                {
                                    string key2 = $"{key}-{++num}";
                                    if (!dict.ContainsKey(key2))
                                    {
                                        dict.Add(key2, text5);
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                dict.Add(key, text5);
                            }
                        }
                    }
                }
            }
        }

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
