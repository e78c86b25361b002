/*
 * Declares an empty converter class with only a parameterless constructor.
 */
using System.Xml.Serialization;
using System.Data.SqlTypes;
using System.Runtime.Serialization.Json;

class StringConverter
{
    public StringConverter()
    {
    }


}
