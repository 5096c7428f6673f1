// Plain stand-in of a robot controller (not the real controller): data validation and the instruction,
// data declaration and argument-rule templates of the RAPID engine.
#include "rapid_lang.h"
#include <cctype>

namespace rapid {

namespace {

struct LVal { char k = 0; std::vector<LVal> items; };   // 'n' num, 's' string, 'b' bool, 'a' aggregate

void ws(const std::string& s, size_t& i) { while (i < s.size() && std::isspace((unsigned char)s[i])) i++; }

bool lit(const std::string& s, size_t& i, LVal& v) {
    ws(s, i);
    if (i >= s.size()) return false;
    char c = s[i];
    if (c == '[') {
        i++; v.k = 'a';
        ws(s, i);
        if (i < s.size() && s[i] == ']') { i++; return true; }
        for (;;) {
            LVal e;
            if (!lit(s, i, e)) return false;
            v.items.push_back(e);
            ws(s, i);
            if (i < s.size() && s[i] == ',') { i++; continue; }
            if (i < s.size() && s[i] == ']') { i++; return true; }
            return false;
        }
    }
    if (c == '"') {
        for (i++; i < s.size(); i++)
            if (s[i] == '"') { if (i + 1 < s.size() && s[i + 1] == '"') i++; else { i++; v.k = 's'; return true; } }
        return false;
    }
    if (c == '-' || c == '+' || c == '.' || std::isdigit((unsigned char)c)) {
        size_t b = i;
        if (c == '-' || c == '+') i++;
        size_t d = i;
        while (i < s.size() && (std::isdigit((unsigned char)s[i]) || s[i] == '.')) i++;
        if (i == d || s.find("..", d) < i) return false;
        if (i < s.size() && (s[i] == 'E' || s[i] == 'e')) {
            i++;
            if (i < s.size() && (s[i] == '+' || s[i] == '-')) i++;
            size_t x = i;
            while (i < s.size() && std::isdigit((unsigned char)s[i])) i++;
            if (i == x) return false;
        }
        v.k = 'n';
        return i > b;
    }
    if (std::isalpha((unsigned char)c)) {
        size_t b = i;
        while (i < s.size() && (std::isalnum((unsigned char)s[i]) || s[i] == '_')) i++;
        std::string w = s.substr(b, i - b);
        if (ieq(w, "TRUE") || ieq(w, "FALSE")) { v.k = 'b'; return true; }
    }
    return false;
}

bool conforms(const Scope* scope, const LVal& v, const std::string& type, const std::string& comp, std::string& bad) {
    TypeDesc td;
    if (!resolveType(scope, type, td)) { bad = comp; return false; }
    if (td.record) {
        if (v.k != 'a' || v.items.size() != td.comps.size()) { bad = comp; return false; }
        for (size_t k = 0; k < td.comps.size(); k++)
            if (!conforms(scope, v.items[k], td.comps[k].second, td.comps[k].first, bad)) return false;
        return true;
    }
    char want = ieq(td.name, "num") ? 'n' : ieq(td.name, "bool") ? 'b' : ieq(td.name, "string") ? 's' : 0;
    if (v.k != want) { bad = comp; return false; }
    return true;
}

bool includes(const ParamInfo& p, int param, int alt) {
    return p.required || (p.argNo == param && (p.altNo == alt || (alt == 0 && p.altNo <= 1)));
}

std::string defaultOf(const Scope* scope, const std::string& type) {
    TypeDesc td;
    return resolveType(scope, type, td) ? td.defaultValue : "";
}

} // namespace

int validate(const Scope* scope, const std::string& type, const std::string& value, std::string& component) {
    TypeDesc td;
    if (!resolveType(scope, type, td)) return VAL_UnknownType;
    LVal v;
    size_t i = 0;
    if (!lit(value, i, v)) return VAL_SyntaxError;
    ws(value, i);
    if (i != value.size()) return VAL_SyntaxError;
    return conforms(scope, v, type, td.name, component) ? VAL_Valid : VAL_Invalid;
}

bool instructionTemplate(const Scope* scope, const std::string& instr, int param, int alt,
                         std::vector<std::string>& lines, int& selected) {
    InstrInfo sig;
    if (!routineSignature(scope, nullptr, instr, sig)) return false;
    std::string text = sig.name;
    std::string args;
    bool first = true;
    for (auto& p : sig.params) {
        if (!includes(p, param, alt)) continue;
        if (sig.function) args += std::string(first ? "" : ",") + (p.required ? "<EXP>" : "\\" + p.name + (p.isSwitch ? "" : ":=<EXP>"));
        else if (p.required) args += std::string(first ? " " : ", ") + "<EXP>";
        else args += std::string(first ? " " : "") + "\\" + p.name + (p.isSwitch ? "" : ":=<EXP>");
        first = false;
    }
    lines.clear();
    lines.push_back(sig.function ? text + "(" + args + ")" : text + args + ";");
    selected = 0;
    return true;
}

bool dataTypeTemplate(const Scope* scope, const std::string& type, std::string& decl) {
    TypeDesc td;
    if (!resolveType(scope, type, td) || td.defaultValue.empty()) return false;
    decl = "VAR " + type + " <ID>:=" + td.defaultValue + ";";
    return true;
}

bool instructionRules(const Scope* scope, const std::string& instr, int param, int alt, std::vector<RuleArg>& out) {
    InstrInfo sig;
    if (!routineSignature(scope, nullptr, instr, sig)) return false;
    out.clear();
    for (auto& p : sig.params) {
        if (!includes(p, param, alt)) continue;
        RuleArg r;
        r.argNo = p.argNo; r.required = p.required; r.argName = p.name; r.dataType = p.type;
        for (auto& d : builtinData()) if (ieq(d.type, p.type)) { r.argSym = d.name; break; }
        r.objType = p.mode == MODE_Pers ? "PERS" : (p.mode & (MODE_Var | MODE_InOut)) ? "VAR" : "CONST";
        r.dataValue = p.isSwitch ? "" : defaultOf(scope, p.type);
        TypeDesc td;
        r.declare = r.argSym.empty() && resolveType(scope, p.type, td) && td.record ? 1 : 0;
        out.push_back(r);
    }
    return true;
}

} // namespace rapid
