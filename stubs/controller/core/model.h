// Plain stand-in of a robot controller (not the real controller or its adapters): the one in-memory
// model behind every front end (AdaptDcl, AdaptRapid, AdaptRapidTask, AdaptRapidModule). It lives in
// libRapidController.so, guarded by one recursive mutex, seeded from a plain text file (controller.cfg).
#pragma once
#include <cstddef>
#include <cstdint>
#include <map>
#include <memory>
#include <mutex>
#include <string>
#include <vector>

#include "rapid_lang.h"

// Marks an entry point of a front end (built with -fvisibility=hidden).
#define EXPORT extern "C" __attribute__((visibility("default")))

namespace rc {

// ---- status codes (bit 31 = error) ----
constexpr uint32_t RET_OK = 0;
constexpr uint32_t RET_NOT_FOUND = 0xC0049000;
constexpr uint32_t RET_CTRLSTATE_NOT_COMMANDED = 0xC0049001;
constexpr uint32_t RET_CTRLSTATE_OUT_OF_SYNCH = 0xC0049007;
constexpr uint32_t RET_REQUEST_REGAIN = 0xC0049009;
constexpr uint32_t RET_SYNTAX_ERROR = 0xC004900D;
constexpr uint32_t RET_ILLEGAL_ENTRY_POINT = 0xC004900F;
constexpr uint32_t RET_GENERIC_ERROR = 0xC0049012;
constexpr uint32_t RET_REQUEST_REGAIN_NOCLEAR = 0xC0049014;
constexpr uint32_t RET_PATH_REMAIN = 0xC0049015;
constexpr uint32_t RET_PROG_NOT_LOADED = 0xC004A800;
constexpr uint32_t RET_PROG_RUNNING = 0xC004A801;
constexpr uint32_t RET_MODPOS_OUT_OF_RANGE_ERROR = 0xC004A802;
constexpr uint32_t RET_PROG_LOAD_AMBIGUOUS = 0xC004A803;
constexpr uint32_t RET_MODPOS_TCP_NO_PLANE_OBJ = 0xC004A806;
constexpr uint32_t RET_MODULE_ERROR = 0xC004FFFE;   // the generic failure
inline bool IsError(uint32_t s) { return (s & 0x80000000u) != 0; }

// Build results (BuildStatusType), and the codes the BuildCount event carries for them as its Status
// (ReturnCodeRobAPI.ERR_TP_BUILD_OK, _SYN_ERRORS, _SEM_ERRORS).
constexpr int32_t BUILD_OK = 0, BUILD_SYN_ERRORS = 1, BUILD_SEM_ERRORS = 2;
constexpr uint32_t BUILD_EVENT_STATUS[] = {0x00048100, 0xC0048101, 0xC0048102};

// ---- managed enum values crossing the boundary ----
enum TaskType : int32_t { TaskNormal = 0, TaskStatic = 1, TaskSemiStatic = 2 };
enum TaskSelection : int32_t { SelOn = 0, SelOff = 1, SelNA = 2 };
enum ExecState : int32_t { ExReady = 0, ExStopped = 1, ExStarted = 2, ExUnInitiated = 3 };
enum TaskStateKind : int32_t { TsEmpty = 0, TsLoaded = 1, TsLinked = 2, TsInitiated = 3 };
enum ExecStatus : int32_t { StatusRunning = 1, StatusStopped = 2 };
enum ExecMode : int32_t { ModeContinous = 1, ModeStepIn = 2, ModeStepOver = 3, ModeStepOut = 4,
                          ModeStepBack = 5, ModeStepLast = 6, ModeStepMotion = 7 };
enum ExecEvent : int32_t { EvStart = 0, EvStop = 1, EvRegainStart = 2, EvRegainStop = 3 };
enum ExecEventInfo : int32_t { InfoStart = 1, InfoStopStep = 8, InfoStop = 10, InfoStopReady = 6 };
enum ModuleType : int32_t { ModProgram = 0, ModSystem = 1, ModDynamic = 2, ModDynamicSystem = 3 };
enum ModuleAttr : int32_t { AttrSystem = 1, AttrEncoded = 2, AttrNoView = 4, AttrNoStepIn = 8,
                            AttrViewOnly = 16, AttrReadOnly = 32 };
enum MechXType : int32_t { MechNone = 0, MechTCPRobot = 1, MechMultiAxes = 2, MechSingle = 3 };
enum OperatingMode : int32_t { OpAuto = 0, OpManualReduced = 1, OpManualFull = 2 };

// ---- the one lock ----
std::recursive_mutex& Mutex();
using Guard = std::lock_guard<std::recursive_mutex>;
#define RC_LOCK ::rc::Guard rc_guard_(::rc::Mutex())

// ---- text helpers ----
std::string ToUtf8(const char16_t* s);              // NULL -> ""
std::string ToUtf8(const std::u16string& s);
std::u16string ToU16(const std::string& utf8);
std::string Trim(const std::string& s);
bool EqualsNoCase(const std::string& a, const std::string& b);  // RAPID names are case-insensitive
std::vector<std::string> Split(const std::string& s, char sep);

// ---- the one allocator: every Free* of every front end ends in FreeBlock ----
void* AllocBlock(size_t size);                      // zeroed
void FreeBlock(void* p);                            // accepts NULL
char16_t* AllocString(const std::string& utf8);
char16_t* AllocString(const std::u16string& s);

// ---- text coordinates: 1-based, inclusive; ec == -1 = to end of line, er == -1 = open ----
struct TextRange { int32_t sr = 0, sc = 0, er = 0, ec = 0; };
std::string RangeText(const TextRange& r);          // "sr,sc,er,ec"
// The same range as the engine's rapid::Range and back.
inline rapid::Range ToR(const TextRange& r) {
  rapid::Range x;
  x.sr = r.sr; x.sc = r.sc; x.er = r.er; x.ec = r.ec;
  return x;
}
inline TextRange ToTR(const rapid::Range& r) { return TextRange{r.sr, r.sc, r.er, r.ec}; }

// ---- model ----
struct Module {
  std::string name;
  std::string task;                                 // owning task name
  std::string text;                                 // UTF-8, '\n' line ends
  int32_t changeCount = 0;
  bool changed = false;
  int32_t attributes = 0;                           // ModuleAttr bits (header + Encoded)
  int32_t type = ModProgram;                        // ModuleType
  std::string fileName;                             // host path it was loaded from / saved to
  bool readOnly = false;
  std::map<std::string, std::string> originals;     // ModPos: key (symbol or "row,col") -> original literal
  std::shared_ptr<rapid::Module> parsed;            // cache of Parsed(); use Parsed(m), not this
  std::string parsedText;
  // No edit (text, ModPos) may change a read-only, view-only or encoded module.
  bool Locked() const { return readOnly || (attributes & (AttrReadOnly | AttrViewOnly | AttrEncoded)); }
};

struct MechUnit { std::string name; int32_t type = MechNone; };
struct BuildError { std::string module; uint32_t line = 0, column = 0; int32_t code = 0; };

struct Pointer {                                    // program pointer / motion pointer
  bool present = false;
  std::string module, routine;                      // names
  TextRange range;
  uint32_t tick = 0;
};

struct Task {
  std::string name;
  int32_t id = 0;
  int32_t type = TaskNormal;
  int32_t trustLevel = 2;                           // TaskTrustLevel SysStop
  bool motion = false;
  std::vector<MechUnit> mechUnits;
  int32_t selection = SelOn;                        // TaskSelection
  std::string programName;
  std::string entryPoint = "main";
  std::string productionEntryPoint = "main";
  int32_t execState = ExReady;                      // ExecState
  int32_t taskState = TsInitiated;                  // TaskStateKind
  int32_t execLevel = 0;                            // RobExecutionLevel Normal
  int32_t execType = 1;                             // RobExecutionType Normal
  Pointer pp, mp;
  int32_t pcpInstructionStatus = 0;                 // NextToExecute
  int32_t motionSyncState = 1, mpSyncState = 1;     // Synchronized
  std::vector<BuildError> buildErrors;
  int32_t buildStatus = BUILD_OK;
  std::string robTarget, jointTarget;               // RAPID literals of the current position
  std::vector<int32_t> extJointStates;              // RobJointState per external axis
  int32_t structChangeCount = 0;                    // -CC of struc/prog ChangeCount events
  std::vector<std::shared_ptr<Module>> modules;     // ordered

  Module* FindModule(const std::string& name);      // case-insensitive
};

struct Controller {
  std::vector<std::shared_ptr<Task>> tasks;         // ordered as in the seed
  int32_t cycle = -1;                               // ExecutionCycle as int
  int32_t execStatus = StatusStopped;
  int32_t holdToRun = 2;                            // last HoldToRunCommand (Stop)
  uint32_t memoryTotal = 0;
  bool panelChangeAllowed = true;
  std::string copyBuffer;
  std::map<std::string, std::string> config;        // "/CONFIG/..." -> value
  std::map<std::string, std::string> env;           // environment variables (INTERNAL, ...)
  int32_t operatingMode = OpAuto;
  std::string ctrlRoot;                             // folder that ctrl: maps to
  std::string seedFile;
  uint32_t tick = 0;                                // shared tick counter (events, PP/MP ticks)

  Task* FindTask(const std::string& name);          // case-insensitive
  uint32_t MemoryUsed() const;                      // sum of module text sizes
};

// The controller, created and seeded on first use. Call with the lock held.
Controller& Ctrl();
uint32_t NextTick();

// ---- clients ----
enum ClientKind : int32_t { KindRapid = 0, KindTask = 1, KindModule = 2, KindEventServer = 3 };
struct Client {
  int32_t handle = 0;
  int32_t kind = KindRapid;
  std::string url;
  uint32_t clientId = 0;
  std::string task, module;                         // names (task/module clients)
  bool hasError = false;
  std::string lastError;
};
int32_t NewClient(int32_t kind, const std::string& url, uint32_t clientId,
                  const std::string& task = "", const std::string& module = "");
Client* FindClient(int32_t handle, int32_t kind);   // NULL when unknown or of another kind
void RemoveClient(int32_t handle);

// Record an error text for the client (or the per-thread general record) and return code.
uint32_t Fail(int32_t client, uint32_t code, const std::string& text);
uint32_t FailGeneral(uint32_t code, const std::string& text);
int32_t GetLastErrorInfo(int32_t client, char16_t** text);
int32_t GetLastErrorInfoGeneral(char16_t** text);

// Resolve the task and module of a task/module client; NULL when gone.
Task* ClientTask(const Client& c);
Module* ClientModule(const Client& c);

// ---- URLs ----
// Segments after the first segment equal to "RAPID" (case-insensitive); false when there is none.
bool ParseRapidUrl(const std::string& url, std::vector<std::string>& after);
// "RAPID/..." part of a URL ("" when there is none).
std::string RapidPart(const std::string& url);

// ---- files ----
std::string MapPath(const std::string& path);       // ctrl:, /USB... under ctrlRoot; else host path
bool ReadTextFile(const std::string& hostPath, std::string& text);   // normalises \r\n to \n
bool WriteTextFile(const std::string& hostPath, const std::string& text);
// Module name, attribute bits (SYSMODULE, NOVIEW, ...) and type from the module header text.
bool ParseModuleHeader(const std::string& text, std::string& name, int32_t& attributes, int32_t& type);
// Adds (or with replace, replaces) a module built from text in task; NULL and *err on failure.
Module* AddModule(Task& t, const std::string& text, const std::string& fileName, bool replace,
                  std::string* err);
// Text edits that every front end shares: 1-based inclusive ranges (ec -1 = end of line).
size_t OffsetOf(const std::string& text, int32_t row, int32_t col);  // npos when outside
std::string GetRange(const std::string& text, const TextRange& r);
// Replaces range r of m's text with s, bumps the change count, marks changed and raises
// ChangeCount -Type module with the extents. *newExt gets the extent of the inserted text.
void ReplaceRange(Module& m, const TextRange& r, const std::string& s, TextRange* newExt = nullptr);
// The same with a ReplaceMode: 0 replace, 1 insert before r's start, 2 insert after r's end.
void EditRange(Module& m, const TextRange& r, const std::string& s, int32_t replaceMode,
               TextRange* newExt = nullptr);
// Parse tree of the module's current text (cached until the text changes).
const rapid::Module& Parsed(Module& m);
// The modules of one task / of every task, for the engine's symbol queries (parsed, cached).
rapid::Scope TaskScope(Task& t);
rapid::Scope AllScope();

// ---- events ----
// url: from "RAPID" on ("RAPID" or "RAPID/<task>"); key: "PP"/"MotionPP" for PPPosition, "" else.
void RaiseEvent(const std::string& url, const std::string& resource, const std::string& key,
                const std::string& data, int32_t status);
void EvChangeCountModule(Task& t, Module& m, int32_t prevCC, const TextRange* prevExt,
                         const TextRange* newExt);
void EvChangeCountStruc(Task& t);                   // LoadModule / DeleteModule
void EvChangeCountProg(Task& t);                    // LoadProgram / UnloadProgram
void EvBuildCount(Task& t);                         // Status = BUILD_EVENT_STATUS[t.buildStatus]
void EvPPPosition(Task& t);                         // PP, plus MotionPP for motion tasks
void EvTaskExecutionState(Task& t);
void EvExecStateChange2();
void EvExecStateSub(Task& t, int32_t event, int32_t info);
void EvCycleOnSub();
void EvCycle();
void EvTaskPanel();
void EvHoldToRun(bool entered);

// Event server clients (AdaptDcl): each has its own queue matched against its subscriptions.
int32_t EventServerConnect();
void EventServerDisconnect(int32_t client);
uint32_t Subscribe(int32_t client, const std::string& url, const std::string& resource,
                   const std::string& param, int32_t* subscription);
uint32_t Unsubscribe(int32_t client, int32_t subscription);
// Blocks up to timeoutMs; RET_NOT_FOUND when nothing came.
uint32_t WaitEvent(int32_t client, int32_t timeoutMs, int32_t* subscription, std::string* data,
                   int32_t* status, uint32_t* tick);

// ---- ModPos ----
// The modifiable positions of module m: the robtarget arguments (a literal or a data reference) of
// the motion instructions, in text order; only those inside *within when given.
std::vector<TextRange> ModPossible(Module& m, const TextRange* within);
// Writes task t's current robtarget into the position at r of module m: a robtarget literal, a
// reference to robtarget data (its value is changed, in whichever module of t declares it) or a
// robtarget data declaration. extAxis 1 (OnlyIfActive) keeps the old values of inactive external
// axes. The first original value is kept in the changed module's `originals` under the data name
// (or "row,col" of a literal). RET_PROG_RUNNING while t runs, RET_NOT_FOUND when r holds no robtarget.
uint32_t ModifyPosition(Task& t, Module& m, const TextRange& r, int32_t extAxis, std::string* err);
// The text a ModPos call at r of module m works on: a robtarget data declaration (its value), a
// robtarget literal (its extent now, after earlier edits, found by its start) or a reference to
// robtarget data (its value, in whichever module of t declares it). key names the original kept in
// declModule's originals. false when r holds no robtarget.
struct ModPosTarget {
  Module* declModule = nullptr;
  rapid::Range valueRange;
  std::string key;
};
bool FindModPosTarget(Task& t, Module& m, const TextRange& r, ModPosTarget& out);

// ---- execution ----
// A routine of task t by name (case-insensitive, first in module order) and the module that declares
// it; NULL when there is none.
const rapid::Node* FindRoutine(Task& t, const std::string& name, Module** where);
// Where the PP stands at the start of a routine: its first statement, or its end keyword (ENDPROC,
// ENDFUNC, ENDTRAP) when the body is empty.
TextRange RoutineStart(const rapid::Node* routine);
// The task's program pointer to the first statement of its entry routine (RET_NOT_FOUND /
// RET_ILLEGAL_ENTRY_POINT / RET_PROG_NOT_LOADED otherwise); raises PPPosition.
uint32_t ResetTaskPP(Task& t, std::string* err);
uint32_t ResetAllPCP(std::string* err);
uint32_t Start(int32_t regainMode, int32_t cycle, int32_t execMode, int32_t startCheck, int32_t useTsp,
               std::string* err);
uint32_t Stop(int32_t stopMode, int32_t useTsp, std::string* err);
bool AnyTaskRunning();
// Sets the PP (module, routine, range) of a task and raises PPPosition (MotionPP too if motion).
void SetPP(Task& t, const std::string& module, const std::string& routine, const TextRange& r);
void ClearPP(Task& t);

}  // namespace rc
