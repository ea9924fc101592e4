/*
 * Declares one node of the parameter tree: its kind, name and attribute store, typed reads of a
 * named attribute, value writes, and the dependency queries that Update uses to pass changes down.
 */
using System;

namespace Tools
{
    public interface IValue
    {
        ObjType Type { get;}

        String Name { get;}
        IAttributes Attributes { get;}

        object Object(String attribute, ParameterData ParamInfo);
        double Double(String attribute, ParameterData ParamInfo);
        String String(String attribute, ParameterData ParamInfo);
        void Update(String attribute, ParameterData ParamInfo, IValue dependson);
        void SetValue(object value, ParameterData ParamInfo);
        Boolean IsDependentOn(String attribute, IValue item);


    }
}
