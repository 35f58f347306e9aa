/*
 * Stand-in for the CMS's localization service and its user control base class: texts come from
 * the language XML files in the lang folder of the application (<languages><language> holding
 * one element a key part), and Translate reads them.
 */
using System;
using System.IO;
using System.Linq;
using System.Web.UI;
using System.Xml;
using LormeVexServer.Framework.Localization;

namespace LormeVexServer.Framework.Localization
{
    public class LocalizationService
    {
        private readonly XmlDocument[] _languages;

        private LocalizationService(string folder)
        {
            _languages = Directory.Exists(folder)
                ? Directory.GetFiles(folder, "*.xml").Select(file =>
                {
                    var document = new XmlDocument();
                    document.Load(file);
                    return document;
                }).ToArray()
                : new XmlDocument[0];
        }

        public static LocalizationService Current { get; } =
            new LocalizationService(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lang"));

        /// <summary>
        /// The text under a key such as "/LormeVexServer/Eloqua/providername"; the key itself when missing.
        /// </summary>
        public string GetString(string key)
        {
            var node = _languages.Select(l => l.SelectSingleNode("/languages/language" + key)).FirstOrDefault(n => n != null);
            return node?.InnerText ?? key;
        }
    }
}

namespace LormeVexServer.MarketingAutomationIntegration.Core
{
    public class UserControlBase : UserControl
    {
        protected string Translate(string key)
        {
            return LocalizationService.Current.GetString(key);
        }
    }
}
