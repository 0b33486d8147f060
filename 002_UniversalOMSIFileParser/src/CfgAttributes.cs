namespace UniversalOMSIFileParser;

// Use this for class declaration
[AttributeUsage(AttributeTargets.Class)]
public class CfgFileExtension : Attribute
{
    /// <summary>
    /// Compared with Path.GetExtension, so it must include the leading dot, e.g. ".bus".
    /// </summary>
    public string Extension { get; private set; }
    /// <summary>
    /// Without this attribute on T, any existing file path passes the extension check.
    /// </summary>
    public CfgFileExtension(string extension)
    {
        this.Extension = extension;
    }
}

// Use this if you want to rename the keyword the parser looks for in a config file
public class CfgOverwriteName : Attribute
{
    public string Name { get; private set; }
    public CfgOverwriteName(string name)
    {
        this.Name = name;
    }
}

// Use this if you have already specified a field that is assessed through a different
// keyword. E.g. when two keywords point to the same object
public class CfgUseAlsoFor : Attribute
{
    /// <summary>
    /// These keywords are looked up inside the field's value: the last list item, the dictionary
    /// entry last added under this field's keyword, or the nested object.
    /// </summary>
    public string[] Keywords { get; private set; }
    public CfgUseAlsoFor(params string[] keywords)
    {
        this.Keywords = keywords;
    }
}

// This attribute tels the parser to write all keywords with a new line
// E.g. animations for vehicles
// [animations]
// anim01
// [animations]
// anim02
public class CfgEachKeywordList : Attribute
{
    public CfgEachKeywordList()
    {
    }
}

// This attribute tells the parser to stop the current list once it finds [end]
// Mimimize the use of this attribute because the keyword can be used in multiple path
// E.g. nested lists like wheelsets
public class CfgUseEndKeyword : Attribute
{
    public CfgUseEndKeyword()
    {
    }
}

// Use this if you want to read a string value until there is an empty line
public class CfgReadTillEmptyString : Attribute
{
    public CfgReadTillEmptyString()
    {
    }
}

// Use this if you need a specific field to be a key in a dictionary
public class CfgDictionaryKey : Attribute
{
    public CfgDictionaryKey()
    {
    }
}

// Use this if you want to remember the name of previouse keywords
public class CfgLegacyVersions : Attribute
{
    public string[] Keywords { get; private set; }
    public CfgLegacyVersions(params string[] keywords)
    {
        this.Keywords = keywords;
    }
}

// Use this if a construtor should only be used if a specific
// keyword has been encountered
[AttributeUsage(AttributeTargets.Constructor)]
public class CfgUseConstructorOnlyFor : Attribute
{
    public string[] Keywords { get; private set; }
    public CfgUseConstructorOnlyFor(params string[] keywords)
    {
        this.Keywords = keywords;
    }
}

/// <summary>
/// The parser uses the first public constructor that either has no such attribute or whose Version
/// equals the version given to CfgHelper. If none qualifies, it falls back to the first
/// constructor.
/// </summary>
[AttributeUsage(AttributeTargets.Constructor)]
public class CfgUseConstructorOnlyForVersion : Attribute
{
    public uint Version { get; private set; }
    public CfgUseConstructorOnlyForVersion(uint version)
    {
        this.Version = version;
    }
}

// Use this if a field should not be serialized
public class CfgDoNotSerialize : Attribute
{
    public CfgDoNotSerialize()
    {
    }
}

// Use this if a field should only be serialized when it does not match a default value.
public class CfgDoNotSerializeWhenDefaultValue : Attribute
{
    /// <summary>
    /// At serialization both sides are compared through ToString(), so the default must print the
    /// same way as the field value. For example, 0f and 0 both print "0".
    /// </summary>
    public object Value { get; private set; }
    public CfgDoNotSerializeWhenDefaultValue(object value)
    {
        this.Value = value;
    }
}


// Use this if a field should be assesed independene from the keyword. E.g. when the value is specified
// in another file.
[AttributeUsage(AttributeTargets.Field)]
public class CfgParseDependency : Attribute
{
    /// <summary>
    /// The line after the keyword is a path relative to the current file's directory. That file is
    /// parsed by a child CfgHelper for the field's type, starting from the field's current value.
    /// </summary>
    public CfgParseDependency()
    {
    }
}
