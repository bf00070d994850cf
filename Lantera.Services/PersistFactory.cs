/*
 * Builds persistence objects by name from an XML file in the application's bin folder: the element
 * named after the request, under the DAOFactory root, gives an implementation type in its Impl
 * attribute. GetPersister delegates to a fresh instance's Create, and the file is reloaded on
 * every call.
 */
using System;
using System.IO;
using System.Xml;
using Lantera.Util;
using Lantera.Models.Interface.PersistInterface;
namespace Lantera.Services
{
    /// <summary>
    /// 持久层对象的工厂类
    /// </summary>
    public class PersistFactory : IPersistFactory
    {
        #region IPersistFactory 成员

        /// <summary>
        /// 按名称获取持久层对象
        /// </summary>
        public static object GetPersister(string PersistName)
        {
            //根据配置动态创建持久层处理对象
            return new PersistFactory().Create(PersistName);
        }

        /// <summary>
        /// 按名称创建持久层对象
        /// </summary>
        public object Create(string PersistName)
        {
            // Trim strips backslashes from both ends, so a base of "C:\app\" yields "C:\app\bin\"
            // plus the configured file name.
            string configPath = AppDomain.CurrentDomain.BaseDirectory.Trim(new char[] { '\\' }) + "\\bin\\" + global::Lantera.Util.Util.LoadSiteConfigValue("PersistFactoryFileName");

            XmlDocument doc = new XmlDocument();
            // With no resolver, Load does not fetch external DTDs or entities referenced by the
            // file.
            doc.XmlResolver = null;
            doc.Load(configPath);
            // PersistName is spliced into the XPath as a child element name.
            XmlNodeList nodes = doc.SelectNodes("DAOFactory/" + PersistName);

            // Only the first matching element is used, so duplicates are ignored.
            if (nodes.Count > 0)
            {
                //获取Persist的XML节点的Impl属性，以取得对应的实现类型
                return Activator.CreateInstance(Type.GetType(nodes.Item(0).Attributes["Impl"].Value));
            }
            // No matching element yields null, which callers must check.
            return null;
        }
        #endregion
    }
}
