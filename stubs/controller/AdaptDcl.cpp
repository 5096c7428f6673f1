// Plain stand-in of the controller's Dcl services (not the real AdaptDcl.dll): configuration values,
// operating mode, environment variables, the object browser's child listing and the event server,
// all answered from the shared controller model.
#include "model.h"

using namespace rc;

namespace {

struct ObjectItem {
  char16_t* name;
  char16_t* url;
  int32_t type;   // RobObjectInfoType
};

int32_t TaskItemType(int32_t type) { return type == TaskStatic ? 3 : type == TaskSemiStatic ? 4 : 1; }

int32_t RoutineItemType(int type) {
  return type == rapid::OT_FuncDecl ? 20 : type == rapid::OT_TrapDecl ? 22 : 21;
}

// The part of a configuration URL from "/CONFIG" on.
std::string ConfigKey(const std::string& url) {
  size_t p = url.find("/CONFIG");
  return p == std::string::npos ? std::string() : url.substr(p);
}

}  // namespace

EXPORT uint32_t CfgReadData(const char16_t* url, char16_t** value) {
  if (value) *value = nullptr;
  RC_LOCK;
  std::string u = ToUtf8(url);
  auto& cfg = Ctrl().config;
  auto it = cfg.find(ConfigKey(u));
  if (it == cfg.end() || !value) return FailGeneral(RET_NOT_FOUND, "no configuration value at " + u);
  *value = AllocString(it->second);
  return RET_OK;
}

EXPORT uint32_t CfgWriteData(const char16_t* url, const char16_t* value) {
  RC_LOCK;
  std::string u = ToUtf8(url);
  auto& cfg = Ctrl().config;
  auto it = cfg.find(ConfigKey(u));
  if (it == cfg.end()) return FailGeneral(RET_NOT_FOUND, "no configuration value at " + u);
  it->second = ToUtf8(value);
  return RET_OK;
}

EXPORT uint32_t GetOperatingMode(int32_t* mode) {
  RC_LOCK;
  if (!mode) return FailGeneral(RET_MODULE_ERROR, "no output for the operating mode");
  *mode = Ctrl().operatingMode;
  return RET_OK;
}

EXPORT uint32_t GetEnvVariable(const char16_t* name, char16_t** value) {
  if (value) *value = nullptr;
  RC_LOCK;
  std::string n = ToUtf8(name);
  auto& env = Ctrl().env;
  auto it = env.find(n);
  if (it == env.end() || !value) return FailGeneral(RET_NOT_FOUND, "no environment variable " + n);
  *value = AllocString(it->second);
  return RET_OK;
}

EXPORT uint32_t GetChildren(const char16_t* url, ObjectItem** items, int32_t* count, int32_t* size) {
  if (items) *items = nullptr;
  if (count) *count = 0;
  if (size) *size = sizeof(ObjectItem);
  if (!items || !count) return FailGeneral(RET_MODULE_ERROR, "no output for the children");
  RC_LOCK;
  std::string u = ToUtf8(url);
  std::vector<std::string> path;
  if (!ParseRapidUrl(u, path) || path.size() > 2) return FailGeneral(RET_NOT_FOUND, "no object at " + u);
  std::vector<std::pair<std::string, int32_t>> children;
  Controller& c = Ctrl();
  if (path.empty()) {
    for (auto& t : c.tasks) children.push_back({t->name, TaskItemType(t->type)});
  } else {
    Task* t = c.FindTask(path[0]);
    if (!t) return FailGeneral(RET_NOT_FOUND, "no task " + path[0]);
    if (path.size() == 1) {
      for (auto& m : t->modules) children.push_back({m->name, 10 + m->type});
    } else {
      Module* m = t->FindModule(path[1]);
      if (!m) return FailGeneral(RET_NOT_FOUND, "no module " + path[1] + " in task " + t->name);
      const rapid::Module& pm = Parsed(*m);
      if (pm.root)
        for (const rapid::Node* r : pm.root->routineDecls) children.push_back({r->name, RoutineItemType(r->type)});
    }
  }
  if (children.empty()) return RET_OK;
  ObjectItem* out = static_cast<ObjectItem*>(AllocBlock(children.size() * sizeof(ObjectItem)));
  for (size_t i = 0; i < children.size(); ++i) {
    out[i].name = AllocString(children[i].first);
    out[i].url = AllocString(u + "/" + children[i].first);
    out[i].type = children[i].second;
  }
  *items = out;
  *count = int32_t(children.size());
  return RET_OK;
}

EXPORT void FreeChildren(ObjectItem* items, int32_t count) {
  if (!items) return;
  for (int32_t i = 0; i < count; ++i) {
    FreeBlock(items[i].name);
    FreeBlock(items[i].url);
  }
  FreeBlock(items);
}

EXPORT uint32_t EventServerConnect(int32_t* client) {
  if (!client) return FailGeneral(RET_MODULE_ERROR, "no output for the client");
  *client = rc::EventServerConnect();
  return RET_OK;
}

EXPORT void EventServerDisconnect(int32_t client) { rc::EventServerDisconnect(client); }

EXPORT uint32_t Subscribe(int32_t client, const char16_t* url, const char16_t* resource, const char16_t* param,
                          int32_t* subscription) {
  if (subscription) *subscription = 0;
  if (!subscription) return FailGeneral(RET_MODULE_ERROR, "no output for the subscription");
  std::string u = ToUtf8(url), r = ToUtf8(resource);
  uint32_t res = rc::Subscribe(client, u, r, ToUtf8(param), subscription);
  if (res == RET_NOT_FOUND) return FailGeneral(res, "no event source " + r + " at " + u);
  if (IsError(res)) return FailGeneral(res, "unknown event server client " + std::to_string(client));
  return res;
}

EXPORT uint32_t Unsubscribe(int32_t client, int32_t subscription) {
  uint32_t res = rc::Unsubscribe(client, subscription);
  if (IsError(res)) return FailGeneral(res, "no subscription " + std::to_string(subscription));
  return res;
}

EXPORT uint32_t WaitEvent(int32_t client, int32_t timeoutMs, int32_t* subscription, char16_t** data,
                          int32_t* status, uint32_t* tick) {
  if (subscription) *subscription = 0;
  if (data) *data = nullptr;
  if (status) *status = 0;
  if (tick) *tick = 0;
  if (!subscription || !data || !status || !tick) return FailGeneral(RET_MODULE_ERROR, "missing output");
  std::string d;
  uint32_t res = rc::WaitEvent(client, timeoutMs, subscription, &d, status, tick);
  if (res == RET_NOT_FOUND) return FailGeneral(res, "no event within the timeout");
  if (IsError(res)) return FailGeneral(res, "unknown event server client " + std::to_string(client));
  *data = AllocString(d);
  return RET_OK;
}

EXPORT void FreeString(char16_t* s) { FreeBlock(s); }

EXPORT int32_t GetLastErrorInfoGeneral(char16_t** text) { return rc::GetLastErrorInfoGeneral(text); }
