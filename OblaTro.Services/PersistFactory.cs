/*
 * Creates a persister by name. Each call reads an XML file, finds the matching element under the
 * DAOFactory root and instantiates the type named in its Impl attribute. It returns null when no
 * element matches.
 */
using OblaTro.Models.Interface.PersistInterface;
using OblaTro.Util;
using System;
using System.Configuration;
using System.Xml;

namespace OblaTro.Services
{
    public class PersistFactory : IPersistFactory
    {
        public static object GetPersister(string PersistName)
        {
            return new PersistFactory().Create(PersistName);
        }

        #region IPersistFactory Members

        public object Create(string PersistName)
        {
            // The file sits in the bin subfolder of the application base directory, and its name
            // comes from the PersistFactoryFileName app setting.
            String FileName = AppDomain.CurrentDomain.BaseDirectory + @"bin\" + ConfigurationManager.AppSettings["PersistFactoryFileName"];

            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, external resources that the file references are not fetched.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(FileName);

            // The name becomes part of the XPath, so "Category" selects DAOFactory/Category
            // elements.
            XmlNodeList DAOFactoryList = xmlDoc.SelectNodes("DAOFactory/" + PersistName);

            if (DAOFactoryList.Count > 0)
            {
                // Only the first matching element is used. Its Impl type is created through its
                // parameterless constructor.
                return Activator.CreateInstance(Type.GetType(DAOFactoryList.Item(0).Attributes["Impl"].Value));
            }

            return null;
        }

        #endregion
    }
}
