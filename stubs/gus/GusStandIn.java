// Stand-in for the GUS BIR registry (UslugaBIRzewnPubl, the service ServiceReference1 calls): SOAP 1.1 over HTTP
// (basicHttpBinding) answering Zaloguj, DaneSzukaj (by NIP), DanePobierzPelnyRaport (by REGON and report name) and
// Wyloguj from a registry data file (see db/gus.xml), read again at every call. Searches and reports need the session id
// from Zaloguj in the HTTP header `sid`, as in the registry; without it they answer "".
// Run: java stubs/gus/GusStandIn.java PORT DATA_FILE
import com.sun.net.httpserver.HttpServer;
import java.io.*;
import java.net.InetSocketAddress;
import java.nio.charset.StandardCharsets;
import java.util.*;
import javax.xml.parsers.DocumentBuilderFactory;
import javax.xml.transform.OutputKeys;
import javax.xml.transform.TransformerFactory;
import javax.xml.transform.dom.DOMSource;
import javax.xml.transform.stream.StreamResult;
import org.w3c.dom.*;

public class GusStandIn {
    static final Set<String> sesje = Collections.synchronizedSet(new HashSet<>());
    static File dane;

    public static void main(String[] a) throws Exception {
        dane = new File(a[1]);
        HttpServer s = HttpServer.create(new InetSocketAddress("127.0.0.1", Integer.parseInt(a[0])), 0);
        s.createContext("/", x -> {
            int kod = 200;
            String wynik;
            try {
                Element op = pierwszy(xml(x.getRequestBody()).getElementsByTagNameNS("*", "Body").item(0));
                String nazwa = op.getLocalName(), sid = x.getRequestHeaders().getFirst("sid");
                wynik = "<" + nazwa + "Response xmlns=\"http://CIS/BIR/PUBL/2014/07\"><" + nazwa + "Result>"
                    + tekst(odpowiedz(nazwa, op, sid)) + "</" + nazwa + "Result></" + nazwa + "Response>";
            } catch (Exception e) {
                kod = 500;
                wynik = "<s:Fault><faultcode>s:Client</faultcode><faultstring>" + tekst(String.valueOf(e)) + "</faultstring></s:Fault>";
            }
            byte[] b = ("<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>" + wynik + "</s:Body></s:Envelope>")
                .getBytes(StandardCharsets.UTF_8);
            x.getResponseHeaders().set("Content-Type", "text/xml; charset=utf-8");
            x.sendResponseHeaders(kod, b.length);
            x.getResponseBody().write(b);
            x.close();
        });
        s.start();
        System.out.println("GUS stand-in listening on " + a[0]);
    }

    static String odpowiedz(String nazwa, Element op, String sid) throws Exception {
        String p1 = pierwszy(op) == null ? "" : pierwszy(op).getTextContent().trim();
        switch (nazwa) {
            case "Zaloguj":
                if (p1.isEmpty()) return "";
                String nowy = UUID.randomUUID().toString().replace("-", "").substring(0, 20);
                sesje.add(nowy);
                return nowy;
            case "Wyloguj":
                return String.valueOf(sesje.remove(p1));
            case "DaneSzukaj":
            case "DanePobierzPelnyRaport":
                if (sid == null || !sesje.contains(sid)) return "";
                Element drugi = nastepny(pierwszy(op));
                String raport = nazwa.equals("DaneSzukaj") ? null : drugi == null ? "" : drugi.getTextContent().trim();
                String klucz = raport == null ? "Nip" : "Regon";
                NodeList podmioty = xml(new FileInputStream(dane)).getElementsByTagName("podmiot");
                for (int i = 0; i < podmioty.getLength(); i++) {
                    Element p = (Element) podmioty.item(i), d = (Element) p.getElementsByTagName("dane").item(0);
                    if (!d.getElementsByTagName(klucz).item(0).getTextContent().equals(p1.replace("-", "").replace(" ", ""))) continue;
                    if (raport == null) return root(d);
                    NodeList r = p.getElementsByTagName("raport");
                    for (int j = 0; j < r.getLength(); j++)
                        if (((Element) r.item(j)).getAttribute("nazwa").equals(raport))
                            return root((Element) ((Element) r.item(j)).getElementsByTagName("dane").item(0));
                }
                return "";
            default:
                throw new IllegalArgumentException("operation not offered: " + nazwa);
        }
    }

    static Document xml(InputStream in) throws Exception {
        DocumentBuilderFactory f = DocumentBuilderFactory.newInstance();
        f.setNamespaceAware(true);
        try (in) { return f.newDocumentBuilder().parse(in); }
    }

    static Element pierwszy(Node n) {
        for (Node c = n.getFirstChild(); c != null; c = c.getNextSibling()) if (c instanceof Element) return (Element) c;
        return null;
    }

    static Element nastepny(Node n) {
        for (Node c = n.getNextSibling(); c != null; c = c.getNextSibling()) if (c instanceof Element) return (Element) c;
        return null;
    }

    static String root(Element d) throws Exception {
        StringWriter w = new StringWriter();
        var t = TransformerFactory.newInstance().newTransformer();
        t.setOutputProperty(OutputKeys.OMIT_XML_DECLARATION, "yes");
        t.transform(new DOMSource(d), new StreamResult(w));
        return "<root>" + w + "</root>";
    }

    static String tekst(String s) {
        return s.replace("&", "&amp;").replace("<", "&lt;").replace(">", "&gt;");
    }
}
