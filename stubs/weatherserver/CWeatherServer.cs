// Stands in for the weather web service that the quad's CWeatherRequest asks (default address
// http://homeserver.example/dienste/wetter.xml): it listens on 127.0.0.1 and answers the three POST
// queries laender, wetterstationen and wettervorhersage from weatherdata.xml beside the program.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web;
using System.Xml.Linq;

public class CWeatherServer
{
    private static readonly string[] myWeekdays = { "Sonntag", "Montag", "Dienstag", "Mittwoch", "Donnerstag", "Freitag", "Samstag" };
    private readonly XElement myData = XElement.Load(Path.Combine(AppContext.BaseDirectory, "weatherdata.xml"));
    private readonly HttpListener myListener = new HttpListener();

    public CWeatherServer(string _prefix)
    {
        myListener.Prefixes.Add(_prefix);
    }

    public static void Main(string[] _args)
    {
        string _prefix = _args.Length > 0 ? _args[0] : "http://127.0.0.1:8080/";
        new CWeatherServer(_prefix).start();
        Console.WriteLine("Weather service stand-in listening on " + _prefix);
        Thread.Sleep(Timeout.Infinite);
    }

    public void start()
    {
        myListener.Start();
        new Thread(serve) { IsBackground = true }.Start();
    }

    public void stop()
    {
        myListener.Close();
    }

    private void serve()
    {
        while (true)
        {
            HttpListenerContext _context;
            try { _context = myListener.GetContext(); }
            catch (Exception) { return; } // stopped
            string _body = new StreamReader(_context.Request.InputStream).ReadToEnd();
            _context.Response.ContentType = "text/xml; charset=utf-8";
            answer(HttpUtility.ParseQueryString(_body)).Save(_context.Response.OutputStream);
            _context.Response.Close();
        }
    }

    /// <summary>
    /// One root holding the answer's elements; no match: a root with no children.
    /// </summary>
    private XElement answer(NameValueCollection _form)
    {
        XElement _root = new XElement("wetter");
        switch (_form["query"])
        {
            case "laender":
                foreach (XElement _land in myData.Elements("land"))
                    _root.Add(copy(_land, "landname", "iso2lc"));
                break;
            case "wetterstationen":
                string _cityCode = _form["citycode"] ?? "";
                foreach (XElement _ort in myData.Elements("land").Where(l => (string)l.Attribute("iso2lc") == _form["land"]).Elements("ort"))
                    if (_cityCode.StartsWith((string)_ort.Attribute("plz")))
                        _root.Add(copy(_ort, "ortsname", "ort_id"));
                break;
            case "wettervorhersage":
                DateTime _date = DateTime.Today;
                foreach (XElement _tag in myData.Descendants("ort").Where(o => (string)o.Attribute("ort_id") == _form["ort_id"]).Elements("tag"))
                {
                    XElement _day = copy(_tag, "tmax", "tmin", "vmtext", "nmtext", "abtext", "vmws", "nmws", "abws");
                    _day.AddFirst(new XElement("datum", _date.ToString("yyyy-MM-dd")), new XElement("wochentag", myWeekdays[(int)_date.DayOfWeek]));
                    _root.Add(_day);
                    _date = _date.AddDays(1);
                }
                break;
        }
        return _root;
    }

    /// <summary>
    /// A copy of the data's element with one child element a field, its text taken from the data's attribute of that name.
    /// </summary>
    private static XElement copy(XElement _data, params string[] _fields)
    {
        return new XElement(_data.Name, _fields.Select(f => new XElement(f, (string)_data.Attribute(f))));
    }
}
