/*
 * Works like XMLControl, but keeps its own single instance and its own static xmlUrl, so the two
 * can read different files. Each call reloads the document from xmlUrl before running an XPath
 * query over role elements. The list queries differ from XMLControl: one searches by substring and
 * the other takes a full XPath expression. UpdateXMLNodeValue saves back to the same path.
 */
using System;
using System.Xml;
using UnityEngine;

public class XMLControlFurnitureClasses
{
    public static string xmlUrl;
    private static XMLControlFurnitureClasses instance;
    private XmlDocument xmlDoc;
    private XmlElement root;
    private XmlNodeList nodelist;

    public static XMLControlFurnitureClasses GetInstance()
    {
        if (instance == null)
        {
            instance = new XMLControlFurnitureClasses();
        }
        return instance;
    }

    private XMLControlFurnitureClasses()
    {
        xmlDoc = new XmlDocument();
        xmlDoc.XmlResolver = null;
    }

    public string GetXMLNodeValue(string id, string node)//根据id获取节点数据
    {
        xmlDoc.Load(xmlUrl);
        root = xmlDoc.DocumentElement;
        nodelist = root.ChildNodes;
        // The role is found by the text of its id child, and the call throws if the role or the
        // child is missing.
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

    public XmlNodeList GetXMLNodeListValue(string node, string searchText)//获取节点数据
    {
        xmlDoc.Load(xmlUrl);
        root = xmlDoc.DocumentElement;
        nodelist = root.ChildNodes;
        // Selects every role whose first node child's text contains searchText. For example, node
        // "name" and text "tab" match <name>Big table</name>. An empty result is an empty list,
        // not null.
        return xmlDoc.SelectNodes(string.Format("//role[contains({0},'{1}')]", node, searchText));
    }
    public XmlNodeList GetAllNodes(string xpath)//获取节点数据
    {
        xmlDoc.Load(xmlUrl);
        root = xmlDoc.DocumentElement;
        nodelist = root.ChildNodes;
        // The caller supplies the whole XPath. string.Format with no arguments returns it
        // unchanged, except that doubled braces collapse and a lone brace throws FormatException.
        return xmlDoc.SelectNodes(string.Format(xpath));
    }

    public bool CheckValue(string selectId, string value, string node, string searchText)//根据节点名称和值搜索数据
    {
        bool isContain = false;
        xmlDoc.Load(xmlUrl);
        foreach (XmlNode xn in xmlDoc.SelectNodes(string.Format("//role[contains({0},'{1}')]", node, searchText)))
        {
            XmlElement elem = (XmlElement)xn;
            // Values are compared after trimming whitespace, so " 12 " in the file equals "12".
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
        // Roles are matched by activateId here, not by id. If no role matches, it returns false.
        var data = xmlDoc.SelectSingleNode(string.Format("//role[activateId='{0}']", id))?.SelectSingleNode(node);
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

        // Roles are matched by activateId. A miss throws before Save, so the file on disk is only
        // rewritten when the update succeeds.
        xmlDoc.SelectSingleNode(string.Format("//role[activateId='{0}']", id)).SelectSingleNode(node).InnerText = value;
        xmlDoc.Save(xmlUrl);
    }
}
