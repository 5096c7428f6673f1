// Plain stand-in of a robot controller (not the real controller or its adapters): the event source
// (standard event payloads of the model's changes) and the event-server clients with their queues.
#include "model.h"

#include <chrono>
#include <condition_variable>
#include <deque>

namespace rc {

namespace {

struct Subscription {
  int32_t id = 0;
  std::string url;        // from "RAPID" on
  std::string resource;
  std::string key;        // PPPosition: the -PPType value ("PP" when none)
};

struct Pending {
  int32_t subscription = 0;
  std::string data;
  int32_t status = 0;
  uint32_t tick = 0;
};

struct EventClient {
  std::vector<Subscription> subs;
  std::deque<Pending> queue;
};

// The event queues have their own lock so that WaitEvent never blocks the model. These objects
// are never destroyed: event-server threads may still wait in them while the process exits.
std::mutex& QueueMutex() {
  static std::mutex* m = new std::mutex();
  return *m;
}

std::condition_variable& QueueSignal() {
  static std::condition_variable* cv = new std::condition_variable();
  return *cv;
}

std::map<int32_t, EventClient>& EventClients() {
  static auto* m = new std::map<int32_t, EventClient>();
  return *m;
}

std::string ParamValue(const std::string& param, const std::string& name) {
  size_t p = param.find(name + " ");
  if (p == std::string::npos) return std::string();
  p += name.size() + 1;
  size_t e = param.find(' ', p);
  return param.substr(p, e == std::string::npos ? std::string::npos : e - p);
}

void Raise(const std::string& url, const std::string& resource, const std::string& key,
           const std::string& data, int32_t status, uint32_t tick) {
  {
    std::lock_guard<std::mutex> lock(QueueMutex());
    for (auto& ec : EventClients())
      for (auto& s : ec.second.subs) {
        if (!EqualsNoCase(s.url, url) || s.resource != resource) continue;
        if (resource == "PPPosition" && s.key != key) continue;
        Pending p;
        p.subscription = s.id;
        p.data = data;
        p.status = status;
        p.tick = tick;
        ec.second.queue.push_back(p);
      }
  }
  QueueSignal().notify_all();
}

std::string TaskUrl(const Task& t) { return "RAPID/" + t.name; }

}  // namespace

void RaiseEvent(const std::string& url, const std::string& resource, const std::string& key,
                const std::string& data, int32_t status) {
  Raise(url, resource, key, data, status, NextTick());
}

void EvChangeCountModule(Task& t, Module& m, int32_t prevCC, const TextRange* prevExt,
                         const TextRange* newExt) {
  std::string data = "-Type module -Task " + t.name + " -Module " + m.name;
  if (prevExt && newExt)
    data += " -PrevCC " + std::to_string(prevCC) + " -NewCC " + std::to_string(m.changeCount) +
            " -PrevExt " + RangeText(*prevExt) + " -NewExt " + RangeText(*newExt);
  RaiseEvent(TaskUrl(t), "ChangeCount", "", data, 0);
}

void EvChangeCountStruc(Task& t) {
  RaiseEvent(TaskUrl(t), "ChangeCount", "",
             "-Type struc -Task " + t.name + " -CC " + std::to_string(++t.structChangeCount), 0);
}

void EvChangeCountProg(Task& t) {
  RaiseEvent(TaskUrl(t), "ChangeCount", "",
             "-Type prog -Task " + t.name + " -CC " + std::to_string(++t.structChangeCount), 0);
}

void EvBuildCount(Task& t) {
  RaiseEvent(TaskUrl(t), "BuildCount", "", "-Build " + std::to_string(t.buildStatus),
             int32_t(BUILD_EVENT_STATUS[t.buildStatus]));
}

static std::string PointerData(const Task& t, const Pointer& p, bool withType) {
  std::string data = "-Task " + t.name + " -Module " + p.module + " -Routine " + p.routine + " -Pos " +
                     RangeText(p.range);
  if (withType) data += " -ExType " + std::to_string(t.execType);
  return data;
}

void EvPPPosition(Task& t) {
  if (t.pp.present) Raise(TaskUrl(t), "PPPosition", "PP", PointerData(t, t.pp, true), 0, t.pp.tick);
  else RaiseEvent(TaskUrl(t), "PPPosition", "PP", "-Task " + t.name, -1);
  if (!t.motion) return;
  if (t.mp.present) Raise(TaskUrl(t), "PPPosition", "MotionPP", PointerData(t, t.mp, false), 0, t.mp.tick);
  else RaiseEvent(TaskUrl(t), "PPPosition", "MotionPP", "-Task " + t.name, -1);
}

void EvTaskExecutionState(Task& t) {
  RaiseEvent(TaskUrl(t), "ExecutionState", "", "-State " + std::to_string(t.execState), 0);
}

void EvExecStateChange2() {
  std::string data;
  for (auto& t : Ctrl().tasks) {
    // The event's own codes: '0' UnInitiated, '1' Ready, '2' Started, '4' Stopped.
    char c = t->execState == ExStarted ? '2' : t->execState == ExReady ? '1'
             : t->execState == ExUnInitiated ? '0' : '4';
    data += t->name + "," + c + ";";
  }
  RaiseEvent("RAPID", "ExecStateChange2", "", data, 0);
}

void EvExecStateSub(Task& t, int32_t event, int32_t info) {
  RaiseEvent("RAPID", "ExecStateSub", "",
             "-Task " + t.name + " -Event " + std::to_string(event) + " -Info " + std::to_string(info), 0);
}

void EvCycleOnSub() {
  RaiseEvent("RAPID", "CycleOnSub", "", "-Status " + std::to_string(Ctrl().execStatus), 0);
}

void EvCycle() { RaiseEvent("RAPID", "Cycle", "", "-Cycle " + std::to_string(Ctrl().cycle), 0); }

void EvTaskPanel() { RaiseEvent("RAPID", "TaskPanelSub", "", "-TaskPanel changed", 0); }

void EvHoldToRun(bool entered) {
  RaiseEvent("RAPID", "HdTRSub", "", entered ? "-HdTREvent WaitEntered" : "-HdTREvent WaitLeft", 0);
}

// ---------------------------------------------------------------- event-server clients

int32_t EventServerConnect() {
  int32_t h;
  {
    RC_LOCK;
    h = NewClient(KindEventServer, "", 0);
  }
  std::lock_guard<std::mutex> lock(QueueMutex());
  EventClients()[h] = EventClient();
  return h;
}

void EventServerDisconnect(int32_t client) {
  {
    RC_LOCK;
    if (!FindClient(client, KindEventServer)) return;
    RemoveClient(client);
  }
  {
    std::lock_guard<std::mutex> lock(QueueMutex());
    EventClients().erase(client);
  }
  QueueSignal().notify_all();
}

uint32_t Subscribe(int32_t client, const std::string& url, const std::string& resource,
                   const std::string& param, int32_t* subscription) {
  static int32_t counter = 0;
  std::lock_guard<std::mutex> lock(QueueMutex());
  auto it = EventClients().find(client);
  if (it == EventClients().end()) return RET_MODULE_ERROR;
  std::string rapidUrl = RapidPart(url);
  if (rapidUrl.empty() || resource.empty()) return RET_NOT_FOUND;
  Subscription s;
  s.id = ++counter;
  s.url = rapidUrl;
  s.resource = resource;
  if (resource == "PPPosition") {
    s.key = ParamValue(param, "-PPType");
    if (s.key.empty()) s.key = "PP";
  }
  it->second.subs.push_back(s);
  *subscription = s.id;
  return RET_OK;
}

uint32_t Unsubscribe(int32_t client, int32_t subscription) {
  std::lock_guard<std::mutex> lock(QueueMutex());
  auto it = EventClients().find(client);
  if (it == EventClients().end()) return RET_MODULE_ERROR;
  auto& subs = it->second.subs;
  for (size_t i = 0; i < subs.size(); ++i) {
    if (subs[i].id != subscription) continue;
    subs.erase(subs.begin() + i);
    auto& q = it->second.queue;
    for (size_t k = q.size(); k-- > 0;)
      if (q[k].subscription == subscription) q.erase(q.begin() + k);
    return RET_OK;
  }
  return RET_NOT_FOUND;
}

uint32_t WaitEvent(int32_t client, int32_t timeoutMs, int32_t* subscription, std::string* data,
                   int32_t* status, uint32_t* tick) {
  std::unique_lock<std::mutex> lock(QueueMutex());
  auto deadline = std::chrono::steady_clock::now() + std::chrono::milliseconds(timeoutMs < 0 ? 0 : timeoutMs);
  for (;;) {
    auto it = EventClients().find(client);
    if (it == EventClients().end()) return RET_MODULE_ERROR;
    if (!it->second.queue.empty()) {
      Pending p = it->second.queue.front();
      it->second.queue.pop_front();
      *subscription = p.subscription;
      *data = p.data;
      *status = p.status;
      *tick = p.tick;
      return RET_OK;
    }
    if (QueueSignal().wait_until(lock, deadline) == std::cv_status::timeout) {
      it = EventClients().find(client);
      if (it == EventClients().end() || it->second.queue.empty()) return RET_NOT_FOUND;
    }
  }
}

}  // namespace rc
