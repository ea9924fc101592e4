/*
 * Declares access to a loaded parameter set: loading or encrypting a file with key bytes, and
 * looking up values by name, group or address, plus access rights.
 */
using System;

namespace Tools
{
    public interface IParameter
    {
        IValue Parameter{ get;}
        void Encrypt(String FileName, String destination, Byte[] RijndaelKey);
        void Load(String FileName, Byte[] Key);
        Access GetAccessRights(String parameterName, int accessRights);
        IValue GetGroup(String ParamName);
        IValue GetInitSection();
        String GetPath(String objectName);
        IValue GetParameter(int Address);
        IValue GetParameter(String objectname);
    }
}
