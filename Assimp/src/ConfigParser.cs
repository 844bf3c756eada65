/*
 * Wraps a native configuration library through P/Invoke and adds managed helpers that turn its
 * entries into .NET values and back. Every native call takes or returns raw pointers for files,
 * entries, streams and strings, and the helpers cast those to and from ConfigParsing.Entry and
 * read strings with Marshal.PtrToStringAnsi. Reading helpers first ask the library for an entry's
 * type, then call the getter for that type: GetList and GetValue produce typed values, while the
 * Parse*Array methods flatten arrays into invariant-culture strings and recurse into nested
 * arrays. Writing helpers build arrays from lists and set the empty-parenthesis flag across class
 * trees. ParseModelConfig merges model.cfg files from the path root down to a file's folder, then
 * the file itself, into one entry created with an evaluator.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Globalization;

namespace Assimp
{
    /// <summary>
    /// Every member is static and no field holds a handle, so each call receives the file, entry or
    /// stream pointer it works on from its caller.
    /// </summary>
    public class ConfigParser
    {
        #region Properties, Fields, Enums

        /// <summary>
        /// Shared by every DllImport below; attribute arguments must be compile-time constants,
        /// hence const, and the runtime loads this library on the first call into any of the
        /// imports.
        /// </summary>
        public const string ConfigParserDll = "ConfigParser-v142-mt.dll";

        /// <summary>
        /// A mutable static, so an assignment anywhere changes the value every later reader sees.
        /// </summary>
        public static string SuperShaderName = "Super";

        #endregion

        #region Native API Calls

        /// <summary>
        /// Strings passed to imports with CharSet.Ansi are copied into null-terminated ANSI buffers
        /// that live only for the duration of the call, so the native side must copy anything it
        /// keeps.
        /// </summary>
        [DllImport(ConfigParserDll, CharSet = CharSet.Ansi, EntryPoint = "ReadCacheFile")]
        public static extern bool ReadCacheFile(System.IntPtr file, string filename);

        /// <summary>
        /// Takes a raw function pointer; obtain it with Marshal.GetFunctionPointerForDelegate on a
        /// LoggingFunctionPointer and keep that delegate referenced for as long as native code may
        /// call it, since a collected delegate leaves the pointer dangling.
        /// </summary>
        [DllImport(ConfigParserDll, CharSet = CharSet.Ansi, EntryPoint = "OverrideDefaultLogger", CallingConvention = CallingConvention.Cdecl)]
        public static extern void OverrideDefaultLogger(System.IntPtr loggingFunction);

        /// <summary>
        /// Declared Cdecl so its calling convention matches the one OverrideDefaultLogger's import
        /// uses; the message is marshalled from a native string into a managed one on each
        /// callback.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void LoggingFunctionPointer(string message);

        /// <summary>
        /// The FindEntry helper further down reports failed lookups through this call rather than
        /// the console.
        /// </summary>
        [DllImport(ConfigParserDll, CharSet = CharSet.Ansi, EntryPoint = "Logger")]
        public static extern void Logger(string message);

        /// <summary>
        /// ParseModelConfig calls this once for the merged result and once per file it parses, then
        /// hands each returned pointer to Parse or Update.
        /// </summary>
        [DllImport(ConfigParserDll, EntryPoint = "Create")]
        public static extern IntPtr Create();

        [DllImport(ConfigParserDll, EntryPoint = "Copy")]
        public static extern bool Copy(IntPtr source_entry, IntPtr destination_entry);

        /// <summary>
        /// In ParseModelConfig this runs on the merged entry right after Create and before any
        /// Update.
        /// </summary>
        [DllImport(ConfigParserDll, EntryPoint = "CreateEvaluator")]
        public static extern bool CreateEvaluator(System.IntPtr file);

        /// <summary>
        /// Parse takes a file name, ParsePlainText takes the text itself, and ParseBin takes a
        /// stream pointer together with a name; all three take the target file pointer first.
        /// </summary>
        [DllImport(ConfigParserDll, CharSet = CharSet.Ansi, EntryPoint = "Parse")]
        public static extern bool Parse(System.IntPtr file, string filename);

        [DllImport(ConfigParserDll, CharSet = CharSet.Ansi, EntryPoint = "ParsePlainText")]
        public static extern bool ParsePlainText(System.IntPtr file, string text);

        [DllImport(ConfigParserDll, CharSet = CharSet.Ansi, EntryPoint = "ParseBin")]
        public static extern bool ParseBin(System.IntPtr file, System.IntPtr stream, string filename);

        [DllImport(ConfigParserDll, CharSet = CharSet.Ansi, EntryPoint = "SetFilePath")]
        public static extern bool SetFilePath(System.IntPtr file, string filepath);

        /// <summary>
        /// Overload trap: the managed SetNoParenthesisIfEmpty(Entry, Boolean) below takes
        /// includeAllChildEntries as its second argument, so a call with an Entry binds there, and
        /// only a call with an IntPtr reaches this setter with an explicit value.
        /// </summary>
        [DllImport(ConfigParserDll, EntryPoint = "SetNoParenthesisIfEmpty")]
        public static extern bool SetNoParenthesisIfEmpty(System.IntPtr entry, [MarshalAs(UnmanagedType.Bool)] bool value);

        [DllImport(ConfigParserDll, EntryPoint = "SetBaseClass")]
        public static extern bool SetBaseClass(System.IntPtr entry, string baseClass);

        [DllImport(ConfigParserDll, EntryPoint = "GetBaseClass")]
        public static extern System.IntPtr GetBaseClass(System.IntPtr entry);

        [DllImport(ConfigParserDll, CharSet = CharSet.Ansi, EntryPoint = "Save")]
        public static extern bool Save(IntPtr file, string filename);

        [DllImport(ConfigParserDll, CharSet = CharSet.Ansi, EntryPoint = "SaveEntry")]
        public static extern bool SaveEntry(IntPtr entry, string filename);

        [DllImport(ConfigParserDll, CharSet = CharSet.Ansi, EntryPoint = "OpenOutputStream")]
        public static extern IntPtr OpenOutputStream(string filename);

        [DllImport(ConfigParserDll, EntryPoint = "CloseOutputStream")]
        public static extern bool CloseOutputStream(IntPtr stream);

        [DllImport(ConfigParserDll, CharSet = CharSet.Ansi, EntryPoint = "OpenInputStream")]
        public static extern IntPtr OpenInputStream(string filename);

        [DllImport(ConfigParserDll, EntryPoint = "CloseInputStream")]
        public static extern bool CloseInputStream(IntPtr stream);

        [DllImport(ConfigParserDll, EntryPoint = "SaveEntryToOutputStream")]
        public static extern bool SaveEntryToOutputStream(IntPtr entry, IntPtr stream);

        [DllImport(ConfigParserDll, CharSet = CharSet.Ansi, EntryPoint = "LoadFile")]
        public static extern IntPtr LoadFile(string filename);

        /// <summary>
        /// ParseModelConfig passes the merged entry first and each freshly parsed file second.
        /// </summary>
        [DllImport(ConfigParserDll, EntryPoint = "Update")]
        public static extern bool Update(IntPtr file, IntPtr parent);

        [DllImport(ConfigParserDll, EntryPoint = "SetFile")]
        public static extern bool SetFile(IntPtr file, IntPtr parent);

        [DllImport(ConfigParserDll, EntryPoint = "UnloadFile")]
        public static extern bool UnloadFile(System.IntPtr file);

        [DllImport(ConfigParserDll, EntryPoint = "UnloadAllFiles")]
        public static extern void UnloadAllFiles();

        /// <summary>
        /// Counts are UInt64, so loops over GetEntry need a ulong index.
        /// </summary>
        [DllImport(ConfigParserDll, EntryPoint = "GetEntryCount")]
        public static extern UInt64 GetEntryCount(IntPtr file);

        [DllImport(ConfigParserDll, EntryPoint = "GetEntry")]
        public static extern IntPtr GetEntry(IntPtr file, UInt64 index);

        [DllImport(ConfigParserDll, EntryPoint = "HasClassChildren")]
        public static extern bool HasClassChildren(System.IntPtr entry);

        /// <summary>
        /// Native lookup by name on one entry; CreateArray treats a result equal to Entry.Zero as
        /// meaning no entry by that name exists. The managed FindEntry further down is a separate
        /// overload that takes a chain of names.
        /// </summary>
        [DllImport(ConfigParserDll, CharSet = CharSet.Ansi, EntryPoint = "FindEntry")]
        public static extern IntPtr FindEntry(IntPtr entry, string text);

        [DllImport(ConfigParserDll, EntryPoint = "FindBase")]
        public static extern IntPtr FindBase(System.IntPtr entry);

        [DllImport(ConfigParserDll, CharSet = CharSet.Ansi, EntryPoint = "FindEntryNoInheritance")]
        public static extern IntPtr FindEntryNoInheritance(IntPtr entry, string text);

        [DllImport(ConfigParserDll, CharSet = CharSet.Ansi, EntryPoint = "FindEntryPath")]
        public static extern IntPtr FindEntryPath(IntPtr entry, string text);

        [DllImport(ConfigParserDll, EntryPoint = "FindParent")]
        public static extern IntPtr FindParent(IntPtr entry);

        /// <summary>
        /// Returns a pointer to the name's characters; GetList reads it with GetString only to
        /// build its console message.
        /// </summary>
        [DllImport(ConfigParserDll, EntryPoint = "GetName")]
        public static extern System.IntPtr GetName(System.IntPtr entry);

        [DllImport(ConfigParserDll, EntryPoint = "GetOwnerName")]
        public static extern System.IntPtr GetOwnerName(System.IntPtr entry);

        [DllImport(ConfigParserDll, EntryPoint = "GetOwnerDebugName")]
        public static extern System.IntPtr GetOwnerDebugName(System.IntPtr entry);

        [DllImport(ConfigParserDll, EntryPoint = "IsArray")]
        public static extern bool IsArray(System.IntPtr entry);

        /// <summary>
        /// CreateArray adds its elements to the pointer this returns and hands that same pointer
        /// back to its caller.
        /// </summary>
        [DllImport(ConfigParserDll, CharSet = CharSet.Ansi, EntryPoint = "AddArray")]
        public static extern System.IntPtr AddArray(System.IntPtr entry, string text);

        [DllImport(ConfigParserDll, EntryPoint = "IsClass")]
        public static extern bool IsClass(System.IntPtr entry);

        /// <summary>
        /// The C# defaults are filled in at compile time: calls that omit the last four arguments
        /// pass an empty base name and false for the three flags, and each flag is marshalled as a
        /// 4-byte BOOL.
        /// </summary>
        [DllImport(ConfigParserDll, CharSet = CharSet.Ansi, EntryPoint = "AddClass")]
        public static extern System.IntPtr AddClass(System.IntPtr entry, string text, string base_text = "", [MarshalAs(UnmanagedType.Bool)] bool pre_declaration = false, [MarshalAs(UnmanagedType.Bool)] bool guarantee_unique = false, [MarshalAs(UnmanagedType.Bool)] bool not_defined = false);

        /// <summary>
        /// This static overload of GetType takes an IntPtr, so ConfigParser.GetType(ptr) binds here
        /// and not to Object.GetType; its int result is read as the Type enum below.
        /// </summary>
        [DllImport(ConfigParserDll, EntryPoint = "GetType")]
        public static extern ConfigParser.Type GetType(IntPtr entry);

        [DllImport(ConfigParserDll, EntryPoint = "FindTextValue")]
        public static extern System.IntPtr FindTextValue(System.IntPtr entry, string text);

        /// <summary>
        /// GetValue turns the returned pointer into a string with GetString.
        /// </summary>
        [DllImport(ConfigParserDll, EntryPoint = "GetTextValue")]
        public static extern System.IntPtr GetTextValue(System.IntPtr entry);

        [DllImport(ConfigParserDll, CharSet = CharSet.Ansi, EntryPoint = "AddTextValue")]
        public static extern System.IntPtr AddTextValue(System.IntPtr entry, string text, string value);

        [DllImport(ConfigParserDll, CharSet = CharSet.Ansi, EntryPoint = "SetTextValue")]
        public static extern bool SetTextValue(System.IntPtr entry, string value);

        [DllImport(ConfigParserDll, CharSet = CharSet.Ansi, EntryPoint = "FindFloatValue")]
        public static extern float FindFloatValue(System.IntPtr entry, string text);

        [DllImport(ConfigParserDll, EntryPoint = "GetFloatValue")]
        public static extern float GetFloatValue(System.IntPtr entry);

        [DllImport(ConfigParserDll, CharSet = CharSet.Ansi, EntryPoint = "AddFloatValue")]
        public static extern System.IntPtr AddFloatValue(System.IntPtr entry, string text, float value);

        [DllImport(ConfigParserDll, EntryPoint = "SetFloatValue")]
        public static extern bool SetFloatValue(System.IntPtr entry, float value);

        [DllImport(ConfigParserDll, CharSet = CharSet.Ansi, EntryPoint = "FindDoubleValue")]
        public static extern double FindDoubleValue(System.IntPtr entry, string text);

        [DllImport(ConfigParserDll, EntryPoint = "GetDoubleValue")]
        public static extern double GetDoubleValue(System.IntPtr entry);

        [DllImport(ConfigParserDll, CharSet = CharSet.Ansi, EntryPoint = "AddDoubleValue")]
        public static extern System.IntPtr AddDoubleValue(System.IntPtr entry, string text, double value);

        [DllImport(ConfigParserDll, EntryPoint = "SetDoubleValue")]
        public static extern bool SetDoubleValue(System.IntPtr entry, double value);

        [DllImport(ConfigParserDll, CharSet = CharSet.Ansi, EntryPoint = "FindIntValue")]
        public static extern int FindIntValue(System.IntPtr entry, string text);

        [DllImport(ConfigParserDll, EntryPoint = "GetIntValue")]
        public static extern int GetIntValue(System.IntPtr entry);

        [DllImport(ConfigParserDll, CharSet = CharSet.Ansi, EntryPoint = "AddIntValue")]
        public static extern System.IntPtr AddIntValue(System.IntPtr entry, string text, int value);

        [DllImport(ConfigParserDll, EntryPoint = "SetIntValue")]
        public static extern bool SetIntValue(System.IntPtr entry, int value);

        [DllImport(ConfigParserDll, CharSet = CharSet.Ansi, EntryPoint = "FindInt64Value")]
        public static extern Int64 FindInt64Value(System.IntPtr entry, string text);

        [DllImport(ConfigParserDll, EntryPoint = "GetInt64Value")]
        public static extern Int64 GetInt64Value(System.IntPtr entry);

        [DllImport(ConfigParserDll, CharSet = CharSet.Ansi, EntryPoint = "AddInt64Value")]
        public static extern System.IntPtr AddInt64Value(System.IntPtr entry, string text, Int64 value);

        [DllImport(ConfigParserDll, EntryPoint = "SetInt64Value")]
        public static extern bool SetInt64Value(System.IntPtr entry, Int64 value);

        [DllImport(ConfigParserDll, CharSet = CharSet.Ansi, EntryPoint = "FindBooleanValue")]
        public static extern bool FindBooleanValue(System.IntPtr entry, string text);

        /// <summary>
        /// A bool return without MarshalAs is read as a 4-byte BOOL, the P/Invoke default for bool;
        /// the same default applies to SetBooleanValue's bool parameter below.
        /// </summary>
        [DllImport(ConfigParserDll, EntryPoint = "GetBooleanValue")]
        public static extern bool GetBooleanValue(System.IntPtr entry);

        [DllImport(ConfigParserDll, CharSet = CharSet.Ansi, EntryPoint = "AddBooleanValue")]
        public static extern System.IntPtr AddBooleanValue(System.IntPtr entry, string text, [MarshalAs(UnmanagedType.Bool)] bool value);

        [DllImport(ConfigParserDll, EntryPoint = "SetBooleanValue")]
        public static extern bool SetBooleanValue(System.IntPtr entry, bool value);

        /// <summary>
        /// UInt64 element count paired with GetArrayElement's UInt64 index; ParseArray and GetList
        /// loop from 0 up to this count.
        /// </summary>
        [DllImport(ConfigParserDll, EntryPoint = "GetSize")]
        public static extern UInt64 GetSize(System.IntPtr entry);

        [DllImport(ConfigParserDll, EntryPoint = "GetArrayElement")]
        public static extern System.IntPtr GetArrayElement(System.IntPtr entry, UInt64 index);

        /// <summary>
        /// Takes an element pointer from GetArrayElement or GetArrayElementItem, not the array
        /// itself; every reading helper switches on this result before it picks a typed getter.
        /// </summary>
        [DllImport(ConfigParserDll, EntryPoint = "GetArrayElementType")]
        public static extern ConfigParser.Type GetArrayElementType(System.IntPtr entry);

        /// <summary>
        /// Counts the items inside one array element, as Int32, and pairs with GetArrayElementItem;
        /// the sub-array parsers use this pair, while top-level parsing uses GetSize and
        /// GetArrayElement.
        /// </summary>
        [DllImport(ConfigParserDll, EntryPoint = "GetArrayElementItemCount")]
        public static extern Int32 GetArrayElementItemCount(System.IntPtr entry);

        [DllImport(ConfigParserDll, EntryPoint = "GetArrayElementItem")]
        public static extern System.IntPtr GetArrayElementItem(System.IntPtr entry, Int32 index);

        [DllImport(ConfigParserDll, EntryPoint = "AddArrayElementItem")]
        public static extern System.IntPtr AddArrayElementItem(System.IntPtr entry);

        [DllImport(ConfigParserDll, CharSet = CharSet.Ansi, EntryPoint = "GetArrayElementTextValue")]
        public static extern System.IntPtr GetArrayElementTextValue(System.IntPtr entry);

        /// <summary>
        /// The Add*ArrayElement calls take the array pointer returned by AddArray; CreateArray
        /// picks one of them per item according to the item's runtime type.
        /// </summary>
        [DllImport(ConfigParserDll, CharSet = CharSet.Ansi, EntryPoint = "AddTextArrayElement")]
        public static extern System.IntPtr AddTextArrayElement(System.IntPtr entry, string value);

        [DllImport(ConfigParserDll, CharSet = CharSet.Ansi, EntryPoint = "AddTextSubArrayElement")]
        public static extern System.IntPtr AddTextSubArrayElement(System.IntPtr entry, string value);

        [DllImport(ConfigParserDll, EntryPoint = "GetArrayElementFloatValue")]
        public static extern float GetArrayElementFloatValue(System.IntPtr entry);

        [DllImport(ConfigParserDll, EntryPoint = "AddFloatArrayElement")]
        public static extern System.IntPtr AddFloatArrayElement(System.IntPtr entry, float value);

        [DllImport(ConfigParserDll, EntryPoint = "AddFloatSubArrayElement")]
        public static extern System.IntPtr AddFloatSubArrayElement(System.IntPtr entry, float value);

        [DllImport(ConfigParserDll, EntryPoint = "GetArrayElementDoubleValue")]
        public static extern double GetArrayElementDoubleValue(System.IntPtr entry);

        [DllImport(ConfigParserDll, EntryPoint = "AddDoubleArrayElement")]
        public static extern System.IntPtr AddDoubleArrayElement(System.IntPtr entry, double value);

        [DllImport(ConfigParserDll, EntryPoint = "AddDoubleSubArrayElement")]
        public static extern System.IntPtr AddDoubleSubArrayElement(System.IntPtr entry, double value);

        [DllImport(ConfigParserDll, EntryPoint = "GetArrayElementIntValue")]
        public static extern Int32 GetArrayElementIntValue(System.IntPtr entry);

        [DllImport(ConfigParserDll, EntryPoint = "AddIntArrayElement")]
        public static extern System.IntPtr AddIntArrayElement(System.IntPtr entry, Int32 value);

        [DllImport(ConfigParserDll, EntryPoint = "AddIntSubArrayElement")]
        public static extern System.IntPtr AddIntSubArrayElement(System.IntPtr entry, Int32 value);

        [DllImport(ConfigParserDll, EntryPoint = "GetArrayElementInt64Value")]
        public static extern Int64 GetArrayElementInt64Value(System.IntPtr entry);

        [DllImport(ConfigParserDll, EntryPoint = "AddInt64ArrayElement")]
        public static extern System.IntPtr AddInt64ArrayElement(System.IntPtr entry, Int64 value);

        [DllImport(ConfigParserDll, EntryPoint = "AddInt64SubArrayElement")]
        public static extern System.IntPtr AddInt64SubArrayElement(System.IntPtr entry, Int64 value);

        [DllImport(ConfigParserDll, EntryPoint = "GetArrayElementBooleanValue")]
        public static extern bool GetArrayElementBooleanValue(System.IntPtr entry);

        [DllImport(ConfigParserDll, EntryPoint = "AddBooleanArrayElement")]
        public static extern System.IntPtr AddBooleanArrayElement(System.IntPtr entry, [MarshalAs(UnmanagedType.Bool)] bool value);

        [DllImport(ConfigParserDll, EntryPoint = "AddBooleanSubArrayElement")]
        public static extern System.IntPtr AddBooleanSubArrayElement(System.IntPtr entry, [MarshalAs(UnmanagedType.Bool)] bool value);

        /// <summary>
        /// Values are positional, from Unknown = 0 through Null = 15, and the native returns of
        /// GetType and GetArrayElementType are read as these ints, so adding or reordering members
        /// changes how every returned type is read. Inside this class the name Type means this
        /// enum, not System.Type.
        /// </summary>
        public enum Type
        {
            Unknown,
            Array,
            Class,
            Text,
            Float,
            Double,
            Int,
            Int64,
            Bool,
            Expression,
            ArrayValue,
            Error,
            Delete,
            Defined,
            Entry,
            Null
        };

        #endregion

        #region C# API Calls
        // Custom wrapper code
        public static string IntPtrToString(IntPtr value)
        {
            // PtrToStringAnsi copies the bytes up to the first null into a new managed string and
            // returns null for IntPtr.Zero; the native buffer is left untouched.
            return Marshal.PtrToStringAnsi(value);
        }

        public static string EntryToString(ConfigParsing.Entry value)
        {
            // Same conversion as IntPtrToString after casting the entry to its pointer. ParseArray
            // and ParseSubArray use this form and the WithItemTypes variants use the other, with
            // identical results.
            return Marshal.PtrToStringAnsi((IntPtr)value);
        }

        // gets an entry as a typed list
        static public List<T> GetList<T>(ConfigParsing.Entry entry)
        {
            // Declared dynamic so each list.Add binds at run time to the value's actual type;
            // every branch below calls only the getter whose return type equals T, so that bind
            // always succeeds.
            dynamic list = new List<T>();

            // An entry that is not an array yields an empty list, not null.
            if (IsArray((IntPtr)entry))
            {
                ulong size = GetSize((IntPtr)entry);
                // Elements whose type has no branch for T are skipped without a message, so the
                // list can be shorter than size. With T = float, the array {1, "a", 2.5} gives two
                // values: the Int read through the float getter and the Float, while the Text is
                // dropped.
                for (ulong j = 0; j < size; j++)
                {
                    IntPtr ptr = ConfigParser.GetArrayElement((IntPtr)entry, j);
                    ConfigParser.Type arrayType = ConfigParser.GetArrayElementType(ptr);

                    if (arrayType == ConfigParser.Type.Text)
                    {
                        if (typeof(T).Equals(typeof(string)))
                            list.Add(ConfigParser.IntPtrToString(ConfigParser.GetArrayElementTextValue(ptr)));
                    }
                    else if (arrayType == ConfigParser.Type.Float)
                    {
                        // For a numeric element the getter is chosen by T, not by the stored type,
                        // so an Int64 list over Float elements reads each one through
                        // GetArrayElementInt64Value.
                        if (typeof(T).Equals(typeof(float)))
                            list.Add(ConfigParser.GetArrayElementFloatValue(ptr));
                        else if (typeof(T).Equals(typeof(int)))
                            list.Add(ConfigParser.GetArrayElementIntValue(ptr));
                        else if (typeof(T).Equals(typeof(double)))
                            list.Add(ConfigParser.GetArrayElementDoubleValue(ptr));
                        else if (typeof(T).Equals(typeof(Int64)))
                            list.Add(ConfigParser.GetArrayElementInt64Value(ptr));
                    }
                    else if (arrayType == ConfigParser.Type.Double)
                    {
                        if (typeof(T).Equals(typeof(double)))
                            list.Add(ConfigParser.GetArrayElementDoubleValue(ptr));
                        else if (typeof(T).Equals(typeof(Int64)))
                            list.Add(ConfigParser.GetArrayElementInt64Value(ptr));
                        else if (typeof(T).Equals(typeof(float)))
                            list.Add(ConfigParser.GetArrayElementFloatValue(ptr));
                        else if (typeof(T).Equals(typeof(int)))
                            list.Add(ConfigParser.GetArrayElementIntValue(ptr));
                    }
                    else if (arrayType == ConfigParser.Type.Int64)
                    {
                        if (typeof(T).Equals(typeof(Int64)))
                            list.Add(ConfigParser.GetArrayElementInt64Value(ptr));
                        else if (typeof(T).Equals(typeof(double)))
                            list.Add(ConfigParser.GetArrayElementDoubleValue(ptr));
                        else if (typeof(T).Equals(typeof(int)))
                            list.Add(ConfigParser.GetArrayElementIntValue(ptr));
                        else if (typeof(T).Equals(typeof(float)))
                            list.Add(ConfigParser.GetArrayElementFloatValue(ptr));
                    }
                    else if (arrayType == ConfigParser.Type.Int)
                    {
                        if (typeof(T).Equals(typeof(int)))
                            list.Add(ConfigParser.GetArrayElementIntValue(ptr));
                        else if (typeof(T).Equals(typeof(float)))
                            list.Add(ConfigParser.GetArrayElementFloatValue(ptr));
                        else if (typeof(T).Equals(typeof(Int64)))
                            list.Add(ConfigParser.GetArrayElementInt64Value(ptr));
                        else if (typeof(T).Equals(typeof(double)))
                            list.Add(ConfigParser.GetArrayElementDoubleValue(ptr));
                    }
                    else if (arrayType == ConfigParser.Type.Bool)
                    {
                        // Bool elements also feed numeric lists through the numeric getters, but a
                        // bool list never takes numeric elements, because only this branch tests
                        // for bool.
                        if (typeof(T).Equals(typeof(bool)))
                            list.Add(ConfigParser.GetArrayElementBooleanValue(ptr));
                        else if (typeof(T).Equals(typeof(Int64)))
                            list.Add(ConfigParser.GetArrayElementInt64Value(ptr));
                        else if (typeof(T).Equals(typeof(double)))
                            list.Add(ConfigParser.GetArrayElementDoubleValue(ptr));
                        else if (typeof(T).Equals(typeof(int)))
                            list.Add(ConfigParser.GetArrayElementIntValue(ptr));
                        else if (typeof(T).Equals(typeof(float)))
                            list.Add(ConfigParser.GetArrayElementFloatValue(ptr));
                    }
                    else
                    {
                        // Only element types outside Text, Float, Double, Int64, Int and Bool
                        // reach this message, such as nested arrays; mismatches with T among those
                        // six stay silent.
                        Console.WriteLine(string.Format("Array element {0} of {1} could not be converted to type {2}", j, ConfigParser.GetString(ConfigParser.GetName((IntPtr)entry)), typeof(T)));
                    }
                }
            }

            // The dynamic value converts back to List<T> on return, since it holds exactly that
            // type.
            return list;
        }

        /// <summary>
        /// This returns the entry's value boxed as its own type: string, int, long, float, double or bool.
        /// Any type not listed below returns null, so callers must check for null before unboxing.
        /// </summary>
        static public object GetValue(ConfigParsing.Entry entry)
        {
            // Each case reads with the getter of exactly the reported type, so no numeric
            // conversion happens here.
            switch (ConfigParser.GetType((IntPtr)entry))
            {
                case ConfigParser.Type.Text:
                    // Text values come back as a pointer that GetString reads into a managed
                    // string; a Zero pointer yields null even though the type is Text.
                    return ConfigParser.GetString((ConfigParsing.Entry)ConfigParser.GetTextValue((IntPtr)entry));
                case ConfigParser.Type.Int:
                    return ConfigParser.GetIntValue((IntPtr)entry);
                case ConfigParser.Type.Int64:
                    return ConfigParser.GetInt64Value((IntPtr)entry);
                case ConfigParser.Type.Float:
                    return ConfigParser.GetFloatValue((IntPtr)entry);
                case ConfigParser.Type.Double:
                    return ConfigParser.GetDoubleValue((IntPtr)entry);
                case ConfigParser.Type.Bool:
                    return ConfigParser.GetBooleanValue((IntPtr)entry);
            }
            return null;
        }

        static public List<T> FindList<T>(ConfigParsing.Entry entry, string text)
        {
            // Passes whatever the native FindEntry returns straight to GetList, with no Zero check
            // of its own.
            return GetList<T>((ConfigParsing.Entry)ConfigParser.FindEntry((IntPtr)entry, text));
        }

        public static string[] ParseArray(ConfigParsing.Entry entry)
        {
            // Stays null when the entry is not an array, so callers must handle a null result as
            // well as an empty one.
            string[] array = null;

            if (IsArray((IntPtr)entry))
            {
                ulong size = GetSize((IntPtr)entry);
                // One slot per element, filled in order, so result index j matches element j.
                array = new string[size];
                for (ulong j = 0; j < size; j++)
                {
                    IntPtr ptr = ConfigParser.GetArrayElement((IntPtr)entry, j);
                    ConfigParser.Type arrayType = ConfigParser.GetArrayElementType(ptr);

                    switch (arrayType)
                    {
                        case (ConfigParser.Type.Text):
                            {
                                // Text goes in as it is, without quotes or escaping.
                                string value = ConfigParser.EntryToString((ConfigParsing.Entry)ConfigParser.GetArrayElementTextValue(ptr));
                                array[j] = value;
                                break;
                            }
                        case (ConfigParser.Type.Float):
                            {
                                var floatValue = ConfigParser.GetArrayElementFloatValue(ptr);
                                // Invariant culture keeps the decimal separator a dot whatever the
                                // thread culture, so 2.5 becomes "2.5" and not "2,5".
                                array[j] = floatValue.ToString(CultureInfo.InvariantCulture);
                                break;
                            }
                        case (ConfigParser.Type.Double):
                            {
                                var doubleValue = ConfigParser.GetArrayElementDoubleValue(ptr);
                                array[j] = doubleValue.ToString(CultureInfo.InvariantCulture);
                                break;
                            }
                        case (ConfigParser.Type.Int):
                            {
                                var intValue = ConfigParser.GetArrayElementIntValue(ptr);
                                array[j] = intValue.ToString(CultureInfo.InvariantCulture);
                                break;
                            }
                        case (ConfigParser.Type.Int64):
                            {
                                var int64Value = ConfigParser.GetArrayElementInt64Value(ptr);
                                array[j] = int64Value.ToString(CultureInfo.InvariantCulture);
                                break;
                            }
                        case (ConfigParser.Type.Bool):
                            {
                                var boolValue = ConfigParser.GetArrayElementBooleanValue(ptr);
                                // Boolean formatting gives "True" or "False" with a capital first
                                // letter.
                                array[j] = boolValue.ToString(CultureInfo.InvariantCulture);
                                break;
                            }
                        case (ConfigParser.Type.Array):
                            {
                                // A nested array is flattened by ParseSubArray and wrapped in
                                // braces: an element holding 1 and 2.5 becomes "{1,2.5}", and
                                // deeper nesting recurses the same way.
                                string[] subArray = ConfigParser.ParseSubArray((ConfigParsing.Entry)ptr);
                                array[j] = "{" + String.Join(",", subArray) + "}";
                                break;
                            }
                        default:
                            // Any other element type leaves a single space rather than null, so
                            // once the array exists it has no null slots.
                            array[j] = " ";
                            break;
                    }
                }
            }

            return array;
        }

        // Blend Type Array Parsing
        // Note: GetArrayElementType == ConfigParser.Type.Array
        // is a hack for caching arrays.
        // They use the array datatype when they really should use
        // the array element type. So we check for Array as well
        // as the array's element type. Ugly but what can you do?
        public static string[] ParseArrayWithItemTypes(
            System.IntPtr entry,
            List<ConfigParser.Type> arrayTypes
        )
        {
            // Same conversion as ParseArray, but each element's type is also appended to the
            // caller's arrayTypes list, giving a flat record of the walk.
            string[] array = null;

            if (ConfigParser.IsArray(entry))
            {
                ulong size = ConfigParser.GetSize(entry);
                array = new string[size];

                // Worked example: for {1, {"a", 2.0}, true} with 2.0 stored as Float, the strings
                // are "1", "{a,2}" and "True", and arrayTypes gains Int, Array, Text, Float,
                // Unknown, Bool; the Unknown comes from the sub-array parser closing its group.
                for (uint j = 0; j < size; j++)
                {
                    IntPtr ptr = ConfigParser.GetArrayElement(entry, j);
                    ConfigParser.Type arrayType = ConfigParser.GetArrayElementType(ptr);

                    switch (arrayType)
                    {
                        case (ConfigParser.Type.Text):
                            {
                                string value = ConfigParser.IntPtrToString(ConfigParser.GetArrayElementTextValue(ptr));
                                array[j] = value;
                                arrayTypes.Add(ConfigParser.Type.Text);
                                break;
                            }
                        case (ConfigParser.Type.Float):
                            {
                                var floatValue = ConfigParser.GetArrayElementFloatValue(ptr);
                                array[j] = floatValue.ToString(CultureInfo.InvariantCulture);
                                arrayTypes.Add(ConfigParser.Type.Float);
                                break;
                            }
                        case (ConfigParser.Type.Double):
                            {
                                var doubleValue = ConfigParser.GetArrayElementDoubleValue(ptr);
                                array[j] = doubleValue.ToString(CultureInfo.InvariantCulture);
                                arrayTypes.Add(ConfigParser.Type.Double);
                                break;
                            }
                        case (ConfigParser.Type.Int):
                            {
                                var intValue = ConfigParser.GetArrayElementIntValue(ptr);
                                array[j] = intValue.ToString(CultureInfo.InvariantCulture);
                                arrayTypes.Add(ConfigParser.Type.Int);
                                break;
                            }
                        case (ConfigParser.Type.Int64):
                            {
                                var int64Value = ConfigParser.GetArrayElementInt64Value(ptr);
                                array[j] = int64Value.ToString(CultureInfo.InvariantCulture);
                                arrayTypes.Add(ConfigParser.Type.Int64);
                                break;
                            }
                        case (ConfigParser.Type.Bool):
                            {
                                var boolValue = ConfigParser.GetArrayElementBooleanValue(ptr);
                                array[j] = boolValue.ToString(CultureInfo.InvariantCulture);
                                arrayTypes.Add(ConfigParser.Type.Bool);
                                break;
                            }
                        case (ConfigParser.Type.Array):
                            {
                                // The Array marker is added before recursing, so it comes before
                                // the nested items in arrayTypes and the matching Unknown comes
                                // after them.
                                arrayTypes.Add(ConfigParser.Type.Array);
                                string[] subArray = ConfigParser.ParseSubArrayWithItemTypes(ptr, arrayTypes);
                                array[j] = "{" + String.Join(",", subArray) + "}";
                                break;
                            }
                        default:
                            // Elements that land in this default branch add nothing to arrayTypes,
                            // so that list holds one entry per element only when every element is
                            // one of the handled types.
                            array[j] = " ";
                            break;
                    }
                }
            }

            // No closing Unknown is added at this level; only nested groups end with one.
            return array;
        }

        // Sub-Array Parsing
        public static string[] ParseSubArray(ConfigParsing.Entry parentEntry)
        {
            string[] array = null;

            // Uses the item-level pair GetArrayElementItemCount and GetArrayElementItem, since
            // parentEntry is an element of an outer array rather than a top-level array.
            if (IsArray((IntPtr)parentEntry))
            {
                // A count of zero leaves an empty array, which the caller joins into "{}".
                int size = GetArrayElementItemCount((IntPtr)parentEntry);
                array = new string[size];
                for (int j = 0; j < size; j++)
                {
                    IntPtr ptr = ConfigParser.GetArrayElementItem((IntPtr)parentEntry, j);
                    ConfigParser.Type arrayType = ConfigParser.GetArrayElementType(ptr);

                    switch (arrayType)
                    {
                        case (ConfigParser.Type.Text):
                            {
                                string value = ConfigParser.EntryToString((ConfigParsing.Entry)ConfigParser.GetArrayElementTextValue(ptr));
                                array[j] = value;
                                break;
                            }
                        case (ConfigParser.Type.Float):
                            {
                                var floatValue = ConfigParser.GetArrayElementFloatValue(ptr);
                                array[j] = floatValue.ToString(CultureInfo.InvariantCulture);
                                break;
                            }
                        case (ConfigParser.Type.Double):
                            {
                                var doubleValue = ConfigParser.GetArrayElementDoubleValue(ptr);
                                array[j] = doubleValue.ToString(CultureInfo.InvariantCulture);
                                break;
                            }
                        case (ConfigParser.Type.Int):
                            {
                                var intValue = ConfigParser.GetArrayElementIntValue(ptr);
                                array[j] = intValue.ToString(CultureInfo.InvariantCulture);
                                break;
                            }
                        case (ConfigParser.Type.Int64):
                            {
                                var int64Value = ConfigParser.GetArrayElementInt64Value(ptr);
                                array[j] = int64Value.ToString(CultureInfo.InvariantCulture);
                                break;
                            }
                        case (ConfigParser.Type.Bool):
                            {
                                var boolValue = ConfigParser.GetArrayElementBooleanValue(ptr);
                                array[j] = boolValue.ToString(CultureInfo.InvariantCulture);
                                break;
                            }
                        case (ConfigParser.Type.Array):
                            {
                                // Recursion handles any depth: an element written {{1}} comes out
                                // as "{{1}}".
                                string[] subArray = ConfigParser.ParseSubArray((ConfigParsing.Entry)ptr);
                                array[j] = "{" + String.Join(",", subArray) + "}";
                                break;
                            }
                        default:
                            array[j] = " ";
                            break;
                    }
                }
            }

            return array;
        }

        // Blend Type Sub-Array Parsing
        // Note: GetArrayElementType == ConfigParser.Type.Array
        // is a hack for caching arrays.
        // They use the array datatype when they really should use
        // the array element type. So we check for Array as well
        // as the array's element type. Ugly but what can you do?
        public static string[] ParseSubArrayWithItemTypes(
            System.IntPtr parentEntry,
            List<ConfigParser.Type> arrayTypes
        )
        {

            string[] array = null;

            if (ConfigParser.IsArray(parentEntry))
            {
                // Same item-level walk as ParseSubArray, with types recorded the same way as in
                // ParseArrayWithItemTypes.
                int size = ConfigParser.GetArrayElementItemCount(parentEntry);
                array = new string[size];
                for (int j = 0; j < size; j++)
                {
                    IntPtr ptr = ConfigParser.GetArrayElementItem(parentEntry, j);
                    ConfigParser.Type arrayType = ConfigParser.GetArrayElementType(ptr);

                    switch (arrayType)
                    {
                        case (ConfigParser.Type.Text):
                            {
                                string value = ConfigParser.IntPtrToString(ConfigParser.GetArrayElementTextValue(ptr));
                                array[j] = value;
                                arrayTypes.Add(ConfigParser.Type.Text);
                                break;
                            }
                        case (ConfigParser.Type.Float):
                            {
                                var floatValue = ConfigParser.GetArrayElementFloatValue(ptr);
                                array[j] = floatValue.ToString(CultureInfo.InvariantCulture);
                                arrayTypes.Add(ConfigParser.Type.Float);
                                break;
                            }
                        case (ConfigParser.Type.Double):
                            {
                                var doubleValue = ConfigParser.GetArrayElementDoubleValue(ptr);
                                array[j] = doubleValue.ToString(CultureInfo.InvariantCulture);
                                arrayTypes.Add(ConfigParser.Type.Double);
                                break;
                            }
                        case (ConfigParser.Type.Int):
                            {
                                var intValue = ConfigParser.GetArrayElementIntValue(ptr);
                                array[j] = intValue.ToString(CultureInfo.InvariantCulture);
                                arrayTypes.Add(ConfigParser.Type.Int);
                                break;
                            }
                        case (ConfigParser.Type.Int64):
                            {
                                var int64Value = ConfigParser.GetArrayElementInt64Value(ptr);
                                array[j] = int64Value.ToString(CultureInfo.InvariantCulture);
                                arrayTypes.Add(ConfigParser.Type.Int64);
                                break;
                            }
                        case (ConfigParser.Type.Bool):
                            {
                                var boolValue = ConfigParser.GetArrayElementBooleanValue(ptr);
                                array[j] = boolValue.ToString(CultureInfo.InvariantCulture);
                                arrayTypes.Add(ConfigParser.Type.Bool);
                                break;
                            }
                        case (ConfigParser.Type.Array):
                            {
                                arrayTypes.Add(ConfigParser.Type.Array);
                                string[] subArray = ConfigParser.ParseSubArrayWithItemTypes(ptr, arrayTypes);
                                array[j] = "{" + String.Join(",", subArray) + "}";
                                break;
                            }
                        default:
                            array[j] = " ";
                            break;
                    }
                }
                // Added inside the IsArray branch after all items, so each Array marker added by a
                // caller is paired with one Unknown; an empty nested array records Array and then
                // Unknown.
                arrayTypes.Add(ConfigParser.Type.Unknown);
            }

            return array;
        }

        /// <summary>
        /// Needs at least root and child; grandchildren may be empty, in which case the walk takes
        /// two steps.
        /// </summary>
        static public ConfigParsing.Entry FindEntry(ConfigParsing.Entry entry,
            string root, string child, params string[] grandchildren)
        {
            // The path is child followed by the grandchildren in order; the same list is reused in
            // the log messages.
            var entries = new List<string>();
            entries.Add(child);
            entries.AddRange(grandchildren);

            // root is searched on the starting entry first; a miss there returns Zero without
            // trying the rest.
            var e = entry.FindEntry(root);
            if (e != ConfigParsing.Entry.Zero)
            {
                // Example: FindEntry(cfg, "A", "B", "C") walks cfg to A to B to C and returns C,
                // or Zero at the first step that is missing.
                foreach (var g in entries)
                {
                    e = e.FindEntry(g);

                    // The check follows each step, so the step that is missing is logged, the last
                    // one too, and the walk stops without calling FindEntry on Zero.
                    if (e == ConfigParsing.Entry.Zero)
                    {
                        // The message names the missing step g and then the full path, root first.
                        ConfigParser.Logger("Could not find " + g + " in " + root + "," +
                            string.Join(',', entries));
                        break;
                    }
                }
            }
            else
            {
                ConfigParser.Logger("Could not find " + root + " in " + root + "," + 
                    string.Join(',', entries));
            }
            // Returns the last entry reached, which is Zero on any failure, because the loop
            // breaks right after the assignment that failed.
            return e;
        }

        /// <summary>
        /// Returns false for Zero, for an entry that is not a class, or when the native setter
        /// fails on this entry.
        /// </summary>
        public static Boolean SetNoParenthesisIfEmpty(ConfigParsing.Entry entry, Boolean value,
            Boolean includeAllChildEntries)
        {
            // Exit if the entry is zero
            if (ConfigParsing.Entry.Zero == entry)
                return false;

            // Check that the entry is a valid class
            if (ConfigParsing.Entry.Zero != entry && entry.IsClass())
            {
                // A native failure on this entry stops the walk before any child is touched.
                if (entry.SetNoParenthesisIfEmpty(value) == false)
                {
                    return false;
                }

                // Exit if we are not including children
                if (includeAllChildEntries == false)
                {
                    return true;
                }

                // Recursively set the child entries
                var entryCount = entry.GetEntryCount();
                // Only children that are classes are visited, and the results of the recursive
                // calls are dropped, so true means the top entry succeeded, not every descendant.
                for (ulong i = 0; i < entryCount; i++)
                {
                    ConfigParsing.Entry childEntry = entry.GetEntry(i);
                    if (ConfigParsing.Entry.Zero != childEntry && childEntry.IsClass())
                    {
                        // Passes the same value down, so every class in the subtree receives the
                        // caller's setting.
                        SetNoParenthesisIfEmpty(childEntry, value, includeAllChildEntries);
                    }
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Unlike the overload above, the value is chosen per entry from whether it has a base
        /// class, and each recursive call works it out again for that child.
        /// </summary>
        public static Boolean SetNoParenthesisIfEmpty(ConfigParsing.Entry entry,
            Boolean includeAllChildEntries)
        {
            // Exit if the entry is zero
            if (ConfigParsing.Entry.Zero == entry)
                return false;

            // Check that the entry is a valid class
            if (ConfigParsing.Entry.Zero != entry && entry.IsClass())
            {
                // Entries with a base class keep their
                // parentheses even when they are empty.
                if (entry.HasBaseClass())
                {
                    if (entry.SetNoParenthesisIfEmpty(false) == false)
                    {
                        return false;
                    }
                }
                // Entries without a base class drop their
                // parentheses when they are empty.
                else
                {
                    if (entry.SetNoParenthesisIfEmpty(true) == false)
                    {
                        return false;
                    }
                }

                // Exit if we are not including children
                if (includeAllChildEntries == false)
                {
                    return true;
                }

                // Recursively set the child entries
                var entryCount = entry.GetEntryCount();
                for (ulong i = 0; i < entryCount; i++)
                {
                    ConfigParsing.Entry childEntry = entry.GetEntry(i);
                    if (ConfigParsing.Entry.Zero != childEntry && childEntry.IsClass())
                    {
                        // Example: a parent class without a base and a child class with one end up
                        // with true and false respectively, even within a single call.
                        SetNoParenthesisIfEmpty(childEntry, includeAllChildEntries);
                    }
                }
                return true;
            }

            return false;
        }

        // Returns zero if an Array Entry with this name
        // already exists, otherwise returns the added Array
        public static ConfigParsing.Entry CreateArray<T>(ConfigParsing.Entry entry, 
            string text, List<T> data, bool ignoreEmptyData = false)
        {
            // Exit if the entry already exists
            if (ConfigParsing.Entry.Zero != ConfigParser.FindEntry((IntPtr)entry, text))
            {
                return ConfigParsing.Entry.Zero;
            }

            // A null list also returns Zero, after the duplicate check, so nothing is created.
            if (data == null)
            {
                return ConfigParsing.Entry.Zero;
            }

            // Only add the array if it has data, or if empty data is ignored
            if ((ignoreEmptyData && data.Count == 0) || data.Count != 0)
            {
                // Trace: empty data with ignoreEmptyData false makes both sides of the test false,
                // so control reaches the final Zero and no array is added; empty data with
                // ignoreEmptyData true adds an empty array.
                IntPtr arrayPtr = ConfigParser.AddArray((IntPtr)entry, text);

                foreach (var d in data)
                {
                    // Casting to dynamic lets each Add call bind to its overload at run time, so T
                    // can be object and the list can mix types. The ifs are independent, and an
                    // item of any other type, such as decimal or char, adds nothing, leaving the
                    // array shorter than data.
                    var item = d as dynamic;
                    if (item is string)
                        ConfigParser.AddTextArrayElement(arrayPtr, item);
                    if (item is float)
                        ConfigParser.AddFloatArrayElement(arrayPtr, item);
                    if (item is double)
                        ConfigParser.AddDoubleArrayElement(arrayPtr, item);
                    if (item is int)
                        ConfigParser.AddIntArrayElement(arrayPtr, item);
                    if (item is Int64)
                        ConfigParser.AddInt64ArrayElement(arrayPtr, item);
                    if (item is bool)
                        ConfigParser.AddBooleanArrayElement(arrayPtr, item);
                }

                // The returned entry is the new array itself, not its parent.
                return (ConfigParsing.Entry)arrayPtr;
            }

            return ConfigParsing.Entry.Zero;
        }

        public static bool IsNull(ConfigParsing.Entry entry)
        {
            // Equality with Entry.Zero is the only test, the same sentinel the other helpers
            // compare against.
            if (entry.Equals(ConfigParsing.Entry.Zero))
                return true;
            return false;
        }

        public static string GetString(ConfigParsing.Entry pointerToString)
        {
            // Same read as IntPtrToString; callers pass native name and text pointers cast to
            // Entry.
            return System.Runtime.InteropServices.Marshal.PtrToStringAnsi((System.IntPtr)pointerToString);
        }

        public static ConfigParsing.Entry ParseModelConfig(string filePathAndName)
        {
            // Starting at the model's root folder,
            // walk down the directory tree to the file
            // parsing every "model.cfg" found along the way

            string modelFilePath = Path.GetFullPath(filePathAndName);
            // modelFilePath now holds the folder that contains the file, for example C:\models\car
            // for C:\models\car\car.cfg, and the root taken from it is C:\.
            modelFilePath = Path.GetDirectoryName(modelFilePath);
            string modelRootDirectory = Path.GetPathRoot(modelFilePath);

            // The merged result; every later parse is applied to it through Update, in order from
            // the path root down to the file.
            System.IntPtr modelEntry = ConfigParser.Create();
            ConfigParser.CreateEvaluator(modelEntry);

            // Check if there's a base model.cfg file in
            // the root directory to parse
            string rootModelCfg = Path.GetPathRoot(modelFilePath);
            // With that example path, the root file checked is C:\model.cfg.
            rootModelCfg = Path.Combine(rootModelCfg, "model.cfg");

            if (File.Exists(rootModelCfg))
            {
                System.IntPtr rootModelEntry = ConfigParser.Create();
                // Each config file gets a fresh entry from Create and is parsed on its own before
                // being passed to Update.
                ConfigParser.Parse(rootModelEntry, rootModelCfg);

                // Overwrite the top most model.cfg and inherit any edits
                ConfigParser.Update(modelEntry, rootModelEntry);
            }

            DirectoryInfo directoryInfo = new DirectoryInfo(modelFilePath);
            // If the file's folder does not exist the walk is skipped, but the file itself is
            // still parsed below.
            if (directoryInfo.Exists == true)
            {
                String[] separators = {
                    Path.DirectorySeparatorChar.ToString(),
                    Path.AltDirectorySeparatorChar.ToString()
                };

                // The walk starts at the path's root (already parsed above), so each step names
                // the next folder down the file's own path.
                var directories = modelFilePath.Substring(modelRootDirectory.Length).Split(
                    separators,
                    System.StringSplitOptions.RemoveEmptyEntries
                );

                // Trace: for C:\models\car the split yields models and car, so directoryTree
                // becomes C:\models and then C:\models\car, and a model.cfg in each is applied in
                // that order, with the file's own folder last.
                string directoryTree = modelRootDirectory;
                foreach (var directory in directories)
                {
                    directoryTree = Path.Combine(directoryTree, directory);
                    DirectoryInfo directoryInTree =
                        new DirectoryInfo(directoryTree);

                    // A folder missing partway down is skipped, and the walk goes on with the next
                    // deeper name.
                    if (directoryInTree.Exists == true)
                    {
                        // Parse the model.cfg file in the directory at this
                        // part of the absolute file path
                        string subDirectoryModelFile =
                            Path.Combine(directoryInTree.ToString(), "model.cfg");

                        if (File.Exists(subDirectoryModelFile) == true)
                        {
                            System.IntPtr subDirectoryModelEntry = ConfigParser.Create();
                            ConfigParser.Parse(subDirectoryModelEntry, subDirectoryModelFile);

                            // Overwrite the subdirectory's model.cfg file
                            ConfigParser.Update(modelEntry, subDirectoryModelEntry);
                        }
                    }
                }
            }

            System.IntPtr fileEntry = ConfigParser.Create();
            // Parsed last, so its Update runs after every model.cfg and the file itself is the
            // final layer applied.
            ConfigParser.Parse(fileEntry, filePathAndName);

            // Overwrite the top directory's entries and inherit any edits
            ConfigParser.Update(modelEntry, fileEntry);
            // SetFile runs only after all Update calls, with the merged entry and the file's own
            // parse.
            ConfigParser.SetFile(modelEntry, fileEntry);

            return (ConfigParsing.Entry)modelEntry;
        }

        #endregion
    }
}
