/*
 * Node kinds reported by IValue.Type; PMGroup branches on STRUC and PMGROUP.
 */
namespace Tools
{
    public enum ObjType
    {
        NONE,
        DISPLAY,
        INT, 
        FUNC, 
        ENUM,
        STRUC,
        PM,
        PMGROUP,
        DOUBLE,
        STRING,
        OBJECT
    } 
}
