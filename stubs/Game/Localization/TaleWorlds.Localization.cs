// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace TaleWorlds.Localization
{
    // A text with an optional "{=id}" prefix and {VARIABLES}. There are no language files:
    // ToString gives the fallback text with the variables filled in, from this object's
    // attributes first and then from MBTextManager's global variables; an unset one prints as nothing.
    public class TextObject
    {
        private static readonly Regex IdPrefix = new Regex(@"^\{=[^}]*\}");
        private static readonly Regex Conditional = new Regex(@"\{\?([^}]+)\}(.*?)(?:\{\?\}(.*?))?\{\\\?\}", RegexOptions.Singleline);
        private static readonly Regex Variable = new Regex(@"\{([A-Za-z_][A-Za-z0-9_.]*)\}");

        private readonly Dictionary<string, object> _attributes;

        public TextObject(string value = "", Dictionary<string, object> attributes = null)
        {
            Value = value ?? "";
            _attributes = attributes != null ? new Dictionary<string, object>(attributes) : new Dictionary<string, object>();
        }

        public static TextObject Empty => new TextObject();

        // The raw text, id prefix included.
        public string Value { get; }

        public bool IsEmpty()
        {
            return Value.Length == 0;
        }

        public bool Contains(string text)
        {
            return Value.Contains(text);
        }

        public TextObject SetTextVariable(string tag, TextObject variable)
        {
            _attributes[tag] = variable;
            return this;
        }

        public TextObject SetTextVariable(string tag, string variable)
        {
            _attributes[tag] = variable;
            return this;
        }

        public TextObject SetTextVariable(string tag, int variable)
        {
            _attributes[tag] = variable;
            return this;
        }

        public TextObject SetTextVariable(string tag, float variable)
        {
            _attributes[tag] = variable;
            return this;
        }

        public static string operator +(TextObject a, TextObject b)
        {
            return a?.ToString() + b?.ToString();
        }

        public override string ToString()
        {
            string text = IdPrefix.Replace(Value, "");
            text = Conditional.Replace(text, m => IsTrue(Lookup(m.Groups[1].Value)) ? m.Groups[2].Value : m.Groups[3].Value);
            return Variable.Replace(text, m =>
            {
                object value = Lookup(m.Groups[1].Value);
                if (value != null)
                {
                    return Format(value);
                }
                return m.Groups[1].Value == "newline" ? "\n" : "";
            });
        }

        // "A.B" reads attribute B of the text object held under A.
        private object Lookup(string name)
        {
            string[] parts = name.Split('.');
            object value = null;
            if (!_attributes.TryGetValue(parts[0], out value))
            {
                MBTextManager.Variables.TryGetValue(parts[0], out value);
            }
            for (int i = 1; i < parts.Length && value != null; i++)
            {
                value = value is TextObject inner && inner._attributes.TryGetValue(parts[i], out object next) ? next : null;
            }
            return value;
        }

        private static bool IsTrue(object value)
        {
            string text = value == null ? "" : Format(value);
            return text.Length > 0 && text != "0";
        }

        private static string Format(object value)
        {
            return value is IFormattable formattable ? formattable.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
        }
    }

    // Global text variables, read by every TextObject.
    public static class MBTextManager
    {
        public static readonly Dictionary<string, object> Variables = new Dictionary<string, object>();

        public static void SetTextVariable(string variableName, TextObject text, bool sendClients = false)
        {
            Variables[variableName] = text;
        }

        public static void SetTextVariable(string variableName, string text, bool sendClients = false)
        {
            Variables[variableName] = text;
        }

        public static void SetTextVariable(string variableName, int content)
        {
            Variables[variableName] = content;
        }

        public static void SetTextVariable(string variableName, float content)
        {
            Variables[variableName] = content;
        }
    }
}
