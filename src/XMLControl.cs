/*
 * A lazily created single instance wraps one XmlDocument. Each query reloads it from the static
 * xmlUrl, so that path must be set before the first call, and changes made on disk are seen on the
 * next call. Lookups build XPath strings with string.Format, mostly over role elements picked by
 * the text of a child element. UpdateXMLNodeValue writes its change back to the same file.
 */
using System;
using System.Xml;
using UnityEngine;

public class XMLControl
{
    public static string xmlUrl;
    private static XMLControl instance;
    private XmlDocument xmlDoc;
    private XmlElement root;
    private XmlNodeList nodelist;

    public static XMLControl GetInstance()
    {
        if (instance == null)
        {
            instance = new XMLControl();
        }
        return instance;
    }

    private XMLControl()
    {
        xmlDoc = new XmlDocument();
        // A null resolver stops the document from fetching external resources such as DTDs while
        // it loads.
        xmlDoc.XmlResolver = null;
    }

    public string GetXMLNodeValue(string id, string node)//根据id获取节点数据
    {
        xmlDoc.Load(xmlUrl);
        root = xmlDoc.DocumentElement;
        nodelist = root.ChildNodes;
        // SelectSingleNode returns null when no role matches or the child is missing, and the
        // chained call then throws NullReferenceException. Example: id "3" and node "name" return
        // the text of the first role with <id>3</id> and its <name> child.
        return xmlDoc.SelectSingleNode(string.Format("//role[id='{0}']", id)).SelectSingleNode(node).InnerText;
    }

    public string GetXMLNodeValue(string selectId, string selectIdValue, string selectNode)//根据id获取节点数据
    {
        xmlDoc.Load(xmlUrl);
        root = xmlDoc.DocumentElement;
        nodelist = root.ChildNodes;
        Debug.Log(string.Format("//role[{0}='{1}']", selectId, selectIdValue));
        return xmlDoc.SelectSingleNode(string.Format("//role[{0}='{1}']", selectId, selectIdValue)).SelectSingleNode(selectNode).InnerText;
    }

    public XmlNodeList GetXMLNodeListValue(string node, string subnode)//获取节点数据
    {
        xmlDoc.Load(xmlUrl);
        root = xmlDoc.DocumentElement;
        nodelist = root.ChildNodes;
        // The node-set test [subnode=*] holds whenever the element has a subnode child, because
        // that child is also one of the * children. So this returns every node element under
        // Furniture/Decorationes that has a subnode child.
        return xmlDoc.SelectNodes(string.Format("//Furniture/Decorationes/{0}[{1}=*]", node, subnode));
    }
    public XmlNodeList GetAllNodes(string node, string subnode)//获取节点数据
    {
        xmlDoc.Load(xmlUrl);
        root = xmlDoc.DocumentElement;
        nodelist = root.ChildNodes;
        return xmlDoc.SelectNodes(string.Format("//{0}[{1}=*]", node, subnode));
    }

    public bool CheckValue(string selectId, string value, string node, string searchText)//根据节点名称和值搜索数据
    {
        bool isContain = false;
        xmlDoc.Load(xmlUrl);
        // XPath contains() tests the first node child of each role. Every match is checked, with
        // no early exit, and a matching role with no selectId child throws.
        foreach (XmlNode xn in xmlDoc.SelectNodes(string.Format("//role[contains({0},'{1}')]", node, searchText)))
        {
            XmlElement elem = (XmlElement)xn;
            if (elem.SelectSingleNode(selectId).InnerText.Trim() == value)
            {
                isContain = true;
            }
        }
        return isContain;
    }
    public bool IsIncludeNode(string id, string node)
    {
        xmlDoc.Load(xmlUrl);
        root = xmlDoc.DocumentElement;
        nodelist = root.ChildNodes;
        // Here id is an element name, not a value. The null-conditional returns false, without an
        // exception, when no such element exists.
        var data = xmlDoc.SelectSingleNode(string.Format("//{0}", id))?.SelectSingleNode(node);
        if (data != null)
        {
            return true;
        }
        return false;
    }


    public void UpdateXMLNodeValue(string id, string node, string value)//修改数据
    {
        xmlDoc.Load(xmlUrl);
        root = xmlDoc.DocumentElement;
        nodelist = root.ChildNodes;

        // If no role matches, this throws before Save, so the file is left unchanged. On success
        // the whole document overwrites xmlUrl.
        xmlDoc.SelectSingleNode(string.Format("//role[activateId='{0}']", id)).SelectSingleNode(node).InnerText = value;
        xmlDoc.Save(xmlUrl);
    }
}
