// Plain stand-in of a robot controller (not the real controller or its adapters): the structs and
// helpers that several front ends share (symbol search and symbol records in the managed layouts,
// x64 natural alignment).
#pragma once
#include "model.h"

namespace rc {

struct SymbolObject { char16_t* url; char16_t* name; int32_t type; };
struct SymbolProperties {
  char16_t* dataType; char16_t* dataTypeUrl;
  int32_t symbolType, dimension, local, required, number, altNumber, mode, storage, dim1, dim2, dim3;
};
struct SearchPropertiesLimited {
  int32_t types, method, output;
  uint32_t line, column;
  int32_t stackFrame;
  int32_t recursive, onlyUsed, aliasEqualToBase, equalInReferenceContext, readOnly, readWrite, loopVariable,
      builtin, installed, localVisibility, globalVisibility;
};
static_assert(sizeof(SymbolObject) == 24, "SymbolObject layout");
static_assert(sizeof(SymbolProperties) == 64, "SymbolProperties layout");
static_assert(sizeof(SearchPropertiesLimited) == 68, "SearchPropertiesLimited layout");

// The engine's query for search properties p plus the inputs each entry point passes on its own.
rapid::SearchQuery SearchQueryOf(const SearchPropertiesLimited& p, int32_t types, int32_t blockType,
                                 const std::string& blockUrl, const std::string& dataType,
                                 const std::string& regex);
// Runs q over scope; a missing block is RET_NOT_FOUND, a bad regular expression RET_MODULE_ERROR
// (both recorded for client).
uint32_t RunSearch(int32_t client, const rapid::Scope& scope, const rapid::SearchQuery& q,
                   std::vector<rapid::Symbol>& out);
// The symbols as a SymbolObject array (NULL when there are none). output: bit 1 the name, bit 2 the
// url; a part left out is an empty string.
SymbolObject* SymbolObjects(const std::vector<rapid::Symbol>& syms, int32_t output = 3);
void FreeSymbolObjectArray(SymbolObject* p, int32_t count);
// The properties of one symbol, freed with FreeSymbolPropertiesBlock.
SymbolProperties* NewSymbolProperties(const rapid::Symbol& s);
void FreeSymbolPropertiesBlock(SymbolProperties* p);
// Event data that cannot be unpacked: RET_MODULE_ERROR, recorded for client.
uint32_t Malformed(int32_t client, const std::string& data);

}  // namespace rc
