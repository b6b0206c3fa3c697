// Part of the SQL Server stand-in (see Program.cs): turns T-SQL text into MariaDB SQL by plain token rules.
using System.Text;

namespace SqlServerStub;

/// <summary>Per-session translation state.</summary>
sealed class Ctx
{
    public bool FmtOnly;                         // inside SET FMTONLY ON ... OFF
    public bool TranStmt;                        // the batch began or ended a transaction in its text
    public string Catalog = "";                  // database name the client logged in with
    public Dictionary<string, string> Params;    // sp_executesql: lower-case name without @ -> MySqlConnector placeholder
}

static class Tsql
{
    enum K { Ws, Word, Str, QId, Num, Sym }

    readonly record struct Tok(K K, string S)
    {
        public bool W(string w) => K == K.Word && string.Equals(S, w, StringComparison.OrdinalIgnoreCase);
        public bool Sym(char c) => K == K.Sym && S[0] == c;
        public string Low => K == K.Word ? S.ToLowerInvariant() : "";
    }

    static readonly HashSet<string> Starters = new(StringComparer.OrdinalIgnoreCase)
    { "select", "insert", "update", "delete", "exec", "execute", "set", "declare", "begin", "commit", "rollback", "save", "use", "create", "drop", "alter", "truncate" };

    static readonly HashSet<string> SetOptions = new(StringComparer.OrdinalIgnoreCase)
    {
        "ansi_nulls", "ansi_null_dflt_on", "ansi_null_dflt_off", "ansi_padding", "ansi_warnings", "ansi_defaults", "arithabort", "arithignore",
        "concat_null_yields_null", "cursor_close_on_commit", "datefirst", "dateformat", "deadlock_priority", "fmtonly", "forceplan",
        "identity_insert", "implicit_transactions", "language", "lock_timeout", "nocount", "noexec", "numeric_roundabort", "parseonly",
        "quoted_identifier", "remote_proc_transactions", "rowcount", "showplan_all", "showplan_text", "showplan_xml", "statistics",
        "textsize", "xact_abort", "no_browsetable", "context_info", "query_governor_cost_limit",
    };

    /// <summary>
    /// Table hints listed here are cut from the text, so none of them changes locking, unlike in
    /// SQL Server.
    /// </summary>
    static readonly HashSet<string> Hints = new(StringComparer.OrdinalIgnoreCase)
    { "nolock", "readuncommitted", "readcommitted", "updlock", "rowlock", "holdlock", "readpast", "tablock", "tablockx", "paglock", "xlock", "serializable", "repeatableread", "nowait" };

    // ------------------------------------------------------------------ lexer

    static List<Tok> Lex(string s)
    {
        var l = new List<Tok>();
        int i = 0, n = s.Length;
        while (i < n)
        {
            char c = s[i]; int st = i;
            if (char.IsWhiteSpace(c)) { while (i < n && char.IsWhiteSpace(s[i])) i++; l.Add(new(K.Ws, s[st..i])); }
            else if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; l.Add(new(K.Ws, " ")); }
            else if (c == '/' && i + 1 < n && s[i + 1] == '*') { int e = s.IndexOf("*/", i + 2, StringComparison.Ordinal); i = e < 0 ? n : e + 2; l.Add(new(K.Ws, " ")); }
            else if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\'')) { if (c != '\'') i++; l.Add(new(K.Str, Quoted(s, ref i, '\''))); }
            else if (c == '[')
            {
                if (l.Count > 0 && l[^1].K == K.QId) l.Add(new(K.Ws, " "));   // "[a][b]" is a column and its alias
                l.Add(new(K.QId, Quoted(s, ref i, ']')));
            }
            else if (c == '"' || c == '`') l.Add(new(K.QId, Quoted(s, ref i, c)));
            else if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
            {
                i++;
                while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '.' ||
                       ((s[i] == '+' || s[i] == '-') && (s[i - 1] | 0x20) == 'e' && !s[st..i].StartsWith("0x", StringComparison.OrdinalIgnoreCase)))) i++;
                l.Add(new(K.Num, s[st..i]));
            }
            else if (WordChar(c)) { while (i < n && (WordChar(s[i]) || char.IsDigit(s[i]))) i++; l.Add(new(K.Word, s[st..i])); }
            else { i++; l.Add(new(K.Sym, c.ToString())); }
        }
        return l;
    }

    static bool WordChar(char c) => char.IsLetter(c) || c is '_' or '@' or '#' or '$' || char.IsSurrogate(c);

    static string Quoted(string s, ref int i, char close)
    {
        var sb = new StringBuilder();
        for (i++; i < s.Length; i++)
        {
            if (s[i] != close) { sb.Append(s[i]); continue; }
            if (i + 1 < s.Length && s[i + 1] == close) { sb.Append(close); i++; continue; }
            i++;
            break;
        }
        return sb.ToString();
    }

    public static string Lit(string s) => "'" + s.Replace("\\", "\\\\").Replace("'", "''") + "'";
    public static string Ident(string s) => "`" + s.Replace("`", "``") + "`";

    static string R(Tok t, Ctx c) => t.K switch
    {
        K.Str => Lit(t.S),
        K.QId => Ident(t.S),
        K.Word when c.Params != null && t.S.Length > 1 && t.S[0] == '@' && t.S[1] != '@' && c.Params.TryGetValue(t.S[1..].ToLowerInvariant(), out var p) => p,
        _ => t.S,
    };

    // ------------------------------------------------------------------ statements

    /// <summary>Splits a batch into statements: at ';' and where a statement keyword starts a new statement at depth 0.</summary>
    static List<List<Tok>> Split(List<Tok> toks)
    {
        var res = new List<List<Tok>>();
        var cur = new List<Tok>();
        int depth = 0; string first = null, prev = null; bool values = false, setSeen = false;
        void Push() { if (first != null) res.Add(cur); cur = new(); first = prev = null; values = setSeen = false; depth = 0; }
        foreach (var t in toks)
        {
            if (t.K == K.Sym && t.S == ";" && depth <= 0) { Push(); continue; }
            if (t.K == K.Word && depth <= 0 && first != null && Starters.Contains(t.S) && first is not ("create" or "alter"))
            {
                string w = t.Low; bool b = true;
                if (w == "select") b = prev is not ("union" or "all" or "except" or "intersect" or "(") && !(first == "insert" && !values) && !(first == "with" && prev == ")");
                else if (w == "set") { b = !(first == "update" && !setSeen); setSeen |= first == "update"; }
                else if (w == "update") b = prev is not ("for" or "key");
                else if (w == "delete") b = prev != "on";
                if (b) Push();
            }
            if (t.K == K.Sym && t.S == "(") depth++;
            if (t.K == K.Sym && t.S == ")") depth--;
            if (t.K != K.Ws)
            {
                string lw = t.K == K.Word ? t.Low : t.S;
                first ??= t.K == K.Word ? lw : "?";
                if (lw == "values") values = true;
                prev = lw;
            }
            cur.Add(t);
        }
        Push();
        return res;
    }

    /// <summary>Translates a T-SQL batch into MariaDB statements joined by ';'. Returns "" when nothing is left to run.</summary>
    public static string Translate(string sql, Ctx c)
    {
        var outp = new List<string>();
        foreach (var st in Split(Lex(sql)))
        {
            var s = Stmt(st, c);
            if (!string.IsNullOrWhiteSpace(s)) outp.Add(s.Trim());
        }
        return string.Join(";\n", outp);
    }

    static string Stmt(List<Tok> st, Ctx c)
    {
        var sg = st.Where(t => t.K != K.Ws).ToList();
        string w0 = sg[0].Low, w1 = sg.Count > 1 ? sg[1].Low : "";
        // SET ROWCOUNT, LOCK_TIMEOUT, XACT_ABORT, DATEFORMAT and the other listed options are
        // dropped without effect, unlike SQL Server, which applies them to the session.
        if (w0 == "set" && SetOptions.Contains(w1))
        {
            if (w1 == "fmtonly") c.FmtOnly = sg.Count > 2 && sg[2].W("on");
            return null;                                             // session options MariaDB has no use for
        }
        // Under FMTONLY an EXEC runs nothing and returns no column metadata, while SQL Server
        // describes the procedure's result sets.
        if (w0 is "exec" or "execute") return c.FmtOnly ? null : Exec(sg, c);
        if (w0 == "begin" && w1 is "tran" or "transaction" or "distributed") { c.TranStmt = true; return "START TRANSACTION"; }
        // ROLLBACK TRAN with a savepoint name becomes a full ROLLBACK here, unlike SQL Server,
        // which rolls back only to that savepoint.
        if (w0 is "commit" or "rollback" && (sg.Count == 1 || w1 is "tran" or "transaction" or "work")) { c.TranStmt = true; return w0.ToUpperInvariant(); }
        if (w0 == "save" && w1 is "tran" or "transaction" && sg.Count > 2) return "SAVEPOINT " + R(sg[2], c);
        if (w0 == "use" && sg.Count > 1 && sg[1].S.Equals(c.Catalog, StringComparison.OrdinalIgnoreCase)) return null;
        if (c.FmtOnly) return w0 == "select" ? Generic(st, c) + " LIMIT 0" : null;
        return Generic(st, c);
    }

    static string Generic(List<Tok> st, Ctx c)
    {
        var sb = new StringBuilder();
        var pend = new List<(int d, string n)>();   // TOP n waiting for the end of its SELECT
        int depth = 0;
        int Next(int i) { for (i++; i < st.Count && st[i].K == K.Ws; i++) { } return i; }
        bool SymAt(int i, char ch) => i < st.Count && st[i].Sym(ch);
        bool HintAt(int i) => i < st.Count && st[i].K == K.Word && Hints.Contains(st[i].S);
        void Flush(int d) { for (int k = pend.Count - 1; k >= 0; k--) if (pend[k].d >= d) { sb.Append(" LIMIT ").Append(pend[k].n); pend.RemoveAt(k); } }
        int Close(int i) { for (int d = 0; i < st.Count; i++) { if (st[i].Sym('(')) d++; else if (st[i].Sym(')') && --d == 0) return i; } return st.Count - 1; }

        bool select = st.Exists(t => t.K != K.Ws) && st.First(t => t.K != K.Ws).W("select");
        string prev = "";
        for (int i = 0; i < st.Count; i++)
        {
            var t = st[i];
            if (i > 0 && st[i - 1].K != K.Ws) prev = st[i - 1].K == K.Word ? st[i - 1].Low : st[i - 1].S;
            int j = Next(i);
            if (t.K == K.Sym && t.S == "(")
            {
                if (HintAt(j) && (SymAt(Next(j), ')') || SymAt(Next(j), ','))) { i = Close(i); continue; }   // (nolock)
                depth++;
            }
            else if (t.K == K.Sym && t.S == ")") { Flush(depth); depth--; }
            else if ((t.K is K.Word or K.QId) && t.S.Equals("dbo", StringComparison.OrdinalIgnoreCase) && SymAt(j, '.')) { i = j; continue; }
            else if (t.K == K.Word)
            {
                string lw = t.Low;
                if (lw == "top" && j < st.Count)
                {
                    int end = j; string n;
                    if (SymAt(j, '('))
                    {
                        end = Close(j);
                        n = string.Concat(st.Skip(j + 1).Take(end - j - 1).Select(x => R(x, c))).Trim();
                    }
                    else n = R(st[j], c);
                    pend.Add((depth, n));
                    i = end;
                    continue;
                }
                if (lw == "with" && SymAt(j, '(') && HintAt(Next(j))) { i = Close(j); continue; }     // WITH (NOLOCK)
                // LEN maps to CHAR_LENGTH, which counts the trailing spaces that SQL Server's LEN
                // ignores, and @@TRANCOUNT maps to @@in_transaction, which is only 0 or 1 rather
                // than the nesting depth.
                string rep = lw switch
                {
                    "getdate" or "sysdatetime" => "now", "getutcdate" => "utc_timestamp", "isnull" => "ifnull", "len" => "char_length",
                    "newid" => "uuid", "scope_identity" => "last_insert_id", "@@identity" => "last_insert_id()", "@@trancount" => "@@in_transaction",
                    "@@rowcount" => "row_count()", _ => null,
                };
                if (rep != null && (lw.StartsWith("@@") || SymAt(j, '('))) { sb.Append(rep); continue; }
                if (select && depth == 0 && lw.Length > 1 && lw[0] == '@' && lw[1] != '@' && SymAt(j, '=') && (prev == "select" || prev == ","))
                {
                    sb.Append(R(t, c)).Append(" :=");                         // SELECT @v = expr assigns in T-SQL
                    i = j;
                    continue;
                }
            }
            sb.Append(R(t, c));
        }
        if (c.FmtOnly) pend.Clear();
        Flush(int.MinValue);
        return sb.ToString();
    }

    /// <summary>Parses a (possibly dotted, bracketed) object name starting at sg[i]; returns its last part.</summary>
    static string Name(List<Tok> sg, ref int i)
    {
        string name = null;
        while (i < sg.Count)
        {
            if (sg[i].Sym('.')) { i++; continue; }
            if (sg[i].K is not (K.Word or K.QId) || (name != null && !sg[i - 1].Sym('.'))) break;
            name = sg[i++].S;
        }
        return name;
    }

    static string Exec(List<Tok> sg, Ctx c)
    {
        int i = 1;
        // The return code is never assigned to the variable, as SQL Server would do.
        if (sg.Count > 3 && sg[1].S.StartsWith('@') && sg[2].Sym('=')) i = 3;         // EXEC @rc = proc ...
        string name = Name(sg, ref i);
        if (name == null) return "CALL";                                               // let MariaDB report the syntax error
        if (name.StartsWith("sp_tablecollations", StringComparison.OrdinalIgnoreCase))
            return Collations(i < sg.Count ? LastPart(sg[i].S) : "");
        var args = new List<string>();
        var cur = new StringBuilder();
        for (int depth = 0; i < sg.Count; i++)
        {
            var t = sg[i];
            if (t.Sym(',') && depth == 0) { args.Add(cur.ToString()); cur.Clear(); continue; }
            // The parameter name is dropped and arguments are passed in written order, so they
            // bind by position, while SQL Server matches them by name.
            if (cur.Length == 0 && t.K == K.Word && t.S.StartsWith('@') && i + 1 < sg.Count && sg[i + 1].Sym('=')) { i++; continue; }  // @name = value
            if (t.W("output") || t.W("out")) continue;
            if (t.Sym('(')) depth++;
            if (t.Sym(')')) depth--;
            cur.Append(R(t, c));
        }
        if (cur.Length > 0 || args.Count > 0) args.Add(cur.ToString());
        return $"CALL {Ident(name)}({string.Join(", ", args)})";
    }

    /// <summary>The answer to sp_tablecollations_100 (what SqlBulkCopy asks), built from information_schema.</summary>
    static string Collations(string table) =>
        "SELECT CAST(ORDINAL_POSITION AS SIGNED) AS colid, COLUMN_NAME AS name, " +
        $"IF(CHARACTER_SET_NAME IS NULL, NULL, X'{Convert.ToHexString(TI.DefaultColl)}') AS tds_collation_100, " +
        $"IF(CHARACTER_SET_NAME IS NULL, NULL, '{TI.DefaultCollName}') AS collation_100 " +
        $"FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = {Lit(table)} ORDER BY ORDINAL_POSITION";

    /// <summary>Last part of a multi-part name such as "[dbo].[t]", ".[t]", "dbo.t" or "mes..t".</summary>
    public static string LastPart(string s)
    {
        var parts = new List<string> { "" };
        for (int i = 0; i < s.Length; i++)
        {
            char ch = s[i];
            if (ch == '.') parts.Add("");
            else if (ch is '[' or '"' or '`')
            {
                char close = ch == '[' ? ']' : ch;
                for (i++; i < s.Length; i++)
                {
                    if (s[i] != close) parts[^1] += s[i];
                    else if (i + 1 < s.Length && s[i + 1] == close) { parts[^1] += close; i++; }
                    else break;
                }
            }
            else if (!char.IsWhiteSpace(ch)) parts[^1] += ch;
        }
        return parts[^1];
    }

    /// <summary>For "insert bulk tbl (...) with (...)": the table name and whether KEEP_NULLS was asked; null for other text.</summary>
    public static (string table, bool keepNulls)? BulkTarget(string sql)
    {
        var sg = Lex(sql).Where(t => t.K != K.Ws).ToList();
        if (sg.Count < 3 || !sg[0].W("insert") || !sg[1].W("bulk")) return null;
        int i = 2;
        return (Name(sg, ref i), sg.Any(t => t.W("keep_nulls")));
    }
}
