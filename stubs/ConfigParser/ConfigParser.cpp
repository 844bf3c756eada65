// Stand-in for the native config parser that Assimp.ConfigParser imports as
// ConfigParser-v142-mt.dll (built here by Assimp/Assimp.csproj with g++ as
// libConfigParser-v142-mt.dll.so). It holds a tree of classes, values and arrays, reads and writes
// it as config text and exports the functions its callers use. The maker's binary *.cache format
// is not known here: ReadCacheFile reads a *.cache file that holds config text.
//
// Every BOOL is an int32_t, every handle may be NULL (the answer is then 0, NULL or false), and a
// returned string stays owned by the node it belongs to.

#include <cctype>
#include <cstdint>
#include <cstdio>
#include <cstring>
#include <fstream>
#include <locale>
#include <sstream>
#include <string>
#include <strings.h>
#include <vector>

#define EXPORT extern "C" __attribute__((visibility("default")))

namespace
{
    // The numbering of ConfigParser.Type.
    enum Type { Unknown, Array, Class, Text, Float, Double, Int, Int64, Bool, Expression, ArrayValue, Error, Delete, Defined, Entry, Null };

    struct Node
    {
        Type type = Class;
        std::string name;
        Node* parent = nullptr;
        std::vector<Node*> children; // members of a class
        std::vector<Node*> items;    // elements of an array or of a nested array element
        std::string base;            // base class name of a class
        bool preDeclaration = false;
        bool noParenthesisIfEmpty = false;
        std::string text;
        double real = 0;
        int64_t whole = 0;
        std::string filePath;        // kept on the root
        std::string addon;           // the CfgPatches class that was declared last before it was read
    };

    typedef void (*LogFunction)(const char*);
    LogFunction logFunction = nullptr;

    void Log(const std::string& message)
    {
        if (logFunction) { logFunction(message.c_str()); }
        else { fprintf(stderr, "%s\n", message.c_str()); }
    }

    const int MaxDepth = 64;

    Node* FindOwn(Node* node, const char* name, const Node* skip = nullptr)
    {
        if (!node || !name) { return nullptr; }
        for (Node* child : node->children)
        {
            if (child != skip && strcasecmp(child->name.c_str(), name) == 0) { return child; }
        }
        return nullptr;
    }

    Node* FindInherited(Node* node, const char* name, int depth);

    // The base name is looked up from the enclosing class outwards: first among the members of
    // each enclosing class (the class itself left out), then among what that class inherits.
    Node* ResolveBase(Node* node, int depth)
    {
        if (!node || node->type != Class || node->base.empty() || depth > MaxDepth) { return nullptr; }
        for (Node* scope = node->parent; scope; scope = scope->parent)
        {
            Node* found = FindOwn(scope, node->base.c_str(), node);
            if (!found) { found = FindInherited(ResolveBase(scope, depth + 1), node->base.c_str(), depth + 1); }
            if (found && found->type == Class) { return found; }
        }
        return nullptr;
    }

    Node* FindInherited(Node* node, const char* name, int depth)
    {
        for (; node && depth <= MaxDepth; node = ResolveBase(node, depth++))
        {
            if (Node* found = FindOwn(node, name)) { return found; }
        }
        return nullptr;
    }

    Node* RootOf(Node* node)
    {
        while (node && node->parent) { node = node->parent; }
        return node;
    }

    Node* AddChild(Node* owner, const char* name, Type type)
    {
        if (!owner || owner->type != Class) { return nullptr; }
        Node* node = new Node();
        node->type = type;
        node->name = name ? name : "";
        node->parent = owner;
        owner->children.push_back(node);
        owner->preDeclaration = false;
        return node;
    }

    Node* AddItem(Node* array, Type type)
    {
        if (!array || array->type != Array) { return nullptr; }
        Node* node = new Node();
        node->type = type;
        node->parent = array;
        array->items.push_back(node);
        return node;
    }

    Node* SetScalar(Node* node, Type type, double real, int64_t whole, const char* text)
    {
        if (!node) { return nullptr; }
        node->type = type;
        node->real = real;
        node->whole = whole;
        node->text = text ? text : "";
        return node;
    }

    bool IsScalar(const Node* node)
    {
        return node && node->type != Class && node->type != Array;
    }

    double RealOf(const Node* node)
    {
        if (!node) { return 0; }
        if (node->type == Float || node->type == Double) { return node->real; }
        if (node->type == Int || node->type == Int64 || node->type == Bool) { return (double)node->whole; }
        return 0;
    }

    int64_t WholeOf(const Node* node)
    {
        if (!node) { return 0; }
        if (node->type == Float || node->type == Double) { return (int64_t)node->real; }
        if (node->type == Int || node->type == Int64 || node->type == Bool) { return node->whole; }
        return 0;
    }

    const char* TextOf(const Node* node)
    {
        return node && node->type == Text ? node->text.c_str() : nullptr;
    }

    // Copies everything but the name and the owner, children and items deeply.
    void Assign(Node* target, const Node* source)
    {
        target->type = source->type;
        target->addon = source->addon;
        target->base = source->base;
        target->preDeclaration = source->preDeclaration;
        target->noParenthesisIfEmpty = source->noParenthesisIfEmpty;
        target->text = source->text;
        target->real = source->real;
        target->whole = source->whole;
        target->children.clear();
        target->items.clear();
        for (const Node* child : source->children)
        {
            Node* copy = new Node();
            copy->name = child->name;
            copy->parent = target;
            Assign(copy, child);
            target->children.push_back(copy);
        }
        for (const Node* item : source->items)
        {
            Node* copy = new Node();
            copy->parent = target;
            Assign(copy, item);
            target->items.push_back(copy);
        }
    }

    // Classes of the same name merge member by member; anything else is replaced in place or
    // appended. Replaced nodes are not freed, so handles the caller holds stay valid.
    void Merge(Node* target, const Node* source)
    {
        for (const Node* child : source->children)
        {
            Node* existing = FindOwn(target, child->name.c_str());
            if (existing && existing->type == Class && child->type == Class)
            {
                if (!child->base.empty()) { existing->base = child->base; }
                if (!child->preDeclaration) { existing->preDeclaration = false; }
                if (!child->addon.empty()) { existing->addon = child->addon; }
                Merge(existing, child);
            }
            else if (existing) { Assign(existing, child); }
            else { Assign(AddChild(target, child->name.c_str(), child->type), child); }
        }
    }

    // ---- Reading config text ----

    bool ReadNumber(const std::string& raw, double& real, int64_t& whole, Type& type)
    {
        if (raw.empty() || raw.find_first_not_of("0123456789+-.eE") != std::string::npos) { return false; }
        std::istringstream in(raw);
        in.imbue(std::locale::classic());
        if (raw.find_first_of(".eE") == std::string::npos)
        {
            in >> whole;
            type = (whole >= INT32_MIN && whole <= INT32_MAX) ? Int : Int64;
            if (in.fail()) { in.clear(); in.str(raw); type = Float; in >> real; whole = 0; }
        }
        else
        {
            type = Float;
            in >> real;
        }
        return !in.fail() && in.peek() == EOF;
    }

    struct Reader
    {
        std::string source;
        std::string fileName;
        size_t at = 0;
        int line = 1;
        bool failed = false;
        std::string addon;

        // A member read from the text is owned by the addon declared last before it in CfgPatches.
        Node* Add(Node* owner, const std::string& name, Type type)
        {
            if (owner->parent && !owner->parent->parent && strcasecmp(owner->name.c_str(), "CfgPatches") == 0 && type == Class) { addon = name; }
            Node* node = AddChild(owner, name.c_str(), type);
            if (node) { node->addon = addon; }
            return node;
        }

        bool End() const { return at >= source.size(); }
        char Peek() const { return End() ? '\0' : source[at]; }

        void Next()
        {
            if (source[at] == '\n') { line++; }
            at++;
        }

        void Skip()
        {
            while (!End())
            {
                char c = source[at];
                if (c == '/' && at + 1 < source.size() && source[at + 1] == '/')
                {
                    while (!End() && Peek() != '\n') { Next(); }
                }
                else if (c == '/' && at + 1 < source.size() && source[at + 1] == '*')
                {
                    Next(); Next();
                    while (!End() && !(Peek() == '*' && at + 1 < source.size() && source[at + 1] == '/')) { Next(); }
                    if (!End()) { Next(); Next(); }
                }
                else if (c == ' ' || c == '\t' || c == '\r' || c == '\n') { Next(); }
                else { break; }
            }
        }

        bool Fail(const std::string& message)
        {
            if (!failed) { Log(fileName + "(" + std::to_string(line) + "): " + message); }
            failed = true;
            return false;
        }

        bool Expect(char c)
        {
            Skip();
            if (Peek() != c) { return Fail(std::string("'") + c + "' expected"); }
            Next();
            return true;
        }

        std::string Word()
        {
            Skip();
            size_t start = at;
            while (!End() && (isalnum((unsigned char)Peek()) || Peek() == '_')) { Next(); }
            return source.substr(start, at - start);
        }

        // A quoted text ("" stands for a quote) or an unquoted word or number up to one of ends.
        bool Scalar(Node* node, const char* ends)
        {
            Skip();
            if (Peek() == '"')
            {
                std::string text;
                for (Next(); ; Next())
                {
                    if (End()) { return Fail("unterminated text"); }
                    if (Peek() == '"')
                    {
                        if (at + 1 < source.size() && source[at + 1] == '"') { Next(); }
                        else { Next(); break; }
                    }
                    text += Peek();
                }
                SetScalar(node, Text, 0, 0, text.c_str());
                return true;
            }
            size_t start = at;
            while (!End() && !strchr(ends, Peek()) && Peek() != '\n') { Next(); }
            std::string raw = source.substr(start, at - start);
            raw.erase(raw.find_last_not_of(" \t\r") + 1);
            if (raw.empty()) { return Fail("value expected"); }
            double real = 0;
            int64_t whole = 0;
            Type type = Text;
            if (raw == "true" || raw == "false") { SetScalar(node, Bool, 0, raw == "true", nullptr); }
            else if (ReadNumber(raw, real, whole, type)) { SetScalar(node, type, real, whole, nullptr); }
            else { SetScalar(node, Text, 0, 0, raw.c_str()); }
            return true;
        }

        // The items after an opening brace, up to and with the closing brace.
        bool Items(Node* array)
        {
            Skip();
            if (Peek() == '}') { Next(); return true; }
            while (true)
            {
                Skip();
                if (Peek() == '{')
                {
                    Next();
                    if (!Items(AddItem(array, Array))) { return false; }
                }
                else if (!Scalar(AddItem(array, Text), ",}")) { return false; }
                Skip();
                if (Peek() == ',') { Next(); continue; }
                return Expect('}');
            }
        }

        // The members of a class, up to its closing brace (or the end for the root).
        bool Body(Node* owner, bool root)
        {
            while (true)
            {
                Skip();
                if (End()) { return root ? true : Fail("'}' expected"); }
                if (Peek() == '}')
                {
                    if (root) { return Fail("unexpected '}'"); }
                    Next();
                    Skip();
                    if (Peek() == ';') { Next(); }
                    return true;
                }
                if (Peek() == '#')
                {
                    while (!End() && Peek() != '\n') { Next(); }
                    continue;
                }
                if (Peek() == ';') { Next(); continue; }
                std::string word = Word();
                if (word.empty()) { return Fail(std::string("unexpected '") + Peek() + "'"); }
                if (word == "class")
                {
                    std::string name = Word();
                    if (name.empty()) { return Fail("class name expected"); }
                    std::string base;
                    Skip();
                    if (Peek() == ':')
                    {
                        Next();
                        base = Word();
                        if (base.empty()) { return Fail("base class name expected"); }
                        Skip();
                    }
                    Node* node = Add(owner, name, Class);
                    node->base = base;
                    if (Peek() == ';')
                    {
                        Next();
                        node->preDeclaration = true;
                        continue;
                    }
                    if (!Expect('{') || !Body(node, false)) { return false; }
                    continue;
                }
                Skip();
                bool array = Peek() == '[';
                if (array && (!Expect('[') || !Expect(']'))) { return false; }
                Skip();
                if (Peek() == '+') { Next(); }
                if (!Expect('=')) { return false; }
                if (array)
                {
                    if (!Expect('{') || !Items(Add(owner, word, Array))) { return false; }
                }
                else if (!Scalar(Add(owner, word, Text), ";")) { return false; }
                if (!Expect(';')) { return false; }
            }
        }
    };

    bool ParseFile(Node* file, const char* fileName)
    {
        if (!file || !fileName || file->type != Class) { return false; }
        std::ifstream in(fileName, std::ios::binary);
        if (!in)
        {
            Log(std::string("Could not open ") + fileName);
            return false;
        }
        std::stringstream content;
        content << in.rdbuf();
        Reader reader;
        reader.source = content.str();
        reader.fileName = fileName;
        RootOf(file)->filePath = fileName;
        return reader.Body(file, true);
    }

    // ---- Writing config text ----

    std::string Number(double value, bool single)
    {
        std::string text;
        for (int precision = 1; precision <= 17; precision++)
        {
            std::ostringstream out;
            out.imbue(std::locale::classic());
            out.precision(precision);
            out << value;
            text = out.str();
            double back = 0;
            std::istringstream in(text);
            in.imbue(std::locale::classic());
            in >> back;
            if (single ? (float)back == (float)value : back == value) { break; }
        }
        // A point keeps the number a Float when it is read back.
        if (text.find_first_of(".eEn") == std::string::npos) { text += ".0"; }
        return text;
    }

    std::string ValueText(const Node* node)
    {
        switch (node->type)
        {
        case Text:
        {
            std::string text = "\"";
            for (char c : node->text) { text += c == '"' ? "\"\"" : std::string(1, c); }
            return text + "\"";
        }
        case Float: return Number(node->real, true);
        case Double: return Number(node->real, false);
        case Int:
        case Int64: return std::to_string(node->whole);
        case Bool: return node->whole ? "true" : "false";
        case Array:
        {
            std::string text = "{";
            for (size_t i = 0; i < node->items.size(); i++)
            {
                text += (i ? ", " : "") + ValueText(node->items[i]);
            }
            return text + "}";
        }
        default: return "\"\"";
        }
    }

    void WriteBody(std::ostream& out, const Node* owner, int depth)
    {
        std::string indent(depth, '\t');
        for (const Node* child : owner->children)
        {
            if (child->type == Class)
            {
                out << indent << "class " << child->name;
                if (!child->base.empty()) { out << ": " << child->base; }
                if (child->children.empty() && (child->preDeclaration || child->noParenthesisIfEmpty)) { out << ";\n"; }
                else if (child->children.empty()) { out << " {};\n"; }
                else
                {
                    out << "\n" << indent << "{\n";
                    WriteBody(out, child, depth + 1);
                    out << indent << "};\n";
                }
            }
            else
            {
                out << indent << child->name << (child->type == Array ? "[]" : "") << " = " << ValueText(child) << ";\n";
            }
        }
    }
}

// ---- Files, merging and logging ----

EXPORT Node* Create() { return new Node(); }

EXPORT int32_t CreateEvaluator(Node* file) { return file != nullptr; }

EXPORT int32_t Parse(Node* file, const char* fileName) { return ParseFile(file, fileName); }

EXPORT int32_t ReadCacheFile(Node* file, const char* fileName) { return ParseFile(file, fileName); }

EXPORT int32_t SetFilePath(Node* file, const char* filePath)
{
    if (!file) { return 0; }
    RootOf(file)->filePath = filePath ? filePath : "";
    return 1;
}

EXPORT int32_t Save(Node* file, const char* fileName)
{
    if (!file || !fileName) { return 0; }
    std::ofstream out(fileName, std::ios::binary);
    if (!out)
    {
        Log(std::string("Could not write ") + fileName);
        return 0;
    }
    WriteBody(out, file, 0);
    return out.good();
}

EXPORT int32_t Update(Node* file, Node* parent)
{
    if (!file || !parent) { return 0; }
    if (file != parent) { Merge(file, parent); }
    return 1;
}

EXPORT int32_t SetFile(Node* file, Node* parent)
{
    if (!file || !parent) { return 0; }
    RootOf(file)->filePath = RootOf(parent)->filePath;
    return 1;
}

EXPORT void OverrideDefaultLogger(LogFunction function) { logFunction = function; }

EXPORT void Logger(const char* message) { Log(message ? message : ""); }

// ---- Tree ----

EXPORT uint64_t GetEntryCount(Node* entry) { return entry && entry->type == Class ? entry->children.size() : 0; }

EXPORT Node* GetEntry(Node* entry, uint64_t index)
{
    return entry && index < entry->children.size() ? entry->children[index] : nullptr;
}

EXPORT int32_t HasClassChildren(Node* entry)
{
    if (!entry) { return 0; }
    for (Node* child : entry->children)
    {
        if (child->type == Class) { return 1; }
    }
    return 0;
}

EXPORT Node* FindEntry(Node* entry, const char* text) { return FindInherited(entry, text, 0); }

EXPORT Node* FindBase(Node* entry) { return ResolveBase(entry, 0); }

EXPORT Node* FindEntryNoInheritance(Node* entry, const char* text) { return FindOwn(entry, text); }

// A dotted path, each step looked up with inheritance.
EXPORT Node* FindEntryPath(Node* entry, const char* text)
{
    if (!entry || !text) { return nullptr; }
    std::stringstream path(text);
    std::string step;
    while (entry && std::getline(path, step, '.')) { entry = FindInherited(entry, step.c_str(), 0); }
    return entry;
}

EXPORT Node* FindParent(Node* entry) { return entry ? entry->parent : nullptr; }

EXPORT const char* GetName(Node* entry) { return entry ? entry->name.c_str() : nullptr; }

EXPORT const char* GetOwnerName(Node* entry) { return entry ? entry->addon.c_str() : nullptr; }

EXPORT const char* GetOwnerDebugName(Node* entry) { return entry ? RootOf(entry)->filePath.c_str() : nullptr; }

EXPORT int32_t IsArray(Node* entry) { return entry && entry->type == Array; }

EXPORT int32_t IsClass(Node* entry) { return entry && entry->type == Class; }

EXPORT Node* AddArray(Node* entry, const char* text) { return AddChild(entry, text, Array); }

EXPORT Node* AddClass(Node* entry, const char* text, const char* baseText, int32_t preDeclaration, int32_t guaranteeUnique, int32_t notDefined)
{
    (void)notDefined;
    Node* existing = FindOwn(entry, text);
    if (guaranteeUnique && existing && existing->type == Class) { return existing; }
    Node* node = AddChild(entry, text, Class);
    if (!node) { return nullptr; }
    node->base = baseText ? baseText : "";
    node->preDeclaration = preDeclaration != 0;
    return node;
}

EXPORT int32_t GetType(Node* entry) { return entry ? entry->type : Unknown; }

EXPORT int32_t SetNoParenthesisIfEmpty(Node* entry, int32_t value)
{
    if (!entry || entry->type != Class) { return 0; }
    entry->noParenthesisIfEmpty = value != 0;
    return 1;
}

EXPORT int32_t SetBaseClass(Node* entry, const char* baseClass)
{
    if (!entry || entry->type != Class) { return 0; }
    entry->base = baseClass ? baseClass : "";
    return 1;
}

EXPORT const char* GetBaseClass(Node* entry) { return entry && entry->type == Class ? entry->base.c_str() : nullptr; }

// ---- Values ----

EXPORT const char* GetTextValue(Node* entry) { return TextOf(entry); }
EXPORT const char* FindTextValue(Node* entry, const char* text) { return TextOf(FindInherited(entry, text, 0)); }
EXPORT Node* AddTextValue(Node* entry, const char* text, const char* value) { return SetScalar(AddChild(entry, text, Text), Text, 0, 0, value); }
EXPORT int32_t SetTextValue(Node* entry, const char* value) { return IsScalar(entry) && SetScalar(entry, Text, 0, 0, value); }

EXPORT float GetFloatValue(Node* entry) { return (float)RealOf(entry); }
EXPORT float FindFloatValue(Node* entry, const char* text) { return (float)RealOf(FindInherited(entry, text, 0)); }
EXPORT Node* AddFloatValue(Node* entry, const char* text, float value) { return SetScalar(AddChild(entry, text, Float), Float, value, 0, nullptr); }
EXPORT int32_t SetFloatValue(Node* entry, float value) { return IsScalar(entry) && SetScalar(entry, Float, value, 0, nullptr); }

EXPORT double GetDoubleValue(Node* entry) { return RealOf(entry); }
EXPORT double FindDoubleValue(Node* entry, const char* text) { return RealOf(FindInherited(entry, text, 0)); }
EXPORT Node* AddDoubleValue(Node* entry, const char* text, double value) { return SetScalar(AddChild(entry, text, Double), Double, value, 0, nullptr); }
EXPORT int32_t SetDoubleValue(Node* entry, double value) { return IsScalar(entry) && SetScalar(entry, Double, value, 0, nullptr); }

EXPORT int32_t GetIntValue(Node* entry) { return (int32_t)WholeOf(entry); }
EXPORT int32_t FindIntValue(Node* entry, const char* text) { return (int32_t)WholeOf(FindInherited(entry, text, 0)); }
EXPORT Node* AddIntValue(Node* entry, const char* text, int32_t value) { return SetScalar(AddChild(entry, text, Int), Int, 0, value, nullptr); }
EXPORT int32_t SetIntValue(Node* entry, int32_t value) { return IsScalar(entry) && SetScalar(entry, Int, 0, value, nullptr); }

EXPORT int64_t GetInt64Value(Node* entry) { return WholeOf(entry); }
EXPORT int64_t FindInt64Value(Node* entry, const char* text) { return WholeOf(FindInherited(entry, text, 0)); }
EXPORT Node* AddInt64Value(Node* entry, const char* text, int64_t value) { return SetScalar(AddChild(entry, text, Int64), Int64, 0, value, nullptr); }
EXPORT int32_t SetInt64Value(Node* entry, int64_t value) { return IsScalar(entry) && SetScalar(entry, Int64, 0, value, nullptr); }

EXPORT int32_t GetBooleanValue(Node* entry) { return WholeOf(entry) != 0; }
EXPORT int32_t FindBooleanValue(Node* entry, const char* text) { return WholeOf(FindInherited(entry, text, 0)) != 0; }
EXPORT Node* AddBooleanValue(Node* entry, const char* text, int32_t value) { return SetScalar(AddChild(entry, text, Bool), Bool, 0, value != 0, nullptr); }
EXPORT int32_t SetBooleanValue(Node* entry, int32_t value) { return IsScalar(entry) && SetScalar(entry, Bool, 0, value != 0, nullptr); }

// ---- Arrays: a nested array is an element of type Array with items of its own ----

EXPORT uint64_t GetSize(Node* entry) { return entry && entry->type == Array ? entry->items.size() : 0; }

EXPORT Node* GetArrayElement(Node* entry, uint64_t index)
{
    return entry && index < entry->items.size() ? entry->items[index] : nullptr;
}

EXPORT int32_t GetArrayElementType(Node* entry) { return entry ? entry->type : Unknown; }

EXPORT int32_t GetArrayElementItemCount(Node* entry) { return entry && entry->type == Array ? (int32_t)entry->items.size() : 0; }

EXPORT Node* GetArrayElementItem(Node* entry, int32_t index)
{
    return entry && index >= 0 && (size_t)index < entry->items.size() ? entry->items[index] : nullptr;
}

EXPORT Node* AddArrayElementItem(Node* entry) { return AddItem(entry, Array); }

EXPORT const char* GetArrayElementTextValue(Node* entry) { return TextOf(entry); }
EXPORT Node* AddTextArrayElement(Node* entry, const char* value) { return SetScalar(AddItem(entry, Text), Text, 0, 0, value); }
EXPORT Node* AddTextSubArrayElement(Node* entry, const char* value) { return AddTextArrayElement(entry, value); }

EXPORT float GetArrayElementFloatValue(Node* entry) { return (float)RealOf(entry); }
EXPORT Node* AddFloatArrayElement(Node* entry, float value) { return SetScalar(AddItem(entry, Float), Float, value, 0, nullptr); }
EXPORT Node* AddFloatSubArrayElement(Node* entry, float value) { return AddFloatArrayElement(entry, value); }

EXPORT double GetArrayElementDoubleValue(Node* entry) { return RealOf(entry); }
EXPORT Node* AddDoubleArrayElement(Node* entry, double value) { return SetScalar(AddItem(entry, Double), Double, value, 0, nullptr); }
EXPORT Node* AddDoubleSubArrayElement(Node* entry, double value) { return AddDoubleArrayElement(entry, value); }

EXPORT int32_t GetArrayElementIntValue(Node* entry) { return (int32_t)WholeOf(entry); }
EXPORT Node* AddIntArrayElement(Node* entry, int32_t value) { return SetScalar(AddItem(entry, Int), Int, 0, value, nullptr); }
EXPORT Node* AddIntSubArrayElement(Node* entry, int32_t value) { return AddIntArrayElement(entry, value); }

EXPORT int64_t GetArrayElementInt64Value(Node* entry) { return WholeOf(entry); }
EXPORT Node* AddInt64ArrayElement(Node* entry, int64_t value) { return SetScalar(AddItem(entry, Int64), Int64, 0, value, nullptr); }
EXPORT Node* AddInt64SubArrayElement(Node* entry, int64_t value) { return AddInt64ArrayElement(entry, value); }

EXPORT int32_t GetArrayElementBooleanValue(Node* entry) { return WholeOf(entry) != 0; }
EXPORT Node* AddBooleanArrayElement(Node* entry, int32_t value) { return SetScalar(AddItem(entry, Bool), Bool, 0, value != 0, nullptr); }
EXPORT Node* AddBooleanSubArrayElement(Node* entry, int32_t value) { return AddBooleanArrayElement(entry, value); }
