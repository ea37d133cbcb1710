/*
 * Shows a multi-day weather forecast tile. Its settings arrive as three XML blobs: design data
 * holds the layout templates and frame geometry in static fields shared by every instance, project
 * data holds the refresh interval, unit, server and icon set, and user data holds the chosen
 * country and station. run creates the request client, fetches once and starts a one-shot timer
 * that re-arms itself. Later fetches run on a worker thread and marshal onRefreshDisplay onto the
 * main canvas dispatcher. show builds the visuals and the settings popup, and clear removes them.
 * Confirming the popup copies the selection back, fetches again and uploads the selection as user
 * data.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

using System.Windows.Controls;
using System.Timers;
using System.Threading;
using System.Windows.Threading;
using System.Globalization;

using hs_client_framework;

namespace hs_client_quad_weatherforecast
{
  class CQuadWeatherForecast : IQuadContent
  {
    /// <summary>
    /// Templates are static, so the last design data loaded applies to all instances; a null
    /// template means its element was absent, and ShowForecast or ShowConfigTouch then skips that
    /// visual.
    /// </summary>
    static CIconVectorData myBackgroundData;
    static CForecastFrameData myForecastframeData;
    static CButtonData myBtnConfigData = null;
    static CIconVectorData myBgHeaderData = null;
    static CTextData myStationInfoData = null;
    static CTextData mySyncDateData = null;
    /// <summary>
    /// Number of forecast frames ShowForecast builds; the default of zero builds none, even when a
    /// frame template exists.
    /// </summary>
    private int myForecastDayCount = 0;
    private int myDisplayHeight = 0;

    /// <summary>
    /// Set at the end of a successful ShowForecast and cleared first in ClearForecast, so
    /// onSetConfigState only adds the button while the forecast is on screen.
    /// </summary>
    private bool myQuadVisible = false;
	private CConfigWeatherForecast popupConfig;
    private string myTitel;
    private int myId;
    private Canvas myDisplay;
    private CIconVector myBackground;
    private CButton myBtnConfig;
    private bool myConfigState;
    private CIconVector myBgHeader;
    private CText myStationInfo;
    private CText mySyncDate;
    private List<CForecastFrame> myForecastFrameList;
    private string myCountry = "";
    private string myCountryID = "de";
    private string myCityCode = "";
    private string myStation = "";
    private string myStationID = "";
    private string myUnit = "°C";
    /// <summary>
    /// Refresh period in minutes; run multiplies it by 60000, and a value of zero or less starts no
    /// timer.
    /// </summary>
    private int myInterval = 1;
    private string myWebServer = "http://homeserver.example/dienste/wetter.xml";
    private string myIconSet = "";
    private int myDisplayOffset = 40;
    /// <summary>
    /// Kept so that updateWeatherInfo and onHaltPlugin can abort a fetch that is still running.
    /// </summary>
    private Thread RequestThread = null;
    private System.Timers.Timer requestTimer;
    private delegate void dlgOnRefreshDisplay();
    /// <summary>
    /// Replaced as a whole by RequestWeather on the fetching thread and read by onRefreshDisplay on
    /// the dispatcher thread.
    /// </summary>
    private CWeatherForecast forecast = null;
    private CWeatherRequest myWeatherRequest;

    public CQuadWeatherForecast()
    {
      CLog.logInfo("CREATE CQuadWeatherForecast");
      myForecastFrameList = new List<CForecastFrame>();
    }

    public void init(int _id, string _titel)
    {
      myId = _id;
      myTitel = _titel;
      CLog.logInfo("Wetterprognose: Init " + _titel);
    }

    public int _id
    {
      get { return myId; }
      set { myId = value; }
    }

    public string _title
    {
      get { return myTitel; }
      set { myTitel = value; }
    }

    public void onBroadcast(String _msg, String _value)
    {
    }

    public void onAbortAction()
    {
      popupConfig.hide();
      CTastatur._item.hide();
    }

    public void onHaltPlugin()
    {
      if (RequestThread != null)
      {
        RequestThread.Abort();
      }
    }

    /// <summary>
    /// The state is stored even while hidden so that a later show can add the button; the button is
    /// added only when the state is on and the forecast is visible, and is removed otherwise.
    /// </summary>
    public void onSetConfigState(bool _state)
    {
      myConfigState = _state;
      if (_state && myQuadVisible) ShowConfigTouch();
      else ClearConfigTouch();
    }

    /// <summary>
    /// Walks every element below the root until the root's end tag and ignores unknown names;
    /// int.Parse has no try here, so a non-numeric frame attribute throws to the caller.
    /// </summary>
    public void onDesignData(byte[] _data)
    {
      XmlReader xmlReader = XmlReader.Create(new MemoryStream(_data));
      xmlReader.MoveToContent();
      string element;
      if (!xmlReader.IsEmptyElement)
      {
        string el_name = xmlReader.Name;
        while (xmlReader.Read())
        {
          if ((xmlReader.NodeType == XmlNodeType.EndElement) && (xmlReader.Name == el_name))
          {
            break;
          }
          else if (xmlReader.NodeType == XmlNodeType.Element)
          {
            switch (xmlReader.Name)
            {
              case "web":
                element = xmlReader.GetAttribute("server");
                if (element != null) myWebServer = element;
                break;
              case "icons":
                myIconSet = xmlReader.GetAttribute("set");
                break;
              case "ico_bg":
                myBackgroundData = new CIconVectorData(xmlReader);
                break;

              case "btn_config":
                myBtnConfigData = new CButtonData(xmlReader);
                break;
              case "forecast_bg_header":
                myBgHeaderData = new CIconVectorData(xmlReader);
                break;
              case "txt_station":
                myStationInfoData = new CTextData(xmlReader);
                break;
              case "txt_syncdate":
                mySyncDateData = new CTextData(xmlReader);
                break;
              case "forecast_frame":
                element = xmlReader.GetAttribute("display_height");
                if (element != null) myDisplayHeight = int.Parse(element);
                element = xmlReader.GetAttribute("count");
                if (element != null) myForecastDayCount = int.Parse(element);
                element = xmlReader.GetAttribute("top");
                if (element != null) myDisplayOffset = int.Parse(element);
                myForecastframeData = new CForecastFrameData(xmlReader);
                break;
              case "popup_config":
                // Popup layout is loaded statically into the popup class, before show creates any
                // popup instance.
                CConfigWeatherForecast.loadXmlData(xmlReader);
                break;
            }
          }
        }
      }
    }

    /// <summary>
    /// Reads interval and unit from the root, then server and icon set from child elements;
    /// whichever of onDesignData and onProjectData runs later decides the server and icon set. Null
    /// or empty data keeps the current values.
    /// </summary>
    public void onProjectData(byte[] _data)
    {
            
      string element;
      if (_data != null)
      {
        if (_data.Length > 0)
        {
          XmlReader xmlReader = XmlReader.Create(new MemoryStream(_data));
          xmlReader.MoveToContent();
          element = xmlReader.GetAttribute("interval");
          if (element != null) myInterval = int.Parse(element);
          // No null check, so a missing unit becomes null; onRefreshDisplay shows Fahrenheit for
          // anything other than exactly "°C".
          myUnit = xmlReader.GetAttribute("unit");

          if (!xmlReader.IsEmptyElement)
          {
            string el_name = xmlReader.Name;
            while (xmlReader.Read())
            {
              if ((xmlReader.NodeType == XmlNodeType.EndElement) && (xmlReader.Name == el_name))
              {
                break;
              }
              else if (xmlReader.NodeType == XmlNodeType.Element)
              {
                switch (xmlReader.Name)
                {
                  case "web":
                    element = xmlReader.GetAttribute("server");
                    if (element != null) myWebServer = element;
                    break;
                  case "icons":
                    element = xmlReader.GetAttribute("set");
                    if (element != null) myIconSet = element;
                    break;
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Missing config attributes set the fields to null; parse errors are logged and swallowed, so
    /// values read before the error are kept.
    /// </summary>
    public void onUserDefData(byte[] _data)
    {
      try
      {
        if (_data != null)
        {
          if (_data.Length > 0)
          {
            XmlReader xmlReader = XmlReader.Create(new MemoryStream(_data));
            xmlReader.MoveToContent();
            if (!xmlReader.IsEmptyElement)
            {
              string el_name = xmlReader.Name;
              while (xmlReader.Read())
              {
                if ((xmlReader.NodeType == XmlNodeType.EndElement) && (xmlReader.Name == el_name))
                {
                  break;
                }
                else if (xmlReader.NodeType == XmlNodeType.Element)
                {
                  switch (xmlReader.Name)
                  {
                    case "config":
                      myCountry = xmlReader.GetAttribute("country");
                      myCountryID = xmlReader.GetAttribute("country_id");
                      myCityCode = xmlReader.GetAttribute("city_code");
                      myStation = xmlReader.GetAttribute("station");
                      myStationID = xmlReader.GetAttribute("station_id");
                      break;
                  }
                }
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        CLog.logError(ex.ToString());
      }
    }


    /// <summary>
    /// Writes the five station fields in the same userdef/config shape that onUserDefData reads,
    /// then uploads them under this quad's id.
    /// </summary>
    private void writeUserDefData()
    {
      try
      {
        MemoryStream mems = new MemoryStream();
        XmlWriter xmlWriter;
        xmlWriter = XmlWriter.Create(mems);
        xmlWriter.WriteStartDocument();
        xmlWriter.WriteStartElement("userdef");
        xmlWriter.WriteStartElement("config");
        xmlWriter.WriteAttributeString("country", myCountry);
        xmlWriter.WriteAttributeString("country_id", myCountryID);
        xmlWriter.WriteAttributeString("city_code", myCityCode);
        xmlWriter.WriteAttributeString("station", myStation);
        xmlWriter.WriteAttributeString("station_id", myStationID);
        xmlWriter.WriteEndElement();
        xmlWriter.WriteEndElement();
        xmlWriter.WriteEndDocument();
        xmlWriter.Close();
        CQuadEnvironment._item.uploadUserDef(myId, mems.GetBuffer());
      }
      catch (Exception ex)
      {
        CLog.logError(ex.ToString());
      }
    }

    /// <summary>
    /// The request client takes the server value set at this point, so design and project data must
    /// be loaded first. The first fetch runs on the calling thread before the timer exists.
    /// AutoReset is false and onRequestTimer restarts the timer, so ticks never overlap; an
    /// interval of 1 gives 60000 ms.
    /// </summary>
    public void run(Canvas _display)
    {
      myDisplay = _display;
      myWeatherRequest = new CWeatherRequest(myWebServer, CQuadEnvironment._item.systemId);
      RequestWeather();
      if (myInterval > 0)
      {
        requestTimer = new System.Timers.Timer();
        requestTimer.Interval = 60000 * myInterval;
        requestTimer.AutoReset = false;
        requestTimer.Elapsed += new ElapsedEventHandler(onRequestTimer);
        requestTimer.Start();
      }
    }

    /// <summary>
    /// A new popup is created on every show and bound to the request client from run, so run must
    /// come first; only the exception message is logged.
    /// </summary>
    public void show(int _pos)
    {
      popupConfig = new CConfigWeatherForecast();
      try
      {
        popupConfig.run(myWeatherRequest);
        ShowForecast();
        if (myConfigState) ShowConfigTouch();
      }
      catch (Exception ex)
      {
        CLog.logError(ex.Message);
      }
    }

    /// <summary>
    /// The null checks let this run when nothing is shown, and the popup is dropped so the next
    /// show creates a fresh one.
    /// </summary>
    public void clear()
    {
            
      if (popupConfig != null)
      {
        popupConfig.clear();
        popupConfig = null;
      }
      ClearForecast();
      ClearConfigTouch();
    }

    /// <summary>
    /// Adds each visual whose template exists, then the frames, each one full canvas width and a
    /// third of its height, and fills them from the current forecast. On any failure it logs and
    /// calls clear to undo partial work.
    /// </summary>
    private void ShowForecast()
    {
      try
      {
        if (myBackgroundData != null)
        {
          myBackground = new CIconVector(myBackgroundData);
          myBackground.run(myDisplay);
        }
        if (myBgHeaderData != null)
        {
          myBgHeader = new CIconVector(myBgHeaderData);
          myBgHeader.run(myDisplay);
        }
        if (myStationInfoData != null)
        {
          myStationInfo = new CText(myStationInfoData);
          myStationInfo.run(myDisplay);
        }
        if (mySyncDateData != null)
        {
          mySyncDate = new CText(mySyncDateData);
          mySyncDate.run(myDisplay);
        }
        if (myForecastframeData != null)
        {
          for (int i = 0; i < myForecastDayCount; i++)
          {
            CForecastFrame forecastframe = new CForecastFrame(myForecastframeData);
            forecastframe.Width = myDisplay.Width;
            forecastframe.Height = myDisplay.Height / 3;
            forecastframe.SetValue(Canvas.LeftProperty, (double)0);
            // Integer steps: with top 40 and display_height 300, frames 0, 1 and 2 sit at 40, 140
            // and 240.
            forecastframe.SetValue(Canvas.TopProperty, (double)(myDisplayOffset + (i * myDisplayHeight / 3)));
            forecastframe.run();
            myForecastFrameList.Add(forecastframe);
            myDisplay.Children.Add(forecastframe);
          }
          onRefreshDisplay();
        }
        myQuadVisible = true;
      }
      catch (Exception ex)
      {
        CLog.logError(ex.ToString());
        clear();
      }
    }

    private void ClearForecast()
    {
      try
      {
        myQuadVisible = false;
        if (myBackground != null)
        {
          myBackground.clear();
          myBackground = null;
        }
        if (myBgHeader != null)
        {
          myBgHeader.clear();
          myBgHeader = null;
        }
        if (myStationInfo != null)
        {
          myStationInfo.clear();
          myStationInfo = null;
        }
        if (mySyncDate != null)
        {
          mySyncDate.clear();
          mySyncDate = null;
        }
        // Frames were added to the canvas directly in ShowForecast, so they must be removed here
        // as well as cleared.
        foreach (CForecastFrame forecastframe in myForecastFrameList)
        {
          forecastframe.clear();
          myDisplay.Children.Remove(forecastframe);
        }
        myForecastFrameList.Clear();
      }
      catch (Exception ex)
      {
        CLog.logError(ex.ToString());
      }
    }

    private void ShowConfigTouch()
    {
      if ((myBtnConfigData != null) && (myConfigState))
      {
        myBtnConfig = new CButton(myBtnConfigData);
        myBtnConfig.run(myDisplay, onBtnConfigClick);
      }
    }


    private void ClearConfigTouch()
    {
      if (myBtnConfig != null)
      {
        myBtnConfig.clear();
        myBtnConfig = null;
      }
    }

    /// <summary>
    /// Runs on a thread-pool thread; the finally block re-arms the timer even if the update throws.
    /// </summary>
    private void onRequestTimer(Object source, ElapsedEventArgs e)
    {
      try
      {
        updateWeatherInfo();
      }
      catch (Exception ex)
      {
        CLog.logError(ex.ToString());
      }
      finally
      {
        requestTimer.Start();
      }
    }

    /// <summary>
    /// The previous fetch is aborted before a new one starts, so at most one thread started here is
    /// running.
    /// </summary>
    private void updateWeatherInfo()
    {
      CLog.logInfo("Weatherforecast: UpdateWeatherInfo");
      if (RequestThread != null)
      {
        RequestThread.Abort();
      }
      RequestThread = new Thread(RequestWeather);
      RequestThread.Start();
    }

    /// <summary>
    /// The language is fixed to "de". Invoke blocks the fetching thread until the display is
    /// refreshed on the UI thread, and the new forecast is assigned before that call.
    /// </summary>
    private void RequestWeather()
    {
      String theLanguage = "de";
      if (myWeatherRequest != null)
      {
        forecast = myWeatherRequest.GetForecast(theLanguage, myStationID);
        CQuadEnvironment._item.mainCanvas.Dispatcher.Invoke(DispatcherPriority.Normal, new dlgOnRefreshDisplay(onRefreshDisplay));
      }
    }

    /// <summary>
    /// Builds the header from the station prefix, the station name and either the sync time or a
    /// failure text, then fills each frame with the forecast day at the same index.
    /// </summary>
    private void onRefreshDisplay()
    {
      String forecastInfo = "";
      String syncInfo = "";
      int ptr = 0;
      String stationInfo = "";

      // This abbreviated station name is replaced by its full form for display only; the stored
      // value is unchanged.
      if (myStation == "Lüneb.Heide")
      {
        stationInfo = "Lüneburger Heide";
      }
      else
      {
        stationInfo = myStation;
      }
      if (forecast.RequestOkay)
      {
        syncInfo = CTranslate.translate("#sync_prefix") + forecast.SyncTime.ToString(CTranslate.translate("#datetimeformatstring"));
      }
      else
      {
        syncInfo = CTranslate.translate("#connection_failed");
      }
      if (myStationInfo != null) myStationInfo._text = CTranslate.translate("#station_prefix") + stationInfo + "  [" + syncInfo + "]";

      foreach (CForecastFrame forecastFrame in myForecastFrameList)
      {
        try
        {
          // fix string cast of current culture localized datetime
          // because the localized string contains a comma e.g. "Samstag, 24. November 2012"
          // --------------------------------------------------------------------------------------------
          CultureInfo locale = Thread.CurrentThread.CurrentCulture;
          forecastInfo = forecast.DayList[ptr].Date.ToString("D", locale);
          // If the culture's long date has no comma, the whole date string becomes the weekday
          // text.
          forecastFrame.ForecastWeekday._text = (forecastInfo.Split(','))[0];

          forecastFrame.ForecastDate._text = forecast.DayList[ptr].Date.ToString(CTranslate.translate("#dateformatstring"));
      
          // receives temp in °C
          // so check the display unit and swap it if necessary
          // --------------------------------------------------
          if (myUnit == "°C")
          {
            forecastFrame.TempMax._text = forecast.DayList[ptr].TempMax.ToString("0") + " °C";
            forecastFrame.TempMin._text = forecast.DayList[ptr].TempMin.ToString("0") + " °C";
          }
          else {
            // The source is always Celsius; 20 °C gives 20*9/5+32 = 68, and "0" rounds to a whole
            // degree.
            forecastFrame.TempMax._text = (forecast.DayList[ptr].TempMax * 9d / 5d + 32d).ToString("0") + " °F";
            forecastFrame.TempMin._text = (forecast.DayList[ptr].TempMin * 9d / 5d + 32d).ToString("0") + " °F";
          }
          // With icon set "a" and afternoon id 5, the name becomes "1-3_a5.xaml".
          forecastFrame.ForecastIcon._icon = "1-3_" + myIconSet + forecast.DayList[ptr].AfternoonID + ".xaml";
        }
        catch
        {
          forecastFrame.ForecastWeekday._text = "-";
          forecastFrame.ForecastDate._text = "-";
          forecastFrame.TempMax._text = "?";
          forecastFrame.TempMin._text = "?";
          forecastFrame.ForecastIcon._icon = "";
        }
        ptr++;
      }
    }
    
    /// <summary>
    /// Copies the current selection into the popup so that it opens with the stored values, shows
    /// the on-screen keyboard and routes OK and abort back to this quad.
    /// </summary>
    private void onBtnConfigClick()
    {
      popupConfig.myCountry = myCountry;
      popupConfig.myCountryID = myCountryID;
      popupConfig.myCityCode = myCityCode;
      popupConfig.myStation = myStation;
      popupConfig.myStationID = myStationID;

      CTastatur._item.show();
      popupConfig._onOk = onSetupOk;
      popupConfig._onAbort = onSetupAbort;
      popupConfig.show();
    }

    /// <summary>
    /// The fetch is started before the upload, so the display refreshes with the new station even
    /// if the upload fails and is only logged.
    /// </summary>
    public void onSetupOk()
    {
      popupConfig.hide();
      CTastatur._item.hide();

      myCountry = popupConfig.myCountry;
      myCountryID = popupConfig.myCountryID;
      myCityCode = popupConfig.myCityCode;
      myStation = popupConfig.myStation;
      myStationID = popupConfig.myStationID;

      updateWeatherInfo();
      writeUserDefData();
    }

    /// <summary>
    /// Popup edits are discarded, because the fields are copied back only in onSetupOk.
    /// </summary>
    public void onSetupAbort()
    {
      popupConfig.hide();
      CTastatur._item.hide();
    }
  }
}
