// Plain stand-in of a robot controller (not the real controller or its adapters): the core model
// (lock, allocator, strings, seed, clients, last errors, URLs, files, text edits).
#include "model.h"

#include <dlfcn.h>
#include <sys/stat.h>
#include <cstdlib>
#include <cstring>
#include <fstream>
#include <sstream>

namespace rc {

// Never destroyed, like the model itself: other threads may still call in while the process exits.
std::recursive_mutex& Mutex() {
  static std::recursive_mutex* m = new std::recursive_mutex();
  return *m;
}

// ---------------------------------------------------------------- strings

std::string ToUtf8(const std::u16string& s) {
  std::string out;
  for (size_t i = 0; i < s.size(); ++i) {
    uint32_t c = s[i];
    if (c >= 0xD800 && c < 0xDC00 && i + 1 < s.size() && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000) {
      c = 0x10000 + ((c - 0xD800) << 10) + (s[i + 1] - 0xDC00);
      ++i;
    }
    if (c < 0x80) {
      out += char(c);
    } else if (c < 0x800) {
      out += char(0xC0 | (c >> 6));
      out += char(0x80 | (c & 0x3F));
    } else if (c < 0x10000) {
      out += char(0xE0 | (c >> 12));
      out += char(0x80 | ((c >> 6) & 0x3F));
      out += char(0x80 | (c & 0x3F));
    } else {
      out += char(0xF0 | (c >> 18));
      out += char(0x80 | ((c >> 12) & 0x3F));
      out += char(0x80 | ((c >> 6) & 0x3F));
      out += char(0x80 | (c & 0x3F));
    }
  }
  return out;
}

std::string ToUtf8(const char16_t* s) {
  if (!s) return std::string();
  return ToUtf8(std::u16string(s));
}

std::u16string ToU16(const std::string& in) {
  std::u16string out;
  for (size_t i = 0; i < in.size();) {
    unsigned char b = in[i];
    uint32_t c;
    int n;
    if (b < 0x80) { c = b; n = 1; }
    else if ((b >> 5) == 6) { c = b & 0x1F; n = 2; }
    else if ((b >> 4) == 14) { c = b & 0x0F; n = 3; }
    else if ((b >> 3) == 30) { c = b & 0x07; n = 4; }
    else { c = 0xFFFD; n = 1; }
    for (int k = 1; k < n; ++k) {
      if (i + k >= in.size()) { c = 0xFFFD; n = k; break; }
      c = (c << 6) | (in[i + k] & 0x3F);
    }
    i += n;
    if (c >= 0x10000) {
      c -= 0x10000;
      out += char16_t(0xD800 + (c >> 10));
      out += char16_t(0xDC00 + (c & 0x3FF));
    } else {
      out += char16_t(c);
    }
  }
  return out;
}

std::string Trim(const std::string& s) {
  size_t b = s.find_first_not_of(" \t\r\n");
  if (b == std::string::npos) return std::string();
  size_t e = s.find_last_not_of(" \t\r\n");
  return s.substr(b, e - b + 1);
}

bool EqualsNoCase(const std::string& a, const std::string& b) {
  if (a.size() != b.size()) return false;
  for (size_t i = 0; i < a.size(); ++i)
    if (std::tolower((unsigned char)a[i]) != std::tolower((unsigned char)b[i])) return false;
  return true;
}

std::vector<std::string> Split(const std::string& s, char sep) {
  std::vector<std::string> out;
  std::string cur;
  for (char c : s) {
    if (c == sep) { out.push_back(cur); cur.clear(); }
    else cur += c;
  }
  out.push_back(cur);
  return out;
}

// ---------------------------------------------------------------- allocator

void* AllocBlock(size_t size) { return std::calloc(1, size ? size : 1); }
void FreeBlock(void* p) { std::free(p); }

char16_t* AllocString(const std::u16string& s) {
  char16_t* p = static_cast<char16_t*>(AllocBlock((s.size() + 1) * sizeof(char16_t)));
  std::memcpy(p, s.data(), s.size() * sizeof(char16_t));
  return p;
}

char16_t* AllocString(const std::string& utf8) { return AllocString(ToU16(utf8)); }

std::string RangeText(const TextRange& r) {
  return std::to_string(r.sr) + "," + std::to_string(r.sc) + "," + std::to_string(r.er) + "," +
         std::to_string(r.ec);
}

// ---------------------------------------------------------------- model lookups

Module* Task::FindModule(const std::string& n) {
  for (auto& m : modules)
    if (EqualsNoCase(m->name, n)) return m.get();
  return nullptr;
}

Task* Controller::FindTask(const std::string& n) {
  for (auto& t : tasks)
    if (EqualsNoCase(t->name, n)) return t.get();
  return nullptr;
}

uint32_t Controller::MemoryUsed() const {
  uint32_t used = 0;
  for (auto& t : tasks)
    for (auto& m : t->modules) used += uint32_t(m->text.size());
  return used;
}

uint32_t NextTick() { return ++Ctrl().tick; }

// ---------------------------------------------------------------- seed

static std::string DirOf(const std::string& path) {
  size_t p = path.rfind('/');
  return p == std::string::npos ? std::string(".") : path.substr(0, p);
}

static std::string Resolve(const std::string& base, const std::string& rel) {
  if (rel.empty() || rel[0] == '/') return rel;
  return base + "/" + rel;
}

static void MakeDirs(const std::string& dir) {
  std::string cur;
  for (const std::string& part : Split(dir, '/')) {
    cur += part;
    if (!cur.empty()) mkdir(cur.c_str(), 0777);
    cur += "/";
  }
}

static std::string DefaultSeedPath() {
  const char* env = std::getenv("RAPID_CONTROLLER_SEED");
  if (env && *env) return env;
  Dl_info info;
  if (dladdr(reinterpret_cast<void*>(&DefaultSeedPath), &info) && info.dli_fname)
    return DirOf(info.dli_fname) + "/controller/controller.cfg";
  return "controller/controller.cfg";
}

static int32_t ParseTaskType(const std::string& v) {
  if (EqualsNoCase(v, "Static")) return TaskStatic;
  if (EqualsNoCase(v, "SemiStatic")) return TaskSemiStatic;
  return TaskNormal;
}

static int32_t ParseMechType(const std::string& v) {
  if (EqualsNoCase(v, "TCPRobot")) return MechTCPRobot;
  if (EqualsNoCase(v, "MultiAxes")) return MechMultiAxes;
  if (EqualsNoCase(v, "Single")) return MechSingle;
  return MechNone;
}

// Seed format: "[controller]", "[config]", "[env]" and "[task NAME]" sections of "key = value"
// lines; '#' starts a comment line. Relative paths are relative to the seed file.
static void Seed(Controller& c) {
  c.seedFile = DefaultSeedPath();
  std::string base = DirOf(c.seedFile);
  c.ctrlRoot = base;
  std::ifstream in(c.seedFile);
  std::string line, section;
  Task* task = nullptr;
  std::vector<std::pair<Task*, std::string>> moduleFiles;
  while (std::getline(in, line)) {
    line = Trim(line);
    if (line.empty() || line[0] == '#') continue;
    if (line[0] == '[') {
      section = Trim(line.substr(1, line.find(']') - 1));
      task = nullptr;
      if (section.compare(0, 5, "task ") == 0) {
        auto t = std::make_shared<Task>();
        t->name = Trim(section.substr(5));
        t->id = int32_t(c.tasks.size());
        c.tasks.push_back(t);
        task = t.get();
        section = "task";
      }
      continue;
    }
    size_t eq = line.find('=');
    if (eq == std::string::npos) continue;
    std::string key = Trim(line.substr(0, eq)), val = Trim(line.substr(eq + 1));
    if (section == "controller") {
      if (key == "ctrl_root") c.ctrlRoot = Resolve(base, val);
      else if (key == "cycle") c.cycle = std::atoi(val.c_str());
      else if (key == "memory_total") c.memoryTotal = uint32_t(std::strtoul(val.c_str(), nullptr, 10));
      else if (key == "operating_mode") c.operatingMode = std::atoi(val.c_str());
      else if (key == "panel_change_allowed") c.panelChangeAllowed = val != "0";
    } else if (section == "config") {
      c.config[key] = val;
    } else if (section == "env") {
      if (key == "INTERNAL") {
        val = val.empty() ? (std::getenv("TMPDIR") ? std::getenv("TMPDIR") : "/tmp") : Resolve(base, val);
        MakeDirs(val);
      }
      c.env[key] = val;
    } else if (section == "task" && task) {
      if (key == "type") task->type = ParseTaskType(val);
      else if (key == "motion") task->motion = val != "0";
      else if (key == "trust_level") task->trustLevel = std::atoi(val.c_str());
      else if (key == "entry") task->entryPoint = task->productionEntryPoint = val;
      else if (key == "program") task->programName = val;
      else if (key == "mech_unit") {
        std::istringstream ss(val);
        MechUnit mu;
        std::string type;
        ss >> mu.name >> type;
        mu.type = ParseMechType(type);
        task->mechUnits.push_back(mu);
      } else if (key == "robtarget") task->robTarget = val;
      else if (key == "jointtarget") task->jointTarget = val;
      else if (key == "ext_joints") {
        for (const std::string& s : Split(val, ',')) task->extJointStates.push_back(std::atoi(s.c_str()));
      } else if (key == "module") moduleFiles.push_back({task, Resolve(base, val)});
    }
  }
  for (auto& t : c.tasks)
    if (t->type != TaskNormal) t->selection = SelNA;
  for (auto& mf : moduleFiles) {
    std::string text, err;
    if (ReadTextFile(mf.second, text)) AddModule(*mf.first, text, mf.second, false, &err);
  }
  for (auto& t : c.tasks) {
    if (t->modules.empty()) {
      t->execState = ExUnInitiated;
      t->taskState = TsEmpty;
      continue;
    }
    ResetTaskPP(*t, nullptr);
  }
}

Controller& Ctrl() {
  static Controller* c = nullptr;
  if (!c) {
    c = new Controller();
    Seed(*c);
  }
  return *c;
}

// ---------------------------------------------------------------- clients and errors

static std::map<int32_t, Client>& Clients() {
  static auto* m = new std::map<int32_t, Client>();
  return *m;
}

static int32_t NextHandle() {
  static int32_t counter = 0;
  return ++counter;
}

int32_t NewClient(int32_t kind, const std::string& url, uint32_t clientId, const std::string& task,
                  const std::string& module) {
  Client c;
  c.handle = NextHandle();
  c.kind = kind;
  c.url = url;
  c.clientId = clientId;
  c.task = task;
  c.module = module;
  Clients()[c.handle] = c;
  return c.handle;
}

Client* FindClient(int32_t handle, int32_t kind) {
  auto it = Clients().find(handle);
  if (it == Clients().end() || (kind >= 0 && it->second.kind != kind)) return nullptr;
  return &it->second;
}

void RemoveClient(int32_t handle) { Clients().erase(handle); }

static thread_local std::string g_generalError;
static thread_local bool g_hasGeneralError = false;

uint32_t Fail(int32_t client, uint32_t code, const std::string& text) {
  Client* c = FindClient(client, -1);
  if (!c) return FailGeneral(code, text);
  c->hasError = true;
  c->lastError = text;
  return code;
}

uint32_t FailGeneral(uint32_t code, const std::string& text) {
  g_hasGeneralError = true;
  g_generalError = text;
  return code;
}

int32_t GetLastErrorInfo(int32_t client, char16_t** text) {
  Client* c = FindClient(client, -1);
  if (!c || !c->hasError || !text) return -1;
  *text = AllocString(c->lastError);
  return 0;
}

int32_t GetLastErrorInfoGeneral(char16_t** text) {
  if (!g_hasGeneralError || !text) return -1;
  *text = AllocString(g_generalError);
  return 0;
}

Task* ClientTask(const Client& c) { return Ctrl().FindTask(c.task); }

Module* ClientModule(const Client& c) {
  Task* t = ClientTask(c);
  return t ? t->FindModule(c.module) : nullptr;
}

// ---------------------------------------------------------------- URLs and files

bool ParseRapidUrl(const std::string& url, std::vector<std::string>& after) {
  after.clear();
  std::vector<std::string> segs = Split(url, '/');
  for (size_t i = 0; i < segs.size(); ++i) {
    if (!EqualsNoCase(segs[i], "RAPID")) continue;
    for (size_t k = i + 1; k < segs.size(); ++k)
      if (!segs[k].empty()) after.push_back(segs[k]);
    return true;
  }
  return false;
}

std::string RapidPart(const std::string& url) {
  std::vector<std::string> after;
  if (!ParseRapidUrl(url, after)) return std::string();
  std::string out = "RAPID";
  for (auto& s : after) out += "/" + s;
  return out;
}

std::string MapPath(const std::string& path) {
  const std::string& root = Ctrl().ctrlRoot;
  if (path.size() >= 5 && EqualsNoCase(path.substr(0, 5), "ctrl:")) {
    std::string rest = path.substr(5);
    while (!rest.empty() && (rest[0] == '/' || rest[0] == '\\')) rest.erase(0, 1);
    return root + "/" + rest;
  }
  if (path.size() >= 4 && EqualsNoCase(path.substr(0, 4), "/USB")) return root + path;
  return path;
}

bool ReadTextFile(const std::string& hostPath, std::string& text) {
  std::ifstream in(hostPath, std::ios::binary);
  if (!in) return false;
  std::ostringstream ss;
  ss << in.rdbuf();
  std::string raw = ss.str();
  text.clear();
  for (size_t i = 0; i < raw.size(); ++i) {
    if (raw[i] == '\r') {
      text += '\n';
      if (i + 1 < raw.size() && raw[i + 1] == '\n') ++i;
    } else {
      text += raw[i];
    }
  }
  return true;
}

bool WriteTextFile(const std::string& hostPath, const std::string& text) {
  std::ofstream out(hostPath, std::ios::binary | std::ios::trunc);
  if (!out) return false;
  out << text;
  return bool(out);
}

// ---------------------------------------------------------------- text edits

size_t OffsetOf(const std::string& text, int32_t row, int32_t col) {
  size_t off;
  rapid::Pos p;
  p.row = row;
  p.col = col;
  return rapid::offsetOf(text, p, off) ? off : std::string::npos;
}

std::string GetRange(const std::string& text, const TextRange& r) {
  std::string out;
  rapid::getRange(text, ToR(r), out);
  return out;
}

// Extent of text s placed at byte offset b of text: its last character, or col - 1 when empty; a
// final terminator counts as the column after the last character.
static TextRange ExtentAt(const std::string& text, size_t b, const std::string& s) {
  rapid::Pos start = rapid::posOf(text, b);
  TextRange ext;
  ext.sr = ext.er = start.row;
  ext.sc = start.col;
  ext.ec = start.col - 1;
  for (size_t i = 0; i < s.size(); ++i) {
    unsigned char ch = s[i];
    if (ch == '\n') {
      if (i + 1 == s.size()) ++ext.ec;
      else { ++ext.er; ext.ec = 0; }
    } else if ((ch & 0xC0) != 0x80) {
      ext.ec += ch >= 0xF0 ? 2 : 1;                        // UTF-16 units
    }
  }
  return ext;
}

void EditRange(Module& m, const TextRange& r, const std::string& s, int32_t replaceMode,
               TextRange* newExt) {
  std::string before = m.text;
  std::string after = before;
  if (!rapid::replaceRange(after, ToR(r), s, replaceMode)) {
    after = before + s;
  }
  // The changed region: common prefix and suffix of the old and the new text.
  size_t pre = 0;
  while (pre < before.size() && pre < after.size() && before[pre] == after[pre]) ++pre;
  size_t suf = 0;
  while (suf < before.size() - pre && suf < after.size() - pre &&
         before[before.size() - 1 - suf] == after[after.size() - 1 - suf]) ++suf;
  // Start the extents at the insertion point the caller asked for when it lies in the region.
  size_t at = pre;
  rapid::Pos p;
  size_t off;
  p.row = replaceMode == 2 ? r.er : r.sr;
  p.col = replaceMode == 2 ? r.ec + 1 : r.sc;
  if (replaceMode != 2 && rapid::offsetOf(before, p, off) && off <= pre) at = off;
  TextRange prev = ExtentAt(before, at, before.substr(at, before.size() - suf - at));
  TextRange next = ExtentAt(after, at, after.substr(at, after.size() - suf - at));
  m.text = after;
  int32_t prevCC = m.changeCount++;
  m.changed = true;
  if (newExt) *newExt = next;
  Task* t = Ctrl().FindTask(m.task);
  if (t) EvChangeCountModule(*t, m, prevCC, &prev, &next);
}

void ReplaceRange(Module& m, const TextRange& r, const std::string& s, TextRange* newExt) {
  EditRange(m, r, s, 0, newExt);
}

// ---------------------------------------------------------------- parsed modules

const rapid::Module& Parsed(Module& m) {
  if (!m.parsed || m.parsedText != m.text) {
    m.parsed = rapid::parseModule(m.text);
    m.parsedText = m.text;
  }
  return *m.parsed;
}

static void AddScope(rapid::Scope& scope, Task& t) {
  for (auto& m : t.modules) {
    rapid::ScopeModule sm;
    sm.task = t.name;
    sm.module = m->name;
    sm.mod = &Parsed(*m);
    sm.installed = false;
    scope.push_back(sm);
  }
}

rapid::Scope TaskScope(Task& t) {
  rapid::Scope scope;
  AddScope(scope, t);
  return scope;
}

rapid::Scope AllScope() {
  rapid::Scope scope;
  for (auto& t : Ctrl().tasks) AddScope(scope, *t);
  return scope;
}

bool ParseModuleHeader(const std::string& text, std::string& name, int32_t& attributes, int32_t& type) {
  std::shared_ptr<rapid::Module> pm = rapid::parseModule(text);
  if (!pm || !pm->hasModuleHeader || pm->name.empty()) return false;
  name = pm->name;
  attributes = pm->attributes;
  type = (attributes & AttrSystem) ? ModSystem : ModProgram;
  return true;
}

Module* AddModule(Task& t, const std::string& text, const std::string& fileName, bool replace,
                  std::string* err) {
  std::string norm = rapid::normalizeNewlines(text);
  std::string name;
  int32_t attrs = 0, type = ModProgram;
  if (!ParseModuleHeader(norm, name, attrs, type)) {
    if (err) *err = "no module header in " + fileName;
    return nullptr;
  }
  Module* old = t.FindModule(name);
  if (old && !replace) {
    if (err) *err = "module " + name + " already loaded in task " + t.name;
    return nullptr;
  }
  if (old) {
    old->text = norm;
    old->attributes = attrs;
    old->type = type;
    old->fileName = fileName;
    old->changeCount++;
    old->changed = false;
    old->originals.clear();
    return old;
  }
  auto m = std::make_shared<Module>();
  m->name = name;
  m->task = t.name;
  m->text = norm;
  m->attributes = attrs;
  m->type = type;
  m->fileName = fileName;
  m->readOnly = (attrs & AttrReadOnly) != 0;
  t.modules.push_back(m);
  return m.get();
}

}  // namespace rc
