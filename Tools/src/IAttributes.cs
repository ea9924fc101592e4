/*
 * Declares the attribute store behind a value: named children in Items, its own attributes in
 * Attr, layout numbers such as Size and Address, and path lookups. The array overloads take a
 * dotted path already split into segments, with level as the index of the next unread segment. The
 * string overloads take the whole dotted path. In PMGroup, the Object, Double and String overloads
 * that take an attribute walk that path and read the attribute at its end.
 */
using System;
using System.Collections.Generic;

namespace Tools
{
    public interface IAttributes
    {
        Dictionary<string, IValue> Items
        {
            get;
        }

        Dictionary<string, IValue> Attr
        {
            get;
        }

        IValue Item
        {
            get;
        }

        DataType DataType
        {
            get;
            set;
        }

        int Index
        {
            get;
            set;
        }

        int Size
        {
            get;
            set;
        }

        int ObjSize
        {
            get;
            set;
        }

        int Len
        {
            get;
            set;
        }

        int Address
        {
            get;
            set;
        }

        int FileRef
        {
            get;
            set;
        }

        int Refresh
        {
            get;
            set;
        }


        /// <summary>
        /// Find item from attribute
        /// </summary>
        /// <param name="attribute"></param>
        /// <returns></returns>
        IValue Object(String[] objectName, int level);
        IValue Attribute(String attribute);

        IValue Object(String objectName);
        
        /// <summary>
        /// In PMGroup, an empty or unknown segment here raises UnknownItemException rather than
        /// returning null.
        /// </summary>
        object Object(String[] objectName, int level, String attribute, ParameterData ParamInfo);
        double Double(String[] objectName, int level, String attribute, ParameterData ParamInfo);
        string String(String[] objectName, int level, String attribute, ParameterData ParamInfo);

        object Object(String objectName, String attribute, ParameterData ParamInfo);
        double Double(String objectName, String attribute, ParameterData ParamInfo);
        string String(String objectName, String attribute, ParameterData ParamInfo);
    }
}
