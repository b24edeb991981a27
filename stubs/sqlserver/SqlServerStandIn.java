// Stand-in for Microsoft SQL Server, used for development and tests: a TDS listener that speaks the part
// of TDS 7.4 that Mono's System.Data.SqlClient uses (PRELOGIN without encryption, LOGIN7, SQLBatch,
// ATTENTION) and hands each batch, statement by statement, to an embedded H2 database (MSSQLServer mode,
// Polish case-insensitive collation, schema dbo), after the rewrites in TSql.java.
//
//   javac -cp /usr/share/java/h2.jar -d stubs/sqlserver/classes stubs/sqlserver/*.java
//   java -cp stubs/sqlserver/classes:/usr/share/java/h2.jar SqlServerStandIn <port> <database-folder> <schema.sql> [data.sql ...]
//
// <schema.sql> runs when the database folder holds no database yet; the further files run at every start.
// Files are split at ';' and at lines holding only GO. Prints "listening on 127.0.0.1:<port>" when ready.
import java.io.*;
import java.math.BigDecimal;
import java.math.BigInteger;
import java.math.RoundingMode;
import java.net.*;
import java.nio.charset.StandardCharsets;
import java.nio.file.*;
import java.sql.*;
import java.time.LocalDateTime;
import java.time.temporal.ChronoUnit;
import java.util.*;

public class SqlServerStandIn implements Runnable {
    static String url;
    static Connection admin;  // open for the program's life: loads the files, answers column-type lookups

    public static void main(String[] args) throws Exception {
        if (args.length < 3) {
            System.err.println("usage: SqlServerStandIn <port> <database-folder> <schema.sql> [data.sql ...]");
            System.exit(2);
        }
        int port = Integer.parseInt(args[0]);
        Path dir = Paths.get(args[1]).toAbsolutePath();
        Files.createDirectories(dir);
        boolean fresh = !Files.exists(dir.resolve("db.mv.db"));
        url = "jdbc:h2:file:" + dir.resolve("db") + ";MODE=MSSQLServer;DATABASE_TO_UPPER=FALSE;CASE_INSENSITIVE_IDENTIFIERS=TRUE;IGNORECASE=TRUE;LOCK_TIMEOUT=10000";
        admin = DriverManager.getConnection(url, "sa", "");
        try (Statement s = admin.createStatement()) {
            if (fresh) s.execute("SET COLLATION POLISH STRENGTH SECONDARY");
            s.execute("CREATE SCHEMA IF NOT EXISTS dbo");
            s.execute("SET SCHEMA dbo");
            for (String[] a : TSql.ALIASES) s.execute("CREATE ALIAS IF NOT EXISTS " + a[0] + " FOR \"TSql." + a[1] + "\"");
        }
        for (int i = fresh ? 2 : 3; i < args.length; i++) {
            String file = args[i];
            String text = new String(Files.readAllBytes(Paths.get(file)), StandardCharsets.UTF_8).replaceAll("(?im)^\\s*GO\\s*$", ";");
            for (String sql : TSql.split(text))
                try (Statement s = admin.createStatement()) {
                    execute(s, sql, admin);
                } catch (Exception e) {
                    System.err.println(file + ": " + e.getMessage());
                    admin.close();
                    if (fresh) for (String f : new String[]{"db.mv.db", "db.trace.db"}) Files.deleteIfExists(dir.resolve(f));
                    System.exit(1);
                }
        }
        ServerSocket server = new ServerSocket(port, 50, InetAddress.getByName("127.0.0.1"));
        System.out.println("listening on 127.0.0.1:" + port);
        System.out.flush();
        while (true) new Thread(new SqlServerStandIn(server.accept())).start();
    }

    /** Rewrites and runs one statement; true if it gave a result set. */
    static boolean execute(Statement s, String sql, Connection meta) throws SQLException {
        boolean rs = s.execute(TSql.rewrite(sql, meta));
        if (sql.trim().matches("(?is)(create|alter|drop)\\b.*")) TSql.schemaChanged();
        return rs;
    }

    // ------------------------------------------------------------------ one client connection

    final Socket socket;
    DataInputStream in;
    OutputStream out;
    Connection db;
    int packetSize = 4096, packetType;

    SqlServerStandIn(Socket socket) { this.socket = socket; }

    public void run() {
        try (Socket so = socket) {
            in = new DataInputStream(new BufferedInputStream(so.getInputStream()));
            out = new BufferedOutputStream(so.getOutputStream());
            byte[] msg;
            while ((msg = readMessage()) != null) {
                Tds t = new Tds();
                switch (packetType) {
                    case 0x12: preLogin(t); break;
                    case 0x10: login(t, msg); break;
                    case 0x01: batch(t, msg); break;
                    case 0x06: t.done(0x20, 0, 0); break;  // ATTENTION: the batch is already answered
                    default: t.error(0, "request type " + packetType + " not supported by the stand-in"); t.done(0x02, 0, 0);
                }
                send(t.toByteArray());
            }
        } catch (EOFException | SocketException e) {
            // client went away
        } catch (Exception e) {
            e.printStackTrace();
        } finally {
            try { if (db != null) db.close(); } catch (SQLException e) { /* closing anyway */ }
        }
    }

    /** Reads the packets of one message (until the EOM status bit); null at end of stream. */
    byte[] readMessage() throws IOException {
        ByteArrayOutputStream msg = new ByteArrayOutputStream();
        byte[] h = new byte[8];
        while (true) {
            try { in.readFully(h); } catch (EOFException e) { if (msg.size() == 0) return null; throw e; }
            if (msg.size() == 0) packetType = h[0] & 0xFF;
            byte[] data = new byte[((h[2] & 0xFF) << 8 | (h[3] & 0xFF)) - 8];
            in.readFully(data);
            msg.write(data);
            if ((h[1] & 0x01) != 0) return msg.toByteArray();  // status: EOM; RESETCONNECTION (0x08) ignored
        }
    }

    /** Sends a reply (type 4) in packets no larger than the negotiated size. */
    void send(byte[] data) throws IOException {
        int max = packetSize - 8, id = 1;
        for (int off = 0; off == 0 || off < data.length; off += max) {
            int n = Math.min(max, data.length - off);
            boolean last = off + n >= data.length;
            out.write(new byte[]{4, (byte) (last ? 1 : 0), (byte) ((n + 8) >> 8), (byte) (n + 8), 0, 0, (byte) id++, 0});
            out.write(data, off, n);
        }
        out.flush();
    }

    void preLogin(Tds t) {
        // options: VERSION(0) 6 bytes, ENCRYPTION(1) 1 byte = ENCRYPT_NOT_SUP, INSTOPT(2) 1 byte, MARS(4) 1 byte; offsets big-endian
        int[][] opts = {{0, 6}, {1, 1}, {2, 1}, {4, 1}};
        int off = opts.length * 5 + 1;
        for (int[] o : opts) { t.write(o[0]); t.write(off >> 8); t.write(off & 0xFF); t.write(0); t.write(o[1]); off += o[1]; }
        t.write(0xFF);
        t.write(new byte[]{11, 0, 0x0C, 0x38, 0, 0}, 0, 6);  // server version 11.0.3128
        t.write(0x02);
        t.write(0);
        t.write(0);
    }

    void login(Tds t, byte[] m) throws SQLException {
        packetSize = Math.max(512, Math.min(32767, le32(m, 8)));
        String database = new String(m, le16(m, 68), le16(m, 70) * 2, StandardCharsets.UTF_16LE);
        db = DriverManager.getConnection(url, "sa", "");
        try (Statement s = db.createStatement()) { s.execute("SET SCHEMA dbo"); }
        t.envChange(1, database, "master");
        t.collationChange();
        t.envChange(4, String.valueOf(packetSize), "4096");
        Tds a = new Tds();  // LOGINACK: interface, TDS 7.4, program name, program version
        a.write(1);
        a.write(new byte[]{0x74, 0, 0, 4}, 0, 4);
        a.bvarchar("Microsoft SQL Server");
        a.write(new byte[]{11, 0, 0x0C, 0x38}, 0, 4);
        t.write(0xAD);
        t.u16(a.size());
        t.write(a.toByteArray(), 0, a.size());
        t.done(0, 0, 0);
    }

    void batch(Tds t, byte[] m) {
        int skip = m.length >= 4 ? le32(m, 0) : 0;  // ALL_HEADERS
        if (skip < 0 || skip > m.length) skip = 0;
        String text = new String(m, skip, m.length - skip, StandardCharsets.UTF_16LE);
        List<String> statements = TSql.split(text);
        if (statements.isEmpty()) t.done(0, 0, 0);
        for (int i = 0; i < statements.size(); i++) {
            String sql = statements.get(i);
            int more = i < statements.size() - 1 ? 0x01 : 0, mark = t.size();
            try (Statement s = db.createStatement()) {
                if (execute(s, sql, admin)) {
                    t.done(0x10 | more, 0xC1, t.result(s.getResultSet()));
                } else {
                    String verb = sql.trim().split("\\s+")[0].toLowerCase();
                    int cmd = verb.equals("insert") ? 0xC3 : verb.equals("delete") ? 0xC4 : verb.equals("update") ? 0xC5 : 0;
                    t.done((cmd != 0 ? 0x10 : 0) | more, cmd, cmd != 0 ? s.getUpdateCount() : 0);
                }
            } catch (Exception e) {
                String msg = e.getMessage() == null ? e.toString() : e.getMessage();
                System.err.println("error: " + msg.replace('\n', ' '));
                t.truncate(mark);  // drop the rows of a result that failed half way
                t.error(e instanceof SQLException ? ((SQLException) e).getErrorCode() : 50000, msg);
                t.done(0x02, 0, 0);
                break;
            }
        }
    }

    static int le16(byte[] b, int i) { return (b[i] & 0xFF) | (b[i + 1] & 0xFF) << 8; }

    static int le32(byte[] b, int i) { return le16(b, i) | le16(b, i + 2) << 16; }

    // ------------------------------------------------------------------ TDS tokens

    static final byte[] COLLATION = {0x15, 0x04, (byte) 0xD0, 0x00, 0x00};  // Polish_CI_AS (LCID 0x0415, ignore case/kana/width)
    static final LocalDateTime DAY0 = LocalDateTime.of(1900, 1, 1, 0, 0);

    static final class Tds extends ByteArrayOutputStream {
        void truncate(int size) { count = size; }
        void u16(int v) { write(v); write(v >> 8); }
        void u32(long v) { u16((int) v); u16((int) (v >> 16)); }
        void u64(long v) { u32(v); u32(v >> 32); }
        void ucs2(String s) { byte[] b = s.getBytes(StandardCharsets.UTF_16LE); write(b, 0, b.length); }
        void bvarchar(String s) { write(s.length()); ucs2(s); }
        void usvarchar(String s) { u16(s.length()); ucs2(s); }

        void envChange(int type, String now, String before) {
            write(0xE3); u16(3 + 2 * (now.length() + before.length())); write(type); bvarchar(now); bvarchar(before);
        }

        void collationChange() { write(0xE3); u16(8); write(7); write(5); write(COLLATION, 0, 5); write(0); }

        void done(int status, int cmd, long count) { write(0xFD); u16(status); u16(cmd); u64(count); }

        void error(int number, String msg) {
            if (msg.length() > 4000) msg = msg.substring(0, 4000);
            String server = "SqlServerStandIn";
            write(0xAA); u16(4 + 1 + 1 + 2 + 2 * msg.length() + 1 + 2 * server.length() + 1 + 4);
            u32(number); write(1); write(16); usvarchar(msg); bvarchar(server); bvarchar(""); u32(1);
        }

        /** COLMETADATA and ROW tokens for a result set; returns the row count. */
        long result(ResultSet rs) throws SQLException {
            ResultSetMetaData md = rs.getMetaData();
            int n = md.getColumnCount();
            Col[] cols = new Col[n];
            write(0x81); u16(n);
            for (int i = 0; i < n; i++) {
                Col c = cols[i] = new Col(md, i + 1);
                u32(0); u16(0x0001);  // user type, flags: nullable
                write(c.type);
                switch (c.type) {
                    case INTN: case FLTN: case BITN: case DATETIMN: write(c.len); break;
                    case DECIMALN: write(17); write(c.precision); write(c.scale); break;
                    case NVARCHAR: u16(c.plp ? 0xFFFF : c.len); write(COLLATION, 0, 5); break;
                    case BIGVARBINARY: u16(c.plp ? 0xFFFF : c.len); break;
                }
                String name = md.getColumnLabel(i + 1);
                bvarchar(name.length() > 128 ? name.substring(0, 128) : name);
            }
            long rows = 0;
            while (rs.next()) {
                rows++;
                write(0xD1);
                for (int i = 0; i < n; i++) cols[i].value(this, rs, i + 1);
            }
            return rows;
        }
    }

    static final int INTN = 0x26, DECIMALN = 0x6A, FLTN = 0x6D, BITN = 0x68, DATETIMN = 0x6F, NVARCHAR = 0xE7, BIGVARBINARY = 0xA5;

    /** A result column: its TDS type (from the H2 type) and how its values are written. */
    static final class Col {
        int type, len, precision, scale;
        boolean plp;

        Col(ResultSetMetaData md, int i) throws SQLException {
            int p = md.getPrecision(i), s = md.getScale(i);
            switch (md.getColumnType(i)) {
                case Types.TINYINT: type = INTN; len = 1; break;
                case Types.SMALLINT: type = INTN; len = 2; break;
                case Types.INTEGER: case Types.NULL: type = INTN; len = 4; break;
                case Types.BIGINT: type = INTN; len = 8; break;
                case Types.REAL: type = FLTN; len = 4; break;
                case Types.FLOAT: case Types.DOUBLE: type = FLTN; len = 8; break;
                case Types.NUMERIC: case Types.DECIMAL:
                    if (md.getColumnTypeName(i).equalsIgnoreCase("DECFLOAT")) { type = FLTN; len = 8; break; }
                    type = DECIMALN;  // over 38 digits: keep the integer digits, lose scale (not below 6) as T-SQL does
                    if (p > 38) { s = Math.max(Math.min(s, 6), s - (p - 38)); p = 38; }
                    precision = Math.max(1, p); scale = Math.max(0, Math.min(s, precision)); break;
                case Types.BOOLEAN: case Types.BIT: type = BITN; len = 1; break;
                case Types.DATE: case Types.TIMESTAMP: case Types.TIMESTAMP_WITH_TIMEZONE: type = DATETIMN; len = 8; break;
                case Types.BINARY: case Types.VARBINARY: case Types.LONGVARBINARY: case Types.BLOB:
                    type = BIGVARBINARY; plp = p <= 0 || p > 8000; len = plp ? 0 : p; break;
                default: type = NVARCHAR; plp = p <= 0 || p > 4000; len = plp ? 0 : 2 * p;
            }
        }

        void value(Tds t, ResultSet rs, int i) throws SQLException {
            switch (type) {
                case INTN: {
                    long v = rs.getLong(i);
                    if (rs.wasNull()) { t.write(0); break; }
                    t.write(len);
                    for (int k = 0; k < len; k++) t.write((int) (v >> 8 * k));
                    break;
                }
                case FLTN: {
                    double v = rs.getDouble(i);
                    if (rs.wasNull()) { t.write(0); break; }
                    t.write(len);
                    if (len == 4) t.u32(Float.floatToIntBits((float) v) & 0xFFFFFFFFL); else t.u64(Double.doubleToLongBits(v));
                    break;
                }
                case BITN: {
                    boolean v = rs.getBoolean(i);
                    if (rs.wasNull()) t.write(0); else { t.write(1); t.write(v ? 1 : 0); }
                    break;
                }
                case DECIMALN: {
                    BigDecimal v = rs.getBigDecimal(i);
                    if (v == null) { t.write(0); break; }
                    BigInteger u = v.setScale(scale, RoundingMode.HALF_UP).unscaledValue();
                    byte[] be = u.abs().toByteArray();
                    if (be.length > 17 || (be.length == 17 && be[0] != 0)) throw new SQLException("decimal value too large for TDS: " + v, "22003", 8115);
                    t.write(17); t.write(u.signum() < 0 ? 0 : 1);
                    for (int k = 0; k < 16; k++) t.write(k < be.length ? be[be.length - 1 - k] : 0);
                    break;
                }
                case DATETIMN: {
                    LocalDateTime v = rs.getObject(i, LocalDateTime.class);
                    if (v == null) { t.write(0); break; }
                    long days = ChronoUnit.DAYS.between(DAY0, v.toLocalDate().atStartOfDay());
                    long ticks = Math.round(v.toLocalTime().toNanoOfDay() * 300 / 1e9);
                    if (ticks >= 300L * 86400) { days++; ticks = 0; }
                    t.write(8); t.u32(days); t.u32(ticks);
                    break;
                }
                default: {
                    byte[] b = type == NVARCHAR ? utf16(rs.getString(i)) : rs.getBytes(i);
                    if (!plp) {
                        if (b == null) t.u16(0xFFFF); else { t.u16(b.length); t.write(b, 0, b.length); }
                    } else if (b == null) t.u64(-1);
                    else {
                        t.u64(b.length);
                        if (b.length > 0) { t.u32(b.length); t.write(b, 0, b.length); }
                        t.u32(0);
                    }
                }
            }
        }

        static byte[] utf16(String s) { return s == null ? null : s.getBytes(StandardCharsets.UTF_16LE); }
    }
}
