/*
 * Reads line-based config files into an instance of T by reflection, and writes such an instance
 * back out in the same format. Parse moves through the file with one shared cursor (_lines and
 * _actLine). Each line of the form [keyword] is matched to a public field by TryGetField, possibly
 * inside nested objects, list items or dictionary entries. TrySetSection then consumes as many
 * following lines as that field's type and attributes call for, and lines that are neither
 * keywords nor consumed values are skipped. TrySerialize walks the public fields of the held
 * instance and writes keyword sections and value lines in the shapes TrySetSection reads.
 * dictionaryReference links the two halves of parsing by carrying the key of the last dictionary
 * entry added for each dictionary field.
 */
using System.Collections;
using System.Globalization;
using System.Reflection;

namespace UniversalOMSIFileParser;

/// <summary>
/// Holds the state of one pass over one file; every reading method advances the same cursor, so an
/// instance works through a single file at a time.
/// </summary>
public class CfgHelper<T>
{
    /// <summary>
    /// Path of the file to read or write; a dependency file named inside it is resolved relative to
    /// this file's directory.
    /// </summary>
    private readonly string _filePath;
    /// <summary>
    /// All lines of the file, loaded by Parse; before that it is null, which IsEndOfFile and
    /// GetNextLine treat like an empty file.
    /// </summary>
    private string[] _lines;
    /// <summary>
    /// Index of the line last handed out by GetNextLine; -1 means nothing has been read yet, so the
    /// first call returns index 0.
    /// </summary>
    private int _actLine = -1;
    /// <summary>
    /// Object filled by Parse or written by TrySerialize; either passed to the constructor or
    /// created by Parse.
    /// </summary>
    private T _returningInstance;
    /// <summary>
    /// Compared with CfgUseConstructorOnlyForVersion when a constructor is chosen, and passed on to
    /// the helpers that parse dependency files.
    /// </summary>
    private readonly uint _version;

    /// <summary>
    /// Messages collected by LogError; Parse replaces the list at the start of each run, so it only
    /// holds errors of the latest parse.
    /// </summary>
    public List<string> Errors { get; private set; } = [];
    /// <summary>
    /// Maps the keyword name of a dictionary field to the key of the entry stored last, so
    /// TryGetField can route later CfgUseAlsoFor keywords into that entry.
    /// </summary>
    private Dictionary<string, object> dictionaryReference = [];

    // The version starts at 14
    public CfgHelper(string filePath, uint version = 14)
    {
        // Without an instance, Parse later creates a new T through its public parameterless
        // constructor.
        this._filePath = filePath;
        this._version = version;
    }

    // Use this constructer to parse additional information to already existing instance
    public CfgHelper(string filePath, T instance, uint version = 14)
    {
        // Parse fills this instance instead of creating one; most list fields keep their items and
        // get new ones appended, while a CfgUseEndKeyword list is replaced.
        this._filePath = filePath;
        this._returningInstance = instance;
        this._version = version;
    }

    public bool TryParse(out T? result)
    {
        // A parse with logged errors still counts as success; only an invalid file or a failed
        // creation of T gives a null result here.
        result = Parse();
        return result != null;
    }

    public T? Parse()
    {
        Errors = [];

        // Check that a valid cfg file is passed.
        if (!IsValidFile())
        {
            // Fails on a missing file or, when T carries CfgFileExtension, on any other extension.
            LogError("The given file path does not match the needed file extension or is invalid");
            return default;
        }

        // Create an instance of the target class that should return
        if (_returningInstance == null)
        {
            object? instance = Activator.CreateInstance(typeof(T));
            if (instance == null)
            {
                return default;
            }

            _returningInstance = (T)instance;
        }

        // Lines are used exactly as read, without trimming, so a keyword line with leading or
        // trailing spaces is treated as an ordinary line.
        _lines = File.ReadAllLines(_filePath);

        // Each pass consumes at least the line tested by NextLineIsKeyword plus whatever value
        // lines TrySetSection reads, so comments or blank lines between sections are skipped one
        // per pass.
        while (!IsEndOfFile())
        {
            if (NextLineIsKeyword(out string keyword))
            {
                // A failed section is logged and parsing goes on from the line after whatever that
                // section consumed.
                if (!TrySetSection(keyword))
                {
                    LogError($"Could not set {keyword} section");
                }
            }
        }

        return _returningInstance;
    }

    private bool NextLineIsKeyword(out string? keyword)
    {
        // The cursor advances even when the line is not a keyword; the index check then reads that
        // same line again.
        if (GetNextLine().StartsWith("[") && _lines[_actLine].EndsWith("]"))
        {
            // Strips the brackets, e.g. "[abc]" gives "abc" and "[]" gives an empty keyword.
            keyword = _lines[_actLine].Substring(1, _lines[_actLine].Length - 2);
            return true;
        }

        keyword = null;
        return false;
    }

    private bool IsEndOfFile()
    {
        // True when no further line can be read: the cursor sits on the last line or the file is
        // not loaded.
        if (_lines == null || _actLine + 1 >= _lines.Length)
        {
            return true;
        }

        return false;
    }

    private string GetNextLine()
    {
        // Past the end it returns an empty string without moving the cursor, so value readers see
        // an empty line there.
        if (_lines == null || _actLine + 1 >= _lines.Length)
        {
            return string.Empty;
        }

        return _lines[++_actLine];
    }

    // Gets the specific class field that represents a given keyword to work with
    private bool TrySetSection(string keywordName)
    {
        // Finds the field for the keyword together with the object that holds it, starting at the
        // root; the holder may be a nested object, the last list item or the current dictionary
        // entry.
        if (!TryGetField(keywordName, out FieldInfo? field, out object? subInstance, typeof(T), _returningInstance))
        {
            LogError($"Class does not contain a field that matches {keywordName}");
            return false;
        }

        // A match inside a nested object whose value is null comes back with a null holder, and
        // nothing can be set on it.
        if (subInstance == null)
        {
            return false;
        }

        // E.g. animations
        if (field.GetCustomAttribute<CfgEachKeywordList>() != null && _buildInListTypes.Contains(field.FieldType))
        {
            // Reads exactly one value line per occurrence of the keyword and appends it to the
            // list already in the field, so repeated keywords build the list item by item.
            Type innerType = field.FieldType.GetGenericArguments()[0];

            if (TryParse(GetNextLine(), innerType, out object result))
            {
                field.FieldType.GetMethod("Add").Invoke(field.GetValue(subInstance), [Convert.ChangeType(result, innerType)]);
            }
            else
            {
                LogError("Could not parse string. Invalid data type");
            }
        }
        // E.g. axles in nested lists (special case)
        else if (field.GetCustomAttribute<CfgUseEndKeyword>() != null && _buildInListTypes.Contains(field.FieldType))
        {
            // Every occurrence replaces the field with a fresh list, then lines are read until one
            // is exactly [end] or the file ends.
            field.SetValue(subInstance, Activator.CreateInstance(field.FieldType));
            Type innerType = field.FieldType.GetGenericArguments()[0];

            // IsEndOfFile is checked before each line is read, so the last line of the file is
            // parsed into the list too.
            bool lineRead = !IsEndOfFile();
            string currentLine = GetNextLine();
            // Example: for a List<int>, the lines "1", "2", "[end]" add 1 and 2 and leave the
            // cursor on [end].
            while (lineRead && currentLine != "[end]")
            {
                if (TryParse(currentLine, innerType, out object result))
                {
                    field.FieldType.GetMethod("Add").Invoke(field.GetValue(subInstance), [Convert.ChangeType(result, innerType)]);
                }
                else
                {
                    LogError("Could not parse string. Invalid data type");
                }

                lineRead = !IsEndOfFile();
                currentLine = GetNextLine();
            }
        }
        // E.g. lists of strings, ints etc.
        else if (_buildInListTypes.Contains(field.FieldType))
        {
            Type innerType = field.FieldType.GetGenericArguments()[0];
            // Counted format: the first line is the item count, then one item per line, e.g. "3"
            // followed by three values.
            if (!int.TryParse(GetNextLine(), out int size))
            {
                LogError("Could not parse string. Invalid data type");
                return false;
            }

            for (int i = 0; i < size; i++)
            {
                // An item that does not parse still uses up its line and is dropped without an
                // error.
                if (TryParse(GetNextLine(), innerType, out object result))
                {
                    field.FieldType.GetMethod("Add").Invoke(field.GetValue(subInstance), [Convert.ChangeType(result, innerType)]);
                }
            }
        }
        // E.g. powerSoundGuySoundTypes
        // we should not get an interface list here for which IsEachKeywordList returns true. This should
        // be covered by the _buildInListTypes case above
        else if (!IsEachKeywordList(field) && field.FieldType.GetInterface("IList") is not null && field.FieldType.GetGenericArguments()[0].IsEnum)
        {
            Type innerType = field.FieldType.GetGenericArguments()[0];
            // Same counted format, but each item line is resolved by Enum.Parse, which accepts a
            // member name or a numeric value.
            if (!int.TryParse(GetNextLine(), out int size))
            {
                LogError("Could not parse string. Invalid data type");
                return false;
            }

            // The list is created only when the field is null; otherwise the items are appended.
            if (field.GetValue(subInstance) == null)
            {
                field.SetValue(subInstance, Activator.CreateInstance(field.FieldType));
            }

            for (int i = 0; i < size; i++)
            {
                string currentLine = GetNextLine();
                object newEnum;

                // This is a bit hacky. We first convert the string value to an enum
                // Then we match that enum to its underlying value
                try
                {
                    // Enum.Parse is case-sensitive here; an unknown name stops the whole list, and
                    // its remaining lines are then skipped one by one by the main loop.
                    newEnum = Convert.ChangeType(Enum.Parse(innerType, currentLine), innerType);
                }
                catch (Exception e)
                {
                    LogError($"Could not parse enum: {e.Message}.");
                    return false;
                }

                // Add the underlying value (e.g. int) to the internal list
                field.FieldType.GetMethod("Add").Invoke(field.GetValue(subInstance), [newEnum]);
            }
        }
        // E.g. status
        // we should not get an interface list here for which IsEachKeywordList returns true. This should
        // be covered by the _buildInListTypes case above
        else if (!IsEachKeywordList(field) && field.FieldType.IsEnum)
        {
            string currentLine = GetNextLine();
            object newEnum;

            // This is a bit hacky. We first convert the string value to an enum
            // Then we match that enum to its underlying value
            try
            {
                // A single line read as an enum member; on failure the field keeps its old value.
                newEnum = Convert.ChangeType(Enum.Parse(field.FieldType, currentLine), field.FieldType);
            }
            catch (Exception e)
            {
                LogError($"Could not parse enum: {e.Message}.");
                return false;
            }

            field.SetValue(subInstance, newEnum);
        }
        // Case 1: E.g. axles. Each keyword list with each item requiring an inner parse. WheelSets
        // Case 2: E.g. doors. a list insteadof each item has a new keyword. Coulpelings in CFGs version 25 and below
        else if (!IsEachKeywordList(field) && field.FieldType.GetInterface("IList") is not null)
        {
            // Counted list of objects: after the count line, each item is built from the first
            // constructor GetConstructors returns, reading one line per parameter.
            Type innerType = field.FieldType.GetGenericArguments()[0];
            if (!int.TryParse(GetNextLine(), out int size))
            {
                LogError("Could not parse string. Invalid data type");
                return false;
            }

            if (field.GetValue(subInstance) == null)
            {
                field.SetValue(subInstance, Activator.CreateInstance(field.FieldType));
            }

            // Example: a count of 2 and a constructor (string, float) consume 1 + 2 × 2 = 5 lines.
            for (int i = 0; i < size; i++)
            {
                ConstructorInfo constructor = innerType.GetConstructors()[0];
                object[] constructorParameters = new object[constructor.GetParameters().Length];
                int index = 0;

                foreach (ParameterInfo parameter in constructor.GetParameters())
                {
                    Type parameterType = parameter.ParameterType;
                    string currentLine = GetNextLine();
                    // A parameter of a simple type takes its line as parsed; a parameter matching
                    // neither branch is passed as null.
                    if (TryParse(currentLine, parameterType, out object result))
                    {
                        constructorParameters[index] = Convert.ChangeType(result, parameterType);
                    }
                    else if (parameter.GetCustomAttribute<CfgReadTillEmptyString>() != null && parameterType.GetInterface("IList") is not null && parameterType.GetGenericArguments()[0] == typeof(string))
                    {
                        // A List<string> parameter marked CfgReadTillEmptyString takes the current
                        // line and all following ones up to the first empty line, which is
                        // consumed too; e.g. "a", "b", "" gives [a, b].
                        List<string> items = [];

                        while (!string.IsNullOrEmpty(currentLine))
                        {
                            items.Add(currentLine);
                            currentLine = GetNextLine();
                        }

                        constructorParameters[index] = items;
                    }

                    index++;
                }

                object ouput = Activator.CreateInstance(innerType, constructorParameters);
                field.FieldType.GetMethod("Add").Invoke(field.GetValue(subInstance), [ouput]);
            }
        }
        // E.g. hasGuy
        else if (field.FieldType == typeof(bool))
        {
            // A bool keyword has no value line: its presence alone sets true, and its absence
            // leaves the field as it was.
            field.SetValue(subInstance, true);
        }
        // E.g. driverStart
        else if (_buildInTypes.Contains(field.FieldType))
        {
            // A single simple value on the next line; an unparsable value leaves the field
            // unchanged and logs nothing.
            Type innerType = field.FieldType;
            if (TryParse(GetNextLine(), innerType, out object result))
            {
                field.SetValue(subInstance, Convert.ChangeType(result, innerType));
            }
        }
        // Some objects like assemblys are not declared in the main cfg file but instead behind a path to
        // another file. Those objects need special attention.
        else if (field.GetCustomAttribute<CfgParseDependency>() != null)
        {
            // The value line is a file path taken relative to the directory of the current file.
            string newPath = Path.Combine(Path.GetDirectoryName(this._filePath), GetNextLine());
            if (!File.Exists(newPath))
            {
                LogError($"Could not find dependency at {newPath}");
                return false;
            }

            // A CfgHelper for the field's type is built by reflection so the dependency is read
            // with the same rules and version, filling the field's current value, or a new
            // instance when the field is null.
            Type cfgHelper = Type.GetType("UniversalOMSIFileParser.CfgHelper`1").MakeGenericType([field.FieldType]);
            object inputInstance = field.GetValue(subInstance);
            object childCfgReader = Activator.CreateInstance(cfgHelper, [newPath, inputInstance, this._version]);
            var result = childCfgReader.GetType().GetMethod("Parse").Invoke(childCfgReader, null);
            field.SetValue(subInstance, Convert.ChangeType(result, field.FieldType));
        }
        else
        {
            // Fallback for object-valued fields: a single object, a list of objects or a
            // dictionary of objects; innerType is the type that gets constructed.
            Type innerType = null;
            bool isSingleField = false;
            bool isDictionary = false;
            // IList fields reaching this branch, such as lists of objects marked
            // CfgEachKeywordList, get one new item per occurrence of the keyword.
            if (field.FieldType.GetInterface("IList") is not null)
            {
                innerType = field.FieldType.GetGenericArguments()[0];
            }
            else if (field.FieldType.GetInterface("IDictionary") is not null)
            {
                // For a dictionary the constructed type is the value type, its second generic
                // argument.
                innerType = field.FieldType.GetGenericArguments()[1];
                isDictionary = true;
            }
            else
            {
                isSingleField = true;
                innerType = field.FieldType;
            }

            // Collections are created on first use; a single field is replaced by a new object
            // each time its keyword appears.
            if (!isSingleField && field.GetValue(subInstance) == null)
            {
                field.SetValue(subInstance, Activator.CreateInstance(field.FieldType));
            }

            ConstructorInfo[] constructors = innerType.GetConstructors();

            // The first constructor whose attributes allow the current version and keyword wins,
            // in the order GetConstructors returns them; a constructor without either attribute
            // always qualifies, and if none qualifies the first one is used.
            ConstructorInfo constructor = constructors[0];
            foreach (ConstructorInfo constructorInfoCheck in constructors)
            {
                CfgUseConstructorOnlyForVersion? useConstructorOnlyForVersion = constructorInfoCheck.GetCustomAttribute<CfgUseConstructorOnlyForVersion>();
                CfgUseConstructorOnlyFor? useConstructorOnlyFor = constructorInfoCheck.GetCustomAttribute<CfgUseConstructorOnlyFor>();
                // Example: with version 14, a constructor marked
                // CfgUseConstructorOnlyForVersion(14) and CfgUseConstructorOnlyFor("x") is taken
                // for keyword x, while for keyword y the search moves on.
                if ((useConstructorOnlyForVersion == null || (useConstructorOnlyForVersion != null && useConstructorOnlyForVersion.Version == this._version))
                    && (useConstructorOnlyFor == null || useConstructorOnlyFor.Keywords.Contains(keywordName)))
                {
                    constructor = constructorInfoCheck;
                    break;
                }
            }

            object[] constructorParameters = new object[constructor.GetParameters().Length];
            int index = 0;

            foreach (ParameterInfo parameter in constructor.GetParameters())
            {
                Type parameterType = parameter.ParameterType;
                // Same per-parameter reading as for counted lists: one line per parameter, or a
                // block up to an empty line for a CfgReadTillEmptyString string list.
                string currentLine = GetNextLine();
                if (TryParse(currentLine, parameterType, out object result))
                {
                    constructorParameters[index] = Convert.ChangeType(result, parameterType);
                }
                else if (parameter.GetCustomAttribute<CfgReadTillEmptyString>() != null && parameterType.GetInterface("IList") is not null && parameterType.GetGenericArguments()[0] == typeof(string))
                {
                    List<string> items = [];

                    while (!string.IsNullOrEmpty(currentLine))
                    {
                        items.Add(currentLine);
                        currentLine = GetNextLine();
                    }

                    constructorParameters[index] = items;
                }

                index++;
            }

            object ouput = Activator.CreateInstance(innerType, constructorParameters);

            // This field stores the ouput
            if (isSingleField)
            {
                field.SetValue(subInstance, ouput);
            }
            // E.g. wheelsets
            else if (!isDictionary)
            {
                // Appends to the list, so the order of the items follows the order of the keywords
                // in the file.
                field.FieldType.GetMethod("Add").Invoke(field.GetValue(subInstance), [ouput]);
            }
            // E.g. animation channels
            else
            {
                // The key comes from the first public field of the new object that carries
                // CfgDictionaryKey and has exactly the dictionary's key type; without such a field
                // the object is not stored.
                FieldInfo key = null;
                foreach (FieldInfo fieldToCheck in innerType.GetFields())
                {
                    // this is usually the name of the animation channel
                    if (fieldToCheck.GetCustomAttribute<CfgDictionaryKey>() != null && fieldToCheck.FieldType == field.FieldType.GetGenericArguments()[0])
                    {
                        key = fieldToCheck;
                        break;
                    }
                }

                if (key == null)
                {
                    LogError("Could not find key for dictionary or field type does not match");
                    return false;
                }

                var keyValue = key.GetValue(ouput);
                // TryAdd keeps an existing entry with the same key, so a repeated key does not
                // replace the earlier object.
                field.FieldType.GetMethod("TryAdd").Invoke(field.GetValue(subInstance), [keyValue, ouput]);

                // Data for some object like animation channels is not continuesly
                // set in the config file. Rather only one index with its full definition
                // comes after the other. This means that the parser needs to search for
                // the right animation channel to work with.
                string referenceName = GetFieldName(field);
                // The key is remembered even when TryAdd found a duplicate, so following keywords
                // go to the entry already stored under that key.
                if (dictionaryReference.ContainsKey(referenceName))
                {
                    dictionaryReference[referenceName] = keyValue;
                }
                else
                {
                    dictionaryReference.Add(referenceName, keyValue);
                }
            }
        }

        return true;
    }

    private bool IsValidFile()
    {
        if (!File.Exists(_filePath))
        {
            return false;
        }

        // Without CfgFileExtension any extension is accepted; with it the match is exact and
        // case-sensitive, and since Path.GetExtension includes the leading dot, the attribute
        // value must too.
        CfgFileExtension? attribute = typeof(T).GetCustomAttribute<CfgFileExtension>();
        if (attribute == null || Path.GetExtension(_filePath) == attribute.Extension)
        {
            return true;
        }

        return false;
    }

    // Trys to convert the value from cfg to one of the types defined in _buildInTypes
    private static bool TryParse(string s, Type destinationType, out object result)
    {
        // Only the four types in _buildInTypes are handled; any other type, or text that does not
        // parse, returns false with a null result.
        object? parsedValue = null;

        if (_buildInTypes.Contains(destinationType))
        {
            if (destinationType == typeof(string))
            {
                // A string always succeeds, even for an empty line.
                parsedValue = s;
            }
            else if (destinationType == typeof(int))
            {
                if (int.TryParse(s, out int value))
                {
                    parsedValue = value;
                }
            }
            else if (destinationType == typeof(float))
            {
                // Floats need a dot as decimal separator: "1.5" parses to 1.5 in any current
                // culture, while "1,5" fails.
                if (float.TryParse(s, NumberStyles.Float, floatNumberFormatInfo, out float value))
                {
                    parsedValue = value;
                }
            }
            else if (destinationType == typeof(byte))
            {
                // Bytes cover 0 to 255, so a line such as "300" fails.
                if (byte.TryParse(s, out byte value))
                {
                    parsedValue = value;
                }
            }
        }

        result = parsedValue;
        if (result == null)
        {
            return false;
        }

        return true;
    }

    // Recurrent method to check if there is a certain class field that matches a given keyword
    private bool TryGetField(string keyword, out FieldInfo? field, out object? subInstance, Type type, object? instance)
    {
        // When nothing deeper matches, subInstance stays the instance passed in.
        subInstance = instance;

        // Fields are checked in the order GetFields returns them, and the first one that matches
        // wins.
        foreach (FieldInfo fieldInfo in type.GetFields())
        {
            CfgOverwriteName? cfgOverwriteName = fieldInfo.GetCustomAttribute<CfgOverwriteName>();
            CfgLegacyVersions? cfgLegacyVersions = fieldInfo.GetCustomAttribute<CfgLegacyVersions>();
            // A field matches its own name, its CfgOverwriteName name or any of its
            // CfgLegacyVersions keywords; the plain field name still matches when a
            // CfgOverwriteName is set.
            if ((cfgOverwriteName != null && cfgOverwriteName.Name == keyword) || fieldInfo.Name == keyword
                || (cfgLegacyVersions != null && cfgLegacyVersions.Keywords.Contains(keyword)))
            {
                field = fieldInfo;
                return true;
            }

            // E.g. coupler.couplingPos due to forward compatibility
            CfgUseAlsoFor? cfgUseAlsoFor = fieldInfo.GetCustomAttribute<CfgUseAlsoFor>();
            // A CfgUseAlsoFor field does not take the keyword itself; the search moves into the
            // object it holds and looks there for a field with that keyword.
            if (cfgUseAlsoFor != null && cfgUseAlsoFor.Keywords.Contains(keyword))
            {
                // Special case for nested interface lists. Here we need to go deeper
                if (fieldInfo.FieldType.GetInterface("IList") is not null)
                {
                    // For a list the target is its last item, the one added by the most recent
                    // list keyword; an empty list ends the whole search with no match.
                    var list = fieldInfo.GetValue(instance) as IList;
                    object instanceOfInterface;
                    if (list.Count > 0)
                    {
                        instanceOfInterface = list[list.Count - 1];
                    }
                    else
                    {
                        field = null;
                        return false;
                    }

                    // If that item has no matching field, the loop goes on with the remaining
                    // fields of this type.
                    if (TryGetField(keyword, out FieldInfo? innerField, out object? innerSubInstance, fieldInfo.FieldType.GetGenericArguments()[0], instanceOfInterface))
                    {
                        field = innerField;
                        subInstance = innerSubInstance;
                        return true;
                    }
                }
                else if (fieldInfo.FieldType.GetInterface("IDictionary") is not null)
                {
                    string referenceName = GetFieldName(fieldInfo);

                    // The entry to search is the one whose key TrySetSection stored last for this
                    // field; before any entry was stored, the search fails with a null holder.
                    if (!dictionaryReference.TryGetValue(referenceName, out object? dicKey))
                    {
                        LogError("Could not set reference to an instance. Last instance not found in dictionary");
                        field = null;
                        subInstance = null;
                        return false;
                    }

                    var dictinaryInput = fieldInfo.GetValue(instance) as IDictionary;

                    // Finds the position of that key among Keys and takes the value at the same
                    // position among Values, which enumerate in matching order; a key not present
                    // leaves the index at Keys.Count, so no value is picked.
                    int dicKeyIndex = 0;
                    foreach (object key in dictinaryInput.Keys)
                    {
                        if (key.Equals(dicKey))
                        {
                            break;
                        }

                        dicKeyIndex++;
                    }

                    int index = 0;
                    object? lastModel = null;
                    foreach (object innerKeyToChange in dictinaryInput.Values)
                    {
                        if (dicKeyIndex == index)
                        {
                            lastModel = innerKeyToChange;
                        }

                        index++;
                    }

                    // Logs but does not return; the search continues with the next field.
                    if (lastModel == null)
                    {
                        LogError("Could not find deep instance in dictionary.");
                    }
                    else
                    {
                        if (TryGetField(keyword, out FieldInfo? innerField, out object? innerSubInstance, fieldInfo.FieldType.GetGenericArguments()[1], lastModel))
                        {
                            field = innerField;
                            subInstance = innerSubInstance;
                            return true;
                        }
                    }
                }
                else
                {
                    // For a plain object field the search goes into its current value; a null
                    // value still lets a match be found, but with a null holder.
                    var value = fieldInfo.GetValue(instance);
                    if (TryGetField(keyword, out FieldInfo? innerField, out object? innerSubInstance, fieldInfo.FieldType, value))
                    {
                        field = innerField;
                        subInstance = innerSubInstance;
                        return true;
                    }
                }
            }
        }

        // No field of this type or of the objects reachable from it matches.
        field = null;
        return false;
    }

    public bool TrySerialize()
    {
        // Nothing is written without an instance or a path; otherwise the target file is created
        // or overwritten.
        if (_returningInstance == null || string.IsNullOrWhiteSpace(_filePath))
        {
            return false;
        }

        StreamWriter streamWriter = File.CreateText(_filePath);
        // The header line is not in brackets, so Parse skips it when the file is read back.
        streamWriter.WriteLine($"File created on {DateTime.Now} with Universal OMSI File Parser by velrino.");
        streamWriter.WriteLine();

        // Only public fields are written, the same set TryGetField can match when reading.
        FieldInfo[] fieldInfos = typeof(T).GetFields();
        SerializeFields(streamWriter, fieldInfos);
        streamWriter.Dispose();

        return true;
    }

    // This is the counter-part of seach keyword lists. Here, we fill hidden lists of keywords.
    // Keywords lists are necessary when the parent object has multiple lists of the same keyword.
    private void SerializeFields(StreamWriter streamWriter, FieldInfo[] fieldInfos, object? deepinstance = null, string[]? useAlsoForKeywords = null)
    {
        // A null deep instance means the root; nested calls pass the object to write and the
        // CfgUseAlsoFor keywords of the field that holds it.
        bool isDeepInstance = true;

        if (deepinstance == null)
        {
            deepinstance = _returningInstance;
            isDeepInstance = false;
        }

        // Tracks whether bare value lines were just written, so a blank line can close them before
        // the next keyword section.
        bool writtenSomething = false;
        foreach (FieldInfo fieldInfo in fieldInfos)
        {
            string[] useAlsoForExtensions = [];
            CfgUseAlsoFor? cfgUseAlsoFor = fieldInfo.GetCustomAttribute<CfgUseAlsoFor>();
            if (cfgUseAlsoFor != null)
            {
                useAlsoForExtensions = cfgUseAlsoFor.Keywords;
            }

            object? fieldValue = fieldInfo.GetValue(deepinstance);
            CfgDoNotSerializeWhenDefaultValue? cfgDoNotSerializeWhenDefaultValue = fieldInfo.GetCustomAttribute<CfgDoNotSerializeWhenDefaultValue>();

            // A field is skipped when null, marked CfgDoNotSerialize, or when its text equals the
            // text of its CfgDoNotSerializeWhenDefaultValue value; e.g. a default of 0 and a value
            // of 0 both give "0".
            if (fieldValue != null && fieldInfo.GetCustomAttribute<CfgDoNotSerialize>() == null
                && (cfgDoNotSerializeWhenDefaultValue == null || fieldValue.ToString() != cfgDoNotSerializeWhenDefaultValue.Value.ToString()))
            {
                string fieldName = GetFieldName(fieldInfo);
                // Inside a nested object, fields not named in the holder's CfgUseAlsoFor keywords
                // are the constructor arguments that follow the holder's keyword, so only their
                // values are written, one per line in field order; reading back needs that order
                // to match the constructor's parameter order. Named fields get their own [keyword]
                // section, which TryGetField routes back into this object.
                if (isDeepInstance && useAlsoForKeywords != null && !useAlsoForKeywords.Contains(fieldName))
                {
                    streamWriter.WriteLine(FormatValue(fieldValue));
                    writtenSomething = true;
                }
                else if (fieldInfo.FieldType == typeof(bool))
                {
                    // true is read as the default value
                    if ((bool)fieldValue)
                    {
                        // False booleans are not written at all, since Parse only ever sets true.
                        streamWriter.WriteLine($"[{fieldName}]");
                        streamWriter.WriteLine();
                    }
                }
                else
                {
                    // The blank line ends a run of bare values, which also ends a
                    // CfgReadTillEmptyString block when the file is read back.
                    if (writtenSomething)
                    {
                        streamWriter.WriteLine();
                        writtenSomething = false;
                    }

                    // [keyword], value and a blank line, the shape TrySetSection reads for a
                    // simple field.
                    if (_buildInTypes.Contains(fieldInfo.FieldType))
                    {
                        streamWriter.WriteLine($"[{fieldName}]");
                        streamWriter.WriteLine(FormatValue(fieldValue));
                        streamWriter.WriteLine();
                    }
                    // E.g. animation channels
                    else if (_buildInListTypes.Contains(fieldInfo.FieldType) && !IsEachKeywordList(fieldInfo))
                    {
                        IList list = (IList)fieldValue;
                        bool useEndKeyword = fieldInfo.GetCustomAttribute<CfgUseEndKeyword>() != null;
                        // The count line comes first, matching the counted-list format the parser
                        // reads back; a CfgUseEndKeyword list ends with [end] instead. An empty
                        // list writes no keyword, only an empty line.
                        if (list.Count > 0)
                        {
                            streamWriter.WriteLine($"[{fieldName}]");
                            if (!useEndKeyword)
                            {
                                streamWriter.WriteLine(list.Count);
                            }

                            // Example: a List<int> holding 4 and 7, without CfgUseEndKeyword, is
                            // written as [name], 2, 4, 7.
                            for (int index = 0; index < list.Count; index++)
                            {
                                streamWriter.WriteLine(FormatValue(list[index]));
                            }

                            if (useEndKeyword)
                            {
                                streamWriter.WriteLine("[end]");
                            }
                        }

                        streamWriter.WriteLine();
                    }
                    // E.g. animations (de)
                    else if (_buildInListTypes.Contains(fieldInfo.FieldType))
                    {
                        // Each item gets its own [keyword] and value line, the repeated-keyword
                        // form read by the CfgEachKeywordList case.
                        IList list = (IList)fieldValue;
                        for (int index = 0; index < list.Count; index++)
                        {
                            streamWriter.WriteLine($"[{fieldName}]");
                            streamWriter.WriteLine(FormatValue(list[index]));
                            streamWriter.WriteLine();
                        }
                    }
                    else if (fieldInfo.FieldType.GetInterface("IList") is not null)
                    {
                        // Each item gets its own keyword section followed by its fields from a
                        // nested call; on reading, each occurrence of the keyword builds one item.
                        IList list = (IList)fieldValue;
                        for (int index = 0; index < list.Count; index++)
                        {
                            streamWriter.WriteLine($"[{fieldName}]");
                            SerializeFields(streamWriter, list[index].GetType().GetFields(), list[index], useAlsoForExtensions);
                            streamWriter.WriteLine();
                        }
                    }
                    else if (fieldInfo.FieldType.GetInterface("IDictionary") is not null)
                    {
                        // Only the values are written; the parser takes the key from the value's
                        // own CfgDictionaryKey field, so that field must be among those written.
                        IDictionary dictinary = (IDictionary)fieldValue;
                        foreach (var data in dictinary.Values)
                        {
                            streamWriter.WriteLine($"[{fieldName}]");
                            SerializeFields(streamWriter, data.GetType().GetFields(), data, useAlsoForExtensions);
                            streamWriter.WriteLine();
                        }
                    }
                    else
                    {
                        // Any other object gets one keyword section with its fields written by a
                        // nested call.
                        streamWriter.WriteLine($"[{fieldName}]");
                        SerializeFields(streamWriter, fieldValue.GetType().GetFields(), fieldValue, useAlsoForExtensions);
                        streamWriter.WriteLine();
                    }
                }
            }
        }
    }

    private string GetFieldName(FieldInfo fieldInfo)
    {
        // Follows the same name rules TryGetField checks, so a keyword written here is found again
        // when reading.
        string output = fieldInfo.Name;

        CfgOverwriteName? cfgOverwriteName = fieldInfo.GetCustomAttribute<CfgOverwriteName>();
        if (cfgOverwriteName != null)
        {
            output = cfgOverwriteName.Name;
        }

        return output;
    }

    // Floats are written with a dot, the only decimal separator TryParse reads; other values as
    // they are.
    private static object FormatValue(object value)
    {
        // E.g. 2.5f is written as "2.5" even where the current culture would give "2,5".
        return value is float floatValue ? floatValue.ToString(floatNumberFormatInfo) : value;
    }

    private bool IsEachKeywordList(FieldInfo fieldInfo)
    {
        // True for any field marked CfgEachKeywordList, whatever its type.
        return fieldInfo.GetCustomAttribute<CfgEachKeywordList>() is not null;
    }

    private void LogError(string message)
    {
        // The line number is the zero-based index of the line last read, -1 before any, so it is
        // one less than the number an editor shows.
        Errors.Add($"Error while parsing {_filePath} on line {_actLine}: {message}.");
    }

    // this list defines which primitive data tpyes could be parsed
    private static readonly Type[] _buildInTypes = [typeof(string), typeof(int), typeof(float), typeof(byte)];

    // this list defines which typesof list could be parsed
    private static readonly Type[] _buildInListTypes = [typeof(List<string>), typeof(List<int>), typeof(List<float>), typeof(List<byte>)];

    // this formatprovider is used to read and write floats with a dot as decimal separator
    private static readonly NumberFormatInfo floatNumberFormatInfo = new NumberFormatInfo()
    {
        NumberDecimalSeparator = ".",
    };
}
