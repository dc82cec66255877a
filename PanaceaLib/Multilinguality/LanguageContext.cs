using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace PanaceaLib.Multilinguality
{
    /// <summary>
    ///     The language the terminal shows.
    /// </summary>
    public class LanguageContext
    {
        private CultureInfo _culture = CultureInfo.CurrentUICulture;

        public static LanguageContext Instance { get; } = new LanguageContext();

        public CultureInfo Culture
        {
            get { return _culture; }
            set
            {
                _culture = value;
                CultureInfo.CurrentUICulture = value;
                LanguageChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler LanguageChanged;
    }

    /// <summary>
    ///     Translates the texts of one namespace from Translations\{culture}\{namespace}.json under the program's
    ///     folder; a text with no known translation stays as it is.
    /// </summary>
    public class Translator
    {
        private readonly string _namespace;

        public Translator(string ns)
        {
            _namespace = ns;
        }

        public string Translate(string text)
        {
            if (text == null)
                return null;
            var file = Path.Combine(Utils.Path(), "Translations", LanguageContext.Instance.Culture.Name, _namespace + ".json");
            if (!File.Exists(file))
                return text;
            var translations = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file));
            string translated;
            return translations.TryGetValue(text, out translated) ? translated : text;
        }
    }

    /// <summary>
    ///     Marks a text property that Translatable.Translate translates.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IsTranslatableAttribute : Attribute
    {
    }

    /// <summary>
    ///     A server model whose [IsTranslatable] texts can be put into the terminal's language.
    /// </summary>
    [DataContract]
    public class Translatable
    {
        public void Translate(string ns = "core")
        {
            var translator = new Translator(ns);
            foreach (var property in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.PropertyType == typeof(string) && p.CanWrite && p.IsDefined(typeof(IsTranslatableAttribute), true)))
            {
                property.SetValue(this, translator.Translate((string)property.GetValue(this)));
            }
        }
    }
}
