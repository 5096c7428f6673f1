// Plain stand-in of the controller's RAPID domain adapter (not the real AdaptRapid.dll): the
// controller-wide services (connection, execution, cycle, task panel, event payload unpacking,
// controller-wide symbol search, ModPos of all tasks) over the shared controller model.
#include "frontend.h"

#include <cstdlib>

using namespace rc;

namespace {

struct RobTaskPanelItem { char16_t* name; int32_t state; int32_t motion; };
struct PositionExObject { char16_t* taskName; char16_t* moduleName; int32_t startLine, startCol, endLine, endCol; };
struct RobSymbolProperties {
  char16_t* name; char16_t* url; int32_t symbolType;
  char16_t* dataTypeUrl; char16_t* dataType;
  int32_t prop1, prop2, prop3, prop4, prop5, prop6, prop7, prop8, prop9, prop10;
  int32_t dim1, dim2, dim3;
};

// The calling rapid client, or NULL after recording the error in the general record.
Client* Rapid(int32_t client) {
  Client* c = FindClient(client, KindRapid);
  if (!c) FailGeneral(RET_MODULE_ERROR, "unknown rapid client " + std::to_string(client));
  return c;
}

// The integer after marker in data ("-Cycle 3"), or data itself when it is a bare integer.
bool IntAfter(const std::string& data, const std::string& marker, int32_t& value) {
  std::string s = Trim(data);
  size_t p = s.find(marker + " ");
  if (p != std::string::npos) s = s.substr(p + marker.size() + 1);
  char* end = nullptr;
  long v = std::strtol(s.c_str(), &end, 10);
  if (end == s.c_str() || (*end && *end != ' ')) return false;
  value = int32_t(v);
  return true;
}

// prop1..prop10 by symbol kind: modules (system, encoded, noview, nostepin, viewonly, readonly,
// -, -, changed), parameters (mode, required, -, dimension, argument, alternative), data (local,
// storage, number of dims), routines and types (local, storage).
void FillRobSymbol(RobSymbolProperties& p, const rapid::Symbol& s) {
  p.name = AllocString(s.name);
  p.url = AllocString(s.url);
  p.symbolType = s.symbolType;
  p.dataTypeUrl = AllocString(s.dataTypeUrl);
  p.dataType = AllocString(s.dataType);
  if (s.symbolType == rapid::ST_Module) {
    int32_t attrs = s.moduleAttrs;
    Task* t = Ctrl().FindTask(s.task);
    Module* m = t ? t->FindModule(s.module) : nullptr;
    if (m) attrs |= m->attributes;
    p.prop1 = (attrs & AttrSystem) != 0;
    p.prop2 = (attrs & AttrEncoded) != 0;
    p.prop3 = (attrs & AttrNoView) != 0;
    p.prop4 = (attrs & AttrNoStepIn) != 0;
    p.prop5 = (attrs & AttrViewOnly) != 0;
    p.prop6 = (attrs & AttrReadOnly) != 0;
    p.prop9 = m && m->changed;
  } else if (s.symbolType == rapid::ST_Parameter) {
    p.prop1 = s.mode;
    p.prop2 = s.required;
    p.prop4 = s.dimension;
    p.prop5 = s.argNo;
    p.prop6 = s.altNo;
  } else {
    p.prop1 = s.local;
    p.prop2 = s.storage;
    p.prop3 = s.dimension;
  }
  p.dim1 = s.dims[0];
  p.dim2 = s.dims[1];
  p.dim3 = s.dims[2];
}

void FreeRobSymbols(RobSymbolProperties* p, int32_t count) {
  if (!p) return;
  for (int32_t i = 0; i < count; ++i) {
    FreeBlock(p[i].name);
    FreeBlock(p[i].url);
    FreeBlock(p[i].dataTypeUrl);
    FreeBlock(p[i].dataType);
  }
  FreeBlock(p);
}

RobSymbolProperties* RobSymbolArray(const std::vector<rapid::Symbol>& syms) {
  if (syms.empty()) return nullptr;
  auto* out = static_cast<RobSymbolProperties*>(AllocBlock(syms.size() * sizeof(RobSymbolProperties)));
  for (size_t i = 0; i < syms.size(); ++i) FillRobSymbol(out[i], syms[i]);
  return out;
}

// A controller-wide search (every module of every task).
uint32_t Search(int32_t client, const SearchPropertiesLimited& p, const char16_t* dataType, const char16_t* regExp,
                const char16_t* blockUrl, int32_t blockType, std::vector<rapid::Symbol>& found) {
  return RunSearch(client, AllScope(),
                   SearchQueryOf(p, p.types, blockType, ToUtf8(blockUrl), ToUtf8(dataType), ToUtf8(regExp)), found);
}

}  // namespace

EXPORT uint32_t Connect(const char16_t* url, int32_t* client, uint32_t clientId) {
  RC_LOCK;
  std::string u = ToUtf8(url);
  std::vector<std::string> path;
  if (!client) return FailGeneral(RET_MODULE_ERROR, "no output for the client");
  if (!ParseRapidUrl(u, path)) return FailGeneral(RET_NOT_FOUND, "not a RAPID url: " + u);
  Ctrl();
  *client = NewClient(KindRapid, u, clientId);
  return RET_OK;
}

EXPORT void Disconnect(int32_t client) {
  RC_LOCK;
  if (FindClient(client, KindRapid)) RemoveClient(client);
}

EXPORT uint32_t SetTimeout(int32_t client, uint32_t time) { return RET_OK; }

EXPORT uint32_t GetPgmMemory(int32_t client, uint32_t* total, uint32_t* used) {
  RC_LOCK;
  if (!Rapid(client)) return RET_MODULE_ERROR;
  *total = Ctrl().memoryTotal;
  *used = Ctrl().MemoryUsed();
  return RET_OK;
}

EXPORT uint32_t GetTaskPanel(int32_t client, RobTaskPanelItem** data, int32_t* changeAllowed, int32_t* size,
                             int32_t* number) {
  *data = nullptr;
  *changeAllowed = 0;
  *size = sizeof(RobTaskPanelItem);
  *number = 0;
  RC_LOCK;
  if (!Rapid(client)) return RET_MODULE_ERROR;
  Controller& c = Ctrl();
  *changeAllowed = c.panelChangeAllowed;
  if (c.tasks.empty()) return RET_OK;
  auto* items = static_cast<RobTaskPanelItem*>(AllocBlock(c.tasks.size() * sizeof(RobTaskPanelItem)));
  for (size_t i = 0; i < c.tasks.size(); ++i) {
    items[i].name = AllocString(c.tasks[i]->name);
    items[i].state = c.tasks[i]->selection;
    items[i].motion = c.tasks[i]->motion;
  }
  *data = items;
  *number = int32_t(c.tasks.size());
  return RET_OK;
}

EXPORT uint32_t SetTaskSelectionState(int32_t client, const char16_t* taskName, int32_t state) {
  RC_LOCK;
  if (!Rapid(client)) return RET_MODULE_ERROR;
  std::string name = ToUtf8(taskName);
  Controller& c = Ctrl();
  Task* t = c.FindTask(name);
  if (!t) return Fail(client, RET_NOT_FOUND, "no task " + name);
  if (!c.panelChangeAllowed || t->type != TaskNormal)
    return Fail(client, RET_MODULE_ERROR, "the selection of task " + name + " cannot be changed");
  if (state != SelOn && state != SelOff) return Fail(client, RET_MODULE_ERROR, "illegal selection state");
  if (t->execState == ExStarted) return Fail(client, RET_PROG_RUNNING, "task " + name + " is executing");
  if (t->selection == state) return RET_OK;
  t->selection = state;
  EvTaskPanel();
  return RET_OK;
}

EXPORT void FreePanelItems(RobTaskPanelItem* data, int32_t number) {
  if (!data) return;
  for (int32_t i = 0; i < number; ++i) FreeBlock(data[i].name);
  FreeBlock(data);
}

EXPORT uint32_t GetExecutionStatus(int32_t client, int32_t* status) {
  RC_LOCK;
  if (!Rapid(client)) return RET_MODULE_ERROR;
  *status = Ctrl().execStatus;
  return RET_OK;
}

EXPORT uint32_t UnpackCtrlExecState(int32_t client, const char16_t* data, int32_t* status) {
  RC_LOCK;
  if (!Rapid(client)) return RET_MODULE_ERROR;
  std::string d = ToUtf8(data);
  if (!IntAfter(d, "-Status", *status)) return Malformed(client, d);
  return RET_OK;
}

EXPORT uint32_t UnpackCycle(int32_t client, const char16_t* data, int32_t* cycle) {
  RC_LOCK;
  if (!Rapid(client)) return RET_MODULE_ERROR;
  std::string d = ToUtf8(data);
  if (!IntAfter(d, "-Cycle", *cycle)) return Malformed(client, d);
  return RET_OK;
}

EXPORT uint32_t UnpackExecutionEvent(int32_t client, const char16_t* data, char16_t** task, int32_t* event,
                                     int32_t* info) {
  *task = nullptr;
  RC_LOCK;
  if (!Rapid(client)) return RET_MODULE_ERROR;
  std::string d = ToUtf8(data);
  int32_t e = 0, i = 0;
  std::string name;
  size_t p = d.find("-Task ");
  if (p == std::string::npos) {
    if (!IntAfter(d, "-Event", e)) return Malformed(client, d);
  } else {
    size_t ev = d.find(" -Event "), in = d.find(" -Info ");
    if (ev == std::string::npos || in == std::string::npos || !IntAfter(d.substr(ev), "-Event", e) ||
        !IntAfter(d.substr(in), "-Info", i))
      return Malformed(client, d);
    name = Trim(d.substr(p + 6, ev - p - 6));
  }
  *event = e;
  *info = i;
  *task = AllocString(name);
  return RET_OK;
}

EXPORT void FreePositionExArray(PositionExObject* p, int32_t count) {
  if (!p) return;
  for (int32_t i = 0; i < count; ++i) {
    FreeBlock(p[i].taskName);
    FreeBlock(p[i].moduleName);
  }
  FreeBlock(p);
}

EXPORT uint32_t Start3(int32_t client, int32_t regainMode, uint32_t cycle, int32_t execMode, int32_t startCheck,
                       int32_t stopAtBreakpoint, int32_t useTsp) {
  RC_LOCK;
  if (!Rapid(client)) return RET_MODULE_ERROR;
  std::string err;
  uint32_t r = rc::Start(regainMode, int32_t(cycle), execMode, startCheck, useTsp, &err);
  return IsError(r) ? Fail(client, r, err) : r;
}

EXPORT uint32_t Stop3(int32_t client, int32_t stopMode, int32_t useTsp) {
  RC_LOCK;
  if (!Rapid(client)) return RET_MODULE_ERROR;
  std::string err;
  uint32_t r = rc::Stop(stopMode, useTsp, &err);
  return IsError(r) ? Fail(client, r, err) : r;
}

EXPORT uint32_t SetCycle(int32_t client, int32_t cycle) {
  RC_LOCK;
  if (!Rapid(client)) return RET_MODULE_ERROR;
  Ctrl().cycle = cycle;
  EvCycle();
  return RET_OK;
}

EXPORT uint32_t GetCycle(int32_t client, int32_t* cycle) {
  RC_LOCK;
  if (!Rapid(client)) return RET_MODULE_ERROR;
  *cycle = Ctrl().cycle;
  return RET_OK;
}

EXPORT uint32_t ResetPCP(int32_t client) {
  RC_LOCK;
  if (!Rapid(client)) return RET_MODULE_ERROR;
  std::string err;
  uint32_t r = ResetAllPCP(&err);
  return IsError(r) ? Fail(client, r, err) : r;
}

EXPORT uint32_t HoldToRunCommand(int32_t client, int32_t cmd) {
  RC_LOCK;
  if (!Rapid(client)) return RET_MODULE_ERROR;
  if (cmd < 0 || cmd > 2) return Fail(client, RET_MODULE_ERROR, "illegal hold-to-run command");
  Controller& c = Ctrl();
  int32_t prev = c.holdToRun;
  c.holdToRun = cmd;
  if (cmd == 0 && prev == 2) EvHoldToRun(true);
  else if (cmd == 2 && prev != 2) EvHoldToRun(false);
  return RET_OK;
}

EXPORT uint32_t SearchSymbolsEx(int32_t client, SearchPropertiesLimited* p, const char16_t* dataType,
                                const char16_t* regExp, const char16_t* blockUrl, int32_t blockType,
                                SymbolObject** syms, int32_t* count, int32_t* size) {
  *syms = nullptr;
  *count = 0;
  *size = sizeof(SymbolObject);
  RC_LOCK;
  if (!Rapid(client)) return RET_MODULE_ERROR;
  std::vector<rapid::Symbol> found;
  uint32_t r = Search(client, *p, dataType, regExp, blockUrl, blockType, found);
  if (IsError(r)) return r;
  *count = int32_t(found.size());
  if (p->output == 0) return RET_OK;   // count only: nothing to free
  *syms = SymbolObjects(found, p->output);
  return RET_OK;
}

EXPORT uint32_t SearchRobSymbolDynamic(int32_t client, SearchPropertiesLimited* p, const char16_t* dataType,
                                       const char16_t* regExp, const char16_t* blockUrl,
                                       RobSymbolProperties** syms, int32_t* count, int32_t* size) {
  *syms = nullptr;
  *count = 0;
  *size = sizeof(RobSymbolProperties);
  RC_LOCK;
  if (!Rapid(client)) return RET_MODULE_ERROR;
  std::vector<rapid::Symbol> found;
  uint32_t r = Search(client, *p, dataType, regExp, blockUrl, 255, found);
  if (IsError(r)) return r;
  *syms = RobSymbolArray(found);
  *count = int32_t(found.size());
  return RET_OK;
}

EXPORT uint32_t GetSymbolProperties(int32_t client, const char16_t* url, SymbolProperties** props) {
  *props = nullptr;
  RC_LOCK;
  if (!Rapid(client)) return RET_MODULE_ERROR;
  std::string u = ToUtf8(url);
  rapid::Symbol s;
  if (!rapid::lookup(AllScope(), u, s)) return Fail(client, RET_NOT_FOUND, "symbol not found: " + u);
  *props = NewSymbolProperties(s);
  return RET_OK;
}

EXPORT uint32_t GetRobSymbolDynamic(int32_t client, const char16_t* url, RobSymbolProperties** sym) {
  *sym = nullptr;
  RC_LOCK;
  if (!Rapid(client)) return RET_MODULE_ERROR;
  std::string u = ToUtf8(url);
  rapid::Symbol s;
  if (!rapid::lookup(AllScope(), u, s)) return Fail(client, RET_NOT_FOUND, "symbol not found: " + u);
  *sym = RobSymbolArray({s});
  return RET_OK;
}

EXPORT void FreeSymbolObjects(SymbolObject* p, int32_t count) { FreeSymbolObjectArray(p, count); }

EXPORT void FreeSymbolProperties(SymbolProperties* p) { FreeSymbolPropertiesBlock(p); }

EXPORT uint32_t FreeRobSymbolDynamic(RobSymbolProperties* p, int32_t count) {
  FreeRobSymbols(p, count);
  return RET_OK;
}

EXPORT uint32_t GetAllModPossible(int32_t client, PositionExObject** items, int32_t* count, int32_t* size) {
  *items = nullptr;
  *count = 0;
  *size = sizeof(PositionExObject);
  RC_LOCK;
  if (!Rapid(client)) return RET_MODULE_ERROR;
  std::vector<std::pair<Module*, TextRange>> all;
  for (auto& t : Ctrl().tasks) {
    if (!t->motion) continue;
    for (auto& m : t->modules)
      for (const TextRange& r : ModPossible(*m, nullptr)) all.push_back({m.get(), r});
  }
  if (all.empty()) return RET_OK;
  auto* out = static_cast<PositionExObject*>(AllocBlock(all.size() * sizeof(PositionExObject)));
  for (size_t i = 0; i < all.size(); ++i) {
    out[i].taskName = AllocString(all[i].first->task);
    out[i].moduleName = AllocString(all[i].first->name);
    out[i].startLine = all[i].second.sr;
    out[i].startCol = all[i].second.sc;
    out[i].endLine = all[i].second.er;
    out[i].endCol = all[i].second.ec;
  }
  *items = out;
  *count = int32_t(all.size());
  return RET_OK;
}

EXPORT uint32_t ModifyAllPositions(int32_t client, int32_t extAxis, char16_t** errorTask) {
  *errorTask = nullptr;
  RC_LOCK;
  if (!Rapid(client)) return RET_MODULE_ERROR;
  Controller& c = Ctrl();
  std::vector<Task*> motion;
  for (auto& t : c.tasks)
    if (t->motion && t->selection == SelOn) motion.push_back(t.get());
  for (Task* t : motion) {
    if (t->execState == ExStarted) {
      *errorTask = AllocString(t->name);
      return Fail(client, RET_PROG_RUNNING, "program running in task " + t->name);
    }
    if (t->modules.empty()) {
      *errorTask = AllocString(t->name);
      return Fail(client, RET_PROG_NOT_LOADED, "no program loaded in task " + t->name);
    }
  }
  for (Task* t : motion)
    for (auto& m : t->modules) {
      // Each change may move later positions, so they are listed again after every change.
      size_t n = ModPossible(*m, nullptr).size();
      for (size_t i = 0; i < n; ++i) {
        std::vector<TextRange> ranges = ModPossible(*m, nullptr);
        if (i >= ranges.size()) break;
        std::string err;
        uint32_t r = ModifyPosition(*t, *m, ranges[i], extAxis, &err);
        if (IsError(r)) {
          *errorTask = AllocString(t->name);
          return Fail(client, r, err);
        }
      }
    }
  return RET_OK;
}

EXPORT void FreeString(char16_t* s) { FreeBlock(s); }

EXPORT int32_t GetLastErrorInfo(int32_t client, char16_t** text) { return rc::GetLastErrorInfo(client, text); }

EXPORT int32_t GetLastErrorInfoGeneral(char16_t** text) { return rc::GetLastErrorInfoGeneral(text); }

EXPORT uint32_t GetRecordComponentsEx(int32_t client, const char16_t* dataTypeUrl, RobSymbolProperties** comps,
                                      int32_t* count, int32_t* size) {
  *comps = nullptr;
  *count = 0;
  *size = sizeof(RobSymbolProperties);
  RC_LOCK;
  if (!Rapid(client)) return RET_MODULE_ERROR;
  std::string u = ToUtf8(dataTypeUrl);
  std::vector<rapid::Symbol> found;
  if (!rapid::recordComponents(AllScope(), u, found)) return Fail(client, RET_NOT_FOUND, "no record type " + u);
  *comps = RobSymbolArray(found);
  *count = int32_t(found.size());
  return RET_OK;
}
