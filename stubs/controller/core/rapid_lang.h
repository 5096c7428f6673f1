// Plain stand-in of a robot controller (not the real controller): the small RAPID language engine
// (parser, queries, built-in tables, symbol search, validation, templates, text helpers).
// Pure C++17 on UTF-8 text with '\n' line ends; no dependency on the model, so it builds alone.
#pragma once
#include <memory>
#include <string>
#include <vector>

namespace rapid {

// ---- numbers crossing the boundary (the managed enums' values) ----
enum ObjType {
    OT_None = 0, OT_End = 2, OT_Module = 3, OT_ConstDecl = 4, OT_VarDecl = 5, OT_PersDecl = 6,
    OT_FuncDecl = 7, OT_ProcDecl = 8, OT_TrapDecl = 9, OT_ReqParam = 10, OT_OptParam = 11, OT_AltParam = 12,
    OT_Label = 13, OT_Return = 14, OT_Raise = 15, OT_Retry = 16, OT_Trynext = 17, OT_Exit = 19, OT_Goto = 20,
    OT_Assign = 21, OT_If = 22, OT_CompactIf = 23, OT_While = 24, OT_For = 25, OT_Test = 26, OT_ProcCall = 27,
    OT_ElseIf = 28, OT_Case = 29, OT_ReqArg = 30, OT_OptArg = 31, OT_Expression = 33, OT_Literal = 34,
    OT_DataRef = 35, OT_ObjectName = 36, OT_NameRef = 37, OT_DataType = 39, OT_Dims = 40, OT_Comment = 41,
    OT_Alias = 43, OT_Record = 44, OT_RecordComp = 45
};
enum ExpType { ET_None = 0, ET_Literal = 1, ET_LiteralAggregate = 2, ET_Aggregate = 3, ET_Entire = 4,
               ET_Component = 5, ET_Element = 6, ET_Function = 7, ET_Expression = 8 };
enum SymType { ST_None = 0, ST_Atomic = 1, ST_Record = 2, ST_Alias = 4, ST_RecordComp = 8, ST_Constant = 16,
               ST_Variable = 32, ST_Persistent = 64, ST_Parameter = 128, ST_Label = 256, ST_For = 512,
               ST_Function = 1024, ST_Procedure = 2048, ST_Trap = 4096, ST_Module = 8192, ST_Task = 16384 };
enum ListType { LT_Statements = 1, LT_Backward = 2, LT_Error = 3, LT_Undo = 4, LT_TypeDecls = 5,
                LT_DataDecls = 6, LT_ParamDecls = 7, LT_RoutineDecls = 8, LT_Attributes = 9 };
enum Mode { MODE_None = 0, MODE_In = 1, MODE_Var = 2, MODE_Pers = 4, MODE_InOut = 8, MODE_Ref = 16 };
enum Storage { STOR_Loaded = 0, STOR_Installed = 1, STOR_Builtin = 2 };
enum ModAttr { MA_SysModule = 1, MA_Encoded = 2, MA_NoView = 4, MA_NoStepIn = 8, MA_ViewOnly = 16, MA_ReadOnly = 32 };
enum Dest { DEST_Inner = 0, DEST_Outer = 1, DEST_Outer2 = 2, DEST_Before = 3, DEST_After = 4,
            DEST_Statement = 5, DEST_InnerStatement = 6 };
enum BuildStatus { BUILD_OK = 0, BUILD_SyntaxErrors = 1, BUILD_SemanticErrors = 2 };
enum Validation { VAL_Valid = 0, VAL_Invalid = 1, VAL_SyntaxError = 2, VAL_UnknownType = 3 };

// ---- text coordinates: rows/columns 1-based, end inclusive; columns count UTF-16 units ----
struct Pos { int row = 0, col = 0; };
struct Range {
    int sr = 0, sc = 0, er = 0, ec = 0;   // absent = 0,0,0,0
    bool absent() const { return sr == 0 && sc == 0 && er == 0 && ec == 0; }
    bool contains(Pos p) const;           // p inside [start, end] (ends -1 = open)
    bool covers(const Range& r) const;    // r inside this
};

// ---- parse tree ----
struct Node {
    int type = OT_None;         // ObjType
    Range range;                // whole extent (for a routine PROC..ENDPROC; for a statement incl. ';')
    Range part[10];             // GetObjectChildren slots P1..P10 in the managed wrappers' order (absent = 0,0,0,0)
    std::string name;           // declared name; called routine (ProcCall); label; FOR variable; \Name of opt. arg
    std::string dataType;       // declared/returned/parameter/component type; for expressions the known type or ""
    std::string text;           // source text of the node when short (whole expressions, arguments, init values)
    int expType = ET_None;      // ObjectExpType, for expression nodes and arguments
    bool local = false, taskPers = false;  // LOCAL / TASK prefixes
    std::vector<int> dims;      // array sizes of a declaration (-1 = '*' conformant), empty = scalar
    // parameters: argNo/altNo (1-based), required (not '\'), mode (Mode bits), isSwitch
    // arguments:  argNo/altNo of the matched parameter (0 if unknown), required = not '\'
    int argNo = 0, altNo = 0, mode = MODE_None;
    bool required = true, isSwitch = false;
    Node* parent = nullptr;
    std::vector<std::unique_ptr<Node>> owned;   // every child node, in text order
    // lists (non-owning) named by RobObjectListType:
    std::vector<Node*> statements, backward, error, undo;          // 1..4 (IF: THEN list; TEST/ELSEIF/CASE: their body)
    std::vector<Node*> typeDecls, dataDecls, paramDecls, routineDecls;  // 5..8 (record components in dataDecls)
    std::vector<Node*> elseifs, elseStmts, cases;   // IF: ELSEIF parts, ELSE list; TEST: CASE parts, DEFAULT list
    std::vector<Node*> args;        // ProcCall: ReqArg/OptArg nodes; OptParam: its AltParam alternatives
    std::vector<Node*> exprs;       // expression children (conditions, FOR from/to/step, argument values, init value; operands)
    bool isStatement() const;       // one of the statement ObjTypes (13..29 minus parts)
    bool isRoutine() const { return type == OT_ProcDecl || type == OT_FuncDecl || type == OT_TrapDecl; }
    bool isData() const { return type == OT_ConstDecl || type == OT_VarDecl || type == OT_PersDecl; }
};

struct Diag { int row = 0, col = 0, code = 0; std::string msg; };   // code 40001 syntax, 40002 unknown procedure, 40003 unknown data type

struct Module {
    std::string name;
    int attributes = 0;          // ModAttr bits from the header (Encoded is never set by the parser)
    std::unique_ptr<Node> root;  // type OT_Module; range = whole module; parts as ObjectChildrenModule reads them
    std::vector<Diag> syntaxErrors;   // empty = parsed cleanly
    bool hasModuleHeader = false;
};

// Parses module text (UTF-8, "\n" or "\r\n"). Always returns a module (possibly partial) plus its errors.
std::shared_ptr<Module> parseModule(const std::string& text);

// ---- queries on a parsed module ----
const Node* objectAt(const Module& m, Pos p);                  // innermost node containing p (nullptr: none)
const Node* objectCovering(const Module& m, const Range& r);   // node whose range == r, else innermost covering r
const Node* objectAtDest(const Module& m, Pos p, int dest);    // per ObjectDestination (Dest), nullptr: none
const Node* statementAt(const Module& m, Pos p);               // innermost statement containing p
const Node* routineAt(const Module& m, Pos p);                 // routine declaration containing p
const Node* findRoutine(const Module& m, const std::string& name);   // case-insensitive
const Node* findDecl(const Module& m, const std::string& name, const Node* routine = nullptr); // routine locals/params first, then module level (data, types, routines)
struct ListPos { const std::vector<Node*>* list = nullptr; int listType = 0; int index = 0; int length = 0; };
ListPos listOf(const Node* n);              // list holding n (statement, declaration, ...), index 1-based; list==nullptr: none
const Node* firstStatement(const Node* routine);   // first executable statement of a routine body (nullptr: empty)
const Node* nextStatement(const Node* stmt);       // next statement in text order within its routine, descending into bodies (nullptr: end)
const std::vector<Node*>* listByType(const Node* n, int listType);  // RobObjectListType list of n, nullptr if n has none
Range listRange(const std::vector<Node*>& list);    // from first start to last end; absent if empty
struct Token { Range range; std::string text; };
bool tokenAt(const std::string& text, Pos p, Token& out);   // word/number/string/operator token at p
Range statementsRange(const Module& m, const Range& r);     // whole statements touched by r, in one list; absent: none

// ---- text helpers (G, F, D use these) ----
std::string normalizeNewlines(const std::string& text);     // "\r\n" and "\r" -> "\n"
int rowCount(const std::string& text);                      // lines (a final "\n" does not open a new line)
int maxLineLength(const std::string& text);                 // in UTF-16 units
bool offsetOf(const std::string& text, Pos p, size_t& off); // byte offset of (row,col); col = len+1 is the line end; false if outside
Pos posOf(const std::string& text, size_t off);             // row/col of a byte offset
bool getRange(const std::string& text, const Range& r, std::string& out);   // inclusive, -1 ends; false if outside
// ReplaceMode 0 replace [r], 1 insert before r start, 2 insert after r end. When repl ends with "\n",
// the range end counts the line terminator as the column after its last character.
bool replaceRange(std::string& text, const Range& r, const std::string& repl, int replaceMode = 0);
bool searchText(const std::string& text, Pos from, const std::string& needle, Pos& found);
bool ieq(const std::string& a, const std::string& b);       // ASCII case-insensitive equality
std::string upper(const std::string& s);

// ---- built-in tables ----
struct TypeInfo {
    std::string name; bool record = false;
    std::vector<std::pair<std::string, std::string>> comps;  // (component name, type)
    std::string defaultValue;                                // literal, e.g. "0", "FALSE", "\"\"", "[0,0,0]"
};
const std::vector<TypeInfo>& builtinTypes();
const TypeInfo* builtinType(const std::string& name);         // case-insensitive; nullptr: not built-in
struct ParamInfo {
    std::string name, type;
    int argNo = 0, altNo = 0;     // 1-based; alternatives ('|') share argNo and count altNo 1..n
    bool required = true, isSwitch = false; int mode = MODE_In; int dims = 0;
};
struct InstrInfo { std::string name; bool function = false; std::string returnType; std::vector<ParamInfo> params; };
const std::vector<InstrInfo>& builtinInstructions();          // procedures and functions
const InstrInfo* builtinInstruction(const std::string& name); // case-insensitive; nullptr: none
struct BuiltinData { std::string name, type; int symbolType = ST_Constant; std::string value; };
const std::vector<BuiltinData>& builtinData();   // predefined data objects (tool0, wobj0, load0, v100.., z10.., fine)
struct PickHead { std::string headline; int listNo = 0; };
struct PickItem { std::string name, instruction; int parameter = 0, alternative = 0, keyword = 0; };
const std::vector<PickHead>& pickListHeads();
bool pickList(int listNo, std::vector<PickItem>& out);        // false: unknown list
// Preferable data types for a parameter of an instruction: (name, type) pairs; false: unknown instr/param.
bool preferableTypes(const std::string& instr, const std::string& param,
                     std::vector<std::pair<std::string, std::string>>& out);
bool isReservedWord(const std::string& w);

// ---- scope, symbols and search ----
struct ScopeModule { std::string task, module; const Module* mod = nullptr; bool installed = false; };
using Scope = std::vector<ScopeModule>;   // the modules of one or more tasks (built-ins are implicit)

struct Symbol {
    std::string url, name;            // url: "RAPID/<task>/<module>/<symbol>[/<part>]", built-ins "RAPID/<name>"
    int symbolType = ST_None;
    std::string dataType, dataTypeUrl;   // dataTypeUrl "RAPID/num" or "RAPID/<task>/<module>/<type>"
    int dimension = 0, dims[3] = {0, 0, 0};
    bool local = false, required = false, readOnly = false;
    int argNo = 0, altNo = 0, mode = MODE_None, storage = STOR_Loaded;
    int moduleAttrs = 0;              // module symbols: ModAttr bits
    std::string task, module;         // empty for built-ins
    const Node* node = nullptr;       // declaration node (nullptr for built-ins/modules/tasks)
    const ScopeModule* where = nullptr;
};
struct SearchQuery {                  // SearchPropertiesLimited + the extra inputs
    int types = 0;                    // SymType flags, 0 = all
    int method = 1;                   // Block=1, Scope=2, Stack=3 (Stack treated as Scope)
    unsigned line = 0, column = 0;    // position inside the block (0 = whole block)
    bool recursive = true, local = true, global = true, builtin = true, installed = true;
    bool readOnly = true, readWrite = true;
    int blockType = 255;              // SymbolSearchBlockType flags
    std::string blockUrl;             // absolute or relative; "RAPID", task, module or routine
    std::string dataType;             // "" = any
    std::string regex;                // "" = any; ECMAScript, whole name, case-insensitive unless caseSensitive
    bool caseSensitive = false;
};
enum SearchResult { SEARCH_OK = 0, SEARCH_NoBlock = 1, SEARCH_BadRegex = 2 };
// Blocks: "RAPID" (tasks, built-ins; recursive: modules and their symbols), "RAPID/<task>", "RAPID/<task>/<module>",
// "RAPID/<task>/<module>/<routine>" and "RAPID/<built-in routine>" (parameters, last first). Scope method adds what is
// visible from the block (global symbols of the task's other modules, built-ins); Block method only the block.
int search(const Scope& scope, const SearchQuery& q, std::vector<Symbol>& out);
std::string relativeUrl(const std::string& url);    // part from the first segment "RAPID" on; "" if none
// Looks up "RAPID/<type>", "RAPID/<task>", "RAPID/<task>/<module>", ".../<symbol>", ".../<routine>/<param|local>",
// ".../<record>/<component>". false: not found.
bool lookup(const Scope& scope, const std::string& url, Symbol& out);
bool recordComponents(const Scope& scope, const std::string& typeUrl, std::vector<Symbol>& out);  // false: no record
bool routineParameters(const Scope& scope, const std::string& routineUrl, std::vector<Symbol>& out); // false: no routine; last parameter first (callers reverse)
// Parameters of a routine called by name: built-in instruction/function, else a routine of m, else one of
// the scope (first hit). false: unknown routine.
bool routineSignature(const Scope* scope, const Module* m, const std::string& name, InstrInfo& out);
// Arguments of a procedure call node matched to the callee's parameters (argNo/altNo 0 when unmatched);
// range of each argument: required = its expression, optional = from '\' to the end of its value.
struct ArgInfo { int argNo = 0, altNo = 0; Range range; std::string name; bool required = true; };
std::vector<ArgInfo> callArguments(const Scope* scope, const Module& m, const Node* call);
// A data type by name: built-in, or a RECORD/ALIAS of the scope (aliases followed to their base).
struct TypeDesc {
    std::string name, url;            // resolved (base) type name and its url ("RAPID/num", "RAPID/T/M/rec")
    int symbolType = ST_None;         // ST_Atomic / ST_Record / ST_Alias (of the name asked for)
    bool record = false;
    std::vector<std::pair<std::string, std::string>> comps;
    std::string defaultValue;         // literal for templates
};
bool resolveType(const Scope* scope, const std::string& name, TypeDesc& out);   // false: unknown type
// Data type of an identifier visible from module m (scope for user records): "" if unknown.
std::string symbolDataType(const Scope& scope, const ScopeModule& m, const Node* routine, const std::string& name);

// ---- build check ----
std::vector<Diag> checkModule(const Scope& scope, const ScopeModule& m);   // semantic errors of one module
int buildStatus(const Scope& scope, std::vector<std::pair<const ScopeModule*, Diag>>* all = nullptr);

// ---- validation: type name, value text; component = offending component name on Invalid ----
int validate(const Scope* scope, const std::string& type, const std::string& value, std::string& component);

// ---- templates ----
// Instruction template lines with "<EXP>"/"<ARG>" for required args; param/alt (>0) choose an optional
// argument or alternative to include. selected: index of the preselected line (-1 none). false: unknown.
bool instructionTemplate(const Scope* scope, const std::string& instr, int param, int alt,
                         std::vector<std::string>& lines, int& selected);
bool dataTypeTemplate(const Scope* scope, const std::string& type, std::string& decl);  // "VAR <type> <ID>:=<default>;"
struct RuleArg {
    int argNo = 0; bool required = true; std::string argName, argSym; int declare = 0;
    std::string objType, dataType, dataValue;
};
bool instructionRules(const Scope* scope, const std::string& instr, int param, int alt, std::vector<RuleArg>& out);

} // namespace rapid
