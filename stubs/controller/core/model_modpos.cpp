// Plain stand-in of a robot controller (not the real controller or its adapters): ModPos, i.e.
// finding the robtarget positions of the motion instructions and writing the current robot
// position into them.
#include "model.h"

namespace rc {

namespace {

bool IsRobTarget(const std::string& type) { return rapid::ieq(type, "robtarget"); }

// The components of an aggregate literal "[a,[b,c],d]" at its top level; false when s is none.
bool SplitAggregate(const std::string& s, std::vector<std::string>& parts) {
  std::string t = Trim(s);
  if (t.size() < 2 || t.front() != '[' || t.back() != ']') return false;
  parts.clear();
  int depth = 0;
  bool str = false;
  std::string cur;
  for (size_t i = 1; i + 1 < t.size(); ++i) {
    char c = t[i];
    if (c == '"') str = !str;
    if (!str && c == '[') ++depth;
    if (!str && c == ']') --depth;
    if (!str && depth == 0 && c == ',') {
      parts.push_back(Trim(cur));
      cur.clear();
    } else {
      cur += c;
    }
  }
  parts.push_back(Trim(cur));
  return depth == 0 && !str;
}

// The expression node of a procedure call argument.
rapid::Range ArgValue(const rapid::Node* arg) {
  if (!arg->exprs.empty()) return arg->exprs[0]->range;
  return arg->part[1];
}

// The new value of a robtarget: the task's current position; with extAxis OnlyIfActive the old
// values of the external axes that are not active (RobJointState Rotating 2 / Linear 3) stay.
std::string NewValue(const Task& t, const std::string& old, int32_t extAxis) {
  std::vector<std::string> cur, prev, curExt, prevExt;
  if (extAxis != 1 || !SplitAggregate(t.robTarget, cur) || !SplitAggregate(old, prev) || cur.size() != 4 ||
      prev.size() != 4 || !SplitAggregate(cur[3], curExt) || !SplitAggregate(prev[3], prevExt) ||
      curExt.size() != prevExt.size())
    return t.robTarget;
  std::string ext = "[";
  for (size_t i = 0; i < curExt.size(); ++i) {
    int32_t state = i < t.extJointStates.size() ? t.extJointStates[i] : 0;
    ext += (i ? "," : "") + ((state == 2 || state == 3) ? curExt[i] : prevExt[i]);
  }
  ext += "]";
  return "[" + cur[0] + "," + cur[1] + "," + cur[2] + "," + ext + "]";
}

}  // namespace

std::vector<TextRange> ModPossible(Module& m, const TextRange* within) {
  std::vector<TextRange> out;
  const rapid::Module& pm = Parsed(m);
  if (!pm.root) return out;
  for (const rapid::Node* routine : pm.root->routineDecls) {
    for (const rapid::Node* s = rapid::firstStatement(routine); s; s = rapid::nextStatement(s)) {
      if (s->type != rapid::OT_ProcCall) continue;
      const rapid::InstrInfo* instr = rapid::builtinInstruction(s->name);
      if (!instr) continue;
      for (const rapid::Node* arg : s->args) {
        bool robtarget = false;
        for (const rapid::ParamInfo& p : instr->params)
          if (p.argNo == arg->argNo && (arg->altNo == 0 || p.altNo == arg->altNo) && IsRobTarget(p.type))
            robtarget = true;
        rapid::Range v = ArgValue(arg);
        const rapid::Node* e = arg->exprs.empty() ? nullptr : arg->exprs[0];
        bool plain = !e || e->expType == rapid::ET_Entire || e->expType == rapid::ET_Literal ||
                     e->expType == rapid::ET_LiteralAggregate;
        if (!robtarget || !plain || v.absent()) continue;
        if (within && !ToR(*within).covers(v)) continue;
        out.push_back(ToTR(v));
      }
    }
  }
  return out;
}

bool FindModPosTarget(Task& t, Module& m, const TextRange& r, ModPosTarget& out) {
  const rapid::Module& pm = Parsed(m);
  std::string text = Trim(GetRange(m.text, r));
  out.declModule = &m;
  const rapid::Node* n = rapid::objectCovering(pm, ToR(r));
  if (n && n->isData() && IsRobTarget(n->dataType)) {
    out.valueRange = n->part[4];
    out.key = n->name;
  } else if (!text.empty() && text[0] == '[') {
    out.valueRange = ToR(r);
    out.key = std::to_string(r.sr) + "," + std::to_string(r.sc);
    for (const TextRange& p : ModPossible(m, nullptr))
      if (p.sr == r.sr && p.sc == r.sc) out.valueRange = ToR(p);
  } else if (!text.empty()) {
    rapid::Pos p;
    p.row = r.sr;
    p.col = r.sc;
    const rapid::Node* d = rapid::findDecl(pm, text, rapid::routineAt(pm, p));
    for (size_t i = 0; !d && i < t.modules.size(); ++i) {
      if (t.modules[i].get() == &m) continue;
      d = rapid::findDecl(Parsed(*t.modules[i]), text);
      if (d && d->local) d = nullptr;
      if (d) out.declModule = t.modules[i].get();
    }
    if (d && d->isData() && IsRobTarget(d->dataType)) {
      out.valueRange = d->part[4];
      out.key = d->name;
    }
  }
  return !out.valueRange.absent();
}

uint32_t ModifyPosition(Task& t, Module& m, const TextRange& r, int32_t extAxis, std::string* err) {
  if (t.execState == ExStarted) {
    if (err) *err = "program running in task " + t.name;
    return RET_PROG_RUNNING;
  }
  ModPosTarget tg;
  if (!FindModPosTarget(t, m, r, tg)) {
    if (err) *err = "no robtarget at " + RangeText(r) + " of module " + m.name;
    return RET_NOT_FOUND;
  }
  Module* target = tg.declModule;
  if (target->Locked()) {
    if (err) *err = "Module " + target->name + " is read-only";
    return RET_MODULE_ERROR;
  }
  TextRange vr = ToTR(tg.valueRange);
  std::string old = GetRange(target->text, vr);
  if (!target->originals.count(tg.key)) target->originals[tg.key] = old;
  EditRange(*target, vr, NewValue(t, old, extAxis), 0);
  return RET_OK;
}

}  // namespace rc
