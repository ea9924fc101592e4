/*
 * Letter codes that ParameterDataType reads from a type string, one character each; some name a
 * value kind, others a flag.
 */
namespace Tools
{
    public enum DataType
    {
        BIG_INDIAN = 'R'
        , UNSIGNED = 'U'
        , CHAR = 'C'
        , DOUBLE = 'D'
        , FLOAT = 'F'
        , INT = 'I'
        , LONG = 'L'
        , DATETIME = 'T'
        , STRING = 'S'
        , BYTE = 'B'
        , ANSISTRING = 'A'
        , WORDSWAP = 'W'
        , OBJECT = 'O'


    } 
}
