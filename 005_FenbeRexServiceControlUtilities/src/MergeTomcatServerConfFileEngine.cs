/*
 * Merges an existing Tomcat-style server configuration into a newer one and saves the result to a
 * third path. MergeTomcatServerConfFile loads both XML documents and then changes only the new
 * document, in three passes: root Server attributes, Listener elements matched by className, and
 * Connector elements rebuilt from the source. The rebuilt connectors use the new file's first
 * Connector as a template of default attributes. One SimpleLogger, opened on the log path, is
 * passed down so each pass reports to the same log.
 */
using System.Xml;
using System;
using System.Collections.Generic;
namespace FenbeRex.ServiceControlUtilities
{
    public class MergeTomcatServerConfFileEngine : IMergeTomcatServerConfFileEngine
    {
        /// <summary>
        /// If either input file is missing, or either document lacks a root Server element, the
        /// method logs an error and returns without saving, so nothing is written to
        /// a_TargetFilePath.
        /// </summary>
        public void MergeTomcatServerConfFile(string a_SourceFilePath, string a_NewFilePath, string a_TargetFilePath,string a_LofFilePath)
        {
            XmlDocument sourceDocument = null;
            XmlDocument targetDocument = null;
            XmlNode sourceServerElement = null;
            XmlNode targetServerElement = null;
            SimpleLogger logger = new SimpleLogger();
            

            // The logger is initialised before the existence checks so that even a missing-file
            // failure is recorded.
            logger.Init(a_LofFilePath, SimpleLogger.LogLevel.eInfo);
            if (!System.IO.File.Exists(a_SourceFilePath))
            {
                logger.ERROR_LogMessage(string.Format("The file {0} not Exists", a_SourceFilePath));
                return;
            }
            if (!System.IO.File.Exists(a_NewFilePath))
            {
                logger.ERROR_LogMessage(string.Format("The file {0} not Exists", a_NewFilePath));
                return;
            }
               
            sourceDocument = new XmlDocument();
            // With no resolver, Load does not fetch external DTDs or entities referenced by the
            // files.
            sourceDocument.XmlResolver = null;
            sourceDocument.Load(a_SourceFilePath);

            targetDocument = new XmlDocument();
            targetDocument.XmlResolver = null;
            targetDocument.Load(a_NewFilePath);
            logger.INFO_LogMessage(string.Format("start to merge file {0} into {1}",a_SourceFilePath,a_NewFilePath));
            sourceServerElement = sourceDocument.SelectSingleNode("/Server");
            targetServerElement = targetDocument.SelectSingleNode("/Server");
            if (sourceServerElement == null || targetServerElement == null)
            {
                logger.ERROR_LogMessage(string.Format("Failed to find roor Element\n Source\n{0}\traget\n{1}", sourceDocument.OuterXml, targetDocument.OuterXml));
                return;
            }
            // Root attributes and listeners are merged before connectors; the connector pass works
            // only on /Server/Service and does not touch the root.
            MergeAttributes(targetDocument, sourceServerElement, targetServerElement);
            logger.INFO_LogMessage("merge Attributes");

            MergeListeners(sourceDocument, targetDocument, targetServerElement);
            logger.INFO_LogMessage("merge Listeners");

            MergeConnectors(sourceDocument, targetDocument, logger);
            logger.INFO_LogMessage("merge Connectors");

            // Only targetDocument is saved; the source and new files on disk are left as they
            // were.
            targetDocument.Save(a_TargetFilePath);
            logger.INFO_LogMessage(string.Format("Finished to merge file {0} into {1}", a_SourceFilePath, a_NewFilePath));


        }
        /// <summary>
        /// Copies attribute values from the source element onto the target element. Where the
        /// lookup by name on the target finds nothing, a fresh attribute is created through
        /// a_TargetDocument and appended. It is created this way because a node owned by one
        /// XmlDocument cannot be appended into another.
        /// </summary>
        private void MergeAttributes(XmlDocument a_TargetDocument,XmlNode a_SourceElement, XmlNode a_TargetElement)
        {
            foreach (XmlAttribute l_SourceAttribute in a_SourceElement.Attributes)
            {
                if (a_TargetElement[l_SourceAttribute.Name] != null)
                {
                    a_TargetElement[l_SourceAttribute.Name].Value = l_SourceAttribute.Value;
                }
                else
                {
                    XmlAttribute l_NewAttribute = a_TargetDocument.CreateAttribute(l_SourceAttribute.Name);
                    l_NewAttribute.Value = l_SourceAttribute.Value;
                    a_TargetElement.Attributes.Append(l_NewAttribute);
                }
            }
        }
        /// <summary>
        /// Listeners are paired by their className attribute. A listener found only in the target
        /// is kept unchanged, and a listener found only in the source is added as a new Listener at
        /// the end of Server.
        /// </summary>
        private void MergeListeners(XmlDocument a_SourceDocument,  XmlDocument a_TargetDocument,  XmlNode a_TargetServerElement)
        {
            Dictionary<string, XmlNode> sourceListenerDictionary = buildListenerDictionary(a_SourceDocument);
            Dictionary<string, XmlNode> targetListenerDictionary = buildListenerDictionary(a_TargetDocument);
            foreach (string l_ListernerName in sourceListenerDictionary.Keys)
            {
                if (targetListenerDictionary.ContainsKey(l_ListernerName) == false)
                {
                    // The new element starts empty and receives only the source listener's
                    // attributes; the source listener's child nodes are not copied.
                    XmlElement l_NewElement = a_TargetDocument.CreateElement("Listener");
                    a_TargetServerElement.AppendChild(l_NewElement);
                    MergeAttributes(a_TargetDocument, sourceListenerDictionary[l_ListernerName], l_NewElement);
                }
                else
                {
                    MergeAttributes(a_TargetDocument, sourceListenerDictionary[l_ListernerName], targetListenerDictionary[l_ListernerName]);
                }
            }

        }
        private Dictionary<string, XmlNode> buildListenerDictionary(XmlDocument a_XmlDocument)
        {
            Dictionary<string, XmlNode> l_Dictionary = new Dictionary<string, XmlNode>();
            XmlNodeList l_ListenerList = a_XmlDocument.SelectNodes("/Server/Listener");
            if (l_ListenerList == null || l_ListenerList.Count == 0)
            {
                return l_Dictionary;
            }
            for (int i = 0; i < l_ListenerList.Count; i++)
            {
                // Each listener needs a className attribute, and a className that appears twice
                // makes Dictionary.Add throw ArgumentException.
                l_Dictionary.Add(l_ListenerList[i].Attributes["className"].Value, l_ListenerList[i]);
            }
            return l_Dictionary;
        }
        private void MergeConnectors(XmlDocument a_SourceDocument,  XmlDocument a_TargetDocument, SimpleLogger a_loggeer)
        {
            // The template has to be read before RemoveConnectors runs, because after that the
            // target holds no Connector to copy it from.
            Dictionary<string, string> l_ConnectorTemplate = GetConnectorTemplate(a_TargetDocument,a_loggeer);
            RemoveConnectors(a_TargetDocument);
            a_loggeer.INFO_LogMessage("remove all the connectors form the target document");
            BuildConnectorFromTemplate(a_SourceDocument, a_TargetDocument, l_ConnectorTemplate,a_loggeer);

        }
        private void BuildConnectorFromTemplate(XmlDocument a_SourceDocument,XmlDocument a_TargetDocument,Dictionary<string, string> a_ConnectorTemplate, SimpleLogger a_loggeer)
        {
            // Connectors are read from every Service under the source root, but all of them are
            // placed into the first Service of the target.
            XmlNodeList serverElementList = a_SourceDocument.SelectNodes("/Server/Service/Connector");
            XmlNode l_Service = a_TargetDocument.SelectSingleNode("/Server/Service");
            a_loggeer.INFO_LogMessage(string.Format("found {0} Connectors in the source",serverElementList.Count));
            for (int i = 0; i < serverElementList.Count; i++)
            {
                XmlNode l_SourceConnector = serverElementList[i];
                XmlElement l_newConnector = a_TargetDocument.CreateElement("Connector");
                CopyConnectorlAttribute(l_SourceConnector, l_newConnector, a_ConnectorTemplate, a_TargetDocument);
                for(int j = 0; j < l_SourceConnector.ChildNodes.Count;j++)
                {
                    // ImportNode with deep=true copies each child, with its whole subtree, into
                    // the target document so that it can be appended there.
                    XmlNode tblNode = a_TargetDocument.ImportNode(l_SourceConnector.ChildNodes[j], true);
                    l_newConnector.AppendChild(tblNode);
                    
                }
                // Each connector is placed before the current first child, so the order is
                // reversed: source connectors A then B end up at the start of Service as B then A.
                l_Service.InsertBefore(l_newConnector, l_Service.FirstChild);
                
            }
        }
        private void CopyConnectorlAttribute(XmlNode a_SourceConnector, XmlElement l_newConnector, Dictionary<string, string> a_ConnectorTemplate, XmlDocument a_TargetDocument)
        {

            // Template attributes are applied first and source attributes then overwrite them. For
            // example, template port="8080" protocol="HTTP/1.1" and source port="9090" give
            // port="9090" protocol="HTTP/1.1".
            foreach(string l_AttributeName in a_ConnectorTemplate.Keys )
            {
                XmlAttribute l_NewAttribute = a_TargetDocument.CreateAttribute(l_AttributeName);
                l_NewAttribute.Value = a_ConnectorTemplate[l_AttributeName];
                l_newConnector.Attributes.Append(l_NewAttribute);
            }
            for(int i =0;i<a_SourceConnector.Attributes.Count;i++)
            {
                string l_name = a_SourceConnector.Attributes[i].Name;
                string l_value = a_SourceConnector.Attributes[i].Value;
                // An attribute the template already set takes the source value; otherwise the
                // source attribute is added as a new one.
                if (l_newConnector.Attributes[l_name] != null )
                {
                    if (l_newConnector.Attributes[l_name] != null)
                    {
                        l_newConnector.Attributes[l_name].Value = l_value;
                    }
                        
                }
                else
                {
                    XmlAttribute l_NewAttribute = a_TargetDocument.CreateAttribute(l_name);
                    l_NewAttribute.Value = l_value;
                    l_newConnector.Attributes.Append(l_NewAttribute);
                }
            }
        }
        /// <summary>
        /// Builds a name-to-value map from the attributes of the first Connector in the target. If
        /// there is no Connector, it logs an error and returns an empty map, so rebuilt connectors
        /// carry only the source's attributes.
        /// </summary>
        private Dictionary<string, string> GetConnectorTemplate(XmlDocument a_TargetDocument,SimpleLogger a_loggeer)
        {
            Dictionary<string, string> l_Template = null;
            XmlNode l_Connector = a_TargetDocument.SelectSingleNode("/Server/Service/Connector");
            if (l_Connector == null)
            {
                a_loggeer.ERROR_LogMessage(string.Format("failed to find any connector in\n {0}", a_TargetDocument.OuterXml));
                return new Dictionary<string, string>();
            }
            l_Template = new Dictionary<string, string>();
            // An element cannot hold two attributes with the same name, so Add sees each key only
            // once here.
            foreach (XmlAttribute l_Attribute in l_Connector.Attributes)
            {
                l_Template.Add(l_Attribute.Name, l_Attribute.Value);
            }
            a_loggeer.INFO_LogMessage("found the connector and convert it to template");
            return l_Template;
        }
        /// <summary>
        /// Deletes the Connector elements found under /Server/Service from the first Service
        /// element, which BuildConnectorFromTemplate then refills.
        /// </summary>
        private void RemoveConnectors(XmlDocument a_TargetDocument)
        {
            XmlNodeList l_list = a_TargetDocument.SelectNodes("/Server/Service/Connector");
            XmlNode l_Service = a_TargetDocument.SelectSingleNode("/Server/Service");
            for (int i = 0; i < l_list.Count; i++)
            {
                l_Service.RemoveChild(l_list[i]);
            }
        }
    }
  

}
