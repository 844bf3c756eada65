using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Security.Cryptography;

namespace Assimp.ConfigParsing
{
    /// <summary>
    /// Entry
    /// </summary>
    public struct Entry : IEquatable<Entry>, IEquatable<IntPtr>, IComparable<Entry>, IComparable<IntPtr>, ISerializable, ICloneable
    {
        // Underlying pointer to this Entry
        private IntPtr _underlyingIntPtr;
        /// <summary>
        /// Represents a Zero instance of Entry
        /// </summary>
        public static readonly Entry Zero;

        /// <summary>
        /// Initializes a new instance of the <see cref="Entry"/> struct.
        /// </summary>
        /// <param name="ip">The ip.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
        public Entry(IntPtr ip) { _underlyingIntPtr = ip; }

        /// <summary>
        /// Performs an implicit conversion from <see cref="Entry"/> to <see cref="System.IntPtr"/>.
        /// </summary>
        /// <param name="e">The e.</param>
        /// <returns>
        /// The result of the conversion.
        /// </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
        public static implicit operator IntPtr(Entry e) { return e._underlyingIntPtr; }

        /// <summary>
        /// Performs an implicit conversion from <see cref="System.IntPtr"/> to <see cref="Entry"/>.
        /// </summary>
        /// <param name="ip">The ip.</param>
        /// <returns>
        /// The result of the conversion.
        /// </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
        public static implicit operator Entry(IntPtr ip) { return new Entry(ip); }

        /// <summary>
        /// Returns a value indicating whether this instance is equal to a specified object.
        /// </summary>
        /// <param name="a">A.</param>
        /// <param name="b">The b.</param>
        /// <returns>
        ///   <c>true</c> if this instance is equal to a specified object; otherwise, <c>false</c>.
        /// </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
        public static bool operator ==(Entry a, Entry b) { return a._underlyingIntPtr == b._underlyingIntPtr; }

        /// <summary>
        /// Implements the !=.
        /// </summary>
        /// <param name="a">A.</param>
        /// <param name="b">The b.</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
        public static bool operator !=(Entry a, Entry b) { return a._underlyingIntPtr != b._underlyingIntPtr; }

        /// <summary>
        /// Implements the ==.
        /// </summary>
        /// <param name="a">A.</param>
        /// <param name="b">The b.</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
        public static bool operator ==(Entry a, IntPtr b) { return a._underlyingIntPtr == b; }

        /// <summary>
        /// Implements the !=.
        /// </summary>
        /// <param name="a">A.</param>
        /// <param name="b">The b.</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
        public static bool operator !=(Entry a, IntPtr b) { return a._underlyingIntPtr != b; }

        /// <summary>
        /// Implements the ==.
        /// </summary>
        /// <param name="a">A.</param>
        /// <param name="b">The b.</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
        public static bool operator ==(IntPtr a, Entry b) { return a == b._underlyingIntPtr; }

        /// <summary>
        /// Implements the !=.
        /// </summary>
        /// <param name="a">A.</param>
        /// <param name="b">The b.</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
        public static bool operator !=(IntPtr a, Entry b) { return a != b._underlyingIntPtr; }

        /// <summary>
        /// Returns a value indicating whether this instance is equal to a specified object.
        /// </summary>
        /// <param name="other">An object to compare to this instance.</param>
        /// <returns>
        ///   <c>true</c> if <paramref name="other">obj</paramref> is an instance of
        ///   <see cref="Entry"/> and equals the value of this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals([AllowNull] Entry other) { return (_underlyingIntPtr == other._underlyingIntPtr); }

        /// <summary>
        /// Returns a value indicating whether this instance is equal to a specified object.
        /// </summary>
        /// <param name="obj">An object to compare to this instance.</param>
        /// <returns>
        ///   <c>true</c> if <paramref name="obj">obj</paramref> is an instance of
        ///   <see cref="Entry"/> and equals the value of this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Only a boxed Entry compares by pointer; a boxed IntPtr with the same address returns
            // false here, unlike the typed Equals overload.
            if (obj is Entry)
            {
                var entry = (Entry)obj;
                return (this._underlyingIntPtr == entry._underlyingIntPtr);
            }
            else { return false; }
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>A 32-bit signed integer that is the hash code for this instance.</returns>
        public override int GetHashCode()
        {
            // The hash comes from the pointer, so it agrees with the pointer-based equality above.
            return _underlyingIntPtr.GetHashCode();
        }

        /// <summary>
        /// Gets the name of this instance
        /// </summary>
        /// <returns></returns>
        public string GetName()
        {
            var namePtr = ConfigParser.GetName(_underlyingIntPtr);
            // A null name pointer becomes an empty string, so callers never get null here.
            return Marshal.PtrToStringAnsi(namePtr) ?? "";
        }

        /// <summary>
        /// Gets the number of entries inside this instance
        /// </summary>
        /// <returns></returns>
        public ulong GetEntryCount()
        {
            return ConfigParser.GetEntryCount(_underlyingIntPtr);
        }

        /// <summary>
        /// Gets the instance of an Entry with this instance as its parent.
        /// </summary>
        /// <param name="index">Index of the instance you are retrieving.</param>
        /// <returns></returns>
        public Entry GetEntry(ulong index)
        {
            return ConfigParser.GetEntry(_underlyingIntPtr, index);
        }

        /// <summary>
        /// Gets the Entry instance for an element of type Entry at an index.
        /// Also see <see cref="Entry.GetArrayElementItem(int)"/>
        /// </summary>
        /// <param name="index">Index of the instance you are retrieving.</param>
        /// <returns></returns>
        public Entry GetArrayElement(ulong index)
        {
            return ConfigParser.GetArrayElement(_underlyingIntPtr, index);
        }

        /// <summary>
        /// Gets the size of this instance
        /// </summary>
        /// <returns></returns>
        public ulong GetSize()
        {
            return ConfigParser.GetSize(_underlyingIntPtr);
        }

        /// <summary>
        /// Gets the type of this instance.
        /// </summary>
        /// <returns></returns>
        public ConfigParser.Type GetEntryType()
        {
            return ConfigParser.GetType(_underlyingIntPtr);
        }

        /// <summary>
        /// Creates a new Entry instance
        /// </summary>
        /// <returns></returns>
        public static Entry Create()
        {
            return ConfigParser.Create();
        }

        /// <summary>
        /// Reads a binalized config file and updates this instance's tree.
        /// </summary>
        /// <param name="path">Path to the file you wish to read</param>
        /// <returns></returns>
        public bool ReadCacheFile(string path)
        {
            return ConfigParser.ReadCacheFile(_underlyingIntPtr, path);
        }

        /// <summary>
        /// Determines if this instance has children (if it is a class).
        /// </summary>
        /// <returns></returns>
        public bool HasClassChildren()
        {
            return ConfigParser.HasClassChildren(_underlyingIntPtr);
        }

        /// <summary>
        /// Searches for an instance of Entry with the provided name
        /// </summary>
        /// <param name="name">The name to search for</param>
        /// <returns></returns>
        public Entry FindEntry(string name)
        {
            return ConfigParser.FindEntry(_underlyingIntPtr, name);
        }

        /// <summary>
        /// Creates a new instance of Entry and sets the instance's parent to this Entry.
        /// </summary>
        /// <param name="name">Name of the new class</param>
        /// <param name="baseText">provide base for inheritance</param>
        /// <param name="preDeclaration">True for predeclaration (denoted by a single ';', or False for class definition (denoted by multiple ';'</param>
        /// <param name="guaranteeUnique">Will stop duplicate classes from being placed into the instance</param>
        /// <param name="notDefined">will use '[' instead of '='</param>
        /// <returns></returns>
        public Entry AddClass(string name, string baseText = "", bool preDeclaration = false, bool guaranteeUnique = false, bool notDefined = false)
        {
            return ConfigParser.AddClass(_underlyingIntPtr, name, baseText, preDeclaration, guaranteeUnique, notDefined);
        }

        /// <summary>
        /// Places a string into this instance, if that string denotes this instance as a child class.
        /// </summary>
        /// <param name="baseClass">The base class.</param>
        /// <returns></returns>
        public bool SetBaseClass(string baseClass)
        {
            return ConfigParser.SetBaseClass(_underlyingIntPtr, baseClass);
        }

        /// <summary>
        /// Determines if this instance has base class - Inherits another class.
        /// </summary>
        /// <returns></returns>
        public bool HasBaseClass()
        {
            // A base name made only of whitespace counts as having no base class.
            return !string.IsNullOrWhiteSpace(GetBaseClass());
        }

        /// <summary>
        /// Gets the parent name of the child class represented by this instance.
        /// </summary>
        /// <returns></returns>
        public string GetBaseClass()
        {
            var basePtr = ConfigParser.GetBaseClass(_underlyingIntPtr);
            // A null pointer becomes an empty string, which HasBaseClass above reads as no base.
            return Marshal.PtrToStringAnsi(basePtr) ?? "";
        }

        /// <summary>
        /// Finds the parent instance of the class located at this instance
        /// </summary>
        /// <returns></returns>
        public Entry FindBase()
        {
            return ConfigParser.FindBase(_underlyingIntPtr);
        }

        /// <summary>
        /// Searches for an instance inside this instance - Will not find inherited classes.
        /// </summary>
        /// <param name="text">The text containing the name you wish to search for.</param>
        /// <returns></returns>
        public Entry FindEntryNoInheritance(string text)
        {
            return ConfigParser.FindEntryNoInheritance(_underlyingIntPtr, text);
        }

        /// <summary>
        /// Searches for an instance inside this instance accepting a scoped syntax.
        /// Example: "CfgSound.SoundName.Track"
        /// </summary>
        /// <param name="text">The text containing the name you wish to search for</param>
        /// <returns></returns>
        public Entry FindEntryPath(string text)
        {
            return ConfigParser.FindEntryPath(_underlyingIntPtr, text);
        }

        /// <summary>
        /// Finds the parent instance of the class located at this instance
        /// </summary>
        /// <returns></returns>
        public Entry FindParent()
        {
            return ConfigParser.FindParent(_underlyingIntPtr);
        }

        /// <summary>
        /// Gets the name of the owner of this instance
        /// </summary>
        /// <returns></returns>
        public string GetOwnerName()
        {
            var ownerPtr = ConfigParser.GetOwnerName(_underlyingIntPtr);
            // A null owner pointer becomes an empty string.
            return Marshal.PtrToStringAnsi(ownerPtr) ?? "";
        }

        /// <summary>
        /// Gets the filepath of this instance
        /// </summary>
        /// <returns></returns>
        public Entry GetOwnerDebugName()
        {
            return ConfigParser.GetOwnerDebugName(_underlyingIntPtr);
        }

        /// <summary>
        /// Determines if this instance is an Entry of type Array
        /// </summary>
        /// <returns></returns>
        public bool IsArray()
        {
            return ConfigParser.IsArray(_underlyingIntPtr);
        }

        /// <summary>
        /// Adds an instance of type Entry [] to this instance. Assumes that this instance is a class.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns></returns>
        public Entry AddArray(string text)
        {
            // Create a new array node
            return ConfigParser.AddArray(_underlyingIntPtr, text);
        }

        /// <summary>
        /// Determines if this instance is a class
        /// </summary>
        /// <returns></returns>
        public bool IsClass()
        {
            return ConfigParser.IsClass(_underlyingIntPtr);
        }

        /// <summary>
        /// Determines if class instance is parenthesized.
        /// Example: CfgA {} // true for class
        /// Example if (CfgA == 0) {} // false for class
        /// </summary>
        /// <param name="value">if set to <c>true</c> [value].</param>
        /// <returns></returns>
        public bool SetNoParenthesisIfEmpty(bool value)
        { 
            return ConfigParser.SetNoParenthesisIfEmpty(_underlyingIntPtr, value);
        }

        /// <summary>
        /// Finds the text value.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns></returns>
        public Entry FindTextValue(string text)
        {
            return ConfigParser.FindTextValue(_underlyingIntPtr, text);
        }

        /// <summary>
        /// Gets the value stored in this instance.
        /// </summary>
        /// <returns></returns>
        public Entry GetTextValue()
        {
            return ConfigParser.GetTextValue(_underlyingIntPtr);
        }

        /// <summary>
        /// Adds a new value to this instance at the provided text (variable name).
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public Entry AddTextValue(string text, string value)
        {
            return ConfigParser.AddTextValue(_underlyingIntPtr, text, value);
        }

        /// <summary>
        /// Sets the value on this instance.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public bool SetTextValue(string value)
        {
            return ConfigParser.SetTextValue(_underlyingIntPtr, value);
        }

        /// <summary>
        /// Finds the float value at the provided variable name
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns></returns>
        public float FindFloatValue(string text)
        {
            return ConfigParser.FindFloatValue(_underlyingIntPtr, text);
        }

        /// <summary>
        /// Gets the stored value off this instance
        /// </summary>
        /// <returns></returns>
        public float GetFloatValue()
        {
            return ConfigParser.GetFloatValue(_underlyingIntPtr);
        }

        /// <summary>
        /// Adds new entry of type Entry.value to this instance at the location of the provided text
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public Entry AddFloatValue(string text, float value)
        {
            return ConfigParser.AddFloatValue(_underlyingIntPtr, text, value);
        }

        /// <summary>
        /// Sets a new value to this instance of Entry.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public bool SetFloatValue(float value)
        {
            return ConfigParser.SetFloatValue(_underlyingIntPtr, value);
        }

        /// <summary>
        /// Finds the double value at the provided variable name
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns></returns>
        public double FindDoubleValue(string text)
        {
            return ConfigParser.FindDoubleValue(_underlyingIntPtr, text);
        }

        /// <summary>
        /// Gets the stored value off this instance
        /// </summary>
        /// <returns></returns>
        public double GetDoubleValue()
        {
            return ConfigParser.GetDoubleValue(_underlyingIntPtr);
        }

        /// <summary>
        /// Adds new entry of type Entry.value to this instance at the location of the provided text
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public Entry AddDoubleValue(string text, double value)
        {
            return ConfigParser.AddDoubleValue(_underlyingIntPtr, text, value);
        }

        /// <summary>
        /// Sets a new value to this instance of Entry.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public bool SetDoubleValue(double value)
        {
            return ConfigParser.SetDoubleValue(_underlyingIntPtr, value);
        }

        /// <summary>
        /// Finds the int value at the provided variable name
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns></returns>
        public int FindIntValue(string text)
        {
            return ConfigParser.FindIntValue(_underlyingIntPtr, text);
        }

        /// <summary>
        /// Gets the stored value off this instance
        /// </summary>
        /// <returns></returns>
        public int GetIntValue()
        {
            return ConfigParser.GetIntValue(_underlyingIntPtr);
        }

        /// <summary>
        /// Adds new entry of type Entry.value to this instance at the location of the provided text
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public Entry AddIntValue(string text, int value)
        {
            return ConfigParser.AddIntValue(_underlyingIntPtr, text, value);
        }

        /// <summary>
        /// Sets a new value to this instance of Entry.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public bool SetIntValue(int value)
        {
            return ConfigParser.SetIntValue(_underlyingIntPtr, value);
        }

        /// <summary>
        /// Finds the int64 value at the provided variable name
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns></returns>
        public long FindInt64Value(string text)
        {
            return ConfigParser.FindInt64Value(_underlyingIntPtr, text);
        }

        /// <summary>
        /// Gets the stored value off this instance
        /// </summary>
        /// <returns></returns>
        public long GetInt64Value()
        {
            return ConfigParser.GetInt64Value(_underlyingIntPtr);
        }

        /// <summary>
        /// Adds new entry of type Entry.value to this instance at the location of the provided text
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public Entry AddInt64Value(string text, long value)
        {
            return ConfigParser.AddInt64Value(_underlyingIntPtr, text, value);
        }

        /// <summary>
        /// Sets a new value to this instance of Entry.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public bool SetInt64Value(long value)
        {
            return ConfigParser.SetInt64Value(_underlyingIntPtr, value);
        }

        /// <summary>
        /// Finds the bool value at the provided variable name
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns></returns>
        public bool FindBooleanValue(string text)
        {
            return ConfigParser.FindBooleanValue(_underlyingIntPtr, text);
        }

        /// <summary>
        /// Gets the stored value off this instance
        /// </summary>
        /// <returns></returns>
        public bool GetBooleanValue()
        {
            return ConfigParser.GetBooleanValue(_underlyingIntPtr);
        }

        /// <summary>
        /// Adds new entry of type Entry.value to this instance at the location of the provided text
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public Entry AddBooleanValue(string text, bool value)
        {
            return ConfigParser.AddBooleanValue(_underlyingIntPtr, text, value);
        }

        /// <summary>
        /// Sets a new value to this instance of Entry.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public bool SetBooleanValue(bool value)
        {
            return ConfigParser.SetBooleanValue(_underlyingIntPtr, value);
        }

        /// <summary>
        /// Gets the type of item inside this array.
        /// </summary>
        /// <returns></returns>
        public ConfigParser.Type GetArrayElementType()
        {
            return ConfigParser.GetArrayElementType(_underlyingIntPtr);
        }

        /// <summary>
        /// Gets count of elements inside this instance of Entry
        /// </summary>
        /// <returns></returns>
        public int GetArrayElementItemCount()
        {
            return ConfigParser.GetArrayElementItemCount(_underlyingIntPtr);
        }

        /// <summary>
        /// Gets an instance of Entry with this instance as its owner.
        /// Also see <see cref="Entry.GetArrayElement(ulong)"/>
        /// </summary>
        /// <param name="index">Index of the instance you are retrieving.</param>
        /// <returns></returns>
        public Entry GetArrayElementItem(int index)
        {
            return ConfigParser.GetArrayElementItem(_underlyingIntPtr, index);
        }

        /// <summary>
        /// Adds an item to an array element Entry instance
        /// </summary>
        /// <returns></returns>
        public Entry AddArrayElementItem()
        {
            return ConfigParser.AddArrayElementItem(_underlyingIntPtr);
        }

        /// <summary>
        /// Gets the text value from the array element.
        /// </summary>
        /// <returns></returns>
        public Entry GetArrayElementTextValue()
        {
            return ConfigParser.GetArrayElementTextValue(_underlyingIntPtr);
        }

        /// <summary>
        /// Adds the element.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public Entry AddTextArrayElement(string value)
        {
            return ConfigParser.AddTextArrayElement(_underlyingIntPtr, value);
        }

        /// <summary>
        /// Adds the sub element.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public Entry AddTextSubArrayElement(string value)
        {
            return ConfigParser.AddTextSubArrayElement(_underlyingIntPtr, value);
        }

        /// <summary>
        /// Gets the array element's float value
        /// </summary>
        /// <returns></returns>
        public float GetArrayElementFloatValue()
        {
            return ConfigParser.GetArrayElementFloatValue(_underlyingIntPtr);
        }

        /// <summary>
        /// Adds the element.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public Entry AddFloatArrayElement(float value)
        {
            return ConfigParser.AddFloatArrayElement(_underlyingIntPtr, value);
        }

        /// <summary>
        /// Adds the sub element.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public Entry AddFloatSubArrayElement(float value)
        {
            return ConfigParser.AddFloatSubArrayElement(_underlyingIntPtr, value);
        }

        /// <summary>
        /// Gets the array element's double value
        /// </summary>
        /// <returns></returns>
        public double GetArrayElementDoubleValue()
        {
            return ConfigParser.GetArrayElementDoubleValue(_underlyingIntPtr);
        }

        /// <summary>
        /// Adds the element.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public Entry AddDoubleArrayElement(double value)
        {
            return ConfigParser.AddDoubleArrayElement(_underlyingIntPtr, value);
        }

        /// <summary>
        /// Adds the sub element.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public Entry AddDoubleSubArrayElement(double value)
        {
            return ConfigParser.AddDoubleSubArrayElement(_underlyingIntPtr, value);
        }

        /// <summary>
        /// Gets the array element's int value
        /// </summary>
        /// <returns></returns>
        public int GetArrayElementIntValue()
        {
            return ConfigParser.GetArrayElementIntValue(_underlyingIntPtr);
        }

        /// <summary>
        /// Adds the element.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public Entry AddIntArrayElement(int value)
        {
            return ConfigParser.AddIntArrayElement(_underlyingIntPtr, value);
        }

        /// <summary>
        /// Adds the sub element.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public Entry AddIntSubArrayElement(int value)
        {
            return ConfigParser.AddIntSubArrayElement(_underlyingIntPtr, value);
        }

        /// <summary>
        /// Gets the array element's int64 value
        /// </summary>
        /// <returns></returns>
        public long GetArrayElementInt64Value()
        {
            return ConfigParser.GetArrayElementInt64Value(_underlyingIntPtr);
        }

        /// <summary>
        /// Adds the element.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public Entry AddInt64ArrayElement(long value)
        {
            return ConfigParser.AddInt64ArrayElement(_underlyingIntPtr, value);
        }

        /// <summary>
        /// Adds the sub element.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public Entry AddInt64SubArrayElement(long value)
        {
            return ConfigParser.AddInt64SubArrayElement(_underlyingIntPtr, value);
        }

        /// <summary>
        /// Gets the array element's bool value
        /// </summary>
        /// <returns></returns>
        public bool GetArrayElementBooleanValue()
        {
            return ConfigParser.GetArrayElementBooleanValue(_underlyingIntPtr);
        }

        /// <summary>
        /// Adds the element.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public Entry AddBooleanArrayElement(bool value)
        {
            return ConfigParser.AddBooleanArrayElement(_underlyingIntPtr, value);
        }

        /// <summary>
        /// Adds the sub element.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public Entry AddBooleanSubArrayElement(bool value)
        {
            return ConfigParser.AddBooleanSubArrayElement(_underlyingIntPtr, value);
        }

        /// <summary>
        /// Serialization writes only the pointer value, which names the native node; it does not
        /// copy the tree.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            ((ISerializable)_underlyingIntPtr).GetObjectData(info, context);
        }

        public bool Equals([AllowNull] IntPtr other)
        {
            return (_underlyingIntPtr == other);
        }

        public int CompareTo([AllowNull] Entry other)
        {
            // Ordering is by raw address: equal pointers give 0, a higher address gives 1, and
            // anything else gives -1.
            if (_underlyingIntPtr == other._underlyingIntPtr) { return 0; }
            // The cast to long lets addresses be compared with a greater-than test, which IntPtr
            // does not offer directly.
            if ((long)_underlyingIntPtr > (long)other._underlyingIntPtr) { return 1; }

            return -1;
        }

        public int CompareTo([AllowNull] IntPtr other)
        {
            if (_underlyingIntPtr == other) { return 0; }
            if ((long)_underlyingIntPtr > (long)other) { return 1; }

            return -1;
        }

        public object Clone()
        {
            
            // The clone holds the same pointer, so it refers to the same native node as the
            // original.
            return new Entry(_underlyingIntPtr);
        }
    }

    /// <summary>
    /// EntryExtensions class will provide additional functionality for the Entry struct type
    /// </summary>
    public static class EntryExtensions
    {
        /// <summary>
        /// Gets the class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="className">Name of the class.</param>
        /// <returns></returns>
        public static Entry GetClass(this Entry parent, string className)
        {
            Entry entry = ConfigParser.FindEntry(parent, className);
            // A name that exists but is not a class gives Zero, as does a missing name.
            if(true == entry.IsClass()) { return entry; }
            return Entry.Zero;
        }

        /// <summary>
        /// Determines whether the specified parent has Class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="className">Name of the class.</param>
        /// <returns>
        ///   <c>true</c> if the specified class name has class; otherwise, <c>false</c>.
        /// </returns>
        public static bool HasClass(this Entry parent, string className)
        {
            Entry entry = ConfigParser.FindEntry(parent, className);
            // This returns true only for a class; a value or array with the same name gives false.
            if(true == entry.IsClass()) { return true; }
            return false;
        }

        /// <summary>
        /// Adds the class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="text">The text.</param>
        /// <param name="base_text">The base_text.</param>
        /// <param name="pre_declaration">if set to <c>true</c> [pre_declaration].</param>
        /// <param name="guarantee_unique">if set to <c>true</c> [guarantee_unique].</param>
        /// <param name="not_defined">if set to <c>true</c> [not_defined].</param>
        /// <param name="allowDuplicate">if set to <c>true</c> [allow duplicate].</param>
        /// <returns></returns>
        public static Entry AddClass(this Entry parent, string text, string base_text = "", bool pre_declaration = false, bool guarantee_unique = false, bool not_defined = false, bool allowDuplicate = false)
        {
            // By default an existing class with this name is returned rather than a second one
            // added, which makes repeated calls idempotent.
            if(false == allowDuplicate)
            {
                var entry = parent.GetClass(text);
                if(Entry.Zero != entry) { return entry; }
            }

            // This point is reached when duplicates are allowed or no class of that name was
            // found.
            return ConfigParser.AddClass(parent, text, base_text, pre_declaration, guarantee_unique, not_defined);
        }
    }
}
