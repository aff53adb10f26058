/*
 * Holds one process-wide string table, loaded from the embedded AppResourceSettings XML for a
 * given application id. Lookups through the indexer or GetResource return an empty string for
 * unknown keys, and the setter only changes keys that already exist. AddResource keeps the first
 * value stored for a key, so a later LoadResources call cannot overwrite earlier entries.
 */
namespace CalmeFen.Utility
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using CalmeFen.Properties;

    public class ResourceDictionary
    {
        private Dictionary<string, string> rDictionary = new Dictionary<string, string>();
        private static readonly ResourceDictionary resouceDictionary = new ResourceDictionary();
        private ResourceDictionary() { }
        public static ResourceDictionary Resources
        {
            get
            {
                return resouceDictionary;
            }
        }
        public string this[string key]
        {
            get
            {
                string keyValue = string.Empty;
                // TryGetValue leaves null when the key is missing, which becomes an empty string;
                // a null key throws ArgumentNullException here, whereas GetResource catches it and
                // returns empty.
                rDictionary.TryGetValue(key, out keyValue);
                keyValue = (keyValue == null) ? string.Empty : keyValue;
                return keyValue;
            }
            set
            {
                // Unknown keys are ignored rather than added.
                if (rDictionary.ContainsKey(key))
                    rDictionary[key] = value;
            }
        }

        private void AddResource(string key, string value)
        {
            if (!rDictionary.ContainsKey(key))
                rDictionary.Add(key, value);
        }
        public string GetResource(string key)
        {
            try
            {
                string keyValue = string.Empty;
                rDictionary.TryGetValue(key, out keyValue);
                keyValue = (keyValue == null) ? string.Empty : keyValue;
                return keyValue;
            }
            catch (Exception ex)
            {
                Util.VaultPluginTrace("Error in ResourceDictionary.GetResource: " + ex.ToString());
                return string.Empty;
            }
        }

        public void LoadResources(int appId)
        {
            XmlDocument xmlResource = new XmlDocument();
            try
            {
                xmlResource.LoadXml(Properties.Resources.AppResourceSettings);
                AddResource(RKeys.APPID, appId.ToString());

                // Searches the children of the document's second top-level node for an element
                // whose Id attribute equals appId. No match leaves element null, the loop below
                // then throws, and only the Id entry stays loaded. A child that is not an element,
                // or one lacking Id, also throws.
                XmlElement element =  (from XmlElement e  in xmlResource.ChildNodes[1].ChildNodes
                                                     where e.Attributes["Id"].Value == appId.ToString()
                                                     select e).FirstOrDefault();

                // Each child is stored under its tag name with its InnerText, so the Tray and
                // SrvDLL elements are themselves stored as their joined text before their own
                // children are added below.
                foreach (XmlNode lNode in element.ChildNodes)
                    AddResource(lNode.Name, lNode.InnerText);

                XmlElement trayelement = (from XmlElement e in element.ChildNodes
                                          where e.Name.Equals("Tray")
                                          select e).FirstOrDefault();

                if (trayelement != null)
                {
                    foreach (XmlNode lNode in trayelement.ChildNodes)
                        AddResource(lNode.Name, lNode.InnerText);
                }

                XmlElement srvDllElement = (from XmlElement e in element.ChildNodes
                                                           where e.Name.Equals("SrvDLL")
                                                           select e).FirstOrDefault();

                if (srvDllElement != null)
                {
                    foreach (XmlNode lNode in srvDllElement.ChildNodes)
                        AddResource(lNode.Name, lNode.InnerText);
                }
            }
            catch (Exception ex)
            {
                Util.VaultPluginTrace("Error in ResourceDictionary.LoadResources: " + ex.ToString());
            }
        }

    }
    public class RKeys
    {
        /// <summary>
        /// Key under which LoadResources stores the application id.
        /// </summary>
        public const string APPID = "Id";
    }
}
