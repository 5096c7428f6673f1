// Plain stand-in of the controller's RAPID task adapter (not the real AdaptRapidTask.dll): the services of
// one task (state, program and motion pointer, modules and programs from files, build, robot position,
// pick lists, service routines, ModPos of the task, task-level symbol search, event payload unpacking)
// over the shared controller model.
#include "frontend.h"

#include <dirent.h>
#include <sys/stat.h>
#include <algorithm>
#include <cmath>
#include <cstdio>
#include <cstdlib>

using namespace rc;

namespace {

struct PickListHeadItem { char16_t* headline; int32_t listNo; };
struct PickListItem { char16_t* name; char16_t* instruction; int32_t parameter, alternative, keyword; };
struct ServiceRoutineItem { char16_t* name; char16_t* url; int32_t isServiceRoutine; };
struct MechUnitItem { char16_t* name; int32_t type; };
struct BuildErrorItem { char16_t* task; char16_t* module; uint32_t line, column; int32_t code; };

// Pointer states of GetPCPPosition / GetMotionPointer.
constexpr uint32_t RET_PP_MODULE_GONE = 0xC0048405;
constexpr uint32_t RET_NO_POINTER = 0xC0049021;
constexpr int32_t LevelNone = -1, LevelNormal = 0, LevelUser = 2;
constexpr int32_t TypeNormal = 1, TypeUserRoutine = 4;

// The task of a task client, or NULL after recording the error.
Task* TaskOf(int32_t client) {
  Client* c = FindClient(client, KindTask);
  if (!c) {
    FailGeneral(RET_MODULE_ERROR, "unknown task client " + std::to_string(client));
    return nullptr;
  }
  Task* t = ClientTask(*c);
  if (!t) Fail(client, RET_NOT_FOUND, "task " + c->task + " no longer exists");
  return t;
}

// Status of a call whose TaskOf failed: the code recorded there.
uint32_t NoTask(int32_t client) {
  Client* c = FindClient(client, KindTask);
  return c ? RET_NOT_FOUND : RET_MODULE_ERROR;
}

#define TASK_OR_FAIL(t, client) \
  Task* t = TaskOf(client);     \
  if (!t) return NoTask(client)

uint32_t Running(int32_t client, const Task& t) {
  return Fail(client, RET_PROG_RUNNING, "program running in task " + t.name);
}

rapid::Pos StartOf(int32_t row, int32_t col) {
  rapid::Pos p;
  p.row = row;
  p.col = col;
  return p;
}

// Empty, Loaded (build errors), Initiated (a PP) or Linked, from the task's modules, build and PP.
int32_t UpdateTaskState(Task& t) {
  t.taskState = t.modules.empty() ? TsEmpty
                : t.buildStatus != BUILD_OK ? TsLoaded
                : t.pp.present ? TsInitiated : TsLinked;
  return t.taskState;
}

// Builds the task: its build errors and status from the engine's check of all its modules.
int32_t BuildTask(Task& t) {
  rapid::Scope scope = TaskScope(t);
  std::vector<std::pair<const rapid::ScopeModule*, rapid::Diag>> all;
  int status = rapid::buildStatus(scope, &all);
  t.buildErrors.clear();
  for (auto& e : all) {
    BuildError b;
    b.module = e.first ? e.first->module : std::string();
    b.line = uint32_t(e.second.row);
    b.column = uint32_t(e.second.col);
    b.code = e.second.code;
    t.buildErrors.push_back(b);
  }
  t.buildStatus = status;
  UpdateTaskState(t);
  return status;
}

void SetExecState(Task& t, int32_t state) {
  if (t.execState == state) return;
  t.execState = state;
  EvTaskExecutionState(t);
}

// After the task's module set changed: the PP of a task that has none goes to the entry routine, and a
// task without modules is uninitiated.
void AfterModulesChanged(Task& t) {
  if (t.modules.empty()) {
    if (t.pp.present) ClearPP(t);
    SetExecState(t, ExUnInitiated);
  } else {
    if (!t.pp.present) ResetTaskPP(t, nullptr);
    if (t.execState == ExUnInitiated) SetExecState(t, ExReady);
  }
  UpdateTaskState(t);
}

// Moves the PP of t to routine (in module m) at the given level; a routine that takes parameters or
// is no procedure cannot be an entry point.
uint32_t PPToRoutine(int32_t client, Task& t, Module* m, const rapid::Node* routine, const std::string& name,
                     int32_t level, int32_t type) {
  if (!routine) return Fail(client, RET_NOT_FOUND, "routine " + name + " not found in task " + t.name);
  if (routine->type != rapid::OT_ProcDecl || !routine->paramDecls.empty())
    return Fail(client, RET_ILLEGAL_ENTRY_POINT, "routine " + name + " is no procedure without parameters");
  if (t.execState == ExStarted) return Running(client, t);
  t.execLevel = level;
  t.execType = type;
  SetPP(t, m->name, routine->name, RoutineStart(routine));
  UpdateTaskState(t);
  return RET_OK;
}

std::string BaseName(const std::string& path) {
  size_t p = path.find_last_of('/');
  return p == std::string::npos ? path : path.substr(p + 1);
}

std::string DirName(const std::string& path) {
  size_t p = path.find_last_of('/');
  return p == std::string::npos ? std::string(".") : path.substr(0, p);
}

std::string Stem(const std::string& path) {
  std::string b = BaseName(path);
  size_t p = b.rfind('.');
  return p == std::string::npos || p == 0 ? b : b.substr(0, p);
}

std::string Extension(const std::string& path) {
  std::string b = BaseName(path);
  size_t p = b.rfind('.');
  return p == std::string::npos ? std::string() : rapid::upper(b.substr(p + 1));
}

bool IsDirectory(const std::string& hostPath) {
  struct stat st;
  return stat(hostPath.c_str(), &st) == 0 && S_ISDIR(st.st_mode);
}

// The module files (.mod, .sys) of a folder, sorted by name.
std::vector<std::string> ModuleFilesIn(const std::string& dir) {
  std::vector<std::string> out;
  DIR* d = opendir(dir.c_str());
  if (!d) return out;
  while (dirent* e = readdir(d)) {
    std::string n = e->d_name;
    std::string ext = Extension(n);
    if (ext == "MOD" || ext == "SYS") out.push_back(n);
  }
  closedir(d);
  std::sort(out.begin(), out.end());
  return out;
}

// A path "dir" + "/" + name that keeps the caller's form (ctrl:, /USB or a host folder).
std::string JoinPath(const std::string& dir, const std::string& name) {
  if (dir.empty() || dir.back() == '/' || dir.back() == ':') return dir + name;
  return dir + "/" + name;
}

// Loads one module file (path as given) into t; RET_OK with the module, or an error code and *err.
uint32_t LoadModuleFile(Task& t, const std::string& path, bool replace, std::string* err) {
  std::string text;
  if (!ReadTextFile(MapPath(path), text)) {
    *err = "cannot read module file " + path;
    return RET_NOT_FOUND;
  }
  if (!AddModule(t, text, path, replace, err)) return RET_MODULE_ERROR;
  return RET_OK;
}

// Removes the program modules (not the system modules) of t.
void RemoveProgramModules(Task& t) {
  auto& mods = t.modules;
  mods.erase(std::remove_if(mods.begin(), mods.end(),
                            [](const std::shared_ptr<Module>& m) {
                              return m->type == ModProgram || m->type == ModDynamic;
                            }),
             mods.end());
  if (t.pp.present && !t.FindModule(t.pp.module)) ClearPP(t);
  t.programName.clear();
}

// The module texts of an S4 program file: its MODULE ... ENDMODULE blocks one after another.
std::vector<std::string> SplitModules(const std::string& text) {
  std::vector<std::string> out;
  std::string cur;
  bool inModule = false;
  for (const std::string& line : Split(text, '\n')) {
    std::string word = rapid::upper(Trim(line));
    if (!inModule && word.compare(0, 7, "MODULE ") != 0) continue;
    inModule = true;
    cur += line + "\n";
    if (word.compare(0, 9, "ENDMODULE") == 0) {
      out.push_back(cur);
      cur.clear();
      inModule = false;
    }
  }
  if (inModule) out.push_back(cur);
  return out;
}

// Loads a program into t: a program file listing module files (one per line, relative to the file's
// folder, '#' comments), a folder of module files or a single module file. Program name = file stem.
uint32_t LoadProgramPath(Task& t, const std::string& path, bool replace, std::string* err) {
  std::string host = MapPath(path);
  std::vector<std::string> files;
  std::string dir = path;
  if (IsDirectory(host)) {
    files = ModuleFilesIn(host);
  } else {
    std::string ext = Extension(path);
    dir = DirName(path);
    if (ext == "MOD" || ext == "SYS") {
      files.push_back(BaseName(path));
    } else {
      std::string list;
      if (!ReadTextFile(host, list)) {
        *err = "cannot read program file " + path;
        return RET_NOT_FOUND;
      }
      for (const std::string& line : Split(list, '\n')) {
        std::string f = Trim(line);
        if (!f.empty() && f[0] != '#') files.push_back(f);
      }
    }
  }
  if (files.empty()) {
    *err = "no module files in program " + path;
    return RET_NOT_FOUND;
  }
  for (const std::string& f : files) {
    uint32_t r = LoadModuleFile(t, f[0] == '/' ? f : JoinPath(dir, f), replace, err);
    if (IsError(r)) return r;
  }
  t.programName = Stem(path);
  return RET_OK;
}

// The program events and the build after a program load or unload.
void AfterProgramChange(Task& t) {
  BuildTask(t);
  AfterModulesChanged(t);
  EvChangeCountProg(t);
  EvBuildCount(t);
}

// Restores every stored ModPos original of module m and forgets them: data by name (its value), a
// literal by "row,col" of its start (the literal that starts there). Last position first, so that the
// earlier ranges stay valid.
void RestoreModule(Module& m) {
  if (m.originals.empty()) return;
  std::vector<std::pair<TextRange, std::string>> edits;
  const rapid::Module& pm = Parsed(m);
  std::vector<TextRange> literals = ModPossible(m, nullptr);
  for (auto& o : m.originals) {
    std::vector<std::string> rc = Split(o.first, ',');
    if (rc.size() == 2) {
      int32_t row = std::atoi(rc[0].c_str()), col = std::atoi(rc[1].c_str());
      for (const TextRange& r : literals)
        if (r.sr == row && r.sc == col) edits.push_back({r, o.second});
    } else {
      const rapid::Node* d = rapid::findDecl(pm, o.first);
      if (d && d->isData() && !d->part[4].absent()) edits.push_back({ToTR(d->part[4]), o.second});
    }
  }
  std::sort(edits.begin(), edits.end(), [](const std::pair<TextRange, std::string>& a,
                                           const std::pair<TextRange, std::string>& b) {
    return a.first.sr != b.first.sr ? a.first.sr > b.first.sr : a.first.sc > b.first.sc;
  });
  for (auto& e : edits) ReplaceRange(m, e.first, e.second);
  m.originals.clear();
}

// ---- frames: pose = position + unit quaternion [q1 (w), q2, q3, q4] ----
struct Pose { double p[3] = {0, 0, 0}; double q[4] = {1, 0, 0, 0}; };

// The top-level components of an aggregate "[a,[b,c],d]"; false when s is none.
bool Parts(const std::string& s, std::vector<std::string>& out) {
  std::string t = Trim(s);
  if (t.size() < 2 || t.front() != '[' || t.back() != ']') return false;
  out.clear();
  int depth = 0;
  std::string cur;
  for (size_t i = 1; i + 1 < t.size(); ++i) {
    char c = t[i];
    if (c == '[') ++depth;
    if (c == ']') --depth;
    if (depth == 0 && c == ',') {
      out.push_back(Trim(cur));
      cur.clear();
    } else {
      cur += c;
    }
  }
  out.push_back(Trim(cur));
  return depth == 0;
}

bool Numbers(const std::string& s, double* v, size_t n) {
  std::vector<std::string> parts;
  if (!Parts(s, parts) || parts.size() != n) return false;
  for (size_t i = 0; i < n; ++i) {
    char* end = nullptr;
    v[i] = std::strtod(parts[i].c_str(), &end);
    if (end == parts[i].c_str() || *end) return false;
  }
  return true;
}

// "[[x,y,z],[q1,q2,q3,q4]]" (a pose or the first two components of a robtarget).
bool ToPose(const std::vector<std::string>& parts, size_t at, Pose& out) {
  if (parts.size() < at + 2 || !Numbers(parts[at], out.p, 3) || !Numbers(parts[at + 1], out.q, 4)) return false;
  double n = std::sqrt(out.q[0] * out.q[0] + out.q[1] * out.q[1] + out.q[2] * out.q[2] + out.q[3] * out.q[3]);
  if (n == 0) return false;
  for (double& x : out.q) x /= n;
  return true;
}

bool FrameOf(const std::string& s, Pose& out) {
  std::vector<std::string> parts;
  return Parts(s, parts) && ToPose(parts, 0, out);
}

void Rotate(const double* q, const double* v, double* out) {
  double t[3] = {2 * (q[2] * v[2] - q[3] * v[1]), 2 * (q[3] * v[0] - q[1] * v[2]), 2 * (q[1] * v[1] - q[2] * v[0])};
  out[0] = v[0] + q[0] * t[0] + q[2] * t[2] - q[3] * t[1];
  out[1] = v[1] + q[0] * t[1] + q[3] * t[0] - q[1] * t[2];
  out[2] = v[2] + q[0] * t[2] + q[1] * t[1] - q[2] * t[0];
}

Pose Compose(const Pose& a, const Pose& b) {
  Pose r;
  Rotate(a.q, b.p, r.p);
  for (int i = 0; i < 3; ++i) r.p[i] += a.p[i];
  const double* x = a.q;
  const double* y = b.q;
  r.q[0] = x[0] * y[0] - x[1] * y[1] - x[2] * y[2] - x[3] * y[3];
  r.q[1] = x[0] * y[1] + x[1] * y[0] + x[2] * y[3] - x[3] * y[2];
  r.q[2] = x[0] * y[2] - x[1] * y[3] + x[2] * y[0] + x[3] * y[1];
  r.q[3] = x[0] * y[3] + x[1] * y[2] - x[2] * y[1] + x[3] * y[0];
  return r;
}

Pose Inverse(const Pose& a) {
  Pose r;
  r.q[0] = a.q[0];
  for (int i = 1; i < 4; ++i) r.q[i] = -a.q[i];
  double minus[3] = {-a.p[0], -a.p[1], -a.p[2]};
  Rotate(r.q, minus, r.p);
  return r;
}

std::string Num(double v) {
  char buf[32];
  std::snprintf(buf, sizeof buf, "%.6f", std::fabs(v) < 5e-7 ? 0.0 : v);
  std::string s = buf;
  s.erase(s.find_last_not_of('0') + 1);
  if (s.back() == '.') s.pop_back();
  return s;
}

// The value of a data of the task by name and type ("" for the built-in one and for none given);
// false when the task declares no such data.
bool DataValue(Task& t, const std::string& name, const std::string& type, const std::string& builtin,
               std::string& value) {
  value.clear();
  if (name.empty() || rapid::ieq(name, builtin)) return true;
  for (auto& m : t.modules) {
    const rapid::Node* d = rapid::findDecl(Parsed(*m), name);
    if (!d || !d->isData() || !rapid::ieq(d->dataType, type)) continue;
    if (!d->part[4].absent()) value = GetRange(m->text, ToTR(d->part[4]));
    return true;
  }
  return false;
}

// The task's robtarget (its tool0 in wobj0) as the TCP of tooldata tool in the frame of wobjdata
// wobj: TCP = flange * tframe, result = (uframe * oframe)^-1 * TCP. Configuration and external axes
// stay.
bool RobTargetIn(const std::string& robTarget, const std::string& tool, const std::string& wobj,
                 std::string& out) {
  std::vector<std::string> rt, td, wd;
  Pose flange, tframe, uframe, oframe;
  if (!Parts(robTarget, rt) || !ToPose(rt, 0, flange)) return false;
  if (!tool.empty() && (!Parts(tool, td) || td.size() < 2 || !FrameOf(td[1], tframe))) return false;
  if (!wobj.empty() && (!Parts(wobj, wd) || wd.size() < 5 || !FrameOf(wd[3], uframe) || !FrameOf(wd[4], oframe)))
    return false;
  Pose r = Compose(Inverse(Compose(uframe, oframe)), Compose(flange, tframe));
  out = "[[" + Num(r.p[0]) + "," + Num(r.p[1]) + "," + Num(r.p[2]) + "],[" + Num(r.q[0]) + "," + Num(r.q[1]) + "," +
        Num(r.q[2]) + "," + Num(r.q[3]) + "]";
  for (size_t i = 2; i < rt.size(); ++i) out += "," + rt[i];
  out += "]";
  return true;
}

bool Field(const std::string& data, const std::string& marker, std::string& out) {
  size_t p = data.find(marker + " ");
  if (p == std::string::npos) return false;
  p += marker.size() + 1;
  size_t e = data.find(' ', p);
  out = Trim(data.substr(p, e == std::string::npos ? std::string::npos : e - p));
  return !out.empty();
}

bool ToInt(const std::string& s, int32_t& v) {
  char* end = nullptr;
  long x = std::strtol(s.c_str(), &end, 10);
  if (s.empty() || *end) return false;
  v = int32_t(x);
  return true;
}

// "-Task T -Module M -Routine R -Pos sr,sc,er,ec [-ExType n]" (PPPosition payload).
bool UnpackPosition(const std::string& d, int32_t* sr, int32_t* sc, int32_t* er, int32_t* ec, char16_t** module,
                    char16_t** routine, int32_t* execType) {
  std::string mod, rout, pos, ext;
  if (!Field(d, "-Module", mod) || !Field(d, "-Routine", rout) || !Field(d, "-Pos", pos)) return false;
  std::vector<std::string> parts = Split(pos, ',');
  int32_t v[4];
  if (parts.size() != 4) return false;
  for (int i = 0; i < 4; ++i)
    if (!ToInt(parts[i], v[i])) return false;
  int32_t type = 0;
  if (execType && Field(d, "-ExType", ext) && !ToInt(ext, type)) return false;
  *sr = v[0]; *sc = v[1]; *er = v[2]; *ec = v[3];
  if (execType) *execType = type;
  *module = AllocString(mod);
  *routine = AllocString(rout);
  return true;
}

uint32_t PointerOut(int32_t client, Task& t, const Pointer& p, int32_t* sr, int32_t* sc, int32_t* er, int32_t* ec,
                    char16_t** module, char16_t** routine, uint32_t* tick) {
  if (!p.present) return Fail(client, RET_NO_POINTER, "no pointer in task " + t.name);
  if (!t.FindModule(p.module)) return Fail(client, RET_PP_MODULE_GONE, "module " + p.module + " is gone");
  *sr = p.range.sr; *sc = p.range.sc; *er = p.range.er; *ec = p.range.ec;
  *module = AllocString(p.module);
  *routine = AllocString(p.routine);
  *tick = p.tick;
  return RET_OK;
}

// A task-level symbol search over the modules of the task; the block defaults to the task.
uint32_t Search(int32_t client, SearchPropertiesLimited* p, const char16_t* blockUrl, const char16_t* dataType,
                const char16_t* regExp, int32_t types, int32_t blockType, SymbolObject** syms, int32_t* count,
                int32_t* size) {
  *syms = nullptr;
  *count = 0;
  *size = sizeof(SymbolObject);
  RC_LOCK;
  TASK_OR_FAIL(t, client);
  std::string block = ToUtf8(blockUrl);
  if (block.empty()) block = "RAPID/" + t->name;
  std::vector<rapid::Symbol> found;
  uint32_t r = RunSearch(client, TaskScope(*t),
                         SearchQueryOf(*p, types, blockType, block, ToUtf8(dataType), ToUtf8(regExp)), found);
  if (IsError(r)) return r;
  *syms = SymbolObjects(found);
  *count = int32_t(found.size());
  return RET_OK;
}

}  // namespace

// ---------------------------------------------------------------- connection and errors

EXPORT uint32_t Connect(const char16_t* url, int32_t* client, uint32_t clientId) {
  RC_LOCK;
  std::string u = ToUtf8(url);
  std::vector<std::string> path;
  if (!client) return FailGeneral(RET_MODULE_ERROR, "no output for the client");
  if (!ParseRapidUrl(u, path) || path.empty()) return FailGeneral(RET_NOT_FOUND, "not a task url: " + u);
  Task* t = Ctrl().FindTask(path[0]);
  if (!t) return FailGeneral(RET_NOT_FOUND, "no task " + path[0]);
  *client = NewClient(KindTask, u, clientId, t->name);
  return RET_OK;
}

EXPORT void Disconnect(int32_t client) {
  RC_LOCK;
  if (FindClient(client, KindTask)) RemoveClient(client);
}

EXPORT void FreeString(char16_t* s) { FreeBlock(s); }

EXPORT int32_t GetLastErrorInfo(int32_t client, char16_t** text) { return rc::GetLastErrorInfo(client, text); }

EXPORT int32_t GetLastErrorInfoGeneral(char16_t** text) { return rc::GetLastErrorInfoGeneral(text); }

// ---------------------------------------------------------------- state and properties

EXPORT uint32_t GetTaskId(int32_t client, int32_t* id) {
  RC_LOCK;
  TASK_OR_FAIL(t, client);
  *id = t->id;
  return RET_OK;
}

EXPORT uint32_t GetTaskState(int32_t client, int32_t* state) {
  RC_LOCK;
  TASK_OR_FAIL(t, client);
  *state = UpdateTaskState(*t);
  return RET_OK;
}

EXPORT uint32_t GetProgramName(int32_t client, char16_t** name) {
  *name = nullptr;
  RC_LOCK;
  TASK_OR_FAIL(t, client);
  *name = AllocString(t->programName);
  return RET_OK;
}

EXPORT uint32_t SetProgramName(int32_t client, const char16_t* name) {
  RC_LOCK;
  TASK_OR_FAIL(t, client);
  std::string n = Trim(ToUtf8(name));
  if (n.empty()) return Fail(client, RET_MODULE_ERROR, "empty program name");
  if (t->execState == ExStarted) return Running(client, *t);
  t->programName = n;
  return RET_OK;
}

EXPORT uint32_t GetExecutionState(int32_t client, int32_t* state) {
  RC_LOCK;
  TASK_OR_FAIL(t, client);
  *state = t->execState;
  return RET_OK;
}

EXPORT uint32_t GetMotionTaskSynchronizedState(int32_t client, int32_t* state) {
  RC_LOCK;
  TASK_OR_FAIL(t, client);
  *state = t->motion ? t->motionSyncState : 2;
  return RET_OK;
}

EXPORT uint32_t GetMotionPointerSynchronizedState(int32_t client, int32_t* state) {
  RC_LOCK;
  TASK_OR_FAIL(t, client);
  *state = t->motion ? t->mpSyncState : 2;
  return RET_OK;
}

EXPORT uint32_t GetTaskProperties(int32_t client, int32_t* type, int32_t* trustLevel, int32_t* motion) {
  RC_LOCK;
  TASK_OR_FAIL(t, client);
  *type = t->type;
  *trustLevel = t->trustLevel;
  *motion = t->motion;
  return RET_OK;
}

EXPORT uint32_t GetMechUnits(int32_t client, MechUnitItem** items, int32_t* count, int32_t* size) {
  *items = nullptr;
  *count = 0;
  *size = sizeof(MechUnitItem);
  RC_LOCK;
  TASK_OR_FAIL(t, client);
  if (t->mechUnits.empty()) return RET_OK;
  auto* out = static_cast<MechUnitItem*>(AllocBlock(t->mechUnits.size() * sizeof(MechUnitItem)));
  for (size_t i = 0; i < t->mechUnits.size(); ++i) {
    out[i].name = AllocString(t->mechUnits[i].name);
    out[i].type = t->mechUnits[i].type;
  }
  *items = out;
  *count = int32_t(t->mechUnits.size());
  return RET_OK;
}

EXPORT void FreeMechUnits(MechUnitItem* items, int32_t count) {
  if (!items) return;
  for (int32_t i = 0; i < count; ++i) FreeBlock(items[i].name);
  FreeBlock(items);
}

EXPORT uint32_t GetProductionEntryPoint(int32_t client, char16_t** name) {
  *name = nullptr;
  RC_LOCK;
  TASK_OR_FAIL(t, client);
  *name = AllocString(t->productionEntryPoint);
  return RET_OK;
}

EXPORT uint32_t GetEntryPoint(int32_t client, char16_t** name) {
  *name = nullptr;
  RC_LOCK;
  TASK_OR_FAIL(t, client);
  *name = AllocString(t->entryPoint);
  return RET_OK;
}

EXPORT uint32_t SetEntryPoint(int32_t client, const char16_t* name) {
  RC_LOCK;
  TASK_OR_FAIL(t, client);
  std::string n = Trim(ToUtf8(name));
  if (n.empty()) return Fail(client, RET_MODULE_ERROR, "empty entry point");
  if (t->execState == ExStarted) return Running(client, *t);
  t->entryPoint = n;
  return RET_OK;
}

EXPORT uint32_t GetPCPInstructionStatus(int32_t client, int32_t* status) {
  RC_LOCK;
  TASK_OR_FAIL(t, client);
  *status = t->pcpInstructionStatus;
  return RET_OK;
}

EXPORT uint32_t AbortExecutionLevel(int32_t client) {
  RC_LOCK;
  TASK_OR_FAIL(t, client);
  if (t->execState == ExStarted) return Running(client, *t);
  t->execLevel = LevelNone;
  return RET_OK;
}

EXPORT uint32_t GetExecutionType(int32_t client, int32_t* type) {
  RC_LOCK;
  TASK_OR_FAIL(t, client);
  if (!t->pp.present) return Fail(client, RET_CTRLSTATE_OUT_OF_SYNCH, "no execution context in task " + t->name);
  *type = t->execType;
  return RET_OK;
}

EXPORT uint32_t GetExecutionLevel(int32_t client, int32_t* level) {
  RC_LOCK;
  TASK_OR_FAIL(t, client);
  *level = t->execLevel;
  return RET_OK;
}

// ---------------------------------------------------------------- program pointer and motion pointer

EXPORT uint32_t GetPCPPosition(int32_t client, int32_t* sr, int32_t* sc, int32_t* er, int32_t* ec,
                               char16_t** module, char16_t** routine, int32_t* execType, uint32_t* tick) {
  *module = nullptr;
  *routine = nullptr;
  RC_LOCK;
  TASK_OR_FAIL(t, client);
  uint32_t r = PointerOut(client, *t, t->pp, sr, sc, er, ec, module, routine, tick);
  if (!IsError(r)) *execType = t->execType;
  return r;
}

EXPORT uint32_t GetMotionPointer(int32_t client, int32_t* sr, int32_t* sc, int32_t* er, int32_t* ec,
                                 char16_t** module, char16_t** routine, uint32_t* tick) {
  *module = nullptr;
  *routine = nullptr;
  RC_LOCK;
  TASK_OR_FAIL(t, client);
  if (!t->motion) return Fail(client, RET_NO_POINTER, "task " + t->name + " is no motion task");
  return PointerOut(client, *t, t->mp, sr, sc, er, ec, module, routine, tick);
}

EXPORT uint32_t SetPCPToPosition(int32_t client, const char16_t* module, int32_t sr, int32_t sc, int32_t er,
                                 int32_t ec) {
  RC_LOCK;
  TASK_OR_FAIL(t, client);
  std::string name = ToUtf8(module);
  Module* m = t->FindModule(name);
  if (!m) return Fail(client, RET_NOT_FOUND, "module " + name + " not found in task " + t->name);
  const rapid::Module& pm = Parsed(*m);
  const rapid::Node* s = rapid::statementAt(pm, StartOf(sr, sc));
  const rapid::Node* routine = rapid::routineAt(pm, StartOf(sr, sc));
  if (!s || !routine)
    return Fail(client, RET_NOT_FOUND, "no statement at " + std::to_string(sr) + "," + std::to_string(sc));
  if (t->execState == ExStarted) return Running(client, *t);
  SetPP(*t, m->name, routine->name, ToTR(s->range));
  UpdateTaskState(*t);
  return RET_OK;
}

EXPORT uint32_t SetPCPToRoutine(int32_t client, const char16_t* routine) {
  RC_LOCK;
  TASK_OR_FAIL(t, client);
  std::string name = ToUtf8(routine);
  Module* m = nullptr;
  const rapid::Node* r = FindRoutine(*t, name, &m);
  return PPToRoutine(client, *t, m, r, name, LevelNormal, TypeNormal);
}

EXPORT uint32_t SetPCPToRoutineByUrl(int32_t client, const char16_t* url) {
  RC_LOCK;
  TASK_OR_FAIL(t, client);
  std::string u = ToUtf8(url);
  std::vector<std::string> path;
  Module* m = nullptr;
  const rapid::Node* r = nullptr;
  if (ParseRapidUrl(u, path) && path.size() == 3 && rapid::ieq(path[0], t->name)) {
    m = t->FindModule(path[1]);
    if (m) r = rapid::findRoutine(Parsed(*m), path[2]);
  }
  return PPToRoutine(client, *t, m, r, u, LevelNormal, TypeNormal);
}

EXPORT uint32_t SetToRoutineAtUserLevel(int32_t client, const char16_t* routine) {
  RC_LOCK;
  TASK_OR_FAIL(t, client);
  std::string name = ToUtf8(routine);
  Module* m = nullptr;
  const rapid::Node* r = FindRoutine(*t, name, &m);
  return PPToRoutine(client, *t, m, r, name, LevelUser, TypeUserRoutine);
}

EXPORT uint32_t ResetPCP(int32_t client) {
  RC_LOCK;
  TASK_OR_FAIL(t, client);
  if (t->execState == ExStarted) return Running(client, *t);
  std::string err;
  uint32_t r = ResetTaskPP(*t, &err);
  UpdateTaskState(*t);
  return IsError(r) ? Fail(client, r, err) : r;
}

// ---------------------------------------------------------------- robot position

EXPORT uint32_t GetRobTargetEx(int32_t client, const char16_t* tool, const char16_t* wobj, char16_t** value) {
  *value = nullptr;
  RC_LOCK;
  TASK_OR_FAIL(t, client);
  if (!t->motion || t->robTarget.empty())
    return Fail(client, RET_MODULE_ERROR, "task " + t->name + " has no robot position");
  std::string tl = Trim(ToUtf8(tool)), wo = Trim(ToUtf8(wobj)), toolValue, wobjValue, out;
  if (!DataValue(*t, tl, "tooldata", "tool0", toolValue)) return Fail(client, RET_NOT_FOUND, "no tooldata " + tl);
  if (!DataValue(*t, wo, "wobjdata", "wobj0", wobjValue)) return Fail(client, RET_NOT_FOUND, "no wobjdata " + wo);
  if (toolValue.empty() && wobjValue.empty()) out = t->robTarget;
  else if (!RobTargetIn(t->robTarget, toolValue, wobjValue, out))
    return Fail(client, RET_MODULE_ERROR, "no frame in tooldata " + tl + " or wobjdata " + wo);
  *value = AllocString(out);
  return RET_OK;
}

EXPORT uint32_t GetJointTarget(int32_t client, char16_t** value) {
  *value = nullptr;
  RC_LOCK;
  TASK_OR_FAIL(t, client);
  if (!t->motion || t->jointTarget.empty())
    return Fail(client, RET_MODULE_ERROR, "task " + t->name + " has no joint position");
  *value = AllocString(t->jointTarget);
  return RET_OK;
}

EXPORT uint32_t GetExternalJointState(int32_t client, int32_t axes, int32_t* states, int32_t capacity) {
  RC_LOCK;
  TASK_OR_FAIL(t, client);
  if (!t->motion) return Fail(client, RET_MODULE_ERROR, "task " + t->name + " has no external axes");
  if (axes < 0 || !states) return Fail(client, RET_MODULE_ERROR, "no joint state array");
  int32_t n = std::min(axes, capacity);
  for (int32_t i = 0; i < n; ++i)
    states[i] = size_t(i) < t->extJointStates.size() ? t->extJointStates[i] : 0;
  return RET_OK;
}

// ---------------------------------------------------------------- ModPos of the task

EXPORT uint32_t ModifyPositionByUrl(int32_t client, const char16_t* url, int32_t extAxis, int32_t allowDeact) {
  RC_LOCK;
  TASK_OR_FAIL(t, client);
  std::string u = ToUtf8(url);
  if (!t->motion) return Fail(client, RET_MODULE_ERROR, "task " + t->name + " has no robot position");
  std::vector<std::string> path;
  if (!ParseRapidUrl(u, path) || path.size() < 2 || path.size() > 3 || !rapid::ieq(path[0], t->name))
    return Fail(client, RET_NOT_FOUND, "no robtarget " + u + " in task " + t->name);
  for (auto& m : t->modules) {
    if (path.size() == 3 && !rapid::ieq(m->name, path[1])) continue;
    const rapid::Node* d = rapid::findDecl(Parsed(*m), path.back());
    if (!d || !d->isData() || !rapid::ieq(d->dataType, "robtarget")) continue;
    if (path.size() == 2 && d->local) continue;
    std::string err;
    uint32_t r = ModifyPosition(*t, *m, ToTR(d->range), extAxis, &err);
    return IsError(r) ? Fail(client, r, err) : r;
  }
  return Fail(client, RET_NOT_FOUND, "no robtarget " + u + " in task " + t->name);
}

EXPORT uint32_t CommitToCurrent(int32_t client) {
  RC_LOCK;
  TASK_OR_FAIL(t, client);
  for (auto& m : t->modules) m->originals.clear();
  return RET_OK;
}

EXPORT uint32_t RestoreToOriginal(int32_t client) {
  RC_LOCK;
  TASK_OR_FAIL(t, client);
  if (t->execState == ExStarted) return Running(client, *t);
  for (auto& m : t->modules) RestoreModule(*m);
  return RET_OK;
}

// ---------------------------------------------------------------- modules and programs

EXPORT uint32_t LoadModule(int32_t client, const char16_t* path, int32_t loadMode, int32_t* buildStatus) {
  RC_LOCK;
  TASK_OR_FAIL(t, client);
  std::string p = ToUtf8(path), err;
  if (t->execState == ExStarted) return Running(client, *t);
  uint32_t r = LoadModuleFile(*t, p, loadMode == 1, &err);
  if (IsError(r)) return Fail(client, r, err);
  *buildStatus = BuildTask(*t);
  AfterModulesChanged(*t);
  EvChangeCountStruc(*t);
  EvBuildCount(*t);
  return RET_OK;
}

EXPORT uint32_t SaveModule(int32_t client, const char16_t* module, const char16_t* dir, const char16_t* fileName) {
  RC_LOCK;
  TASK_OR_FAIL(t, client);
  std::string name = ToUtf8(module), d = ToUtf8(dir), f = ToUtf8(fileName);
  Module* m = t->FindModule(name);
  if (!m) return Fail(client, RET_NOT_FOUND, "module " + name + " not found in task " + t->name);
  if (f.empty()) f = m->name + ((m->attributes & AttrSystem) ? ".sys" : ".mod");
  std::string target = JoinPath(d, f);
  if (!WriteTextFile(MapPath(target), m->text)) return Fail(client, RET_GENERIC_ERROR, "cannot write " + target);
  m->fileName = target;
  m->changed = false;
  return RET_OK;
}

EXPORT uint32_t DeleteModule(int32_t client, const char16_t* module) {
  RC_LOCK;
  TASK_OR_FAIL(t, client);
  std::string name = ToUtf8(module);
  Module* m = t->FindModule(name);
  if (!m) return Fail(client, RET_NOT_FOUND, "module " + name + " not found in task " + t->name);
  if (t->execState == ExStarted) return Running(client, *t);
  auto& mods = t->modules;
  mods.erase(std::remove_if(mods.begin(), mods.end(),
                            [m](const std::shared_ptr<Module>& x) { return x.get() == m; }),
             mods.end());
  if (t->pp.present && !t->FindModule(t->pp.module)) ClearPP(*t);
  BuildTask(*t);
  AfterModulesChanged(*t);
  EvChangeCountStruc(*t);
  return RET_OK;
}

EXPORT uint32_t GetModuleFileName(int32_t client, const char16_t* module, char16_t** fileName) {
  *fileName = nullptr;
  RC_LOCK;
  TASK_OR_FAIL(t, client);
  std::string name = ToUtf8(module);
  Module* m = t->FindModule(name);
  if (!m) return Fail(client, RET_NOT_FOUND, "module " + name + " not found in task " + t->name);
  *fileName = AllocString(m->fileName);
  return RET_OK;
}

// Encoded can never be set, and ViewOnly and ReadOnly exclude each other (ReadOnly wins).
EXPORT uint32_t GetPossibleModuleAttributes(int32_t client, int32_t filterIn, int32_t* filterOut,
                                            int32_t* possible) {
  RC_LOCK;
  TASK_OR_FAIL(t, client);
  int32_t out = filterIn & (AttrSystem | AttrNoView | AttrNoStepIn | AttrViewOnly | AttrReadOnly);
  if ((out & AttrViewOnly) && (out & AttrReadOnly)) out &= ~AttrViewOnly;
  *filterOut = out;
  *possible = out == filterIn;
  return RET_OK;
}

EXPORT uint32_t UnloadProgram(int32_t client) {
  RC_LOCK;
  TASK_OR_FAIL(t, client);
  if (t->execState == ExStarted) return Running(client, *t);
  RemoveProgramModules(*t);
  AfterProgramChange(*t);
  return RET_OK;
}

EXPORT uint32_t LoadProgram(int32_t client, const char16_t* path, int32_t loadMode, int32_t unloadExisting,
                            int32_t* buildStatus) {
  RC_LOCK;
  TASK_OR_FAIL(t, client);
  std::string p = ToUtf8(path), err;
  if (t->execState == ExStarted) return Running(client, *t);
  std::vector<std::shared_ptr<Module>> before = t->modules;
  if (unloadExisting) RemoveProgramModules(*t);
  uint32_t r = LoadProgramPath(*t, p, loadMode == 1, &err);
  if (IsError(r) && !unloadExisting && t->modules == before) return Fail(client, r, err);
  AfterProgramChange(*t);
  if (IsError(r)) return Fail(client, r, err);
  *buildStatus = t->buildStatus;
  return RET_OK;
}

// An S4 program file holds all its modules one after another; it replaces the task's program.
EXPORT uint32_t LoadS4Program(int32_t client, const char16_t* path, int32_t* buildStatus) {
  RC_LOCK;
  TASK_OR_FAIL(t, client);
  std::string p = ToUtf8(path), text, err;
  if (t->execState == ExStarted) return Running(client, *t);
  if (!ReadTextFile(MapPath(p), text)) return Fail(client, RET_NOT_FOUND, "cannot read program file " + p);
  std::vector<std::string> modules = SplitModules(rapid::normalizeNewlines(text));
  if (modules.empty()) return Fail(client, RET_MODULE_ERROR, "no module in program file " + p);
  RemoveProgramModules(*t);
  uint32_t r = RET_OK;
  for (const std::string& m : modules)
    if (!AddModule(*t, m, p, true, &err)) r = RET_MODULE_ERROR;
  t->programName = Stem(p);
  AfterProgramChange(*t);
  if (IsError(r)) return Fail(client, r, err);
  *buildStatus = t->buildStatus;
  return RET_OK;
}

// Writes every program module to dir and the program file <ProgramName>.pgf listing them.
EXPORT uint32_t SaveProgram(int32_t client, const char16_t* dir) {
  RC_LOCK;
  TASK_OR_FAIL(t, client);
  std::string d = ToUtf8(dir);
  std::string program = t->programName.empty() ? t->name : t->programName;
  std::string list = "# program " + program + " of task " + t->name + "\n";
  bool any = false;
  for (auto& m : t->modules) {
    if (m->type != ModProgram && m->type != ModDynamic) continue;
    std::string f = m->name + ".mod";
    std::string target = JoinPath(d, f);
    if (!WriteTextFile(MapPath(target), m->text)) return Fail(client, RET_GENERIC_ERROR, "cannot write " + target);
    m->fileName = target;
    m->changed = false;
    list += f + "\n";
    any = true;
  }
  if (!any) return Fail(client, RET_NOT_FOUND, "no program loaded in task " + t->name);
  std::string pgf = JoinPath(d, program + ".pgf");
  if (!WriteTextFile(MapPath(pgf), list)) return Fail(client, RET_GENERIC_ERROR, "cannot write " + pgf);
  return RET_OK;
}

EXPORT uint32_t Build(int32_t client) {
  RC_LOCK;
  TASK_OR_FAIL(t, client);
  BuildTask(*t);
  EvBuildCount(*t);
  return RET_OK;
}

EXPORT uint32_t GetBuildErrors(int32_t client, BuildErrorItem** items, int32_t* count, int32_t* size) {
  *items = nullptr;
  *count = 0;
  *size = sizeof(BuildErrorItem);
  RC_LOCK;
  TASK_OR_FAIL(t, client);
  if (t->buildErrors.empty()) return RET_OK;
  auto* out = static_cast<BuildErrorItem*>(AllocBlock(t->buildErrors.size() * sizeof(BuildErrorItem)));
  for (size_t i = 0; i < t->buildErrors.size(); ++i) {
    const BuildError& e = t->buildErrors[i];
    out[i].task = AllocString(t->name);
    out[i].module = AllocString(e.module);
    out[i].line = e.line;
    out[i].column = e.column;
    out[i].code = e.code;
  }
  *items = out;
  *count = int32_t(t->buildErrors.size());
  return RET_OK;
}

EXPORT void FreeBuildErrors(BuildErrorItem* items, int32_t count) {
  if (!items) return;
  for (int32_t i = 0; i < count; ++i) {
    FreeBlock(items[i].task);
    FreeBlock(items[i].module);
  }
  FreeBlock(items);
}

// ---------------------------------------------------------------- pick lists and service routines

EXPORT uint32_t GetPickListHead(int32_t client, PickListHeadItem** items, int32_t* count, int32_t* size) {
  *items = nullptr;
  *count = 0;
  *size = sizeof(PickListHeadItem);
  RC_LOCK;
  TASK_OR_FAIL(t, client);
  const std::vector<rapid::PickHead>& heads = rapid::pickListHeads();
  if (heads.empty()) return RET_OK;
  auto* out = static_cast<PickListHeadItem*>(AllocBlock(heads.size() * sizeof(PickListHeadItem)));
  for (size_t i = 0; i < heads.size(); ++i) {
    out[i].headline = AllocString(heads[i].headline);
    out[i].listNo = heads[i].listNo;
  }
  *items = out;
  *count = int32_t(heads.size());
  return RET_OK;
}

EXPORT void FreePickListHead(PickListHeadItem* items, int32_t count) {
  if (!items) return;
  for (int32_t i = 0; i < count; ++i) FreeBlock(items[i].headline);
  FreeBlock(items);
}

EXPORT uint32_t GetPickList(int32_t client, int32_t listNo, PickListItem** items, int32_t* count, int32_t* size) {
  *items = nullptr;
  *count = 0;
  *size = sizeof(PickListItem);
  RC_LOCK;
  TASK_OR_FAIL(t, client);
  std::vector<rapid::PickItem> list;
  if (!rapid::pickList(listNo, list)) return Fail(client, RET_NOT_FOUND, "no pick list " + std::to_string(listNo));
  if (list.empty()) return RET_OK;
  auto* out = static_cast<PickListItem*>(AllocBlock(list.size() * sizeof(PickListItem)));
  for (size_t i = 0; i < list.size(); ++i) {
    out[i].name = AllocString(list[i].name);
    out[i].instruction = AllocString(list[i].instruction);
    out[i].parameter = list[i].parameter;
    out[i].alternative = list[i].alternative;
    out[i].keyword = list[i].keyword;
  }
  *items = out;
  *count = int32_t(list.size());
  return RET_OK;
}

EXPORT void FreePickList(PickListItem* items, int32_t count) {
  if (!items) return;
  for (int32_t i = 0; i < count; ++i) {
    FreeBlock(items[i].name);
    FreeBlock(items[i].instruction);
  }
  FreeBlock(items);
}

// The routines a user may call on their own: every procedure without parameters of the modules that
// are not NOVIEW; the service routines among them are those of the system modules. all = 0 lists
// the service routines only.
EXPORT uint32_t GetServiceRoutines(int32_t client, int32_t all, ServiceRoutineItem** items, int32_t* count,
                                   int32_t* size) {
  *items = nullptr;
  *count = 0;
  *size = sizeof(ServiceRoutineItem);
  RC_LOCK;
  TASK_OR_FAIL(t, client);
  struct Found { std::string name, url; bool service; };
  std::vector<Found> found;
  for (auto& m : t->modules) {
    if (m->attributes & AttrNoView) continue;
    const rapid::Module& pm = Parsed(*m);
    if (!pm.root) continue;
    bool service = (m->attributes & AttrSystem) != 0;
    if (!all && !service) continue;
    for (const rapid::Node* r : pm.root->routineDecls)
      if (r->type == rapid::OT_ProcDecl && r->paramDecls.empty())
        found.push_back({r->name, "RAPID/" + t->name + "/" + m->name + "/" + r->name, service});
  }
  if (found.empty()) return RET_OK;
  auto* out = static_cast<ServiceRoutineItem*>(AllocBlock(found.size() * sizeof(ServiceRoutineItem)));
  for (size_t i = 0; i < found.size(); ++i) {
    out[i].name = AllocString(found[i].name);
    out[i].url = AllocString(found[i].url);
    out[i].isServiceRoutine = found[i].service;
  }
  *items = out;
  *count = int32_t(found.size());
  return RET_OK;
}

EXPORT void FreeServiceRoutines(ServiceRoutineItem* items, int32_t count) {
  if (!items) return;
  for (int32_t i = 0; i < count; ++i) {
    FreeBlock(items[i].name);
    FreeBlock(items[i].url);
  }
  FreeBlock(items);
}

// ---------------------------------------------------------------- symbol search

EXPORT uint32_t SearchSymbolsByDataType(int32_t client, SearchPropertiesLimited* p, const char16_t* blockUrl,
                                        const char16_t* dataType, SymbolObject** syms, int32_t* count,
                                        int32_t* size) {
  return Search(client, p, blockUrl, dataType, nullptr, p->types, 255, syms, count, size);
}

EXPORT uint32_t SearchSymbolsBySymbolTypes(int32_t client, SearchPropertiesLimited* p, const char16_t* blockUrl,
                                           int32_t symbolType, SymbolObject** syms, int32_t* count, int32_t* size) {
  return Search(client, p, blockUrl, nullptr, nullptr, symbolType, 255, syms, count, size);
}

EXPORT uint32_t SearchSymbolsByRegularExpression(int32_t client, SearchPropertiesLimited* p,
                                                 const char16_t* blockUrl, const char16_t* regExp,
                                                 SymbolObject** syms, int32_t* count, int32_t* size) {
  return Search(client, p, blockUrl, nullptr, regExp, p->types, 255, syms, count, size);
}

EXPORT uint32_t SearchSymbolsByDataTypeAndRegExp(int32_t client, SearchPropertiesLimited* p,
                                                 const char16_t* blockUrl, const char16_t* dataType,
                                                 const char16_t* regExp, SymbolObject** syms, int32_t* count,
                                                 int32_t* size) {
  return Search(client, p, blockUrl, dataType, regExp, p->types, 255, syms, count, size);
}

EXPORT uint32_t SearchSymbols(int32_t client, SearchPropertiesLimited* p, const char16_t* blockUrl,
                              const char16_t* dataType, const char16_t* regExp, int32_t symbolType,
                              int32_t blockType, SymbolObject** syms, int32_t* count, int32_t* size) {
  return Search(client, p, blockUrl, dataType, regExp, symbolType ? symbolType : p->types, blockType, syms, count,
                size);
}

EXPORT void FreeSymbolObjects(SymbolObject* p, int32_t count) { FreeSymbolObjectArray(p, count); }

// ---------------------------------------------------------------- event payloads

EXPORT uint32_t UnpackPCPPosition2(int32_t client, const char16_t* data, int32_t* sr, int32_t* sc, int32_t* er,
                                   int32_t* ec, char16_t** module, char16_t** routine, int32_t* execType) {
  *module = nullptr;
  *routine = nullptr;
  RC_LOCK;
  TASK_OR_FAIL(t, client);
  std::string d = ToUtf8(data);
  if (!UnpackPosition(d, sr, sc, er, ec, module, routine, execType)) return Malformed(client, d);
  return RET_OK;
}

EXPORT uint32_t UnpackPCPPosition(int32_t client, const char16_t* data, int32_t* sr, int32_t* sc, int32_t* er,
                                  int32_t* ec, char16_t** module, char16_t** routine) {
  *module = nullptr;
  *routine = nullptr;
  RC_LOCK;
  TASK_OR_FAIL(t, client);
  std::string d = ToUtf8(data);
  if (!UnpackPosition(d, sr, sc, er, ec, module, routine, nullptr)) return Malformed(client, d);
  return RET_OK;
}

EXPORT uint32_t UnpackExecutionState(int32_t client, const char16_t* data, int32_t* state) {
  RC_LOCK;
  TASK_OR_FAIL(t, client);
  std::string d = Trim(ToUtf8(data)), v;
  if (!Field(d, "-State", v)) v = d;
  if (!ToInt(v, *state)) return Malformed(client, d);
  return RET_OK;
}
