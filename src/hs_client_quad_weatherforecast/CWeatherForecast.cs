/*
 * Fetches country lists, weather-station lists and multi-day forecasts from one HTTP server and
 * turns the XML replies into plain data objects. CWeatherRequest posts a form-encoded query to the
 * configured server and opens an XmlReader on the reply. It hands each matching element (land,
 * ort, tag) to the Append method of a result container, which builds one item by reading that
 * element's children. The item constructors and the request loop share one reader, so an item
 * consumes its element up to the matching end tag and the outer loop resumes after it. Each Get
 * method returns a container even on failure, and RequestOkay tells whether the exchange finished
 * without an exception.
 */
using System;
using System.Collections.Generic;
using System.Text;
using hs_client_framework;

namespace hs_client_quad_weatherforecast 
{
    #region Country ####################################################################################################
    ///--------------------------------------------------------------------------------
    /// <summary>
    /// Country data
    /// </summary>
    ///--------------------------------------------------------------------------------
    public class CCountry
    {
        /// <summary>
        /// Both fields stay empty when the element has no matching child or is a self-closing
        /// element.
        /// </summary>
        public string Name = "";
        public string IsoCode = "";

        /// <summary>
        /// Expects the reader on the start tag of one country element. It remembers that tag's name
        /// and reads forward until the end tag of the same name, so on return the reader sits on
        /// that end tag and the caller's loop continues with the next sibling. A null reader or an
        /// empty element leaves both fields empty and does not move the reader.
        /// </summary>
        public CCountry(System.Xml.XmlReader _xml) 
        {
            if(_xml != null) 
            {
                if (! _xml.IsEmptyElement)
                {
                    string _area = _xml.Name;
                    while (_xml.Read())
                    {

                        if (_xml.NodeType == System.Xml.XmlNodeType.EndElement && _xml.Name == _area)
                        {
                            break;
                        }
                        if (_xml.NodeType == System.Xml.XmlNodeType.Element)
                        {
                            switch (_xml.Name)
                            {
                                // ReadString consumes the child's text and leaves the reader on
                                // the child's end tag; unknown children are passed over by the
                                // loop, and a repeated child overwrites the earlier value.
                                case "landname": Name = _xml.ReadString(); break;
                                case "iso2lc": IsoCode = _xml.ReadString(); break;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Country list
    /// </summary>
    public class CWeatherCountries
    {
        /// <summary>
        /// Stays false unless the request that fills this list reads the whole reply without an
        /// exception; see GetCountries.
        /// </summary>
        public bool RequestOkay = false;
        public List<CCountry> CountryList;
        public CWeatherCountries()
        {
            CountryList = new List<CCountry>();
        }
        /// <summary>
        /// Must be called with the reader on a country start tag; building the entry advances the
        /// shared reader past that element.
        /// </summary>
        public void Append(System.Xml.XmlReader _xml) {
            CountryList.Add(new CCountry(_xml));
        }
    }
    #endregion
    #region Weather stations ############################################################################################

    ///--------------------------------------------------------------------------------
    /// <summary>
    /// Station data
    /// </summary>
    ///--------------------------------------------------------------------------------
    public class CStation
    {
        public string Name = "";
        public string ID = "";

        /// <summary>
        /// Parses one station element exactly as CCountry parses a country: it reads up to the end
        /// tag named like the start tag and keeps the last ortsname and ort_id texts it meets.
        /// </summary>
        public CStation(System.Xml.XmlReader _xml) 
        {
            if(_xml != null) 
            {
                if (! _xml.IsEmptyElement)
                {
                    string _area = _xml.Name;
                    while (_xml.Read())
                    {

                        if (_xml.NodeType == System.Xml.XmlNodeType.EndElement && _xml.Name == _area)
                        {
                            break;
                        }
                        if (_xml.NodeType == System.Xml.XmlNodeType.Element)
                        {
                            switch (_xml.Name)
                            {
                                case "ortsname" : Name = _xml.ReadString(); break;
                                case "ort_id": ID = _xml.ReadString(); break;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Weather station list
    /// </summary>
    public class CWeatherStations
    {
        /// <summary>
        /// Set by GetStations only after a complete read; an empty StationList with this flag true
        /// means the server answered but listed no station.
        /// </summary>
        public bool RequestOkay = false;
        public List<CStation> StationList;
        public CWeatherStations()
        {
            StationList = new List<CStation>();
        }
        /// <summary>
        /// The reader must sit on an ort start tag; the new CStation leaves it on that element's
        /// end tag.
        /// </summary>
        public void Append(System.Xml.XmlReader _xml) {
            StationList.Add(new CStation(_xml));
        }
    }


    #endregion
    #region Weather forecast #############################################################################################

    ///--------------------------------------------------------------------------------
    /// <summary>
    /// Forecast for one day
    /// </summary>
    ///--------------------------------------------------------------------------------
    public class CForecastDay
    {
        public string DayName = "";

        /// <summary>
        /// Keeps its default DateTime.MinValue when datum is missing or not in the exact yyyy-MM-dd
        /// form.
        /// </summary>
        public DateTime Date;
        /// <summary>
        /// Both temperatures default to 0 when their child is absent, so a missing value reads the
        /// same as zero degrees.
        /// </summary>
        public double TempMin;
        public double TempMax;
        public string MorningText = "";
        public string AfternoonText = "";
        public string EveningText = "";
        public string MorningID = "";
        public string AfternoonID = "";
        public string EveningID = "";
        // helper string for parsing
        private string tmp;

        /// <summary>
        /// Reads one day element with the same end-tag rule as CCountry, keeping the last value of
        /// each known child.
        /// </summary>
        public CForecastDay(System.Xml.XmlReader _xml) 
        {
            if(_xml != null) 
            {
                if (! _xml.IsEmptyElement)
                {
                    string _area = _xml.Name;
                    while (_xml.Read())
                    {

                        if (_xml.NodeType == System.Xml.XmlNodeType.EndElement && _xml.Name == _area)
                        {
                            break;
                        }
                        if (_xml.NodeType == System.Xml.XmlNodeType.Element)
                        {
                            switch (_xml.Name)
                            {
                                case "datum": 
                                    tmp = _xml.ReadString();
                                    if (tmp != null)
                                    {
                                        try
                                        {
                                            // ParseExact with a null provider uses the current
                                            // culture and throws on text that does not match the
                                            // pattern; the empty catch absorbs that, so Date keeps
                                            // its default and the remaining children are still
                                            // read.
                                            Date = DateTime.ParseExact(tmp, "yyyy-MM-dd", null);
                                        }
                                        catch {
                                        }
                                    }

                                    break;
                                case "wochentag": DayName = _xml.ReadString(); break;
                                case "tmax": 
                                    tmp = _xml.ReadString(); 
                                    // Double.Parse uses the current culture's number format. Text
                                    // it cannot parse throws out of this constructor, through
                                    // Append, into GetForecast's catch, which leaves RequestOkay
                                    // false and keeps only the days added before.
                                    if (tmp!=null) TempMax = Double.Parse(tmp); break;
                                case "tmin": 
                                    tmp = _xml.ReadString(); 
                                    if (tmp != null) TempMin = Double.Parse(tmp); break;
                                case "vmtext": MorningText = _xml.ReadString(); break;
                                case "nmtext": AfternoonText = _xml.ReadString(); break;
                                case "abtext": EveningText = _xml.ReadString(); break;
                                // The three *ws values are stored as the raw reply strings.
                                case "vmws": MorningID = _xml.ReadString(); break;
                                case "nmws": AfternoonID = _xml.ReadString(); break;
                                case "abws": EveningID = _xml.ReadString(); break;
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Weather forecast
    /// </summary>
    public class CWeatherForecast
    {
        public bool RequestOkay = false;
        /// <summary>
        /// Set to local time only after a complete forecast read; stays DateTime.MinValue when the
        /// request threw.
        /// </summary>
        public DateTime SyncTime = DateTime.MinValue;
        public List<CForecastDay> DayList;
        public CWeatherForecast(int days)
        {
            DayList = new List<CForecastDay>();
        }

        public void Append(System.Xml.XmlReader _xml) {
            DayList.Add(new CForecastDay(_xml));
        }
    }

    /// <summary>
    /// Webservice requests to get 
    /// - countries
    /// - weather stations
    /// - weather forecast
    /// </summary>
    public class CWeatherRequest
    {
        #region Attributes ##########################################################################

        /// <summary>
        /// Both are fixed for the object's lifetime: every request posts to myServer and sends
        /// myMacAddress as client_id.
        /// </summary>
        private string myServer;
        private string myMacAddress;

        #endregion
        #region Public commands ######################################################################

        public CWeatherRequest(string server, string macAddress) 
        {
            myServer = server;
            myMacAddress = macAddress;
        }

        /// <summary>
        /// Posts the query for the country list and appends one CCountry per land element. No
        /// Timeout is set here, so the WebRequest default applies, unlike the other two requests.
        /// </summary>
        public CWeatherCountries GetCountries(string language)
        {
            System.Xml.XmlReader _xml = null;
            CWeatherCountries _countries = new CWeatherCountries();
            try
            {
                _countries.RequestOkay = false;

                // set correct URL
                System.Net.WebRequest _req = System.Net.WebRequest.Create(myServer);
                _req.Method = "POST";
                // With language "de" the body is
                // client_id=<mac>&clientversion=1&lang=de&query=laender, joined exactly as given.
                string _message = "client_id=" + myMacAddress + "&clientversion=1&lang=" + language + "&query=laender";
                byte[] _buf = System.Text.Encoding.UTF8.GetBytes(_message);
                _req.ContentType = "application/x-www-form-urlencoded";
                // ContentLength is the UTF-8 byte count, not the character count, and must be set
                // before the request stream is opened.
                _req.ContentLength = _buf.Length;
                // add request-message to stream
                System.IO.Stream _stream = _req.GetRequestStream();
                _stream.Write(_buf, 0, _buf.Length);
                _stream.Close();
                // GetResponse sends the request; network failures and HTTP error statuses come
                // back as exceptions and land in the catch below.
                System.Net.WebResponse _resp = _req.GetResponse();
                // A freshly created reader sits before the first node, so _area below is empty and
                // no end tag matches it; the loop therefore runs until the reply is exhausted, and
                // land elements found anywhere in it are appended.
                _xml = System.Xml.XmlReader.Create(_resp.GetResponseStream());
                if (_xml != null)
                {
                    if (!_xml.IsEmptyElement)
                    {
                        string _area = _xml.Name;
                        while (_xml.Read())
                        {
                            if (_xml.NodeType == System.Xml.XmlNodeType.EndElement && _xml.Name == _area)
                                break;
                            if (_xml.NodeType == System.Xml.XmlNodeType.Element)
                            {
                                switch (_xml.Name)
                                {
                                    case "land":
                                        _countries.Append(_xml);
                                        break;
                                }
                            }
                        }
                    }
                    // Set once the whole reply has been read, even if it held no land element, so
                    // callers must check the list count as well.
                    _countries.RequestOkay = true;
                }
                _resp.Close();
            }
            catch (Exception _ex)
            {
                // Only the message is logged; the container is returned with RequestOkay false and
                // whatever entries were appended before the failure.
                CLog.logError(_ex.Message);
            }
            return _countries;
        }
        public CWeatherStations GetStations(string language, string countryCode, string cityCode)
        {
            System.Xml.XmlReader _xml = null;
            CWeatherStations _stations = new CWeatherStations();
            try
            {
                _stations.RequestOkay = false;

                // set correct URL
                System.Net.WebRequest _req = System.Net.WebRequest.Create(myServer);
                // A request taking longer than 10 seconds throws and is handled by the catch
                // below.
                _req.Timeout = 10000; // Timeout 10 seconds

                _req.Method = "POST";
                // For language "de", country "at" and city code "1010", the body ends with
                // &query=wetterstationen&land=at&citycode=1010; any lower-casing of the country
                // code is left to the caller.
                string _message = "client_id=" + myMacAddress + "&clientversion=1&lang=" + language + "&query=wetterstationen&land=" + countryCode + "&citycode=" + cityCode;
                byte[] _buf = System.Text.Encoding.UTF8.GetBytes(_message);
                _req.ContentType = "application/x-www-form-urlencoded";
                _req.ContentLength = _buf.Length;
                // add request-message to stream
                System.IO.Stream _stream = _req.GetRequestStream();
                _stream.Write(_buf, 0, _buf.Length);
                _stream.Close();
                System.Net.WebResponse _resp = _req.GetResponse();
                _xml = System.Xml.XmlReader.Create(_resp.GetResponseStream());
                if (_xml != null)
                {
                    if (!_xml.IsEmptyElement)
                    {
                        string _area = _xml.Name;
                        while (_xml.Read())
                        {
                            if (_xml.NodeType == System.Xml.XmlNodeType.EndElement && _xml.Name == _area)
                                break;
                            if (_xml.NodeType == System.Xml.XmlNodeType.Element)
                            {
                                switch (_xml.Name)
                                {
                                    case "ort":
                                        _stations.Append(_xml);
                                        break;
                                }
                            }
                        }
                    }
                    // Same rule as in GetCountries: true after a complete read, even with no ort
                    // element.
                    _stations.RequestOkay = true;
                }
                _resp.Close();
            }
            catch (Exception _ex)
            {
                CLog.logError(_ex.Message);
            }
            return _stations;
        }
        public CWeatherForecast GetForecast(string language, string stationCode) 
        {
            System.Xml.XmlReader _xml = null;
            CWeatherForecast _forecast = new CWeatherForecast(3);
            try
            {
                _forecast.RequestOkay = false;

                // set correct URL
                System.Net.WebRequest _req = System.Net.WebRequest.Create(myServer);
                _req.Timeout = 10000; // Timeout 10 seconds

                _req.Method = "POST";
                // Example with station "123": the body ends with
                // &query=wettervorhersage&ort_id=123.
                string _message = "client_id=" + myMacAddress + "&clientversion=1&lang=" + language + "&query=wettervorhersage&ort_id=" + stationCode;
                byte[] _buf = System.Text.Encoding.UTF8.GetBytes(_message);
                _req.ContentType = "application/x-www-form-urlencoded";
                _req.ContentLength = _buf.Length;
                // add request-message to stream
                System.IO.Stream _stream = _req.GetRequestStream();
                _stream.Write(_buf, 0, _buf.Length);
                _stream.Close();
                System.Net.WebResponse _resp = _req.GetResponse();
                _xml = System.Xml.XmlReader.Create(_resp.GetResponseStream());
                if (_xml != null)
                {
                    if (!_xml.IsEmptyElement)
                    {
                        string _area = _xml.Name;
                        while (_xml.Read())
                        {
                            if (_xml.NodeType == System.Xml.XmlNodeType.EndElement && _xml.Name == _area)
                                break;
                            if (_xml.NodeType == System.Xml.XmlNodeType.Element)
                            {
                                switch (_xml.Name)
                                {
                                    // Each tag element becomes one CForecastDay in reply order, so
                                    // DayList[0] is the first day the server lists.
                                    case "tag":
                                        _forecast.Append(_xml);
                                        break;
                                }
                            }
                        }
                    }
                    _forecast.RequestOkay = true;
                }
                _resp.Close();
                // Only reached after a complete read, so SyncTime marks the last successful
                // forecast.
                _forecast.SyncTime = DateTime.Now;
            }
            catch (Exception _ex)
            {
                CLog.logError(_ex.Message);
            }
            return _forecast;
        }

        #endregion
    }
    #endregion
}
