// Plain stand-in of a robot controller (not the real controller): symbol tables of the RAPID engine
// (URL lookup, symbol search, record components, routine parameters, argument matching, build check).
#include "rapid_lang.h"
#include <regex>

namespace rapid {

namespace {

std::vector<std::string> split(const std::string& s) {
    std::vector<std::string> v;
    size_t b = 0;
    while (b <= s.size()) {
        size_t e = s.find('/', b);
        if (e == std::string::npos) e = s.size();
        if (e > b) v.push_back(s.substr(b, e - b));
        b = e + 1;
    }
    return v;
}

const Node* findType(const Module& m, const std::string& name) {
    for (auto* t : m.root->typeDecls) if (ieq(t->name, name)) return t;
    return nullptr;
}

// a module-level declaration of the task visible from module `from` (its own first, then global ones)
const Node* visibleDecl(const Scope* scope, const ScopeModule* from, const std::string& name,
                        const std::vector<Node*> Node::*list, const ScopeModule** where) {
    if (from && from->mod)
        for (auto* d : from->mod->root.get()->*list) if (ieq(d->name, name)) { if (where) *where = from; return d; }
    if (!scope) return nullptr;
    for (auto& sm : *scope) {
        if (&sm == from || !sm.mod || (from && !ieq(sm.task, from->task))) continue;
        for (auto* d : sm.mod->root.get()->*list)
            if (ieq(d->name, name) && !d->local) { if (where) *where = &sm; return d; }
    }
    return nullptr;
}

std::string modUrl(const ScopeModule& sm) { return "RAPID/" + sm.task + "/" + sm.module; }

std::string typeUrlFrom(const Scope* scope, const ScopeModule* from, const std::string& type) {
    if (builtinType(type)) return "RAPID/" + builtinType(type)->name;
    const ScopeModule* w = nullptr;
    if (const Node* t = visibleDecl(scope, from, type, &Node::typeDecls, &w)) return modUrl(*w) + "/" + t->name;
    return "";
}

int declSymType(const Node* n) {
    switch (n->type) {
    case OT_ConstDecl: return ST_Constant;
    case OT_VarDecl: return ST_Variable;
    case OT_PersDecl: return ST_Persistent;
    case OT_ReqParam: case OT_AltParam: return ST_Parameter;
    case OT_ProcDecl: return ST_Procedure;
    case OT_FuncDecl: return ST_Function;
    case OT_TrapDecl: return ST_Trap;
    case OT_Record: return ST_Record;
    case OT_Alias: return ST_Alias;
    case OT_RecordComp: return ST_RecordComp;
    }
    return ST_None;
}

Symbol fromNode(const Scope* scope, const ScopeModule& sm, const Node* n, const std::string& url) {
    Symbol s;
    s.url = url; s.name = n->name; s.symbolType = declSymType(n);
    s.task = sm.task; s.module = sm.module; s.node = n; s.where = &sm;
    s.storage = sm.installed ? STOR_Installed : STOR_Loaded;
    s.local = n->local || (n->parent && n->parent->isRoutine());
    s.readOnly = n->type == OT_ConstDecl;
    if (n->type != OT_Record && n->type != OT_ProcDecl && n->type != OT_TrapDecl) {
        s.dataType = n->dataType;
        s.dataTypeUrl = typeUrlFrom(scope, &sm, n->dataType);
    }
    s.dimension = (int)n->dims.size();
    for (size_t k = 0; k < n->dims.size() && k < 3; k++) s.dims[k] = n->dims[k] < 0 ? 0 : n->dims[k];
    if (s.symbolType == ST_Parameter) {
        s.required = n->type == OT_ReqParam; s.argNo = n->argNo; s.altNo = n->altNo; s.mode = n->mode;
    }
    return s;
}

Symbol builtinTypeSym(const TypeInfo& t) {
    Symbol s;
    s.url = "RAPID/" + t.name; s.name = t.name; s.symbolType = t.record ? ST_Record : ST_Atomic;
    s.storage = STOR_Builtin; s.readOnly = true;
    return s;
}
Symbol builtinRoutineSym(const InstrInfo& i) {
    Symbol s;
    s.url = "RAPID/" + i.name; s.name = i.name; s.symbolType = i.function ? ST_Function : ST_Procedure;
    s.storage = STOR_Builtin;
    if (i.function) { s.dataType = i.returnType; s.dataTypeUrl = "RAPID/" + i.returnType; }
    return s;
}
Symbol builtinParamSym(const InstrInfo& i, const ParamInfo& p) {
    Symbol s;
    s.url = "RAPID/" + i.name + "/" + p.name; s.name = p.name; s.symbolType = ST_Parameter;
    s.dataType = p.type; s.dataTypeUrl = "RAPID/" + p.type; s.storage = STOR_Builtin; s.local = true;
    s.required = p.required; s.argNo = p.argNo; s.altNo = p.altNo; s.mode = p.mode; s.dimension = p.dims;
    return s;
}
Symbol builtinDataSym(const BuiltinData& d) {
    Symbol s;
    s.url = "RAPID/" + d.name; s.name = d.name; s.symbolType = d.symbolType; s.dataType = d.type;
    s.dataTypeUrl = "RAPID/" + d.type; s.storage = STOR_Builtin; s.readOnly = d.symbolType == ST_Constant;
    return s;
}
Symbol taskSym(const std::string& task) {
    Symbol s;
    s.url = "RAPID/" + task; s.name = task; s.symbolType = ST_Task; s.task = task;
    return s;
}
Symbol moduleSym(const ScopeModule& sm) {
    Symbol s;
    s.url = modUrl(sm); s.name = sm.module; s.symbolType = ST_Module; s.task = sm.task; s.module = sm.module;
    s.moduleAttrs = sm.mod ? sm.mod->attributes : 0; s.where = &sm;
    s.storage = sm.installed ? STOR_Installed : STOR_Loaded;
    return s;
}

const ScopeModule* findModule(const Scope& scope, const std::string& task, const std::string& module) {
    for (auto& sm : scope) if (ieq(sm.task, task) && ieq(sm.module, module)) return &sm;
    return nullptr;
}
bool hasTask(const Scope& scope, const std::string& task) {
    for (auto& sm : scope) if (ieq(sm.task, task)) return true;
    return false;
}

// parameters of a routine node, alternatives flattened, in declaration order
std::vector<const Node*> paramNodes(const Node* r) {
    std::vector<const Node*> v;
    for (auto* p : r->paramDecls) {
        if (p->type == OT_OptParam) for (auto* a : p->args) v.push_back(a);
        else v.push_back(p);
    }
    return v;
}

// symbols declared directly in a routine: parameters (last first) then local data
void routineSyms(const Scope* scope, const ScopeModule& sm, const Node* r, std::vector<Symbol>& out) {
    std::string base = modUrl(sm) + "/" + r->name + "/";
    auto ps = paramNodes(r);
    for (auto it = ps.rbegin(); it != ps.rend(); ++it) out.push_back(fromNode(scope, sm, *it, base + (*it)->name));
    for (auto* d : r->dataDecls) out.push_back(fromNode(scope, sm, d, base + d->name));
}

// module-level symbols; recursive adds routine contents and record components
void moduleSyms(const Scope* scope, const ScopeModule& sm, bool recursive, bool globalOnly, std::vector<Symbol>& out) {
    std::string base = modUrl(sm) + "/";
    const Node* root = sm.mod->root.get();
    for (auto* list : {&root->typeDecls, &root->dataDecls, &root->routineDecls})
        for (auto* d : *list) {
            if (globalOnly && d->local) continue;
            out.push_back(fromNode(scope, sm, d, base + d->name));
            if (!recursive) continue;
            if (d->isRoutine()) routineSyms(scope, sm, d, out);
            if (d->type == OT_Record)
                for (auto* c : d->dataDecls) out.push_back(fromNode(scope, sm, c, base + d->name + "/" + c->name));
        }
}

void builtinSyms(std::vector<Symbol>& out) {
    for (auto& t : builtinTypes()) out.push_back(builtinTypeSym(t));
    for (auto& d : builtinData()) out.push_back(builtinDataSym(d));
    for (auto& i : builtinInstructions()) out.push_back(builtinRoutineSym(i));
}

} // namespace

std::string relativeUrl(const std::string& url) {
    auto segs = split(url);
    for (size_t k = 0; k < segs.size(); k++)
        if (segs[k] == "RAPID") {
            std::string r;
            for (size_t j = k; j < segs.size(); j++) r += (j > k ? "/" : "") + segs[j];
            return r;
        }
    return "";
}

bool resolveType(const Scope* scope, const std::string& name, TypeDesc& out) {
    if (const TypeInfo* t = builtinType(name)) {
        out.name = t->name; out.url = "RAPID/" + t->name; out.record = t->record; out.comps = t->comps;
        out.defaultValue = t->defaultValue;
        if (!out.symbolType) out.symbolType = t->record ? ST_Record : ST_Atomic;
        return true;
    }
    if (!scope) return false;
    for (auto& sm : *scope) {
        if (!sm.mod) continue;
        const Node* t = findType(*sm.mod, name);
        if (!t) continue;
        if (t->type == OT_Alias) {
            if (!out.symbolType) out.symbolType = ST_Alias;
            return !ieq(t->dataType, name) && resolveType(scope, t->dataType, out);
        }
        out.name = t->name; out.url = modUrl(sm) + "/" + t->name; out.record = true;
        if (!out.symbolType) out.symbolType = ST_Record;
        out.comps.clear();
        out.defaultValue = "[";
        for (auto* c : t->dataDecls) {
            out.comps.emplace_back(c->name, c->dataType);
            TypeDesc ct;
            out.defaultValue += std::string(out.comps.size() > 1 ? "," : "") +
                                (resolveType(scope, c->dataType, ct) ? ct.defaultValue : "0");
        }
        out.defaultValue += "]";
        return true;
    }
    return false;
}

bool lookup(const Scope& scope, const std::string& url, Symbol& out) {
    auto s = split(relativeUrl(url));
    if (s.size() < 2) return false;
    if (s.size() == 2) {
        for (auto& sm : scope) if (ieq(sm.task, s[1])) { out = taskSym(sm.task); return true; }
        if (const TypeInfo* t = builtinType(s[1])) { out = builtinTypeSym(*t); return true; }
        if (const InstrInfo* i = builtinInstruction(s[1])) { out = builtinRoutineSym(*i); return true; }
        for (auto& d : builtinData()) if (ieq(d.name, s[1])) { out = builtinDataSym(d); return true; }
        return false;
    }
    if (!hasTask(scope, s[1])) {
        if (s.size() != 3) return false;
        if (const TypeInfo* t = builtinType(s[1])) {     // RAPID/<type>/<component>
            for (auto& c : t->comps) if (ieq(c.first, s[2])) {
                out = Symbol(); out.url = "RAPID/" + t->name + "/" + c.first; out.name = c.first;
                out.symbolType = ST_RecordComp; out.dataType = c.second; out.dataTypeUrl = "RAPID/" + c.second;
                out.storage = STOR_Builtin;
                return true;
            }
        }
        if (const InstrInfo* i = builtinInstruction(s[1]))   // RAPID/<instruction>/<parameter>
            for (auto& p : i->params) if (ieq(p.name, s[2])) { out = builtinParamSym(*i, p); return true; }
        return false;
    }
    const ScopeModule* sm = findModule(scope, s[1], s[2]);
    if (!sm) {
        // RAPID/<task>/<global symbol>
        if (s.size() != 3) return false;
        for (auto& m : scope) {
            if (!ieq(m.task, s[1]) || !m.mod) continue;
            if (const Node* d = findDecl(*m.mod, s[2]))
                if (!d->local) { out = fromNode(&scope, m, d, modUrl(m) + "/" + d->name); return true; }
        }
        return false;
    }
    if (s.size() == 3) { out = moduleSym(*sm); return true; }
    if (!sm->mod) return false;
    const Node* d = findDecl(*sm->mod, s[3]);
    if (!d) return false;
    std::string base = modUrl(*sm) + "/" + d->name;
    if (s.size() == 4) { out = fromNode(&scope, *sm, d, base); return true; }
    if (s.size() != 5) return false;
    if (d->isRoutine()) {
        for (auto* p : paramNodes(d)) if (ieq(p->name, s[4])) { out = fromNode(&scope, *sm, p, base + "/" + p->name); return true; }
        for (auto* l : d->dataDecls) if (ieq(l->name, s[4])) { out = fromNode(&scope, *sm, l, base + "/" + l->name); return true; }
    }
    if (d->type == OT_Record)
        for (auto* c : d->dataDecls) if (ieq(c->name, s[4])) { out = fromNode(&scope, *sm, c, base + "/" + c->name); return true; }
    TypeDesc td;
    if (d->isData() && resolveType(&scope, d->dataType, td))   // a component of a record data object
        for (auto& c : td.comps) if (ieq(c.first, s[4])) {
            out = fromNode(&scope, *sm, d, base + "/" + c.first);
            out.name = c.first; out.symbolType = ST_RecordComp; out.dataType = c.second;
            out.dataTypeUrl = typeUrlFrom(&scope, sm, c.second); out.dimension = 0; out.dims[0] = 0;
            return true;
        }
    return false;
}

bool recordComponents(const Scope& scope, const std::string& typeUrl, std::vector<Symbol>& out) {
    std::string rel = relativeUrl(typeUrl);
    std::string name = rel.empty() ? typeUrl : rel.substr(rel.rfind('/') + 1);
    TypeDesc td;
    if (!rel.empty()) {
        Symbol sym;
        if (!lookup(scope, rel, sym) || (sym.symbolType != ST_Record && sym.symbolType != ST_Alias &&
                                         sym.symbolType != ST_Atomic)) return false;
        if (sym.node && sym.where) { Scope one{*sym.where}; if (!resolveType(&one, sym.name, td)) return false; }
        else if (!resolveType(&scope, sym.name, td)) return false;
    } else if (!resolveType(&scope, name, td)) return false;
    if (!td.record) return false;
    out.clear();
    for (auto& c : td.comps) {
        Symbol s;
        s.url = td.url + "/" + c.first; s.name = c.first; s.symbolType = ST_RecordComp;
        s.dataType = c.second;
        TypeDesc ct;
        s.dataTypeUrl = resolveType(&scope, c.second, ct) ? ct.url : "";
        s.storage = td.url.find('/', 6) == std::string::npos ? STOR_Builtin : STOR_Loaded;
        out.push_back(s);
    }
    return true;
}

bool routineParameters(const Scope& scope, const std::string& routineUrl, std::vector<Symbol>& out) {
    Symbol r;
    if (!lookup(scope, routineUrl, r) || !(r.symbolType & (ST_Procedure | ST_Function | ST_Trap))) return false;
    out.clear();
    if (!r.node) {
        const InstrInfo* i = builtinInstruction(r.name);
        for (auto it = i->params.rbegin(); it != i->params.rend(); ++it) out.push_back(builtinParamSym(*i, *it));
        return true;
    }
    std::vector<Symbol> all;
    routineSyms(&scope, *r.where, r.node, all);
    for (auto& s : all) if (s.symbolType == ST_Parameter) out.push_back(s);
    return true;
}

bool routineSignature(const Scope* scope, const Module* m, const std::string& name, InstrInfo& out) {
    if (const InstrInfo* i = builtinInstruction(name)) { out = *i; return true; }
    const Node* r = m ? findRoutine(*m, name) : nullptr;
    if (!r && scope)
        for (auto& sm : *scope) if (sm.mod && (r = findRoutine(*sm.mod, name))) break;
    if (!r) return false;
    out = InstrInfo();
    out.name = r->name; out.function = r->type == OT_FuncDecl; out.returnType = r->dataType;
    for (auto* p : paramNodes(r)) {
        ParamInfo pi;
        pi.name = p->name; pi.type = p->dataType; pi.argNo = p->argNo; pi.altNo = p->altNo;
        pi.required = p->type == OT_ReqParam; pi.isSwitch = p->isSwitch; pi.mode = p->mode; pi.dims = (int)p->dims.size();
        out.params.push_back(pi);
    }
    return true;
}

std::vector<ArgInfo> callArguments(const Scope* scope, const Module& m, const Node* call) {
    std::vector<ArgInfo> v;
    if (!call || call->type != OT_ProcCall) return v;
    InstrInfo sig;
    bool known = routineSignature(scope, &m, call->name, sig);
    size_t nextReq = 0;
    int pos = 0;
    for (auto* a : call->args) {
        ArgInfo ai;
        ai.required = a->type == OT_ReqArg; ai.name = a->name;
        ai.range = ai.required && !a->part[1].absent() ? a->part[1] : a->range;
        pos++;
        if (!known) ai.argNo = pos;
        else if (ai.required) {
            while (nextReq < sig.params.size() && !sig.params[nextReq].required) nextReq++;
            if (nextReq < sig.params.size()) { ai.argNo = sig.params[nextReq].argNo; nextReq++; }
        } else
            for (auto& p : sig.params) if (!p.required && ieq(p.name, a->name)) { ai.argNo = p.argNo; ai.altNo = p.altNo; break; }
        v.push_back(ai);
    }
    return v;
}

std::string symbolDataType(const Scope& scope, const ScopeModule& m, const Node* routine, const std::string& name) {
    if (m.mod)
        if (const Node* d = findDecl(*m.mod, name, routine)) return d->isRoutine() && d->type != OT_FuncDecl ? "" : d->dataType;
    if (const Node* d = visibleDecl(&scope, &m, name, &Node::dataDecls, nullptr)) return d->dataType;
    for (auto& d : builtinData()) if (ieq(d.name, name)) return d.type;
    return "";
}

int search(const Scope& scope, const SearchQuery& q, std::vector<Symbol>& out) {
    std::regex re;
    if (!q.regex.empty()) {
        try {
            re = std::regex(q.regex, q.caseSensitive ? std::regex::ECMAScript : std::regex::ECMAScript | std::regex::icase);
        } catch (const std::regex_error&) { return SEARCH_BadRegex; }
    }
    auto s = split(relativeUrl(q.blockUrl));
    if (!q.blockUrl.empty() && s.empty()) s.push_back("RAPID");
    if (s.empty()) s.push_back("RAPID");
    std::vector<Symbol> found;
    bool scopeMethod = q.method != 1;
    bool withBuiltins = scopeMethod || s.size() == 1;
    const ScopeModule* sm = s.size() >= 3 ? findModule(scope, s[1], s[2]) : nullptr;
    if (s.size() == 1) {                                    // the whole RAPID domain
        std::vector<std::string> tasks;
        for (auto& m : scope) {
            bool seen = false;
            for (auto& t : tasks) seen = seen || ieq(t, m.task);
            if (!seen) { tasks.push_back(m.task); found.push_back(taskSym(m.task)); }
            if (q.recursive) { found.push_back(moduleSym(m)); if (m.mod) moduleSyms(&scope, m, true, false, found); }
        }
    } else if (s.size() == 2) {                             // a task, or a built-in routine's parameters
        if (hasTask(scope, s[1])) {
            for (auto& m : scope) {
                if (!ieq(m.task, s[1])) continue;
                found.push_back(moduleSym(m));
                if (m.mod && (q.recursive || scopeMethod)) moduleSyms(&scope, m, q.recursive && !scopeMethod, scopeMethod, found);
            }
        } else if (const InstrInfo* i = builtinInstruction(s[1])) {
            for (auto it = i->params.rbegin(); it != i->params.rend(); ++it) found.push_back(builtinParamSym(*i, *it));
        } else return SEARCH_NoBlock;
    } else if (sm && sm->mod && (s.size() == 3 || s.size() == 4)) {   // a module or a routine
        const Node* r = nullptr;
        if (s.size() == 4) {
            r = findRoutine(*sm->mod, s[3]);
            if (!r) return SEARCH_NoBlock;
        } else if (q.line > 0 && q.line != 0xFFFFFFFFu && scopeMethod) {
            r = routineAt(*sm->mod, Pos{(int)q.line, (int)(q.column == 0 || q.column == 0xFFFFFFFFu ? 1 : q.column)});
        }
        if (r) routineSyms(&scope, *sm, r, found);
        if (!r || scopeMethod) moduleSyms(&scope, *sm, !r && q.recursive && !scopeMethod, false, found);
        if (scopeMethod)
            for (auto& m : scope)
                if (&m != sm && m.mod && ieq(m.task, sm->task)) moduleSyms(&scope, m, false, true, found);
    } else return SEARCH_NoBlock;
    if (withBuiltins && q.builtin && (q.blockType & 7)) builtinSyms(found);

    for (auto& f : found) {
        if (q.types && !(f.symbolType & q.types)) continue;
        if (f.local ? !q.local : !q.global) continue;
        if (f.storage == STOR_Builtin && !q.builtin) continue;
        if (f.storage == STOR_Installed && !q.installed) continue;
        bool data = f.symbolType & (ST_Constant | ST_Variable | ST_Persistent | ST_Parameter);
        if (data && (f.readOnly ? !q.readOnly : !q.readWrite)) continue;
        if (!q.dataType.empty() && !ieq(f.dataType, q.dataType)) continue;
        if (!q.regex.empty() && !std::regex_match(f.name, re)) continue;
        out.push_back(f);
    }
    return SEARCH_OK;
}

// ---------- build check ----------
namespace {

bool typeKnown(const Scope& scope, const ScopeModule& sm, const std::string& t) {
    return builtinType(t) || visibleDecl(&scope, &sm, t, &Node::typeDecls, nullptr);
}
bool procKnown(const Scope& scope, const ScopeModule& sm, const std::string& name) {
    const InstrInfo* i = builtinInstruction(name);
    if (i) return !i->function;
    const Node* r = visibleDecl(&scope, &sm, name, &Node::routineDecls, nullptr);
    return r && r->type == OT_ProcDecl;
}
void check(const Scope& scope, const ScopeModule& sm, const Node* n, std::vector<Diag>& out) {
    int slot = -1;
    switch (n->type) {
    case OT_ConstDecl: case OT_VarDecl: case OT_PersDecl: case OT_Alias: slot = 1; break;
    case OT_ReqParam: case OT_AltParam: slot = 3; break;
    case OT_RecordComp: slot = 0; break;
    case OT_FuncDecl: slot = 1; break;
    }
    if (slot >= 0 && !n->dataType.empty() && !typeKnown(scope, sm, n->dataType))
        out.push_back(Diag{n->part[slot].sr, n->part[slot].sc, 40003, "Unknown data type '" + n->dataType + "'"});
    if (n->type == OT_ProcCall && !procKnown(scope, sm, n->name))
        out.push_back(Diag{n->part[0].sr, n->part[0].sc, 40002, "Unknown procedure '" + n->name + "'"});
    for (auto& c : n->owned) check(scope, sm, c.get(), out);
}

} // namespace

std::vector<Diag> checkModule(const Scope& scope, const ScopeModule& m) {
    std::vector<Diag> out;
    if (m.mod && m.mod->root) check(scope, m, m.mod->root.get(), out);
    return out;
}

int buildStatus(const Scope& scope, std::vector<std::pair<const ScopeModule*, Diag>>* all) {
    bool syntax = false, semantic = false;
    for (auto& sm : scope) {
        if (!sm.mod) continue;
        for (auto& d : sm.mod->syntaxErrors) { syntax = true; if (all) all->emplace_back(&sm, d); }
        for (auto& d : checkModule(scope, sm)) { semantic = true; if (all) all->emplace_back(&sm, d); }
    }
    return syntax ? BUILD_SyntaxErrors : semantic ? BUILD_SemanticErrors : BUILD_OK;
}

} // namespace rapid
