// Plain stand-in of a robot controller (not the real controller): lexer and recursive-descent parser
// of the RAPID module subset (module header, RECORD/ALIAS, data, PROC/FUNC/TRAP, statements).
#include "rapid_lang.h"
#include <cctype>
#include <cstdlib>
#include <set>

namespace rapid {

bool Node::isStatement() const {
    return type == 1 || (type >= OT_Label && type <= OT_ProcCall);
}

namespace {

enum TK { T_EOF, T_ID, T_NUM, T_STR, T_OP, T_PH };
struct Tok { int k = T_EOF; std::string s, u; int sr = 0, sc = 0, er = 0, ec = 0; size_t b = 0, e = 0; };

int units(unsigned char b) { return (b & 0xC0) == 0x80 ? 0 : (b >= 0xF0 ? 2 : 1); }

std::vector<Tok> lex(const std::string& src) {
    std::vector<Tok> v;
    int row = 1, col = 1;
    size_t i = 0, n = src.size();
    auto adv = [&](size_t to) { while (i < to) { if (src[i] == '\n') { row++; col = 1; } else col += units((unsigned char)src[i]); i++; } };
    while (i < n) {
        unsigned char c = (unsigned char)src[i];
        if (c == '\n' || c == ' ' || c == '\t' || c == '\r') { adv(i + 1); continue; }
        if (c == '!') { size_t e = src.find('\n', i); adv(e == std::string::npos ? n : e); continue; }
        Tok t; t.sr = row; t.sc = col; t.b = i;
        size_t j = i;
        if (std::isalpha(c) || c == '_' || c >= 0x80) {
            while (j < n && (std::isalnum((unsigned char)src[j]) || src[j] == '_' || (unsigned char)src[j] >= 0x80)) j++;
            t.k = T_ID;
        } else if (std::isdigit(c) || (c == '.' && j + 1 < n && std::isdigit((unsigned char)src[j + 1]))) {
            while (j < n && (std::isdigit((unsigned char)src[j]) || src[j] == '.')) j++;
            if (j < n && (src[j] == 'E' || src[j] == 'e')) {
                size_t k = j + 1;
                if (k < n && (src[k] == '+' || src[k] == '-')) k++;
                if (k < n && std::isdigit((unsigned char)src[k])) { j = k; while (j < n && std::isdigit((unsigned char)src[j])) j++; }
            }
            t.k = T_NUM;
        } else if (c == '"') {
            j++;
            while (j < n && src[j] != '\n') { if (src[j] == '"') { if (j + 1 < n && src[j + 1] == '"') j += 2; else break; } else j++; }
            t.k = T_STR;
            if (j < n && src[j] == '"') j++;
        } else if (c == '<' && j + 1 < n && std::isupper((unsigned char)src[j + 1])) {
            // editor placeholders such as <SMT>, <EXP>, <ID>
            static const std::set<std::string> ph = {"SMT", "EXP", "ARG", "ID", "DIM", "TDN", "DDN", "RDN", "PAR", "ALT", "CSE", "VAR"};
            size_t k = j + 1;
            while (k < n && std::isupper((unsigned char)src[k])) k++;
            if (k < n && src[k] == '>' && ph.count(src.substr(j + 1, k - j - 1))) { j = k + 1; t.k = T_PH; }
        }
        if (j == i) {
            static const char* two[] = {":=", "<>", "<=", ">="};
            t.k = T_OP; j = i + 1;
            for (auto o : two) if (src.compare(i, 2, o) == 0) j = i + 2;
        }
        t.s = src.substr(i, j - i);
        t.u = upper(t.s);
        t.e = j;
        adv(j);
        t.er = row; t.ec = col - 1;
        v.push_back(t);
    }
    Tok eof; eof.sr = row; eof.sc = col; eof.er = row; eof.ec = col - 1; eof.b = eof.e = n;
    v.push_back(eof);
    return v;
}

const std::set<std::string> kEnders = {"ENDIF", "ELSE", "ELSEIF", "ENDWHILE", "ENDFOR", "ENDTEST", "CASE", "DEFAULT",
    "ENDPROC", "ENDFUNC", "ENDTRAP", "BACKWARD", "ERROR", "UNDO", "ENDMODULE", "ENDRECORD", "PROC", "FUNC", "TRAP",
    "LOCAL", "MODULE", "RECORD", "ALIAS"};
const std::set<std::string> kTopLevel = {"LOCAL", "TASK", "RECORD", "ALIAS", "VAR", "PERS", "CONST", "PROC", "FUNC",
    "TRAP", "ENDMODULE"};

struct Parser {
    const std::string& src;
    std::vector<Tok> t;
    size_t i = 0;
    Module& m;
    Parser(const std::string& s, Module& mod) : src(s), t(lex(s)), m(mod) {}

    const Tok& cur() const { return t[i]; }
    const Tok& at(size_t k) const { return t[std::min(k, t.size() - 1)]; }
    bool eof() const { return t[i].k == T_EOF; }
    bool kw(const char* w) const { return t[i].k == T_ID && t[i].u == w; }
    bool op(const char* o) const { return t[i].k == T_OP && t[i].s == o; }
    bool ender() const { return t[i].k == T_ID && kEnders.count(t[i].u); }
    Range rg(size_t a, size_t b) const { return Range{t[a].sr, t[a].sc, t[b].er, t[b].ec}; }
    Range one() const { return rg(i, i); }

    void err(const std::string& msg) {
        const Tok& k = cur();
        if (!m.syntaxErrors.empty() && m.syntaxErrors.back().row == k.sr && m.syntaxErrors.back().col == k.sc) return;
        m.syntaxErrors.push_back(Diag{k.sr, k.sc, 40001, msg + (k.k == T_EOF ? " at end of text" : " near '" + k.s + "'")});
    }
    bool expectOp(const char* o) { if (op(o)) { i++; return true; } err(std::string("'") + o + "' expected"); return false; }
    bool expectKw(const char* w) { if (kw(w)) { i++; return true; } err(std::string(w) + " expected"); return false; }
    bool ident(Node* n, int slot, std::string* name) {
        if (cur().k != T_ID) { err("identifier expected"); return false; }
        if (slot >= 0) n->part[slot] = one();
        if (name) *name = cur().s;
        i++;
        return true;
    }
    Node* add(Node* parent, int type) {
        parent->owned.emplace_back(new Node());
        Node* n = parent->owned.back().get();
        n->type = type; n->parent = parent;
        return n;
    }
    void finish(Node* n, size_t from) { n->range = rg(from, i > from ? i - 1 : from); }
    // skip to after the next ';' or to a keyword that starts or ends a block
    void recover() {
        size_t s = i;
        while (!eof() && !op(";") && !(i > s && cur().k == T_ID && (ender() || kTopLevel.count(cur().u)))) i++;
        if (op(";")) i++;
    }

    // ---------- expressions ----------
    // Each operand is an object of its own: a parser function adds the node of what it read under
    // parent and returns it (nullptr: nothing read); the nodes added since mark become its children.
    Node* make(Node* parent, int ot, int et, const std::string& dt, size_t s, size_t mark) {
        if (i == s) return nullptr;
        Node* n = add(parent, ot);
        n->expType = et; n->dataType = dt;
        finish(n, s);
        if (ot == OT_DataRef) n->name = t[s].s;
        for (size_t k = mark; k + 1 < parent->owned.size(); k++) {
            parent->owned[k]->parent = n;
            n->exprs.push_back(parent->owned[k].get());
            n->owned.push_back(std::move(parent->owned[k]));
        }
        parent->owned.erase(parent->owned.begin() + mark, parent->owned.end() - 1);
        return n;
    }
    Node* primary(Node* p) {
        size_t s = i, mark = p->owned.size();
        const Tok& c = cur();
        if (c.k == T_NUM) { i++; return make(p, OT_Literal, ET_Literal, "num", s, mark); }
        if (c.k == T_STR) { i++; return make(p, OT_Literal, ET_Literal, "string", s, mark); }
        if (c.k == T_PH) { i++; return make(p, 1, ET_None, "", s, mark); }
        if (c.k == T_ID && (c.u == "TRUE" || c.u == "FALSE")) { i++; return make(p, OT_Literal, ET_Literal, "bool", s, mark); }
        if (op("(")) { i++; expr(p); expectOp(")"); return make(p, OT_Expression, ET_Expression, "", s, mark); }
        if (op("[")) {
            i++;
            bool lit = true;
            if (!op("]")) do { Node* e = expr(p); lit = lit && e && e->type == OT_Literal; } while (op(",") && (i++, true));
            expectOp("]");
            return make(p, lit ? OT_Literal : OT_Expression, lit ? ET_LiteralAggregate : ET_Aggregate, "", s, mark);
        }
        if (c.k == T_ID && !ender()) {
            i++;
            if (op("(")) {
                i++;
                if (!op(")")) for (;;) {
                    if (op("\\")) { i++; ident(nullptr, -1, nullptr); if (op(":=")) { i++; expr(p); } }
                    else expr(p);
                    if (op(",")) { i++; continue; }
                    if (op("\\")) continue;
                    break;
                }
                expectOp(")");
                return make(p, OT_Expression, ET_Function, "", s, mark);
            }
            int et = postfix(p);
            return make(p, OT_DataRef, et, "", s, mark);
        }
        err("expression expected");
        return nullptr;
    }
    int postfix(Node* p) {
        int et = ET_Entire;
        for (;;) {
            if (op(".")) { i++; ident(nullptr, -1, nullptr); et = ET_Component; }
            else if (op("{")) { i++; do expr(p); while (op(",") && (i++, true)); expectOp("}"); et = ET_Element; }
            else break;
        }
        return et;
    }
    Node* unary(Node* p) {
        size_t s = i, mark = p->owned.size();
        if (op("-") || op("+")) {
            i++;
            Node* n = unary(p);
            if (n && n->type == OT_Literal && n->dataType == "num") { finish(n, s); return n; }
            return make(p, OT_Expression, ET_Expression, "num", s, mark);
        }
        if (kw("NOT")) { i++; unary(p); return make(p, OT_Expression, ET_Expression, "bool", s, mark); }
        return primary(p);
    }
    Node* binary(Node* p, int level) {
        static const std::vector<std::vector<std::string>> ops = {
            {"OR", "XOR"}, {"AND"}, {"<", "<=", "=", ">", ">=", "<>"}, {"+", "-"}, {"*", "/", "DIV", "MOD"}};
        if (level == 5) return unary(p);
        size_t s = i, mark = p->owned.size();
        Node* k = binary(p, level + 1);
        for (;;) {
            const Tok& c = cur();
            bool hit = false;
            for (auto& o : ops[level]) if ((c.k == T_OP && c.s == o) || (c.k == T_ID && c.u == o)) hit = true;
            if (!hit) break;
            i++;
            Node* r = binary(p, level + 1);
            std::string dt = level <= 2 ? "bool" : (k && r && k->dataType == r->dataType ? k->dataType : "");
            k = make(p, OT_Expression, ET_Expression, dt, s, mark);
        }
        return k;
    }
    Node* expr(Node* p) { return binary(p, 0); }
    // parses an expression and records it as a child node of parent
    Node* exprNode(Node* parent) {
        size_t s = i;
        Node* n = expr(parent);
        if (!n) return nullptr;
        n->text = src.substr(t[s].b, t[i - 1].e - t[s].b);
        parent->exprs.push_back(n);
        return n;
    }

    // ---------- declarations ----------
    void attrs(Node* root) {
        if (!op("(")) return;
        i++;
        while (!eof() && !op(")")) {
            if (cur().k == T_ID) {
                const std::string& u = cur().u;
                if (u == "SYSMODULE") { m.attributes |= MA_SysModule; root->part[1] = one(); }
                else if (u == "NOVIEW") m.attributes |= MA_NoView;
                else if (u == "NOSTEPIN") { m.attributes |= MA_NoStepIn; root->part[2] = one(); }
                else if (u == "VIEWONLY") { m.attributes |= MA_ViewOnly; root->part[3] = one(); }
                else if (u == "READONLY") { m.attributes |= MA_ReadOnly; root->part[4] = one(); }
                else err("unknown module attribute");
            } else if (!op(",")) { err("module attribute expected"); break; }
            i++;
        }
        expectOp(")");
    }

    std::vector<int> dimList(Node* n, int slot, bool decl) {
        std::vector<int> d;
        if (!op("{")) return d;
        size_t s = i++;
        do {
            if (op("*")) { d.push_back(-1); i++; }
            else if (decl && cur().k == T_NUM) { d.push_back(std::atoi(cur().s.c_str())); i++; }
            else { expr(n); d.push_back(0); }
        } while (op(",") && (i++, true));
        expectOp("}");
        n->part[slot] = rg(s, i - 1);
        return d;
    }

    // [LOCAL|TASK] VAR|PERS|CONST type name{dims} [:= value];  (i at LOCAL/TASK or at the storage keyword)
    Node* data(Node* parent, std::vector<Node*>& list) {
        size_t s = i;
        bool local = false, task = false;
        Range lr;
        if (kw("LOCAL")) { local = true; lr = one(); i++; }
        else if (kw("TASK")) { task = true; i++; }
        int type = kw("VAR") ? OT_VarDecl : kw("PERS") ? OT_PersDecl : OT_ConstDecl;
        i++;
        Node* n = add(parent, type);
        n->local = local; n->taskPers = task; n->part[0] = lr;
        ident(n, 1, &n->dataType);
        ident(n, 2, &n->name);
        n->dims = dimList(n, 3, true);
        if (op(":=")) { i++; if (Node* e = exprNode(n)) { n->part[4] = e->range; n->text = e->text; } }
        if (!expectOp(";")) recover();
        finish(n, s);
        list.push_back(n);
        return n;
    }

    void param(Node* parent, int type, int argNo) {
        size_t s = i;
        Node* p = add(parent, type);
        p->argNo = argNo; p->required = type == OT_ReqParam; p->mode = MODE_In;
        if (kw("VAR")) { p->part[0] = one(); p->mode = MODE_Var; i++; }
        else if (kw("PERS")) { p->part[1] = one(); p->mode = MODE_Pers; i++; }
        else if (kw("INOUT")) { p->part[2] = one(); p->mode = MODE_InOut; i++; }
        ident(p, 3, &p->dataType);
        ident(p, 4, &p->name);
        p->dims = dimList(p, 5, false);
        p->isSwitch = ieq(p->dataType, "switch");
        finish(p, s);
        if (type == OT_ReqParam) parent->paramDecls.push_back(p);
        else parent->args.push_back(p);
    }

    void params(Node* r, int slot) {
        if (!expectOp("(")) return;
        size_t s = i;
        int argNo = 0;
        while (!eof() && !op(")")) {
            if (op("\\")) {
                size_t os = i;
                Node* opt = add(r, OT_OptParam);
                opt->required = false; opt->argNo = ++argNo;
                do { i++; param(opt, OT_AltParam, argNo); } while (op("|") && (at(i + 1).s != "\\" || (i++, true)));
                if (opt->args.size() > 1) for (size_t k = 0; k < opt->args.size(); k++) opt->args[k]->altNo = (int)k + 1;
                finish(opt, os);
                opt->part[0] = listRange(opt->args);
                r->paramDecls.push_back(opt);
            } else param(r, OT_ReqParam, ++argNo);
            if (op(",")) { i++; continue; }
            if (op("\\")) continue;
            if (!op(")")) { err("',' or ')' expected"); while (!eof() && !op(")") && !ender()) i++; if (!op(")")) break; }
        }
        if (i > s) r->part[slot] = rg(s, i - 1);
        expectOp(")");
    }

    void routine(Node* root) {
        size_t s = i;
        Range lr;
        bool local = false;
        if (kw("LOCAL")) { local = true; lr = one(); i++; }
        std::string u = cur().u;
        int type = u == "PROC" ? OT_ProcDecl : u == "FUNC" ? OT_FuncDecl : OT_TrapDecl;
        i++;
        Node* r = add(root, type);
        r->local = local; r->part[0] = lr;
        root->routineDecls.push_back(r);
        // slot numbers per ObjectType: name, params, data, stmts, backward, error, undo, end
        int sName = 1, sPar = 2, sData = 3, sSt = 4, sBack = 5, sErr = 6, sUndo = 7, sEnd = 8;
        if (type == OT_FuncDecl) { ident(r, 1, &r->dataType); sName = 2; sPar = 3; sData = 4; sSt = 5; sBack = -1; sErr = 6; sUndo = 7; sEnd = 8; }
        if (type == OT_TrapDecl) { sPar = -1; sData = 2; sSt = 3; sBack = -1; sErr = 4; sUndo = 5; sEnd = 6; }
        ident(r, sName, &r->name);
        if (sPar >= 0) params(r, sPar);
        stmts(r, r, r->statements);
        if (sBack >= 0 && kw("BACKWARD")) { i++; stmts(r, r, r->backward); }
        if (kw("ERROR")) {
            i++;
            if (op("(")) { while (!eof() && !op(")")) i++; expectOp(")"); }
            stmts(r, r, r->error);
        }
        if (kw("UNDO")) { i++; stmts(r, r, r->undo); }
        r->part[sData] = listRange(r->dataDecls);
        r->part[sSt] = listRange(r->statements);
        if (sBack >= 0) r->part[sBack] = listRange(r->backward);
        r->part[sErr] = listRange(r->error);
        r->part[sUndo] = listRange(r->undo);
        const char* end = type == OT_ProcDecl ? "ENDPROC" : type == OT_FuncDecl ? "ENDFUNC" : "ENDTRAP";
        if (kw(end)) { r->part[sEnd] = one(); i++; }
        else { err(std::string(end) + " expected"); while (!eof() && !kTopLevel.count(cur().u) && !kw(end)) i++; if (kw(end)) { r->part[sEnd] = one(); i++; } }
        finish(r, s);
    }

    void record(Node* root) {
        size_t s = i;
        Node* r = add(root, OT_Record);
        if (kw("LOCAL")) { r->local = true; r->part[0] = one(); i++; }
        i++;  // RECORD
        ident(r, 1, &r->name);
        while (!eof() && !kw("ENDRECORD") && !kTopLevel.count(cur().u)) {
            size_t cs = i;
            Node* c = add(r, OT_RecordComp);
            ident(c, 0, &c->dataType);
            ident(c, 1, &c->name);
            if (!expectOp(";")) recover();
            finish(c, cs);
            r->dataDecls.push_back(c);
            if (i == cs) i++;
        }
        r->part[2] = listRange(r->dataDecls);
        if (kw("ENDRECORD")) { r->part[3] = one(); i++; } else err("ENDRECORD expected");
        finish(r, s);
        root->typeDecls.push_back(r);
    }

    void alias(Node* root) {
        size_t s = i;
        Node* a = add(root, OT_Alias);
        if (kw("LOCAL")) { a->local = true; a->part[0] = one(); i++; }
        i++;  // ALIAS
        ident(a, 1, &a->dataType);
        ident(a, 2, &a->name);
        if (!expectOp(";")) recover();
        finish(a, s);
        root->typeDecls.push_back(a);
    }

    // ---------- statements ----------
    bool dataKw() const { return kw("VAR") || kw("PERS") || kw("CONST"); }
    void stmts(Node* routine, Node* owner, std::vector<Node*>& list) {
        while (!eof() && !ender()) {
            size_t s = i;
            if (dataKw()) data(routine, routine->dataDecls);
            else if (Node* n = statement(owner)) list.push_back(n);
            if (i == s) { err("statement expected"); i++; }
        }
    }

    Node* statement(Node* parent) {
        size_t s = i;
        const Tok& c = cur();
        if (c.k == T_PH) {
            Node* n = add(parent, 1);
            i++;
            if (op(";")) i++;
            finish(n, s);
            return n;
        }
        if (c.k != T_ID) { err("statement expected"); recover(); return nullptr; }
        const std::string u = c.u;
        if (u == "IF") return ifStmt(parent);
        if (u == "WHILE") {
            Node* n = add(parent, OT_While);
            i++;
            if (Node* e = exprNode(n)) n->part[0] = e->range;
            expectKw("DO");
            stmts(routineOf(parent), n, n->statements);
            n->part[1] = listRange(n->statements);
            endKw(n, "ENDWHILE", 2);
            finish(n, s);
            return n;
        }
        if (u == "FOR") {
            Node* n = add(parent, OT_For);
            i++;
            ident(n, 0, &n->name);
            expectKw("FROM");
            if (Node* e = exprNode(n)) n->part[1] = e->range;
            expectKw("TO");
            if (Node* e = exprNode(n)) n->part[2] = e->range;
            if (kw("STEP")) { i++; if (Node* e = exprNode(n)) n->part[3] = e->range; }
            expectKw("DO");
            stmts(routineOf(parent), n, n->statements);
            n->part[4] = listRange(n->statements);
            endKw(n, "ENDFOR", 5);
            finish(n, s);
            return n;
        }
        if (u == "TEST") {
            Node* n = add(parent, OT_Test);
            i++;
            if (Node* e = exprNode(n)) n->part[0] = e->range;
            while (kw("CASE")) {
                size_t cs = i++;
                Node* cp = add(n, OT_Case);
                size_t vs = i;
                do { exprNode(cp); } while (op(",") && (i++, true));
                if (i > vs) cp->part[0] = rg(vs, i - 1);
                expectOp(":");
                stmts(routineOf(parent), cp, cp->statements);
                cp->part[1] = listRange(cp->statements);
                finish(cp, cs);
                n->cases.push_back(cp);
            }
            n->part[1] = listRange(n->cases);
            if (kw("DEFAULT")) {
                i++;
                expectOp(":");
                stmts(routineOf(parent), n, n->elseStmts);
                n->part[2] = listRange(n->elseStmts);
            }
            endKw(n, "ENDTEST", 3);
            finish(n, s);
            return n;
        }
        static const struct { const char* w; int type; int arg; } simple[] = {
            {"RETURN", OT_Return, 1}, {"RAISE", OT_Raise, 1}, {"RETRY", OT_Retry, 0}, {"TRYNEXT", OT_Trynext, 0},
            {"EXIT", OT_Exit, 0}, {"GOTO", OT_Goto, 2}, {"CONNECT", 18, 3}};
        for (auto& k : simple) if (u == k.w) {
            Node* n = add(parent, k.type);
            i++;
            if (k.arg == 1 && !op(";")) { if (Node* e = exprNode(n)) n->part[0] = e->range; }
            if (k.arg == 2) ident(n, 0, &n->name);
            if (k.arg == 3) {
                if (Node* e = exprNode(n)) n->part[0] = e->range;
                expectKw("WITH");
                ident(n, 1, &n->name);
            }
            semi(n, s);
            return n;
        }
        const Tok& nx = at(i + 1);
        if (nx.k == T_OP && nx.s == ":") {
            Node* n = add(parent, OT_Label);
            n->name = c.s; n->part[0] = one();
            i += 2;
            finish(n, s);
            return n;
        }
        if (nx.k == T_OP && (nx.s == ":=" || nx.s == "{" || nx.s == ".")) {
            Node* n = add(parent, OT_Assign);
            Node* target = exprNode(n);
            if (target) { n->part[0] = target->range; n->name = target->name; }
            if (expectOp(":=")) { if (Node* e = exprNode(n)) { n->part[1] = e->range; n->dataType = e->dataType; } }
            semi(n, s);
            return n;
        }
        return call(parent);
    }

    void semi(Node* n, size_t s) {
        if (!expectOp(";")) recover();
        finish(n, s);
    }
    void endKw(Node* n, const char* w, int slot) {
        if (kw(w)) { n->part[slot] = one(); i++; } else err(std::string(w) + " expected");
    }
    static Node* routineOf(Node* n) { while (n && !n->isRoutine()) n = n->parent; return n; }

    Node* call(Node* parent) {
        size_t s = i;
        Node* n = add(parent, OT_ProcCall);
        n->name = cur().s; n->part[0] = one();
        i++;
        if (!op(";")) for (;;) {
            if (op(",") && !n->args.empty()) i++;
            size_t as = i;
            Node* a;
            if (op("\\")) {
                i++;
                a = add(n, OT_OptArg);
                a->required = false;
                ident(a, 0, &a->name);
                if (op(":=")) { i++; if (Node* e = exprNode(a)) { a->part[1] = e->range; a->expType = e->expType; a->dataType = e->dataType; } }
            } else {
                a = add(n, OT_ReqArg);
                if (cur().k == T_ID && at(i + 1).k == T_OP && at(i + 1).s == ":=") { ident(a, 0, &a->name); i++; }
                if (Node* e = exprNode(a)) { a->part[1] = e->range; a->expType = e->expType; a->dataType = e->dataType; }
            }
            if (i == as) { n->owned.pop_back(); err("argument expected"); break; }
            finish(a, as);
            a->text = src.substr(t[as].b, t[i - 1].e - t[as].b);
            n->args.push_back(a);
            if (op(",") || op("\\")) continue;
            break;
        }
        n->part[1] = listRange(n->args);
        semi(n, s);
        return n;
    }

    Node* ifStmt(Node* parent) {
        size_t s = i++;
        Node* n = add(parent, OT_If);
        if (Node* e = exprNode(n)) n->part[0] = e->range;
        if (!kw("THEN")) {
            n->type = OT_CompactIf;
            if (Node* st = statement(n)) { n->statements.push_back(st); n->part[1] = st->range; }
            finish(n, s);
            return n;
        }
        i++;
        Node* r = routineOf(parent);
        stmts(r, n, n->statements);
        n->part[1] = listRange(n->statements);
        while (kw("ELSEIF")) {
            size_t es = i++;
            Node* e = add(n, OT_ElseIf);
            if (Node* x = exprNode(e)) e->part[0] = x->range;
            expectKw("THEN");
            stmts(r, e, e->statements);
            e->part[1] = listRange(e->statements);
            finish(e, es);
            n->elseifs.push_back(e);
        }
        n->part[2] = listRange(n->elseifs);
        if (kw("ELSE")) { i++; stmts(r, n, n->elseStmts); n->part[3] = listRange(n->elseStmts); }
        endKw(n, "ENDIF", 4);
        finish(n, s);
        return n;
    }

    // ---------- module ----------
    void module() {
        Node* root = m.root.get();
        if (kw("MODULE")) {
            i++;
            m.hasModuleHeader = true;
            ident(root, 0, &m.name);
            root->name = m.name;
            attrs(root);
        } else err("MODULE expected");
        while (!eof() && !kw("ENDMODULE")) {
            size_t s = i;
            size_t k = (kw("LOCAL") || kw("TASK")) ? i + 1 : i;
            const std::string& u = at(k).u;
            if (u == "VAR" || u == "PERS" || u == "CONST") data(root, root->dataDecls);
            else if (u == "PROC" || u == "FUNC" || u == "TRAP") routine(root);
            else if (u == "RECORD") record(root);
            else if (u == "ALIAS") alias(root);
            else if (cur().k == T_PH) { Node* ph = add(root, 1); finish(ph, i++); }
            else { err("declaration expected"); i++; while (!eof() && !(cur().k == T_ID && kTopLevel.count(cur().u))) i++; }
            if (i == s) i++;
        }
        if (kw("ENDMODULE")) { root->part[8] = one(); i++; }
        else if (m.hasModuleHeader) err("ENDMODULE expected");
        if (!eof()) err("text after ENDMODULE");
        root->part[5] = listRange(root->typeDecls);
        root->part[6] = listRange(root->dataDecls);
        root->part[7] = listRange(root->routineDecls);
        Pos e = posOf(src, src.size());
        if (e.col > 1) root->range = Range{1, 1, e.row, e.col - 1};
        else if (e.row > 1) { Pos l = posOf(src, src.size() - 1); root->range = Range{1, 1, l.row, l.col - 1}; }
        else root->range = Range{1, 1, 1, 0};
    }
};

} // namespace

Range listRange(const std::vector<Node*>& list) {
    if (list.empty()) return Range{};
    return Range{list.front()->range.sr, list.front()->range.sc, list.back()->range.er, list.back()->range.ec};
}

// arguments of every call get the argNo/altNo of the parameter they match (built-ins and own routines)
static void matchCalls(const Module& m, Node* n) {
    if (n->type == OT_ProcCall) {
        auto args = callArguments(nullptr, m, n);
        for (size_t k = 0; k < args.size() && k < n->args.size(); k++) { n->args[k]->argNo = args[k].argNo; n->args[k]->altNo = args[k].altNo; }
    }
    for (auto& c : n->owned) matchCalls(m, c.get());
}

std::shared_ptr<Module> parseModule(const std::string& text) {
    auto m = std::make_shared<Module>();
    m->root.reset(new Node());
    m->root->type = OT_Module;
    std::string norm = text.find('\r') == std::string::npos ? text : normalizeNewlines(text);
    Parser p(norm, *m);
    p.module();
    matchCalls(*m, m->root.get());
    return m;
}

} // namespace rapid
