// Plain stand-in of a robot controller (not the real controller or its adapters): program execution.
// A continuous start runs the selected tasks until a stop; a step moves each selected task's program
// pointer to the next statement (by the RAPID engine's statement order) and stops the task again.
#include "model.h"

namespace rc {

namespace {

rapid::Pos StartOf(const TextRange& r) {
  rapid::Pos p;
  p.row = r.sr;
  p.col = r.sc;
  return p;
}

// One step of task t's PP in the given mode. Stepping past a routine's last statement goes back to
// the entry routine's start (a new cycle).
void StepTask(Task& t, int32_t mode) {
  Module* m = t.FindModule(t.pp.module);
  if (!m) return;
  const rapid::Module& pm = Parsed(*m);
  const rapid::Node* cur = rapid::statementAt(pm, StartOf(t.pp.range));
  const rapid::Node* routine = rapid::routineAt(pm, StartOf(t.pp.range));
  if (!cur || !routine) return;
  Module* target = m;
  const rapid::Node* next = nullptr;
  if (mode == ModeStepBack) {
    for (const rapid::Node* s = rapid::firstStatement(routine); s && s != cur; s = rapid::nextStatement(s))
      next = s;
    if (!next) return;
  } else {
    if (mode == ModeStepIn && cur->type == rapid::OT_ProcCall) {
      Module* where = nullptr;
      const rapid::Node* callee = FindRoutine(t, cur->name, &where);
      if (callee && callee->type == rapid::OT_ProcDecl && rapid::firstStatement(callee)) {
        target = where;
        next = rapid::firstStatement(callee);
      }
    }
    if (!next) next = rapid::nextStatement(cur);
    if (!next) {
      ResetTaskPP(t, nullptr);
      return;
    }
  }
  const rapid::Node* nr = rapid::routineAt(Parsed(*target), StartOf(ToTR(next->range)));
  SetPP(t, target->name, nr ? nr->name : t.pp.routine, ToTR(next->range));
}

bool Runs(const Task& t, int32_t useTsp) {
  if (t.type == TaskNormal) return t.selection == SelOn;
  return useTsp == 1 && t.selection != SelOff;
}

void SetState(Task& t, int32_t state) {
  t.execState = state;
  EvTaskExecutionState(t);
}

void SetStatus(int32_t status) {
  Controller& c = Ctrl();
  if (c.execStatus == status) return;
  c.execStatus = status;
  EvCycleOnSub();
}

}  // namespace

const rapid::Node* FindRoutine(Task& t, const std::string& name, Module** where) {
  for (auto& m : t.modules) {
    const rapid::Node* r = rapid::findRoutine(Parsed(*m), name);
    if (r) {
      *where = m.get();
      return r;
    }
  }
  return nullptr;
}

// The end keyword is slot P9 of a PROC or FUNC and P7 of a TRAP (GetObjectChildren order).
TextRange RoutineStart(const rapid::Node* routine) {
  const rapid::Node* s = rapid::firstStatement(routine);
  if (s) return ToTR(s->range);
  const rapid::Range& end = routine->part[routine->type == rapid::OT_TrapDecl ? 6 : 8];
  return ToTR(end.absent() ? routine->range : end);
}

void SetPP(Task& t, const std::string& module, const std::string& routine, const TextRange& r) {
  t.pp.present = true;
  t.pp.module = module;
  t.pp.routine = routine;
  t.pp.range = r;
  t.pp.tick = NextTick();
  t.pcpInstructionStatus = 0;
  if (t.motion) {
    t.mp = t.pp;
    t.mp.tick = NextTick();
  }
  EvPPPosition(t);
}

void ClearPP(Task& t) {
  t.pp = Pointer();
  t.mp = Pointer();
  EvPPPosition(t);
}

bool AnyTaskRunning() {
  for (auto& t : Ctrl().tasks)
    if (t->execState == ExStarted) return true;
  return false;
}

uint32_t ResetTaskPP(Task& t, std::string* err) {
  if (t.modules.empty()) {
    if (err) *err = "no program loaded in task " + t.name;
    return RET_PROG_NOT_LOADED;
  }
  Module* where = nullptr;
  const rapid::Node* entry = FindRoutine(t, t.entryPoint, &where);
  if (!entry) {
    ClearPP(t);
    if (err) *err = "entry routine " + t.entryPoint + " not found in task " + t.name;
    return RET_NOT_FOUND;
  }
  if (entry->type != rapid::OT_ProcDecl || !entry->paramDecls.empty()) {
    ClearPP(t);
    if (err) *err = "illegal entry point " + t.entryPoint + " in task " + t.name;
    return RET_ILLEGAL_ENTRY_POINT;
  }
  t.execLevel = 0;
  t.execType = 1;
  SetPP(t, where->name, entry->name, RoutineStart(entry));
  return RET_OK;
}

uint32_t ResetAllPCP(std::string* err) {
  RC_LOCK;
  Controller& c = Ctrl();
  for (auto& t : c.tasks)
    if (t->selection != SelOff && t->execState == ExStarted) {
      if (err) *err = "program running in task " + t->name;
      return RET_PROG_RUNNING;
    }
  uint32_t first = RET_OK;
  for (auto& t : c.tasks) {
    if (t->selection == SelOff || t->modules.empty()) continue;
    std::string e;
    uint32_t r = ResetTaskPP(*t, &e);
    if (IsError(r) && !IsError(first)) {
      first = r;
      if (err) *err = e;
    }
  }
  return first;
}

uint32_t Start(int32_t regainMode, int32_t cycle, int32_t execMode, int32_t startCheck, int32_t useTsp,
               std::string* err) {
  RC_LOCK;
  Controller& c = Ctrl();
  std::vector<Task*> run;
  for (auto& t : c.tasks)
    if (Runs(*t, useTsp) && t->execState != ExStarted) run.push_back(t.get());
  if (run.empty()) {
    if (AnyTaskRunning()) return RET_OK;
    if (err) *err = "no task selected for execution";
    return RET_MODULE_ERROR;
  }
  // Check every task before any of them starts.
  for (Task* t : run) {
    if (t->modules.empty()) {
      if (err) *err = "no program loaded in task " + t->name;
      return RET_PROG_NOT_LOADED;
    }
    if (!t->pp.present && IsError(ResetTaskPP(*t, err))) return RET_ILLEGAL_ENTRY_POINT;
  }
  bool step = execMode >= ModeStepIn && execMode <= ModeStepMotion;
  SetStatus(StatusRunning);
  for (Task* t : run) {
    SetState(*t, ExStarted);
    EvExecStateSub(*t, EvStart, InfoStart);
    if (!step) continue;
    StepTask(*t, execMode);
    SetState(*t, ExStopped);
    EvExecStateSub(*t, EvStop, InfoStopStep);
  }
  EvExecStateChange2();
  if (step && !AnyTaskRunning()) SetStatus(StatusStopped);
  return RET_OK;
}

uint32_t Stop(int32_t stopMode, int32_t useTsp, std::string* err) {
  RC_LOCK;
  Controller& c = Ctrl();
  bool any = false;
  for (auto& t : c.tasks) {
    if (t->execState != ExStarted || (t->type != TaskNormal && useTsp != 1)) continue;
    SetState(*t, ExStopped);
    EvPPPosition(*t);
    EvExecStateSub(*t, EvStop, InfoStop);
    any = true;
  }
  if (any) EvExecStateChange2();
  if (!AnyTaskRunning()) SetStatus(StatusStopped);
  return RET_OK;
}

}  // namespace rc
