// Plain stand-in of a robot controller (not the real controller): position and structure queries on a
// parsed RAPID module (object at a position, statement lists, stepping order, declarations).
#include "rapid_lang.h"

namespace rapid {

static const Node* deepest(const Node* n, Pos p) {
    for (auto& c : n->owned)
        if (c->range.contains(p)) return deepest(c.get(), p);
    return n;
}

const Node* objectAt(const Module& m, Pos p) {
    if (!m.root || !m.root->range.contains(p)) return nullptr;
    return deepest(m.root.get(), p);
}

static bool same(const Range& a, const Range& b) { return a.sr == b.sr && a.sc == b.sc && a.er == b.er && a.ec == b.ec; }

static const Node* exact(const Node* n, const Range& r) {
    if (same(n->range, r)) return n;
    for (auto& c : n->owned)
        if (c->range.covers(r)) return exact(c.get(), r);
    return nullptr;
}

const Node* objectCovering(const Module& m, const Range& r) {
    if (!m.root) return nullptr;
    if (const Node* n = exact(m.root.get(), r)) return n;
    const Node* n = m.root.get();
    if (!n->range.covers(r)) return nullptr;
    for (bool again = true; again;) {
        again = false;
        for (auto& c : n->owned)
            if (c->range.covers(r)) { n = c.get(); again = true; break; }
    }
    return n;
}

const Node* statementAt(const Module& m, Pos p) {
    const Node* n = objectAt(m, p);
    while (n && !n->isStatement()) n = n->parent;
    return n;
}

const Node* routineAt(const Module& m, Pos p) {
    const Node* n = objectAt(m, p);
    while (n && !n->isRoutine()) n = n->parent;
    return n;
}

const Node* objectAtDest(const Module& m, Pos p, int dest) {
    const Node* n = objectAt(m, p);
    switch (dest) {
    case DEST_Inner: return n;
    case DEST_Outer: return n ? n->parent : nullptr;
    case DEST_Outer2: return n && n->parent ? n->parent->parent : nullptr;
    case DEST_Statement: case DEST_InnerStatement: return statementAt(m, p);
    case DEST_Before: case DEST_After: {
        const Node* s = statementAt(m, p);
        ListPos lp = listOf(s);
        if (!lp.list) return nullptr;
        int k = lp.index - 1 + (dest == DEST_Before ? -1 : 1);
        return k >= 0 && k < lp.length ? (*lp.list)[k] : nullptr;
    }
    }
    return nullptr;
}

const Node* findRoutine(const Module& m, const std::string& name) {
    if (!m.root) return nullptr;
    for (auto* r : m.root->routineDecls) if (ieq(r->name, name)) return r;
    return nullptr;
}

const Node* findDecl(const Module& m, const std::string& name, const Node* routine) {
    if (routine) {
        for (auto* p : routine->paramDecls) {
            if (p->type == OT_OptParam) { for (auto* a : p->args) if (ieq(a->name, name)) return a; }
            else if (ieq(p->name, name)) return p;
        }
        for (auto* d : routine->dataDecls) if (ieq(d->name, name)) return d;
    }
    if (!m.root) return nullptr;
    for (auto* list : {&m.root->dataDecls, &m.root->typeDecls, &m.root->routineDecls})
        for (auto* d : *list) if (ieq(d->name, name)) return d;
    return nullptr;
}

ListPos listOf(const Node* n) {
    ListPos lp;
    if (!n || !n->parent) return lp;
    const Node* p = n->parent;
    const struct { const std::vector<Node*>* l; int t; } lists[] = {
        {&p->statements, LT_Statements}, {&p->backward, LT_Backward}, {&p->error, LT_Error}, {&p->undo, LT_Undo},
        {&p->typeDecls, LT_TypeDecls}, {&p->dataDecls, LT_DataDecls}, {&p->paramDecls, LT_ParamDecls},
        {&p->routineDecls, LT_RoutineDecls}, {&p->elseStmts, LT_Statements}, {&p->elseifs, 0}, {&p->cases, 0},
        {&p->args, 0}};
    for (auto& l : lists)
        for (size_t k = 0; k < l.l->size(); k++)
            if ((*l.l)[k] == n) { lp.list = l.l; lp.listType = l.t; lp.index = (int)k + 1; lp.length = (int)l.l->size(); return lp; }
    return lp;
}

const std::vector<Node*>* listByType(const Node* n, int listType) {
    if (!n) return nullptr;
    switch (listType) {
    case LT_Statements: return &n->statements;
    case LT_Backward: return &n->backward;
    case LT_Error: return &n->error;
    case LT_Undo: return &n->undo;
    case LT_TypeDecls: return &n->typeDecls;
    case LT_DataDecls: return &n->dataDecls;
    case LT_ParamDecls: return &n->paramDecls;
    case LT_RoutineDecls: return &n->routineDecls;
    }
    return nullptr;
}

const Node* firstStatement(const Node* routine) {
    return routine && !routine->statements.empty() ? routine->statements.front() : nullptr;
}

// statements of one list in text order, each followed by the statements nested in it
static void flatten(const std::vector<Node*>& list, std::vector<const Node*>& out) {
    for (auto* s : list) {
        out.push_back(s);
        flatten(s->statements, out);
        for (auto* e : s->elseifs) flatten(e->statements, out);
        for (auto* c : s->cases) flatten(c->statements, out);
        flatten(s->elseStmts, out);
    }
}

const Node* nextStatement(const Node* stmt) {
    const Node* r = stmt;
    while (r && !r->isRoutine()) r = r->parent;
    if (!r) return nullptr;
    for (auto* list : {&r->statements, &r->backward, &r->error, &r->undo}) {
        std::vector<const Node*> flat;
        flatten(*list, flat);
        for (size_t k = 0; k < flat.size(); k++)
            if (flat[k] == stmt) return k + 1 < flat.size() ? flat[k + 1] : nullptr;
    }
    return nullptr;
}

Range statementsRange(const Module& m, const Range& r) {
    const Node* a = statementAt(m, Pos{r.sr, r.sc});
    const Node* b = (r.er == -1 || r.ec == -1) ? a : statementAt(m, Pos{r.er, r.ec});
    if (!a || !b) return Range{};
    // lift both to the innermost list that holds an ancestor of each
    for (const Node* x = a; x; x = x->parent) {
        ListPos la = listOf(x);
        if (!la.list) continue;
        for (const Node* y = b; y; y = y->parent) {
            ListPos lb = listOf(y);
            if (lb.list == la.list) {
                const Node* f = la.index <= lb.index ? x : y;
                const Node* l = la.index <= lb.index ? y : x;
                return Range{f->range.sr, f->range.sc, l->range.er, l->range.ec};
            }
        }
    }
    return Range{};
}

} // namespace rapid
