// Plain stand-in of a robot controller (not the real controller): the small built-in tables of the RAPID
// engine (data types, instructions and functions, predefined data, pick lists, reserved words).
#include "rapid_lang.h"

namespace rapid {

const std::vector<TypeInfo>& builtinTypes() {
    static const std::vector<TypeInfo> types = {
        {"num", false, {}, "0"},
        {"bool", false, {}, "FALSE"},
        {"string", false, {}, "\"\""},
        {"switch", false, {}, ""},
        {"signaldi", false, {}, ""},
        {"signaldo", false, {}, ""},
        {"pos", true, {{"x", "num"}, {"y", "num"}, {"z", "num"}}, "[0,0,0]"},
        {"orient", true, {{"q1", "num"}, {"q2", "num"}, {"q3", "num"}, {"q4", "num"}}, "[1,0,0,0]"},
        {"confdata", true, {{"cf1", "num"}, {"cf4", "num"}, {"cf6", "num"}, {"cfx", "num"}}, "[0,0,0,0]"},
        {"extjoint", true, {{"eax_a", "num"}, {"eax_b", "num"}, {"eax_c", "num"}, {"eax_d", "num"}, {"eax_e", "num"},
                            {"eax_f", "num"}}, "[9E9,9E9,9E9,9E9,9E9,9E9]"},
        {"robtarget", true, {{"trans", "pos"}, {"rot", "orient"}, {"robconf", "confdata"}, {"extax", "extjoint"}},
         "[[0,0,0],[1,0,0,0],[0,0,0,0],[9E9,9E9,9E9,9E9,9E9,9E9]]"},
        {"robjoint", true, {{"rax_1", "num"}, {"rax_2", "num"}, {"rax_3", "num"}, {"rax_4", "num"}, {"rax_5", "num"},
                            {"rax_6", "num"}}, "[0,0,0,0,0,0]"},
        {"jointtarget", true, {{"robax", "robjoint"}, {"extax", "extjoint"}},
         "[[0,0,0,0,0,0],[9E9,9E9,9E9,9E9,9E9,9E9]]"},
        {"pose", true, {{"trans", "pos"}, {"rot", "orient"}}, "[[0,0,0],[1,0,0,0]]"},
        {"loaddata", true, {{"mass", "num"}, {"cog", "pos"}, {"aom", "orient"}, {"ix", "num"}, {"iy", "num"},
                            {"iz", "num"}}, "[0.001,[0,0,0.001],[1,0,0,0],0,0,0]"},
        {"tooldata", true, {{"robhold", "bool"}, {"tframe", "pose"}, {"tload", "loaddata"}},
         "[TRUE,[[0,0,0],[1,0,0,0]],[0.001,[0,0,0.001],[1,0,0,0],0,0,0]]"},
        {"wobjdata", true, {{"robhold", "bool"}, {"ufprog", "bool"}, {"ufmec", "string"}, {"uframe", "pose"},
                            {"oframe", "pose"}}, "[FALSE,TRUE,\"\",[[0,0,0],[1,0,0,0]],[[0,0,0],[1,0,0,0]]]"},
        {"speeddata", true, {{"v_tcp", "num"}, {"v_ori", "num"}, {"v_leax", "num"}, {"v_reax", "num"}},
         "[1000,500,5000,1000]"},
        {"zonedata", true, {{"finep", "bool"}, {"pzone_tcp", "num"}, {"pzone_ori", "num"}, {"pzone_eax", "num"},
                            {"zone_ori", "num"}, {"zone_leax", "num"}, {"zone_reax", "num"}}, "[FALSE,10,15,15,1.5,15,1.5]"},
    };
    return types;
}

const TypeInfo* builtinType(const std::string& name) {
    for (auto& t : builtinTypes()) if (ieq(t.name, name)) return &t;
    return nullptr;
}

// params: name, type, argNo, altNo, required, switch, mode
static ParamInfo P(const char* n, const char* t, int arg, int alt = 0, bool req = true, int mode = MODE_In) {
    ParamInfo p; p.name = n; p.type = t; p.argNo = arg; p.altNo = alt; p.required = req; p.mode = mode;
    p.isSwitch = std::string(t) == "switch";
    return p;
}
static std::vector<ParamInfo> move(const char* target, bool circ, bool absj) {
    std::vector<ParamInfo> v{P("Conc", "switch", 1, 0, false)};
    int a = 2;
    if (circ) v.push_back(P("CirPoint", "robtarget", a++));
    v.push_back(P(absj ? "ToJointPos" : "ToPoint", target, a++));
    if (absj) v.push_back(P("NoEOffs", "switch", a++, 0, false));
    v.push_back(P("Speed", "speeddata", a++));
    v.push_back(P("V", "num", a, 1, false));
    v.push_back(P("T", "num", a++, 2, false));
    v.push_back(P("Zone", "zonedata", a++));
    v.push_back(P("Tool", "tooldata", a++, 0, true, MODE_Pers));
    v.push_back(P("WObj", "wobjdata", a++, 0, false, MODE_Pers));
    return v;
}

const std::vector<InstrInfo>& builtinInstructions() {
    static const std::vector<InstrInfo> list = {
        {"MoveJ", false, "", move("robtarget", false, false)},
        {"MoveL", false, "", move("robtarget", false, false)},
        {"MoveC", false, "", move("robtarget", true, false)},
        {"MoveAbsJ", false, "", move("jointtarget", false, true)},
        {"TPWrite", false, "", {P("String", "string", 1), P("Num", "num", 2, 1, false), P("Bool", "bool", 2, 2, false),
                                P("Pos", "pos", 2, 3, false), P("Orient", "orient", 2, 4, false)}},
        {"TPErase", false, "", {}},
        {"WaitTime", false, "", {P("InPos", "switch", 1, 0, false), P("Time", "num", 2)}},
        {"Set", false, "", {P("Signal", "signaldo", 1, 0, true, MODE_Var)}},
        {"Reset", false, "", {P("Signal", "signaldo", 1, 0, true, MODE_Var)}},
        {"SetDO", false, "", {P("SDelay", "num", 1, 0, false), P("Signal", "signaldo", 2, 0, true, MODE_Var), P("Value", "num", 3)}},
        {"WaitDI", false, "", {P("Signal", "signaldi", 1, 0, true, MODE_Var), P("Value", "num", 2)}},
        {"Incr", false, "", {P("Name", "num", 1, 0, true, MODE_InOut)}},
        {"Decr", false, "", {P("Name", "num", 1, 0, true, MODE_InOut)}},
        {"Stop", false, "", {P("NoRegain", "switch", 1, 0, false)}},
        {"Abs", true, "num", {P("Value", "num", 1)}},
        {"Offs", true, "robtarget", {P("Point", "robtarget", 1), P("XOffset", "num", 2), P("YOffset", "num", 3),
                                     P("ZOffset", "num", 4)}},
        {"NumToStr", true, "string", {P("Val", "num", 1), P("Dec", "num", 2)}},
    };
    return list;
}

const InstrInfo* builtinInstruction(const std::string& name) {
    for (auto& i : builtinInstructions()) if (ieq(i.name, name)) return &i;
    return nullptr;
}

// predefined data objects (installed with the system), used by search, lookup and argument rules
const std::vector<BuiltinData>& builtinData() {
    static const std::vector<BuiltinData> list = {
        {"v1000", "speeddata", ST_Constant, "[1000,500,5000,1000]"}, {"v100", "speeddata", ST_Constant, "[100,500,5000,1000]"},
        {"v500", "speeddata", ST_Constant, "[500,500,5000,1000]"}, {"vmax", "speeddata", ST_Constant, "[5000,500,5000,1000]"},
        {"z50", "zonedata", ST_Constant, "[FALSE,50,75,75,7.5,75,7.5]"}, {"z10", "zonedata", ST_Constant, "[FALSE,10,15,15,1.5,15,1.5]"},
        {"fine", "zonedata", ST_Constant, "[TRUE,0,0,0,0,0,0]"},
        {"tool0", "tooldata", ST_Persistent, "[TRUE,[[0,0,0],[1,0,0,0]],[0.001,[0,0,0.001],[1,0,0,0],0,0,0]]"},
        {"wobj0", "wobjdata", ST_Persistent, "[FALSE,TRUE,\"\",[[0,0,0],[1,0,0,0]],[[0,0,0],[1,0,0,0]]]"},
        {"load0", "loaddata", ST_Persistent, "[0.001,[0,0,0.001],[1,0,0,0],0,0,0]"},
    };
    return list;
}

const std::vector<PickHead>& pickListHeads() {
    static const std::vector<PickHead> heads = {
        {"Common", 1}, {"Prog.Flow", 2}, {"Various", 3}, {"Motion&Proc", 5}, {"I/O", 6}, {"Communicate", 7}, {"Math", 11}};
    return heads;
}

bool pickList(int listNo, std::vector<PickItem>& out) {
    static const struct { int list; const char* name; const char* instr; int par, alt, kw; } items[] = {
        {1, ":=", ":=", 0, 0, 1}, {1, "Compact IF", "IF", 0, 0, 1}, {1, "FOR", "FOR", 0, 0, 1}, {1, "IF", "IF", 0, 0, 1},
        {1, "MoveAbsJ", "MoveAbsJ", 0, 0, 0}, {1, "MoveC", "MoveC", 0, 0, 0}, {1, "MoveJ", "MoveJ", 0, 0, 0},
        {1, "MoveL", "MoveL", 0, 0, 0}, {1, "ProcCall", "ProcCall", 0, 0, 1}, {1, "Reset", "Reset", 0, 0, 0},
        {1, "RETURN", "RETURN", 0, 0, 1}, {1, "Set", "Set", 0, 0, 0},
        {2, "EXIT", "EXIT", 0, 0, 1}, {2, "FOR", "FOR", 0, 0, 1}, {2, "GOTO", "GOTO", 0, 0, 1}, {2, "IF", "IF", 0, 0, 1},
        {2, "Label", "Label", 0, 0, 1}, {2, "RETURN", "RETURN", 0, 0, 1}, {2, "Stop", "Stop", 0, 0, 0},
        {2, "TEST", "TEST", 0, 0, 1}, {2, "WaitTime", "WaitTime", 0, 0, 0}, {2, "WHILE", "WHILE", 0, 0, 1},
        {3, ":=", ":=", 0, 0, 1}, {3, "Decr", "Decr", 0, 0, 0}, {3, "Incr", "Incr", 0, 0, 0},
        {3, "WaitDI", "WaitDI", 0, 0, 0}, {3, "WaitTime", "WaitTime", 0, 0, 0}, {3, "WaitTime\\InPos", "WaitTime", 1, 0, 0},
        {5, "MoveAbsJ", "MoveAbsJ", 0, 0, 0}, {5, "MoveC", "MoveC", 0, 0, 0}, {5, "MoveJ", "MoveJ", 0, 0, 0},
        {5, "MoveL", "MoveL", 0, 0, 0}, {5, "MoveL\\WObj", "MoveL", 7, 0, 0},
        {6, "Reset", "Reset", 0, 0, 0}, {6, "Set", "Set", 0, 0, 0}, {6, "SetDO", "SetDO", 0, 0, 0}, {6, "WaitDI", "WaitDI", 0, 0, 0},
        {7, "TPErase", "TPErase", 0, 0, 0}, {7, "TPWrite", "TPWrite", 0, 0, 0}, {7, "TPWrite\\Num", "TPWrite", 2, 1, 0},
        {7, "TPWrite\\Bool", "TPWrite", 2, 2, 0},
        {11, ":=", ":=", 0, 0, 1}, {11, "Decr", "Decr", 0, 0, 0}, {11, "Incr", "Incr", 0, 0, 0}};
    bool known = false;
    for (auto& h : pickListHeads()) known = known || h.listNo == listNo;
    if (!known) return false;
    out.clear();
    for (auto& i : items)
        if (i.list == listNo) out.push_back(PickItem{i.name, i.instr, i.par, i.alt, i.kw});
    return true;
}

bool preferableTypes(const std::string& instr, const std::string& param,
                     std::vector<std::pair<std::string, std::string>>& out) {
    const InstrInfo* in = builtinInstruction(instr);
    if (!in) return false;
    out.clear();
    for (auto& p : in->params)
        if (ieq(p.name, param)) {
            const TypeInfo* t = builtinType(p.type);
            out.emplace_back(p.type, t && t->record ? "record" : "atomic");
        }
    return !out.empty();
}

bool isReservedWord(const std::string& w) {
    static const char* words[] = {"ALIAS", "AND", "BACKWARD", "CASE", "CONNECT", "CONST", "DEFAULT", "DIV", "DO",
        "ELSE", "ELSEIF", "ENDFOR", "ENDFUNC", "ENDIF", "ENDMODULE", "ENDPROC", "ENDRECORD", "ENDTEST", "ENDTRAP",
        "ENDWHILE", "ERROR", "EXIT", "FALSE", "FOR", "FROM", "FUNC", "GOTO", "IF", "INOUT", "LOCAL", "MOD", "MODULE",
        "NOSTEPIN", "NOT", "NOVIEW", "OR", "PERS", "PROC", "RAISE", "READONLY", "RECORD", "RETRY", "RETURN", "STEP",
        "SYSMODULE", "TASK", "TEST", "THEN", "TO", "TRAP", "TRUE", "TRYNEXT", "UNDO", "VAR", "VIEWONLY", "WHILE",
        "WITH", "XOR"};
    for (auto x : words) if (ieq(w, x)) return true;
    return false;
}

} // namespace rapid
