// Part of the SQL Server stand-in (see SqlServerStandIn.java): the T-SQL that H2's MSSQLServer mode
// lacks, as text rewrites applied to each statement before H2 runs it, and as functions that H2
// calls (CREATE ALIAS ... FOR "TSql.method"). Only what the program's SQL needs; nothing else.
import java.math.BigDecimal;
import java.math.MathContext;
import java.sql.*;
import java.time.LocalDate;
import java.time.LocalDateTime;
import java.time.format.DateTimeFormatter;
import java.util.*;
import java.util.function.Function;
import java.util.regex.*;
import org.h2.value.Value;

public class TSql {
    /** H2 functions: name, Java method. */
    static final String[][] ALIASES = {
        {"val", "val"}, {"STUFF", "stuff"}, {"TSQL_LEN", "len"}, {"TSQL_STR", "str"}, {"TSQL_DATETIME", "datetime"}};

    // ---------------------------------------------------------------- splitting and masking

    /** Splits a batch at ';' outside string literals, comments and [names]; drops empty pieces. */
    static List<String> split(String batch) {
        List<String> out = new ArrayList<>();
        String q = mask(batch, false);
        int from = 0;
        for (int i = 0; i <= q.length(); i++)
            if (i == q.length() || q.charAt(i) == ';') {
                String s = batch.substring(from, i);
                if (!s.isBlank()) out.add(s);
                from = i + 1;
            }
        return out;
    }

    static final char FILL = '\u0001';

    /** Same length as s; the insides of '...' literals, [names] and comments replaced by FILL, and,
     *  if depth is set, also everything inside parentheses (the parentheses themselves stay). */
    static String mask(String s, boolean depth) {
        char[] c = s.toCharArray();
        int d = 0;
        for (int i = 0; i < c.length; i++) {
            char ch = c[i];
            if (ch == '\'' || ch == '[') {
                char end = ch == '[' ? ']' : '\'';
                int j = i + 1;
                while (j < c.length) {
                    if (c[j] == end) { if (end == '\'' && j + 1 < c.length && c[j + 1] == '\'') { c[j] = c[j + 1] = FILL; j += 2; continue; } break; }
                    c[j++] = FILL;
                }
                if (d > 0 && depth) { c[i] = FILL; if (j < c.length) c[j] = FILL; }
                i = j;
            } else if (ch == '-' && i + 1 < c.length && c[i + 1] == '-') {
                while (i < c.length && c[i] != '\n') c[i++] = FILL;
            } else if (ch == '/' && i + 1 < c.length && c[i + 1] == '*') {
                int j = s.indexOf("*/", i + 2); j = j < 0 ? c.length : j + 2;
                while (i < j) c[i++] = FILL;
                i--;
            } else if (ch == '(') { if (depth && d > 0) c[i] = FILL; d++; }
            else if (ch == ')') { d--; if (depth && d > 0) c[i] = FILL; }
            else if (depth && d > 0) c[i] = FILL;
        }
        return new String(c);
    }

    /** Index of the ')' matching the '(' at open, in a masked string; -1 if none. */
    static int close(String q, int open) {
        int d = 0;
        for (int i = open; i < q.length(); i++) {
            if (q.charAt(i) == '(') d++;
            else if (q.charAt(i) == ')' && --d == 0) return i;
        }
        return -1;
    }

    /** Splits s at top-level commas. */
    static List<String> args(String s) {
        List<String> out = new ArrayList<>();
        String q = mask(s, true);
        int from = 0;
        for (int i = 0; i <= q.length(); i++)
            if (i == q.length() || q.charAt(i) == ',') { out.add(s.substring(from, i)); from = i + 1; }
        return out;
    }

    /** Start of the first top-level match of regex in s at or after from; -1 if none. */
    static int find(String s, String regex, int from) {
        Matcher m = Pattern.compile(regex, Pattern.CASE_INSENSITIVE | Pattern.DOTALL).matcher(mask(s, true));
        return m.find(from) ? m.start() : -1;
    }

    // ---------------------------------------------------------------- the rewrite layer

    static String rewrite(String sql, Connection meta) {
        String s = updateFrom(sql);
        s = deleteFrom(s);
        if (s.contains("''")) s = emptyStrings(s, meta);
        s = forXmlPath(s);
        s = calls(s, "round", a -> a.size() == 2 ? "(ROUND(" + a.get(0) + "," + a.get(1) + ")+0*(" + a.get(0) + "))" : "ROUND(" + String.join(",", a) + ")");
        s = calls(s, "len", a -> "TSQL_LEN(" + String.join(",", a) + ")");
        s = calls(s, "cast", a -> cast(String.join(",", a)));
        s = calls(s, "convert", TSql::convert);
        return mdy(s);
    }

    /** A datetime text as .NET's invariant culture writes it, 'MM/dd/yyyy HH:mm:ss', read month first as SQL Server's us_english does. */
    static String mdy(String s) {
        Matcher m = Pattern.compile("'(\\d{1,2})/(\\d{1,2})/(\\d{4}) (\\d{1,2}):(\\d\\d:\\d\\d)'").matcher(s);
        StringBuilder b = new StringBuilder();
        while (m.find()) m.appendReplacement(b, String.format("'%s-%02d-%02d %02d:%s'", m.group(3), Integer.parseInt(m.group(1)), Integer.parseInt(m.group(2)), Integer.parseInt(m.group(4)), m.group(5)));
        return m.appendTail(b).toString();
    }

    static final String NAME = "((?:[^\\s,()\\[]+|\\[[^\\]]*\\])+)";

    /** update t set … from X [as] t [inner join Y [as] y on …] [where …]  and  update X set … from X where … */
    static String updateFrom(String s) {
        String q = mask(s, true);
        Matcher m = Pattern.compile("(?is)^\\s*update\\s+" + NAME + "\\s+set\\s").matcher(q);
        if (!m.find()) return s;
        int f = find(s, "\\bfrom\\b", m.end());
        if (f < 0) return s;
        Matcher from = Pattern.compile("(?is)\\Gfrom\\s+" + NAME + "(?:\\s+(?:as\\s+)?(?!(?:where|inner|join)\\b)(\\w+))?\\s*").matcher(q);
        if (!from.find(f)) return s;
        String target = bare(s.substring(m.start(1), m.end(1))), table = s.substring(from.start(1), from.end(1)), alias = from.group(2);
        if (!target.equalsIgnoreCase(alias == null ? bare(table) : alias) && !target.equalsIgnoreCase(bare(table))) return s;
        String set = s.substring(m.end(), f).trim(), join = null, on = null, where = null;
        int p = from.end();
        Matcher j = Pattern.compile("(?is)\\G(?:inner\\s+)?join\\s+" + NAME + "\\s+(?:as\\s+)?(\\w+)\\s+on\\s").matcher(q);
        if (j.find(p)) {
            join = s.substring(j.start(1), j.end(1)) + " AS " + j.group(2);
            int w = find(s, "\\bwhere\\b", j.end());
            on = s.substring(j.end(), w < 0 ? s.length() : w).trim();
            p = w < 0 ? s.length() : w;
        }
        if (p < s.length()) {
            Matcher w = Pattern.compile("(?is)\\Gwhere\\s").matcher(q);
            if (!w.find(p)) return s;
            where = s.substring(w.end()).trim();
        }
        StringBuilder b = new StringBuilder("UPDATE ").append(table);
        if (alias != null) b.append(" AS ").append(alias);
        b.append(" SET ").append(set);
        if (join != null) b.append(" WHERE EXISTS (SELECT 1 FROM ").append(join).append(" WHERE (").append(on).append(")")
                .append(where != null ? " AND (" + where + ")" : "").append(")");
        else if (where != null) b.append(" WHERE ").append(where);
        return b.toString();
    }

    /** delete dz from T [as] dz where …  →  DELETE FROM T AS dz where … */
    static String deleteFrom(String s) {
        Matcher m = Pattern.compile("(?is)^\\s*delete\\s+(?!from\\b)(\\w+)\\s+from\\s+" + NAME + "\\s+(?:as\\s+)?(\\w+)\\b").matcher(mask(s, true));
        if (!m.find() || !m.group(1).equalsIgnoreCase(m.group(3))) return s;
        return "DELETE FROM " + s.substring(m.start(2), m.end(2)) + " AS " + m.group(3) + s.substring(m.end());
    }

    static String bare(String name) {
        String n = name.substring(name.lastIndexOf('.') + 1);
        return n.startsWith("[") ? n.substring(1, n.length() - 1) : n;
    }

    /** (SELECT list FROM … [ORDER BY o] FOR XML PATH(''))  →  (SELECT LISTAGG(list, '') [WITHIN GROUP (ORDER BY o)] FROM …) */
    static String forXmlPath(String s) {
        while (true) {
            String q = mask(s, false);
            Matcher m = Pattern.compile("(?is)\\bfor\\s+xml\\s+path\\s*\\(\\s*''\\s*\\)").matcher(q);
            if (!m.find()) return s;
            int open = -1, d = 0;
            for (int i = m.start(); i >= 0 && open < 0; i--)
                if (q.charAt(i) == ')') d++;
                else if (q.charAt(i) == '(' && d-- == 0) open = i;
            int end = open < 0 ? -1 : close(q, open);
            if (end < 0) return s;
            String inner = s.substring(open + 1, m.start());
            Matcher sel = Pattern.compile("(?is)^\\s*select\\s").matcher(inner);
            int f = find(inner, "\\bfrom\\b", 0);
            if (!sel.find() || f < 0) return s;
            String rest = inner.substring(f + 4), order = "";
            int o = find(rest, "\\border\\s+by\\b", 0);
            if (o >= 0) { order = " WITHIN GROUP (" + rest.substring(o).trim() + ")"; rest = rest.substring(0, o); }
            s = s.substring(0, open + 1) + "SELECT LISTAGG(" + inner.substring(sel.end(), f).trim() + ", '')" + order
                    + " FROM " + rest.trim() + s.substring(end);
        }
    }

    /** Rewrites each call name(…) (any depth, inner calls first) with f applied to its arguments. */
    static String calls(String s, String name, Function<List<String>, String> f) {
        String q = mask(s, false);
        Matcher m = Pattern.compile("(?i)(?<![\\w.@$\\]\\u0001])" + name + "\\s*\\(").matcher(q);
        if (!m.find()) return s;
        int open = m.end() - 1, end = close(q, open);
        if (end < 0) return s;
        String inner = calls(s.substring(open + 1, end), name, f);
        return s.substring(0, m.start()) + f.apply(args(inner)) + calls(s.substring(end + 1), name, f);
    }

    static final Pattern NVARCHAR = Pattern.compile("(?i)\\s*n?varchar\\s*(?:\\(\\s*(\\d+|max)\\s*\\))?\\s*");

    static String toText(String x, String style, String len) {
        String l = len == null ? "(30)" : len.equalsIgnoreCase("max") ? "" : "(" + len + ")";
        return "CAST(TSQL_STR(" + x + "," + style + ") AS NVARCHAR" + l + ")";
    }

    /** cast(x as nvarchar[(n)]): T-SQL's text of datetime and float. */
    static String cast(String inner) {
        String q = mask(inner, true);
        Matcher m = Pattern.compile("(?i)\\bas\\b").matcher(q);
        int as = -1;
        while (m.find()) as = m.start();
        if (as >= 0) {
            Matcher t = NVARCHAR.matcher(inner.substring(as + 2));
            if (t.matches()) return toText(inner.substring(0, as), "0", t.group(1));
        }
        return "CAST(" + inner + ")";
    }

    /** convert(nvarchar[(n)], x[, style]) and convert(date|datetime, s, style). */
    static String convert(List<String> a) {
        Matcher t = NVARCHAR.matcher(a.get(0));
        if (a.size() >= 2 && t.matches()) return toText(a.get(1), a.size() > 2 ? a.get(2) : "0", t.group(1));
        String type = a.get(0).trim().toLowerCase();
        if (a.size() == 3 && (type.equals("date") || type.equals("datetime")))
            return type.equals("date") ? "CAST(TSQL_DATETIME(" + a.get(1) + "," + a.get(2) + ") AS DATE)" : "TSQL_DATETIME(" + a.get(1) + "," + a.get(2) + ")";
        return "CONVERT(" + String.join(",", a) + ")";
    }

    // ---------------------------------------------------------------- '' as a datetime or number

    static final String ID = "(?:(?:\\w+|\\[[^\\]]*\\])\\.)*(?:(\\w+)|\\[([^\\]]*)\\])";
    static final Pattern[] EMPTY = {
        Pattern.compile("(?i)(?<![\\w.\\]'])" + ID + "\\s*(?:=|<>|!=|<=|>=|<|>)\\s*('')(?!')"),
        Pattern.compile("(?i)(?<!')('')\\s*(?:=|<>|!=|<=|>=|<|>)\\s*" + ID + "(?![\\w.\\[])"),
        Pattern.compile("(?i)\\bisnull\\s*\\(\\s*" + ID + "\\s*,\\s*('')\\s*\\)")};
    static final Pattern INSERT = Pattern.compile("(?is)^\\s*insert\\s+(?:into\\s+)?" + NAME + "\\s*");

    /** T-SQL reads '' as 1900-01-01 for a datetime and 0 for a number: replace '' that is compared
     *  with, ISNULL'd into, set into or inserted into such a column (column types from H2). */
    static String emptyStrings(String s, Connection meta) {
        Map<String, Map<String, Character>> types = types(meta);
        List<Map<String, Character>> tables = new ArrayList<>();
        Matcher w = Pattern.compile("\\w+").matcher(s);
        while (w.find()) { Map<String, Character> t = types.get(w.group().toLowerCase()); if (t != null && !tables.contains(t)) tables.add(t); }
        TreeMap<Integer, String> repl = new TreeMap<>();  // position of '' -> replacement
        String q = mask(s, false);
        for (int k = 0; k < EMPTY.length; k++) {
            Matcher m = EMPTY[k].matcher(q);
            while (m.find()) {
                int g = m.group(k == 1 ? 2 : 1) != null ? (k == 1 ? 2 : 1) : (k == 1 ? 3 : 2);
                String col = s.substring(m.start(g), m.end(g));
                int at = m.start(k == 1 ? 1 : 3);
                for (Map<String, Character> t : tables) {
                    Character c = t.get(col.toLowerCase());
                    if (c != null && (c != 'S' || k < 2)) { repl.put(at, c == 'S' ? "CAST('' AS VARCHAR(1))" : literal(c)); break; }  // H2 can't re-read '' compared in a derived table
                }
            }
        }
        Matcher sub = Pattern.compile("(?i)\\bisnull\\s*\\(\\s*(\\()\\s*select\\s+(?:top\\s+1\\s+)?" + ID + "\\s+from\\b").matcher(q);
        while (sub.find()) {  // isnull((select top 1 col from ...), '')
            int e = close(q, sub.start(1));
            Matcher m = e < 0 ? null : Pattern.compile("\\G\\s*,\\s*('')\\s*\\)").matcher(q);
            if (m == null || !m.find(e + 1)) continue;
            String col = sub.group(2) != null ? sub.group(2) : sub.group(3);
            for (Map<String, Character> t : tables) {
                Character c = t.get(col.toLowerCase());
                if (c != null && c != 'S') { repl.put(m.start(1), literal(c)); break; }
            }
        }
        Matcher n = Pattern.compile("(?i)\\bisnull\\s*\\(\\s*(\\(\\s*select\\s+(?:top\\s+\\d+\\s+)?\\d+\\s)").matcher(q);
        while (n.find()) {  // ISNULL((SELECT [TOP n] 1 …), '') is a number
            int c = close(q, n.start(1));
            Matcher e = Pattern.compile("\\G\\s*,\\s*('')\\s*\\)").matcher(q);
            if (c > 0 && e.find(c + 1)) repl.put(e.start(1), "0");
        }
        Matcher ins = INSERT.matcher(q);
        if (ins.find()) {
            Map<String, Character> t = types.get(bare(s.substring(ins.start(1), ins.end(1))).toLowerCase());
            int p = ins.end();
            List<String> cols = new ArrayList<>();
            if (t != null && p < q.length() && q.charAt(p) == '(') {
                int e = close(q, p);
                for (String c : args(s.substring(p + 1, e))) cols.add(bare(c.trim()).toLowerCase());
                p = e + 1;
            } else if (t != null) for (String c : t.keySet()) if (!c.startsWith("#") && !t.containsKey("#" + c)) cols.add(c);
            Matcher v = Pattern.compile("(?is)\\G\\s*(values|select)\\b\\s*").matcher(q);
            if (t != null && v.find(p)) {
                List<int[]> lists = new ArrayList<>();  // [start, end) of each value list
                if (v.group(1).equalsIgnoreCase("select")) { int f = find(s, "\\bfrom\\b", v.end()); lists.add(new int[]{v.end(), f < 0 ? s.length() : f}); }
                else for (int i = v.end(); i < q.length(); i++) if (q.charAt(i) == '(') { int e = close(q, i); if (e < 0) break; lists.add(new int[]{i + 1, e}); i = e; }
                for (int[] l : lists) {
                    int at = l[0], i = 0;
                    for (String a : args(s.substring(l[0], l[1]))) {
                        Character c = i < cols.size() ? t.get(cols.get(i)) : null;
                        if (a.trim().equals("''") && c != null && c != 'S') repl.put(at + a.indexOf("''"), literal(c));
                        at += a.length() + 1; i++;
                    }
                }
            }
        }
        StringBuilder b = new StringBuilder(s);
        for (Map.Entry<Integer, String> e : repl.descendingMap().entrySet()) b.replace(e.getKey(), e.getKey() + 2, e.getValue());
        return b.toString();
    }

    static String literal(char c) { return c == 'D' ? "'1900-01-01 00:00:00'" : "0"; }

    static volatile Map<String, Map<String, Character>> types;

    static void schemaChanged() { types = null; }

    /** table (lower case) -> column (lower case, in order; identity columns prefixed '#' as extra keys) -> D (date), N (number, bit), S (other). */
    static Map<String, Map<String, Character>> types(Connection meta) {
        Map<String, Map<String, Character>> t = types;
        if (t != null) return t;
        t = new HashMap<>();
        synchronized (meta) {
            try (ResultSet r = meta.createStatement().executeQuery("SELECT TABLE_NAME, COLUMN_NAME, DATA_TYPE, IS_IDENTITY FROM INFORMATION_SCHEMA.COLUMNS "
                    + "WHERE TABLE_SCHEMA <> 'INFORMATION_SCHEMA' ORDER BY TABLE_NAME, ORDINAL_POSITION")) {
                while (r.next()) {
                    String type = r.getString(3).toUpperCase(), col = r.getString(2).toLowerCase();
                    char c = type.matches("DATE|TIMESTAMP.*") ? 'D' : type.matches("INTEGER|BIGINT|SMALLINT|TINYINT|NUMERIC|DECIMAL|REAL|DOUBLE.*|DECFLOAT|BOOLEAN") ? 'N' : 'S';
                    Map<String, Character> cols = t.computeIfAbsent(r.getString(1).toLowerCase(), k -> new LinkedHashMap<>());
                    cols.put(("YES".equals(r.getString(4)) ? "#" : "") + col, c);
                    if ("YES".equals(r.getString(4))) cols.put(col, c);
                }
            } catch (SQLException e) { throw new RuntimeException(e); }
        }
        return types = t;
    }

    // ---------------------------------------------------------------- functions called by H2

    /** dbo.val: VB's Val ('23' → 23, '5.5' → 5.5, 'zw' → 0). */
    public static Double val(String s) {
        if (s == null) return null;
        Matcher m = Pattern.compile("^[+-]?(\\d+\\.?\\d*|\\.\\d+)(?:[eE][+-]?\\d+)?").matcher(s.replaceAll("\\s", ""));
        return m.find() ? Double.parseDouble(m.group()) : 0.0;
    }

    /** STUFF(s, start, length, insert) */
    public static String stuff(String s, int start, int length, String insert) {
        if (s == null || start < 1 || start > s.length() || length < 0) return null;
        return s.substring(0, start - 1) + (insert == null ? "" : insert) + s.substring(Math.min(s.length(), start - 1 + length));
    }

    /** LEN: characters without trailing spaces. */
    public static Integer len(String s) {
        if (s == null) return null;
        int n = s.length();
        while (n > 0 && s.charAt(n - 1) == ' ') n--;
        return n;
    }

    static final String[] MONTHS = {"Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec"};

    /** Text of a value as CAST/CONVERT to nvarchar gives it in T-SQL (style 0, or 120 for datetimes). */
    public static String str(Value v, int style) {
        switch (v.getValueType()) {
            case Value.NULL: return null;
            case Value.BOOLEAN: return v.getBoolean() ? "1" : "0";
            case Value.REAL: case Value.DOUBLE: case Value.DECFLOAT: return fmtFloat(v.getDouble());
            case Value.NUMERIC: return v.getBigDecimal().toPlainString();
            case Value.TIMESTAMP: {
                LocalDateTime t = LocalDateTime.parse(v.getString().replace(' ', 'T'));
                if (style == 120) return t.format(DateTimeFormatter.ofPattern("yyyy-MM-dd HH:mm:ss"));
                int h = t.getHour() % 12 == 0 ? 12 : t.getHour() % 12;
                return String.format("%s %2d %d %2d:%02d%s", MONTHS[t.getMonthValue() - 1], t.getDayOfMonth(), t.getYear(), h, t.getMinute(), t.getHour() < 12 ? "AM" : "PM");
            }
            default: return v.getString();
        }
    }

    /** float to text, T-SQL style 0: at most 6 significant digits, 1e+006 beyond. */
    static String fmtFloat(double d) {
        if (d == 0 || Double.isNaN(d) || Double.isInfinite(d)) return d == 0 ? "0" : String.valueOf(d);
        BigDecimal b = new BigDecimal(d).round(new MathContext(6));
        int exp = b.precision() - b.scale() - 1;
        if (exp < -4 || exp >= 6)
            return b.movePointLeft(exp).stripTrailingZeros().toPlainString() + "e" + (exp < 0 ? "-" : "+") + String.format("%03d", Math.abs(exp));
        return b.stripTrailingZeros().toPlainString();
    }

    /** CONVERT(date|datetime, s, style): styles 103/104/105 are dd?MM?yyyy, others yyyy-MM-dd[ HH:mm:ss]; '' is 1900-01-01. */
    public static Timestamp datetime(String s, int style) {
        if (s == null) return null;
        s = s.trim();
        if (s.isEmpty()) return Timestamp.valueOf("1900-01-01 00:00:00");
        if (style == 103 || style == 104 || style == 105) {
            String[] p = s.split("[-./ ]");
            return Timestamp.valueOf(LocalDate.of(Integer.parseInt(p[2]), Integer.parseInt(p[1]), Integer.parseInt(p[0])).atStartOfDay());
        }
        return s.length() <= 10 ? Timestamp.valueOf(LocalDate.parse(s).atStartOfDay()) : Timestamp.valueOf(LocalDateTime.parse(s.replace(' ', 'T')));
    }
}
