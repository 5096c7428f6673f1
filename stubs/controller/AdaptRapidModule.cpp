// Plain stand-in of the controller adapter AdaptRapidModule.dll (not the real adapter): the 51 entry
// points that AdaptModule.cs imports, answered from the one in-memory model (core/model.h) and the small
// RAPID engine (core/rapid_lang.h). A module client is bound to the module named in its Connect URL;
// every position is 1-based and inclusive in that module's current text.
#include "frontend.h"

#include <cctype>
#include <cmath>
#include <cstdio>
#include <cstring>
#include <functional>

using rc::RET_MODULE_ERROR;
using rc::RET_NOT_FOUND;
using rc::SearchPropertiesLimited;
using rc::SymbolObject;
using rc::SymbolProperties;

namespace {

// ---- structs handed to managed code (x64 natural alignment) ----
struct PositionObject { int32_t startLine, startCol, endLine, endCol; };
struct RobObjectChildren { PositionObject p[10]; };
struct ArgumentObject { int32_t argNo, altNo, startLine, startCol, endLine, endCol; };
struct RobRulesArg {
  uint32_t argNo; int32_t required; char16_t* argName; char16_t* argSym; int32_t declare;
  char16_t* objType; char16_t* dataType; char16_t* dataValue;
};
struct PrefDataTypeObj { char16_t* name; char16_t* type; };
struct InstrTemplateItem { char16_t* text; };
static_assert(sizeof(RobRulesArg) == 56, "RobRulesArg layout");
static_assert(sizeof(RobObjectChildren) == 160, "RobObjectChildren layout");

constexpr uint32_t VALID = 0x00048000, INVALID = 0x00048006, NOTHING_TO_SYNC = 0x00048005;

template <class T> T* AllocArray(size_t n) { return n ? static_cast<T*>(rc::AllocBlock(n * sizeof(T))) : nullptr; }

PositionObject ToPos(const rapid::Range& r) { return PositionObject{r.sr, r.sc, r.er, r.ec}; }
rapid::Range MakeRange(int32_t sr, int32_t sc, int32_t er, int32_t ec) {
  rapid::Range r; r.sr = sr; r.sc = sc; r.er = er; r.ec = ec; return r;
}
rapid::Pos MakePos(int32_t row, int32_t col) { rapid::Pos p; p.row = row; p.col = col; return p; }
std::string ModuleUrl(const rc::Module& m) { return "RAPID/" + m.task + "/" + m.name; }

// ---- the client, its task and module ----
struct Ctx { rc::Client* c = nullptr; rc::Task* t = nullptr; rc::Module* m = nullptr; };
uint32_t Resolve(int32_t client, Ctx& x) {
  x.c = rc::FindClient(client, rc::KindModule);
  if (!x.c) return rc::Fail(client, RET_MODULE_ERROR, "Unknown module client " + std::to_string(client));
  x.t = rc::ClientTask(*x.c);
  x.m = x.t ? rc::ClientModule(*x.c) : nullptr;
  if (!x.m) return rc::Fail(client, RET_MODULE_ERROR, "Module " + x.c->module + " is no longer loaded");
  return rc::RET_OK;
}

// Every module of every task as the engine's search scope (parsed by the core, cached per text).
struct ScopeHold {
  rapid::Scope scope;
  const rapid::ScopeModule* self = nullptr;
};
void BuildScope(rc::Module& self, ScopeHold& h) {
  h.scope = rc::AllScope();
  const rapid::Module* pm = &rc::Parsed(self);
  for (auto& sm : h.scope)
    if (sm.mod == pm) h.self = &sm;
}

int RoutineSymType(const rapid::Node* n) {
  return n->type == rapid::OT_FuncDecl ? rapid::ST_Function
       : n->type == rapid::OT_TrapDecl ? rapid::ST_Trap : rapid::ST_Procedure;
}

// ---- text edits ----
// Placeholders of templates (<SMT>, <EXP>, <ARG>, <ID>, ...) are not syntax errors for QueryMode Try.
std::string WithoutPlaceholders(const std::string& s) {
  std::string out;
  for (size_t i = 0; i < s.size();) {
    size_t j = i + 1;
    while (s[i] == '<' && j < s.size() && j - i <= 6 && std::isupper((unsigned char)s[j])) ++j;
    if (s[i] == '<' && j < s.size() && s[j] == '>' && j - i >= 3) {
      std::string word = s.substr(i + 1, j - i - 1);
      out += word == "SMT" ? std::string() : word;
      i = j + 1;
    } else out += s[i++];
  }
  return out;
}

// The module header may have changed: attributes (Encoded kept), type and name follow it.
void FollowHeader(rc::Task& t, rc::Module& m, rc::Client* c) {
  std::string name; int32_t attrs = 0, type = 0;
  if (!rc::ParseModuleHeader(m.text, name, attrs, type)) return;
  m.attributes = attrs | (m.attributes & rc::AttrEncoded);
  bool dynamic = m.type == rc::ModDynamic || m.type == rc::ModDynamicSystem;
  bool sys = (attrs & rc::AttrSystem) != 0;
  m.type = dynamic ? (sys ? rc::ModDynamicSystem : rc::ModDynamic) : (sys ? rc::ModSystem : rc::ModProgram);
  if (!name.empty() && name != m.name && (rc::EqualsNoCase(name, m.name) || !t.FindModule(name))) {
    if (c && c->module == m.name) c->module = name;
    m.name = name;
  }
}

// Replaces (mode 0) or inserts before (1) / after (2) range r of m's text; query 0 = Try refuses a
// text that parses with more syntax errors than before. The core's EditRange bumps the change count
// and raises ChangeCount -Type module with the extents.
uint32_t Edit(int32_t client, rc::Task& t, rc::Module& m, int32_t mode, int32_t query, const rapid::Range& r,
              const std::string& textIn, rc::Client* c = nullptr) {
  if (m.Locked())
    return rc::Fail(client, RET_MODULE_ERROR, "Module " + m.name + " is read-only");
  if (mode < 0 || mode > 2) return rc::Fail(client, RET_MODULE_ERROR, "Unknown replace mode");
  std::string s = rapid::normalizeNewlines(textIn);
  std::string text = m.text;
  if (!rapid::replaceRange(text, r, s, mode))
    return rc::Fail(client, RET_MODULE_ERROR, "Range " + rc::RangeText(rc::ToTR(r)) +
                                                  " is outside module " + m.name);
  if (query == 0) {
    auto before = rapid::parseModule(WithoutPlaceholders(m.text));
    auto after = rapid::parseModule(WithoutPlaceholders(text));
    if (after->syntaxErrors.size() > before->syntaxErrors.size()) {
      const rapid::Diag& d = after->syntaxErrors.front();
      return rc::Fail(client, rc::RET_SYNTAX_ERROR, "Syntax error at " + std::to_string(d.row) + "," +
                                                        std::to_string(d.col) + ": " + d.msg);
    }
  }
  rc::EditRange(m, rc::ToTR(r), s, mode);
  FollowHeader(t, m, c);
  return rc::RET_OK;
}

// ---- objects at a position ----
struct Obj { rapid::Range range; int type = 0, expType = 0; std::string dataType, name; int index = 0, length = 0; };
Obj FromNode(const rapid::Node* n) {
  Obj o;
  o.range = n->range; o.type = n->type; o.expType = n->expType; o.dataType = n->dataType; o.name = n->name;
  rapid::ListPos lp = rapid::listOf(n);
  if (lp.list) { o.index = lp.index; o.length = lp.length; }
  return o;
}
// The parse tree keeps the routine name of a procedure call only as its part P1; it is an object
// (ObjectNameReference) of its own, and the name and the arguments are the objects before and after
// one another. Everything else is the engine's answer.
bool ObjectAt(const rapid::Module& pm, rapid::Pos p, int dest, Obj& out) {
  const rapid::Node* call = rapid::objectAt(pm, p);
  while (call && call->type != rapid::OT_ProcCall) call = call->parent;
  if (call && (dest == rapid::DEST_Inner || dest == rapid::DEST_Before || dest == rapid::DEST_After)) {
    std::vector<Obj> items(1);
    items[0].range = call->part[0];
    items[0].type = rapid::OT_NameRef;
    for (const rapid::Node* a : call->args) items.push_back(FromNode(a));
    int k = -1;
    for (size_t i = 0; i < items.size(); ++i)
      if (!items[i].range.absent() && items[i].range.contains(p)) k = (int)i;
    for (size_t i = 0; i < items.size(); ++i) { items[i].index = (int)i + 1; items[i].length = (int)items.size(); }
    if (k == 0 && dest == rapid::DEST_Inner) { out = items[0]; return true; }
    if (k >= 0 && dest != rapid::DEST_Inner) {
      int j = k + (dest == rapid::DEST_Before ? -1 : 1);
      if (j < 0 || j >= (int)items.size()) return false;
      out = items[j];
      return true;
    }
  }
  const rapid::Node* n = rapid::objectAtDest(pm, p, dest);
  if (!n) return false;
  out = FromNode(n);
  return true;
}

// ---- symbols ----
uint32_t ReturnSymbols(const std::vector<rapid::Symbol>& v, SymbolObject** syms, int32_t* count) {
  *syms = rc::SymbolObjects(v);
  *count = (int32_t)v.size();
  return rc::RET_OK;
}

bool IsIdentifier(const std::string& w) {
  if (w.empty() || !(std::isalpha((unsigned char)w[0]))) return false;
  for (char ch : w)
    if (!(std::isalnum((unsigned char)ch) || ch == '_')) return false;
  return !rapid::isReservedWord(w);
}

// URL of a declaration node of this module.
std::string DeclUrl(const rc::Module& m, const rapid::Node* n) {
  std::string url = ModuleUrl(m);
  for (const rapid::Node* p = n->parent; p; p = p->parent)
    if (p->isRoutine()) { url += "/" + p->name; break; }
  return url + "/" + n->name;
}

// The symbol named at (row, col): a declaration of the module (routine-local first), else the first
// symbol of that name visible from the position (other modules, built-ins). false: no symbol there.
bool SymbolAt(const rc::Module& m, const rapid::Module& pm, ScopeHold& h, rapid::Pos p, rapid::Symbol& out) {
  rapid::Token tok;
  if (!rapid::tokenAt(m.text, p, tok) || !IsIdentifier(tok.text)) return false;
  const rapid::Node* at = rapid::objectAt(pm, p);
  if (at && at->type == rapid::OT_Comment) return false;
  const rapid::Node* routine = rapid::routineAt(pm, p);
  if (const rapid::Node* d = rapid::findDecl(pm, tok.text, routine)) {
    if (rapid::lookup(h.scope, DeclUrl(m, d), out)) return true;
  }
  rapid::SearchQuery q;
  q.method = 2;
  q.blockUrl = ModuleUrl(m);
  q.line = (unsigned)p.row; q.column = (unsigned)p.col;
  q.regex = tok.text;
  std::vector<rapid::Symbol> found;
  if (rapid::search(h.scope, q, found) != rapid::SEARCH_OK || found.empty()) return false;
  out = found.front();
  return true;
}

uint32_t Search(int32_t client, SearchPropertiesLimited* p, const std::string& blockUrl, const std::string& dataType,
                const std::string& regExp, int32_t types, SymbolObject** syms, int32_t* count, int32_t* size) {
  *syms = nullptr; *count = 0; *size = sizeof(SymbolObject);
  RC_LOCK;
  Ctx x;
  if (uint32_t e = Resolve(client, x)) return e;
  if (!p) return rc::Fail(client, RET_MODULE_ERROR, "No search properties");
  ScopeHold h;
  BuildScope(*x.m, h);
  std::vector<rapid::Symbol> found;
  rapid::SearchQuery q = rc::SearchQueryOf(*p, types, 255, blockUrl, dataType, regExp);
  if (uint32_t e = rc::RunSearch(client, h.scope, q, found)) return e;
  if (p->output == 0) { *count = (int32_t)found.size(); return rc::RET_OK; }   // count only
  return ReturnSymbols(found, syms, count);
}

// ---- robot targets (ModPos) ----
// A literal aggregate such as [[x,y,z],[q1,q2,q3,q4],[cf1,cf4,cf6,cfx],[e1,...,e6]].
struct Agg {
  std::string leaf;
  std::vector<Agg> items;
  bool list = false;
};
bool ParseAgg(const std::string& s, size_t& i, Agg& out) {
  while (i < s.size() && std::isspace((unsigned char)s[i])) ++i;
  if (i < s.size() && s[i] == '[') {
    out.list = true; ++i;
    for (;;) {
      Agg item;
      if (!ParseAgg(s, i, item)) return false;
      out.items.push_back(item);
      while (i < s.size() && std::isspace((unsigned char)s[i])) ++i;
      if (i < s.size() && s[i] == ',') { ++i; continue; }
      if (i < s.size() && s[i] == ']') { ++i; return true; }
      return false;
    }
  }
  size_t b = i;
  while (i < s.size() && s[i] != ',' && s[i] != ']' && s[i] != '[') ++i;
  out.leaf = rc::Trim(s.substr(b, i - b));
  return !out.leaf.empty();
}
bool ParseRobTarget(const std::string& s, Agg& a) {
  size_t i = 0;
  if (!ParseAgg(s, i, a) || !rc::Trim(s.substr(i)).empty()) return false;
  static const size_t sizes[4] = {3, 4, 4, 6};
  if (!a.list || a.items.size() != 4) return false;
  for (int k = 0; k < 4; ++k) {
    if (!a.items[k].list || a.items[k].items.size() != sizes[k]) return false;
    for (auto& leaf : a.items[k].items) {
      char* end = nullptr;
      std::strtod(leaf.leaf.c_str(), &end);
      if (leaf.list || !end || *end) return false;
    }
  }
  return true;
}
std::string FormatAgg(const Agg& a) {
  if (!a.list) return a.leaf;
  std::string s = "[";
  for (size_t i = 0; i < a.items.size(); ++i) s += (i ? "," : "") + FormatAgg(a.items[i]);
  return s + "]";
}
double Num(const Agg& a) { return std::strtod(a.leaf.c_str(), nullptr); }
void SetNum(Agg& a, double v) {
  char b[40];
  if (std::fabs(v) < 1e9 && v == std::floor(v)) std::snprintf(b, sizeof b, "%.0f", v);
  else std::snprintf(b, sizeof b, "%.9G", v);
  a.leaf = b;
}
constexpr double UNUSED_AXIS = 9E+09;

// The text a ModPos call at a range works on, found by the core (rc::FindModPosTarget).
using Target = rc::ModPosTarget;

uint32_t FindTarget(int32_t client, Ctx& x, int32_t sr, int32_t sc, int32_t er, int32_t ec, Target& out) {
  if (!rc::FindModPosTarget(*x.t, *x.m, rc::TextRange{sr, sc, er, ec}, out))
    return rc::Fail(client, RET_NOT_FOUND, "No robtarget at " + rc::RangeText({sr, sc, er, ec}) + " in " + x.m->name);
  return rc::RET_OK;
}
std::string OriginalKey(const Target& tg) { return tg.key; }

// Writes a new value for the target, keeping the first original.
uint32_t WriteTarget(int32_t client, Ctx& x, const Target& tg, const std::string& oldValue, const std::string& value) {
  rc::Module& dm = *tg.declModule;
  std::string key = OriginalKey(tg);
  bool had = dm.originals.count(key) != 0;
  if (!had) dm.originals[key] = oldValue;
  uint32_t e = Edit(client, *x.t, dm, 0, 1, tg.valueRange, value);
  if (rc::IsError(e) && !had) dm.originals.erase(key);
  return e;
}

uint32_t CurrentValue(int32_t client, const Target& tg, std::string& value, Agg& agg) {
  if (!rapid::getRange(tg.declModule->text, tg.valueRange, value) || !ParseRobTarget(value, agg))
    return rc::Fail(client, RET_MODULE_ERROR, "The target value is not a robtarget literal");
  return rc::RET_OK;
}

// ---- quaternions for OffsetRobTarget (Euler angles in degrees, rotation about the base frame) ----
struct Quat { double w, x, y, z; };
Quat Mul(const Quat& a, const Quat& b) {
  return Quat{a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z, a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
              a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x, a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w};
}
Quat Axis(double deg, int axis) {
  double h = deg * 3.14159265358979323846 / 360.0;
  Quat q{std::cos(h), 0, 0, 0};
  (axis == 0 ? q.x : axis == 1 ? q.y : q.z) = std::sin(h);
  return q;
}

uint32_t ModPossible(int32_t client, const rc::TextRange* within, PositionObject** items, int32_t* count,
                     int32_t* size) {
  *items = nullptr; *count = 0; *size = sizeof(PositionObject);
  RC_LOCK;
  Ctx x;
  if (uint32_t e = Resolve(client, x)) return e;
  std::vector<rc::TextRange> v = rc::ModPossible(*x.m, within);
  *items = AllocArray<PositionObject>(v.size());
  for (size_t i = 0; i < v.size(); ++i) (*items)[i] = PositionObject{v[i].sr, v[i].sc, v[i].er, v[i].ec};
  *count = (int32_t)v.size();
  return rc::RET_OK;
}

}  // namespace

// ======================= entry points =======================

EXPORT uint32_t Connect(const char16_t* moduleUrl, int32_t* client, uint32_t clientId) {
  RC_LOCK;
  if (client) *client = -1;
  std::string url = rc::ToUtf8(moduleUrl);
  std::vector<std::string> after;
  if (!rc::ParseRapidUrl(url, after) || after.size() != 2)
    return rc::FailGeneral(RET_NOT_FOUND, "Not a module URL: " + url);
  rc::Task* t = rc::Ctrl().FindTask(after[0]);
  rc::Module* m = t ? t->FindModule(after[1]) : nullptr;
  if (!m) return rc::FailGeneral(RET_NOT_FOUND, "No module " + after[1] + " in task " + after[0]);
  int32_t h = rc::NewClient(rc::KindModule, url, clientId, t->name, m->name);
  if (client) *client = h;
  return rc::RET_OK;
}

EXPORT void Disconnect(int32_t client) {
  RC_LOCK;
  if (rc::FindClient(client, rc::KindModule)) rc::RemoveClient(client);
}

EXPORT uint32_t GetModuleAttributes(int32_t client, int32_t* attrs) {
  RC_LOCK;
  Ctx x;
  if (uint32_t e = Resolve(client, x)) return e;
  *attrs = x.m->attributes;
  return rc::RET_OK;
}

EXPORT uint32_t GetTextExt(int32_t client, int32_t* rows, int32_t* columns) {
  RC_LOCK;
  Ctx x;
  if (uint32_t e = Resolve(client, x)) return e;
  *rows = rapid::rowCount(x.m->text);
  *columns = rapid::maxLineLength(x.m->text);
  return rc::RET_OK;
}

EXPORT uint32_t GetText(int32_t client, char16_t** text) {
  *text = nullptr;
  RC_LOCK;
  Ctx x;
  if (uint32_t e = Resolve(client, x)) return e;
  *text = rc::AllocString(x.m->text);
  return rc::RET_OK;
}

EXPORT uint32_t GetTextRange(int32_t client, int32_t sr, int32_t sc, int32_t er, int32_t ec, char16_t** text) {
  *text = nullptr;
  RC_LOCK;
  Ctx x;
  if (uint32_t e = Resolve(client, x)) return e;
  std::string out;
  if (!rapid::getRange(x.m->text, MakeRange(sr, sc, er, ec), out))
    return rc::Fail(client, RET_MODULE_ERROR, "Range " + rc::RangeText({sr, sc, er, ec}) + " is outside " + x.m->name);
  *text = rc::AllocString(out);
  return rc::RET_OK;
}

EXPORT uint32_t SetTextRange(int32_t client, int32_t replaceMode, int32_t queryMode, int32_t sr, int32_t sc,
                             int32_t er, int32_t ec, const char16_t* text) {
  RC_LOCK;
  Ctx x;
  if (uint32_t e = Resolve(client, x)) return e;
  return Edit(client, *x.t, *x.m, replaceMode, queryMode, MakeRange(sr, sc, er, ec), rc::ToUtf8(text), x.c);
}

EXPORT uint32_t SearchText(int32_t client, int32_t sr, int32_t sc, const char16_t* text, int32_t* row, int32_t* col) {
  RC_LOCK;
  Ctx x;
  if (uint32_t e = Resolve(client, x)) return e;
  std::string needle = rc::ToUtf8(text);
  rapid::Pos found;
  if (needle.empty() || !rapid::searchText(x.m->text, MakePos(sr, sc), needle, found))
    return rc::Fail(client, RET_NOT_FOUND, "Text \"" + needle + "\" not found in " + x.m->name);
  *row = found.row;
  *col = found.col;
  return rc::RET_OK;
}

EXPORT uint32_t CopyToBuffer(int32_t client, int32_t sr, int32_t sc, int32_t er, int32_t ec) {
  RC_LOCK;
  Ctx x;
  if (uint32_t e = Resolve(client, x)) return e;
  std::string out;
  if (!rapid::getRange(x.m->text, MakeRange(sr, sc, er, ec), out))
    return rc::Fail(client, RET_MODULE_ERROR, "Range " + rc::RangeText({sr, sc, er, ec}) + " is outside " + x.m->name);
  rc::Ctrl().copyBuffer = out;
  return rc::RET_OK;
}

EXPORT uint32_t PasteFromBuffer(int32_t client, int32_t replaceMode, int32_t queryMode, int32_t sr, int32_t sc,
                                int32_t er, int32_t ec) {
  RC_LOCK;
  Ctx x;
  if (uint32_t e = Resolve(client, x)) return e;
  if (rc::Ctrl().copyBuffer.empty()) return rc::Fail(client, RET_MODULE_ERROR, "The copy buffer is empty");
  return Edit(client, *x.t, *x.m, replaceMode, queryMode, MakeRange(sr, sc, er, ec), rc::Ctrl().copyBuffer, x.c);
}

// The stand-in keeps persistent values only in the module text, so there is never anything to write
// back: "nothing to sync" for a module that parses, an error for one that does not.
EXPORT uint32_t SyncPers(int32_t client) {
  RC_LOCK;
  Ctx x;
  if (uint32_t e = Resolve(client, x)) return e;
  if (!rc::Parsed(*x.m).syntaxErrors.empty())
    return rc::Fail(client, RET_MODULE_ERROR, "Module " + x.m->name + " has syntax errors");
  return NOTHING_TO_SYNC;
}

EXPORT uint32_t GetChangeCount(int32_t client, int32_t* cc) {
  RC_LOCK;
  Ctx x;
  if (uint32_t e = Resolve(client, x)) return e;
  *cc = x.m->changeCount;
  return rc::RET_OK;
}

EXPORT uint32_t GetSyncPersStatus(int32_t client, int32_t* result) {
  RC_LOCK;
  Ctx x;
  if (uint32_t e = Resolve(client, x)) return e;
  *result = rc::Parsed(*x.m).syntaxErrors.empty() ? 1 : 0;
  return rc::RET_OK;
}

EXPORT uint32_t IsModPossible(int32_t client, int32_t sr, int32_t sc, int32_t er, int32_t ec, int32_t* possible) {
  PositionObject* items = nullptr;
  int32_t count = 0, size = 0;
  rc::TextRange r{sr, sc, er, ec};
  uint32_t e = ModPossible(client, &r, &items, &count, &size);
  rc::FreeBlock(items);
  if (rc::IsError(e)) return e;
  *possible = count > 0 ? 1 : 0;
  return rc::RET_OK;
}

EXPORT uint32_t GetModPossible(int32_t client, int32_t sr, int32_t sc, int32_t er, int32_t ec, PositionObject** items,
                               int32_t* count, int32_t* size) {
  rc::TextRange r{sr, sc, er, ec};
  return ModPossible(client, &r, items, count, size);
}

EXPORT uint32_t GetAllModPossible(int32_t client, int32_t sr, int32_t sc, int32_t er, int32_t ec,
                                  PositionObject** items, int32_t* count, int32_t* size) {
  return ModPossible(client, nullptr, items, count, size);
}

// Writes the task's current robot position into the target (the core's ModPos).
EXPORT uint32_t ModifyPosition(int32_t client, int32_t sr, int32_t sc, int32_t er, int32_t ec, int32_t extAxis,
                               int32_t allowDeact) {
  RC_LOCK;
  Ctx x;
  if (uint32_t e = Resolve(client, x)) return e;
  if (!x.t->motion || x.t->robTarget.empty())
    return rc::Fail(client, RET_MODULE_ERROR, "Task " + x.t->name + " has no robot position");
  std::string err;
  uint32_t e = rc::ModifyPosition(*x.t, *x.m, rc::TextRange{sr, sc, er, ec}, extAxis, &err);
  return rc::IsError(e) ? rc::Fail(client, e, err) : e;
}

EXPORT uint32_t OffsetRobTarget(int32_t client, int32_t sr, int32_t sc, int32_t er, int32_t ec, int32_t dX, int32_t dY,
                                int32_t dZ, int32_t dRx, int32_t dRy, int32_t dRz, int32_t dAx1, int32_t dAx2,
                                int32_t dAx3, int32_t dAx4, int32_t dAx5, int32_t dAx6, int32_t scale,
                                int32_t coordSys) {
  RC_LOCK;
  Ctx x;
  if (uint32_t e = Resolve(client, x)) return e;
  if (scale == 0) return rc::Fail(client, RET_MODULE_ERROR, "Scale 0");
  Target tg;
  if (uint32_t e = FindTarget(client, x, sr, sc, er, ec, tg)) return e;
  Agg a;
  std::string old;
  if (uint32_t e = CurrentValue(client, tg, old, a)) return e;
  const double s = scale;
  const int32_t dt[3] = {dX, dY, dZ}, dax[6] = {dAx1, dAx2, dAx3, dAx4, dAx5, dAx6};
  for (int i = 0; i < 3; ++i) SetNum(a.items[0].items[i], Num(a.items[0].items[i]) + dt[i] / s);
  if (dRx || dRy || dRz) {
    auto& o = a.items[1].items;
    Quat q{Num(o[0]), Num(o[1]), Num(o[2]), Num(o[3])};
    Quat d = Mul(Axis(dRz / s, 2), Mul(Axis(dRy / s, 1), Axis(dRx / s, 0)));
    q = Mul(d, q);
    double n = std::sqrt(q.w * q.w + q.x * q.x + q.y * q.y + q.z * q.z);
    double v[4] = {q.w / n, q.x / n, q.y / n, q.z / n};
    for (int i = 0; i < 4; ++i) SetNum(o[i], std::round(v[i] * 1e9) / 1e9);
  }
  for (int i = 0; i < 6; ++i) {
    Agg& e = a.items[3].items[i];
    if (dax[i] && Num(e) < UNUSED_AXIS) SetNum(e, Num(e) + dax[i] / s);
  }
  return WriteTarget(client, x, tg, old, FormatAgg(a));
}

EXPORT uint32_t GetRapidObject(int32_t client, int32_t row, int32_t col, int32_t objectDest, int32_t* sl, int32_t* sc,
                               int32_t* el, int32_t* ec, int32_t* type, int32_t* expType, char16_t** dataType,
                               int32_t* index, int32_t* smtListLength) {
  *dataType = nullptr;
  RC_LOCK;
  Ctx x;
  if (uint32_t e = Resolve(client, x)) return e;
  const rapid::Module& pm = rc::Parsed(*x.m);
  Obj o;
  if (!ObjectAt(pm, MakePos(row, col), objectDest, o))
    return rc::Fail(client, RET_NOT_FOUND, "No object at " + std::to_string(row) + "," + std::to_string(col));
  if (o.type == rapid::OT_DataRef && o.expType != rapid::ET_Component) {   // the declared type, from the symbol tables
    ScopeHold h;
    BuildScope(*x.m, h);
    if (h.self) o.dataType = rapid::symbolDataType(h.scope, *h.self, rapid::routineAt(pm, {o.range.sr, o.range.sc}), o.name);
  }
  *sl = o.range.sr; *sc = o.range.sc; *el = o.range.er; *ec = o.range.ec;
  *type = o.type;
  *expType = o.expType;
  *index = o.index;
  *smtListLength = o.length;
  *dataType = rc::AllocString(o.dataType);
  return rc::RET_OK;
}

EXPORT uint32_t GetRapidObjectListExt(int32_t client, const char16_t* symbolUrl, int32_t listType, PositionObject** pos) {
  *pos = nullptr;
  RC_LOCK;
  Ctx x;
  if (uint32_t e = Resolve(client, x)) return e;
  std::string url = rapid::relativeUrl(rc::ToUtf8(symbolUrl));
  const rapid::Module& pm = rc::Parsed(*x.m);
  const rapid::Node* n = nullptr;
  if (rapid::ieq(url, ModuleUrl(*x.m))) n = pm.root.get();
  else {
    ScopeHold h;
    BuildScope(*x.m, h);
    rapid::Symbol s;
    if (rapid::lookup(h.scope, url, s) && s.where == h.self) n = s.node;
  }
  const std::vector<rapid::Node*>* list = n ? rapid::listByType(n, listType) : nullptr;
  if (!list) return rc::Fail(client, RET_NOT_FOUND, "No list " + std::to_string(listType) + " of " + url + " in " + x.m->name);
  rapid::Range r = rapid::listRange(*list);
  if (!r.absent()) {
    *pos = AllocArray<PositionObject>(1);
    **pos = ToPos(r);
  }
  return rc::RET_OK;
}

EXPORT uint32_t GetRapidSymbol(int32_t client, int32_t row, int32_t col, char16_t** url, char16_t** name, int32_t* type) {
  *url = nullptr; *name = nullptr; *type = 0;
  RC_LOCK;
  Ctx x;
  if (uint32_t e = Resolve(client, x)) return e;
  const rapid::Module& pm = rc::Parsed(*x.m);
  ScopeHold h;
  BuildScope(*x.m, h);
  rapid::Symbol s;
  if (!SymbolAt(*x.m, pm, h, MakePos(row, col), s))
    return rc::Fail(client, RET_NOT_FOUND, "No symbol at " + std::to_string(row) + "," + std::to_string(col));
  *url = rc::AllocString(s.url);
  *name = rc::AllocString(s.name);
  *type = s.symbolType;
  return rc::RET_OK;
}

EXPORT uint32_t GetRoutine(int32_t client, int32_t row, int32_t col, char16_t** url, char16_t** name, int32_t* type) {
  *url = nullptr; *name = nullptr; *type = 0;
  RC_LOCK;
  Ctx x;
  if (uint32_t e = Resolve(client, x)) return e;
  const rapid::Module& pm = rc::Parsed(*x.m);
  const rapid::Node* r = rapid::routineAt(pm, MakePos(row, col));
  if (!r) return rc::Fail(client, RET_NOT_FOUND, "No routine at " + std::to_string(row) + "," + std::to_string(col));
  *url = rc::AllocString(ModuleUrl(*x.m) + "/" + r->name);
  *name = rc::AllocString(r->name);
  *type = RoutineSymType(r);
  return rc::RET_OK;
}

EXPORT uint32_t GetRoutineArguments(int32_t client, int32_t row, int32_t col, ArgumentObject** args, int32_t* count,
                                    int32_t* size) {
  *args = nullptr; *count = 0; *size = sizeof(ArgumentObject);
  RC_LOCK;
  Ctx x;
  if (uint32_t e = Resolve(client, x)) return e;
  const rapid::Module& pm = rc::Parsed(*x.m);
  const rapid::Node* n = rapid::objectAt(pm, MakePos(row, col));
  while (n && n->type != rapid::OT_ProcCall) n = n->parent;
  if (!n) return rc::Fail(client, RET_NOT_FOUND, "No procedure call at " + std::to_string(row) + "," + std::to_string(col));
  *args = AllocArray<ArgumentObject>(n->args.size());
  for (size_t i = 0; i < n->args.size(); ++i) {
    const rapid::Node* a = n->args[i];
    (*args)[i] = ArgumentObject{a->argNo, a->altNo, a->range.sr, a->range.sc, a->range.er, a->range.ec};
  }
  *count = (int32_t)n->args.size();
  return rc::RET_OK;
}

EXPORT uint32_t GetSymbolDeclaration(int32_t client, const char16_t* symbolUrl, PositionObject** decl,
                                     PositionObject** value) {
  *decl = nullptr; *value = nullptr;
  RC_LOCK;
  Ctx x;
  if (uint32_t e = Resolve(client, x)) return e;
  std::string url = rc::ToUtf8(symbolUrl);
  ScopeHold h;
  BuildScope(*x.m, h);
  rapid::Symbol s;
  if (!rapid::lookup(h.scope, url, s) || s.where != h.self || !s.node)
    return rc::Fail(client, RET_NOT_FOUND, "No declaration of " + url + " in " + x.m->name);
  *decl = AllocArray<PositionObject>(1);
  **decl = ToPos(s.node->range);
  *value = AllocArray<PositionObject>(1);
  **value = s.node->isData() ? ToPos(s.node->part[4]) : PositionObject{0, 0, 0, 0};
  return rc::RET_OK;
}

EXPORT uint32_t GetObjectChildren(int32_t client, int32_t sl, int32_t sc, int32_t el, int32_t ec, int32_t* type,
                                  RobObjectChildren* children) {
  RC_LOCK;
  Ctx x;
  if (uint32_t e = Resolve(client, x)) return e;
  const rapid::Module& pm = rc::Parsed(*x.m);
  const rapid::Node* n = rapid::objectCovering(pm, MakeRange(sl, sc, el, ec));
  if (!n) return rc::Fail(client, RET_NOT_FOUND, "No object at " + rc::RangeText({sl, sc, el, ec}));
  *type = n->type;
  for (int i = 0; i < 10; ++i) children->p[i] = ToPos(n->part[i]);
  return rc::RET_OK;
}

EXPORT uint32_t GetStatementsRange(int32_t client, int32_t sl, int32_t sc, int32_t el, int32_t ec,
                                   PositionObject** range, int32_t* changeCount) {
  *range = nullptr;
  RC_LOCK;
  Ctx x;
  if (uint32_t e = Resolve(client, x)) return e;
  rapid::Range r = rapid::statementsRange(rc::Parsed(*x.m), MakeRange(sl, sc, el, ec));
  *changeCount = x.m->changeCount;
  if (!r.absent()) {
    *range = AllocArray<PositionObject>(1);
    **range = ToPos(r);
  }
  return rc::RET_OK;
}

// Parameters come last-declared first; the callers turn the list round.
EXPORT uint32_t GetRoutineParameters(int32_t client, const char16_t* routineUrl, SymbolObject** syms, int32_t* count,
                                     int32_t* size) {
  *syms = nullptr; *count = 0; *size = sizeof(SymbolObject);
  RC_LOCK;
  Ctx x;
  if (uint32_t e = Resolve(client, x)) return e;
  std::string url = rc::ToUtf8(routineUrl);
  ScopeHold h;
  BuildScope(*x.m, h);
  std::vector<rapid::Symbol> v;
  if (!rapid::routineParameters(h.scope, url, v)) return rc::Fail(client, RET_NOT_FOUND, "No routine " + url);
  return ReturnSymbols(v, syms, count);
}

EXPORT uint32_t GetRecordComponents(int32_t client, const char16_t* recordUrl, SymbolObject** syms, int32_t* count,
                                    int32_t* size) {
  *syms = nullptr; *count = 0; *size = sizeof(SymbolObject);
  RC_LOCK;
  Ctx x;
  if (uint32_t e = Resolve(client, x)) return e;
  std::string url = rc::ToUtf8(recordUrl);
  ScopeHold h;
  BuildScope(*x.m, h);
  std::vector<rapid::Symbol> v;
  if (!rapid::recordComponents(h.scope, url, v)) return rc::Fail(client, RET_NOT_FOUND, "No record " + url);
  return ReturnSymbols(v, syms, count);
}

EXPORT uint32_t GetSymbolProperties(int32_t client, const char16_t* url, SymbolProperties** props) {
  *props = nullptr;
  RC_LOCK;
  Ctx x;
  if (uint32_t e = Resolve(client, x)) return e;
  std::string u = rc::ToUtf8(url);
  ScopeHold h;
  BuildScope(*x.m, h);
  rapid::Symbol s;
  if (!rapid::lookup(h.scope, u, s)) return rc::Fail(client, RET_NOT_FOUND, "No symbol " + u);
  *props = rc::NewSymbolProperties(s);
  return rc::RET_OK;
}

EXPORT uint32_t SearchSymbolsByDataType(int32_t client, SearchPropertiesLimited* p, const char16_t* blockUrl,
                                        const char16_t* dataType, SymbolObject** syms, int32_t* count, int32_t* size) {
  return Search(client, p, rc::ToUtf8(blockUrl), rc::ToUtf8(dataType), "", p ? p->types : 0, syms, count, size);
}

EXPORT uint32_t SearchSymbolsBySymbolTypes(int32_t client, SearchPropertiesLimited* p, const char16_t* blockUrl,
                                           int32_t symbolType, SymbolObject** syms, int32_t* count, int32_t* size) {
  return Search(client, p, rc::ToUtf8(blockUrl), "", "", symbolType, syms, count, size);
}

EXPORT uint32_t SearchSymbolsByRegularExpression(int32_t client, SearchPropertiesLimited* p, const char16_t* blockUrl,
                                                 const char16_t* regExp, SymbolObject** syms, int32_t* count,
                                                 int32_t* size) {
  return Search(client, p, rc::ToUtf8(blockUrl), "", rc::ToUtf8(regExp), p ? p->types : 0, syms, count, size);
}

EXPORT uint32_t SearchSymbolsByDataTypeAndRegExp(int32_t client, SearchPropertiesLimited* p, const char16_t* blockUrl,
                                                 const char16_t* dataType, const char16_t* regExp, SymbolObject** syms,
                                                 int32_t* count, int32_t* size) {
  return Search(client, p, rc::ToUtf8(blockUrl), rc::ToUtf8(dataType), rc::ToUtf8(regExp), p ? p->types : 0, syms,
                count, size);
}

EXPORT uint32_t GenerateInstructionTemplate(int32_t client, const char16_t* instruction, int32_t row, int32_t col,
                                            int32_t parameter, int32_t alternative, InstrTemplateItem** items,
                                            int32_t* selected, int32_t* count, int32_t* size) {
  *items = nullptr; *count = 0; *size = sizeof(InstrTemplateItem); *selected = -1;
  RC_LOCK;
  Ctx x;
  if (uint32_t e = Resolve(client, x)) return e;
  std::string instr = rc::ToUtf8(instruction);
  ScopeHold h;
  BuildScope(*x.m, h);
  std::vector<std::string> lines;
  int sel = -1;
  if (!rapid::instructionTemplate(&h.scope, instr, parameter, alternative, lines, sel))
    return rc::Fail(client, RET_MODULE_ERROR, "Unknown instruction " + instr);
  *items = AllocArray<InstrTemplateItem>(lines.size());
  for (size_t i = 0; i < lines.size(); ++i) (*items)[i].text = rc::AllocString(lines[i]);
  *count = (int32_t)lines.size();
  *selected = sel;
  return rc::RET_OK;
}

EXPORT uint32_t GenerateDataTypeTemplate(int32_t client, const char16_t* dataType, int32_t row, int32_t col,
                                         char16_t** decl) {
  *decl = nullptr;
  RC_LOCK;
  Ctx x;
  if (uint32_t e = Resolve(client, x)) return e;
  std::string type = rc::ToUtf8(dataType), out;
  ScopeHold h;
  BuildScope(*x.m, h);
  if (!rapid::dataTypeTemplate(&h.scope, type, out)) return rc::Fail(client, RET_MODULE_ERROR, "Unknown data type " + type);
  *decl = rc::AllocString(out);
  return rc::RET_OK;
}

EXPORT uint32_t GenerateInstruction(int32_t client, const char16_t* instruction, int32_t row, int32_t col,
                                    int32_t parameter, int32_t alternative, RobRulesArg** args, int32_t* count,
                                    int32_t* size) {
  *args = nullptr; *count = 0; *size = sizeof(RobRulesArg);
  RC_LOCK;
  Ctx x;
  if (uint32_t e = Resolve(client, x)) return e;
  std::string instr = rc::ToUtf8(instruction);
  ScopeHold h;
  BuildScope(*x.m, h);
  std::vector<rapid::RuleArg> v;
  if (!rapid::instructionRules(&h.scope, instr, parameter, alternative, v))
    return rc::Fail(client, RET_MODULE_ERROR, "Unknown instruction " + instr);
  *args = AllocArray<RobRulesArg>(v.size());
  for (size_t i = 0; i < v.size(); ++i)
    (*args)[i] = RobRulesArg{(uint32_t)v[i].argNo, v[i].required ? 1 : 0, rc::AllocString(v[i].argName),
                             rc::AllocString(v[i].argSym), v[i].declare, rc::AllocString(v[i].objType),
                             rc::AllocString(v[i].dataType), rc::AllocString(v[i].dataValue)};
  *count = (int32_t)v.size();
  return rc::RET_OK;
}

EXPORT uint32_t ValidateData(int32_t client, const char16_t* type, const char16_t* value, char16_t** component) {
  *component = nullptr;
  RC_LOCK;
  Ctx x;
  if (uint32_t e = Resolve(client, x)) return e;
  std::string t = rc::ToUtf8(type), v = rc::ToUtf8(value), comp;
  ScopeHold h;
  BuildScope(*x.m, h);
  switch (rapid::validate(&h.scope, t, v, comp)) {
    case rapid::VAL_Valid: return VALID;
    case rapid::VAL_Invalid: *component = rc::AllocString(comp); return INVALID;
    case rapid::VAL_SyntaxError: return rc::Fail(client, rc::RET_SYNTAX_ERROR, "Syntax error in value " + v);
    default: return rc::Fail(client, RET_NOT_FOUND, "Unknown data type " + t);
  }
}

EXPORT uint32_t GetPreferableDataTypes(int32_t client, const char16_t* instruction, const char16_t* parameter,
                                       PrefDataTypeObj** items, int32_t* count, int32_t* size) {
  *items = nullptr; *count = 0; *size = sizeof(PrefDataTypeObj);
  RC_LOCK;
  Ctx x;
  if (uint32_t e = Resolve(client, x)) return e;
  std::string instr = rc::ToUtf8(instruction), prm = rc::ToUtf8(parameter);
  std::vector<std::pair<std::string, std::string>> v;
  if (!rapid::preferableTypes(instr, prm, v))
    return rc::Fail(client, RET_MODULE_ERROR, "No parameter " + prm + " of instruction " + instr);
  *items = AllocArray<PrefDataTypeObj>(v.size());
  for (size_t i = 0; i < v.size(); ++i) (*items)[i] = PrefDataTypeObj{rc::AllocString(v[i].first), rc::AllocString(v[i].second)};
  *count = (int32_t)v.size();
  return rc::RET_OK;
}

EXPORT void FreePreferableDataTypesArray(PrefDataTypeObj* p, int32_t count) {
  if (!p) return;
  for (int32_t i = 0; i < count; ++i) { rc::FreeBlock(p[i].name); rc::FreeBlock(p[i].type); }
  rc::FreeBlock(p);
}

EXPORT uint32_t CommitToCurrent(int32_t client, int32_t sr, int32_t sc, int32_t er, int32_t ec) {
  RC_LOCK;
  Ctx x;
  if (uint32_t e = Resolve(client, x)) return e;
  Target tg;
  if (uint32_t e = FindTarget(client, x, sr, sc, er, ec, tg)) return e;
  tg.declModule->originals.erase(OriginalKey(tg));
  return rc::RET_OK;
}

EXPORT uint32_t RestoreToOriginal(int32_t client, int32_t sr, int32_t sc, int32_t er, int32_t ec, int32_t* count) {
  RC_LOCK;
  Ctx x;
  if (uint32_t e = Resolve(client, x)) return e;
  Target tg;
  if (uint32_t e = FindTarget(client, x, sr, sc, er, ec, tg)) return e;
  if (count) *count = 0;
  auto it = tg.declModule->originals.find(OriginalKey(tg));
  if (it == tg.declModule->originals.end()) return rc::RET_OK;
  std::string original = it->second;
  uint32_t e = Edit(client, *x.t, *tg.declModule, 0, 1, tg.valueRange, original);
  if (rc::IsError(e)) return e;
  tg.declModule->originals.erase(OriginalKey(tg));
  if (count) *count = 1;
  return rc::RET_OK;
}

// The original of a modified target; the current value when it was never modified.
EXPORT uint32_t GetOriginalValue(int32_t client, int32_t sr, int32_t sc, int32_t er, int32_t ec, char16_t** value,
                                 int32_t* count) {
  *value = nullptr;
  RC_LOCK;
  Ctx x;
  if (uint32_t e = Resolve(client, x)) return e;
  Target tg;
  if (uint32_t e = FindTarget(client, x, sr, sc, er, ec, tg)) return e;
  auto it = tg.declModule->originals.find(OriginalKey(tg));
  std::string v;
  if (it != tg.declModule->originals.end()) v = it->second;
  else if (!rapid::getRange(tg.declModule->text, tg.valueRange, v))
    return rc::Fail(client, RET_MODULE_ERROR, "The target value is outside the module");
  *value = rc::AllocString(v);
  if (count) *count = 1;
  return rc::RET_OK;
}

EXPORT void FreeArray(InstrTemplateItem* p, int32_t count) {
  if (!p) return;
  for (int32_t i = 0; i < count; ++i) rc::FreeBlock(p[i].text);
  rc::FreeBlock(p);
}

EXPORT void FreePositionArray(PositionObject* p, int32_t count) { rc::FreeBlock(p); }

EXPORT void FreeSymbolObjects(SymbolObject* p, int32_t count) { rc::FreeSymbolObjectArray(p, count); }

EXPORT void FreeSymbolProperties(SymbolProperties* p) { rc::FreeSymbolPropertiesBlock(p); }

EXPORT void FreeArgumentObjectArray(ArgumentObject* p, int32_t count) { rc::FreeBlock(p); }

EXPORT void FreeRulesArray(RobRulesArg* p, int32_t count) {
  if (!p) return;
  for (int32_t i = 0; i < count; ++i) {
    rc::FreeBlock(p[i].argName); rc::FreeBlock(p[i].argSym); rc::FreeBlock(p[i].objType);
    rc::FreeBlock(p[i].dataType); rc::FreeBlock(p[i].dataValue);
  }
  rc::FreeBlock(p);
}

EXPORT void FreeString(char16_t* s) { rc::FreeBlock(s); }

EXPORT int32_t GetLastErrorInfo(int32_t client, char16_t** text) { return rc::GetLastErrorInfo(client, text); }

EXPORT int32_t GetLastErrorInfoGeneral(char16_t** text) { return rc::GetLastErrorInfoGeneral(text); }
