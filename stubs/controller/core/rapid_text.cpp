// Plain stand-in of a robot controller (not the real controller): text helpers of the RAPID engine
// (rows/columns <-> UTF-8 offsets, ranges, replace, search, token at a position).
#include "rapid_lang.h"
#include <cctype>

namespace rapid {

static bool before(Pos a, int r, int c) { return a.row < r || (a.row == r && a.col < c); }

bool Range::contains(Pos p) const {
    if (absent()) return false;
    if (before(p, sr, sc)) return false;
    if (er == -1) return true;
    if (p.row > er) return false;
    return p.row < er || ec == -1 || p.col <= ec;
}

bool Range::covers(const Range& r) const {
    if (!contains(Pos{r.sr, r.sc})) return false;
    if (r.er == -1) return er == -1;
    if (er == -1) return true;
    if (r.er != er) return r.er < er;
    return ec == -1 || (r.ec != -1 && r.ec <= ec);
}

bool ieq(const std::string& a, const std::string& b) {
    if (a.size() != b.size()) return false;
    for (size_t i = 0; i < a.size(); i++)
        if (std::toupper((unsigned char)a[i]) != std::toupper((unsigned char)b[i])) return false;
    return true;
}

std::string upper(const std::string& s) {
    std::string r(s);
    for (auto& c : r) c = (char)std::toupper((unsigned char)c);
    return r;
}

std::string normalizeNewlines(const std::string& text) {
    std::string r;
    r.reserve(text.size());
    for (size_t i = 0; i < text.size(); i++) {
        if (text[i] == '\r') {
            r += '\n';
            if (i + 1 < text.size() && text[i + 1] == '\n') i++;
        } else r += text[i];
    }
    return r;
}

// UTF-16 units of the UTF-8 sequence starting with byte b (0 for continuation bytes)
static int units(unsigned char b) { return (b & 0xC0) == 0x80 ? 0 : (b >= 0xF0 ? 2 : 1); }
static size_t seqLen(unsigned char b) { return b >= 0xF0 ? 4 : b >= 0xE0 ? 3 : b >= 0xC0 ? 2 : 1; }

// byte offsets of every line start
static std::vector<size_t> lineStarts(const std::string& t) {
    std::vector<size_t> v{0};
    for (size_t i = 0; i < t.size(); i++)
        if (t[i] == '\n' && i + 1 < t.size()) v.push_back(i + 1);
    return v;
}
static size_t lineEnd(const std::string& t, size_t start) {
    size_t e = t.find('\n', start);
    return e == std::string::npos ? t.size() : e;
}

int rowCount(const std::string& text) { return text.empty() ? 0 : (int)lineStarts(text).size(); }

int maxLineLength(const std::string& text) {
    int best = 0, cur = 0;
    for (unsigned char c : text) {
        if (c == '\n') { best = std::max(best, cur); cur = 0; }
        else cur += units(c);
    }
    return std::max(best, cur);
}

bool offsetOf(const std::string& text, Pos p, size_t& off) {
    auto ls = lineStarts(text);
    if (p.row < 1 || p.col < 1) return false;
    if (p.row > (int)ls.size()) {
        // the position just after a text that ends with "\n" (or an empty text)
        if (p.col == 1 && p.row == (int)ls.size() + 1 && (text.empty() || text.back() == '\n')) { off = text.size(); return true; }
        return false;
    }
    size_t i = ls[p.row - 1], e = lineEnd(text, i);
    int col = 1;
    while (i < e && col < p.col) { col += units((unsigned char)text[i]); i += seqLen((unsigned char)text[i]); }
    if (col != p.col) return false;
    off = std::min(i, e);
    return true;
}

Pos posOf(const std::string& text, size_t off) {
    Pos p{1, 1};
    for (size_t i = 0; i < off && i < text.size(); i++) {
        if (text[i] == '\n') { p.row++; p.col = 1; }
        else p.col += units((unsigned char)text[i]);
    }
    return p;
}

// [b, e) byte span of an inclusive range; withNl: a column just after the line's end takes the '\n'
static bool span(const std::string& text, const Range& r, size_t& b, size_t& e, bool withNl) {
    if (!offsetOf(text, Pos{r.sr, r.sc}, b)) return false;
    if (r.er == -1) { e = text.size(); return true; }
    auto ls = lineStarts(text);
    if (r.er < 1 || r.er > (int)ls.size()) {
        if (r.er == r.sr - 1 || (r.er == r.sr && r.ec == r.sc - 1)) { e = b; return true; }
        return false;
    }
    size_t le = lineEnd(text, ls[r.er - 1]);
    if (r.ec == -1) { e = le; }
    else if (r.er == r.sr && r.ec == r.sc - 1) { e = b; return true; }   // empty range
    else {
        size_t o;
        if (!offsetOf(text, Pos{r.er, r.ec}, o)) return false;
        if (o >= le) e = (withNl && le < text.size()) ? le + 1 : le;
        else e = o + seqLen((unsigned char)text[o]);
    }
    if (e < b) e = b;
    return true;
}

bool getRange(const std::string& text, const Range& r, std::string& out) {
    size_t b, e;
    if (!span(text, r, b, e, true)) return false;
    out = text.substr(b, e - b);
    return true;
}

bool replaceRange(std::string& text, const Range& r, const std::string& repl, int replaceMode) {
    size_t b, e;
    bool nl = !repl.empty() && repl.back() == '\n';
    if (!span(text, r, b, e, nl)) return false;
    if (replaceMode == 1) text.insert(b, repl);
    else if (replaceMode == 2) text.insert(e, repl);
    else text.replace(b, e - b, repl);
    return true;
}

bool searchText(const std::string& text, Pos from, const std::string& needle, Pos& found) {
    size_t off;
    if (needle.empty() || !offsetOf(text, from, off)) return false;
    size_t f = text.find(needle, off);
    if (f == std::string::npos) return false;
    found = posOf(text, f);
    return true;
}

static bool wordChar(unsigned char c) { return std::isalnum(c) || c == '_' || c >= 0x80; }

bool tokenAt(const std::string& text, Pos p, Token& out) {
    size_t off;
    if (!offsetOf(text, p, off) || off >= text.size() || text[off] == '\n') return false;
    auto ls = lineStarts(text);
    size_t ls0 = ls[p.row - 1], le = lineEnd(text, ls0);
    // walk the line's tokens and pick the one covering off
    size_t i = ls0;
    while (i < le) {
        unsigned char c = (unsigned char)text[i];
        size_t s = i;
        if (c == ' ' || c == '\t') { i++; continue; }
        if (c == '!') i = le;
        else if (c == '"') { i++; while (i < le) { if (text[i] == '"') { if (i + 1 < le && text[i + 1] == '"') i += 2; else { i++; break; } } else i++; } }
        else if (wordChar(c)) {
            bool num = std::isdigit(c);
            while (i < le && (wordChar((unsigned char)text[i]) || (num && (text[i] == '.' ||
                   ((text[i] == '+' || text[i] == '-') && (text[i - 1] == 'E' || text[i - 1] == 'e')))))) i++;
        }
        else if (i + 1 < le && (text.compare(i, 2, ":=") == 0 || text.compare(i, 2, "<>") == 0 ||
                                text.compare(i, 2, "<=") == 0 || text.compare(i, 2, ">=") == 0)) i += 2;
        else i += seqLen(c);
        if (off >= s && off < i) {
            if (c == '!') return false;   // comment: no token
            out.text = text.substr(s, i - s);
            Pos a = posOf(text, s), b = posOf(text, i);
            out.range = Range{a.row, a.col, a.row, b.col - 1};
            return true;
        }
    }
    return false;
}

} // namespace rapid
