// Plain stand-in of a robot controller (not the real controller or its adapters): the helpers that
// several front ends share (see frontend.h).
#include "frontend.h"

namespace rc {

rapid::SearchQuery SearchQueryOf(const SearchPropertiesLimited& p, int32_t types, int32_t blockType,
                                 const std::string& blockUrl, const std::string& dataType,
                                 const std::string& regex) {
  rapid::SearchQuery q;
  q.types = types;
  q.method = p.method;
  q.line = p.line;
  q.column = p.column;
  q.recursive = p.recursive != 0;
  q.local = p.localVisibility != 0;
  q.global = p.globalVisibility != 0;
  q.builtin = p.builtin != 0;
  q.installed = p.installed != 0;
  q.readOnly = p.readOnly != 0;
  q.readWrite = p.readWrite != 0;
  q.blockType = blockType;
  q.blockUrl = blockUrl;
  q.dataType = dataType;
  q.regex = regex;
  return q;
}

uint32_t RunSearch(int32_t client, const rapid::Scope& scope, const rapid::SearchQuery& q,
                   std::vector<rapid::Symbol>& out) {
  int r = rapid::search(scope, q, out);
  if (r == rapid::SEARCH_NoBlock) return Fail(client, RET_NOT_FOUND, "block not found: " + q.blockUrl);
  if (r == rapid::SEARCH_BadRegex) return Fail(client, RET_MODULE_ERROR, "bad regular expression: " + q.regex);
  return RET_OK;
}

SymbolObject* SymbolObjects(const std::vector<rapid::Symbol>& syms, int32_t output) {
  if (syms.empty()) return nullptr;
  auto* out = static_cast<SymbolObject*>(AllocBlock(syms.size() * sizeof(SymbolObject)));
  for (size_t i = 0; i < syms.size(); ++i) {
    out[i].url = AllocString((output & 2) ? syms[i].url : std::string());
    out[i].name = AllocString((output & 1) ? syms[i].name : std::string());
    out[i].type = syms[i].symbolType;
  }
  return out;
}

void FreeSymbolObjectArray(SymbolObject* p, int32_t count) {
  if (!p) return;
  for (int32_t i = 0; i < count; ++i) {
    FreeBlock(p[i].url);
    FreeBlock(p[i].name);
  }
  FreeBlock(p);
}

SymbolProperties* NewSymbolProperties(const rapid::Symbol& s) {
  auto* p = static_cast<SymbolProperties*>(AllocBlock(sizeof(SymbolProperties)));
  p->dataType = AllocString(s.dataType);
  p->dataTypeUrl = AllocString(s.dataTypeUrl);
  p->symbolType = s.symbolType;
  p->dimension = s.dimension;
  p->local = s.local;
  p->required = s.required;
  p->number = s.argNo;
  p->altNumber = s.altNo;
  p->mode = s.mode;
  p->storage = s.storage;
  p->dim1 = s.dims[0];
  p->dim2 = s.dims[1];
  p->dim3 = s.dims[2];
  return p;
}

void FreeSymbolPropertiesBlock(SymbolProperties* p) {
  if (!p) return;
  FreeBlock(p->dataType);
  FreeBlock(p->dataTypeUrl);
  FreeBlock(p);
}

uint32_t Malformed(int32_t client, const std::string& data) {
  return Fail(client, RET_MODULE_ERROR, "malformed event data: " + data);
}

}  // namespace rc
