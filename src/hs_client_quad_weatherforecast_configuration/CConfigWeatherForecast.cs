/*
 * Shows a popup in which the user picks a country, types a city code and steps through the weather
 * stations the server returns for it. Static layout data, filled once by loadXmlData, decides
 * which controls exist. run creates them on the main canvas, show fills them and fetches countries
 * and stations through the CWeatherRequest passed to run, and clear removes them again. Key codes
 * reaching onKeyDown drive the handlers, which update the public selection fields and the
 * _secState of the prev/next areas. Ok and abort are reported only through the callbacks set via
 * _onOk and _onAbort.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using hs_client_framework;

namespace hs_client_quad_weatherforecast
{
    ///--------------------------------------------------------------------------------
    /// <summary>
    /// Popup to select country, city and weather station
    /// </summary>
    ///--------------------------------------------------------------------------------
    public class CConfigWeatherForecast : CAlphaPopupBase
    {
        #region Definition ################################################################################################
        /// <summary>
        /// Signature of the ok and abort callbacks.
        /// </summary>
        public delegate void dlgOnAction();
        /// <summary>
        /// Parameterless delegate used to run the refresh methods through the canvas dispatcher.
        /// </summary>
        private delegate void dlgOnRefreshDisplay();
        #endregion
        #region Attributes ################################################################################################
        /// <summary>
        /// Set by run; show and the request handlers call through it, so run must come first.
        /// </summary>
        private CWeatherRequest myWeatherRequest = null;
        private CWeatherStations myStations = null;
        /// <summary>
        /// Index into myStations.StationList of the shown station; UpdateStationField sets it and
        /// the prev/next handlers move it by one.
        /// </summary>
        private int myStationListEntry = 0;

        private CWeatherCountries myCountries = null;
        /// <summary>
        /// Index into myCountries.CountryList of the shown country, kept by UpdateCountryField and
        /// the country prev/next handlers.
        /// </summary>
        private int myCountryListEntry = 0;

        /// <summary>
        /// The *Data fields are static, so loadXmlData fills them for every instance at once and a
        /// later call replaces earlier layouts; a null entry means run does not create that
        /// control.
        /// </summary>
        private static CAlphaPopupHeaderData popupMainHeaderData;
        private CAlphaPopupHeader popupMainHeader;
        private static CAlphaPopupFieldData fldCountryData;
        internal CAlphaPopupField fldCountry;
        private static CAlphaPopupFieldData fldCityData;
        internal CAlphaPopupField fldCity;
        private static CAlphaPopupFieldData fldStationData;
        internal CAlphaPopupField fldStation;
        private static CPopupClickAreaData clickRequestCountryData;
        private CPopupClickArea clickRequestCountry;
        private static CPopupClickAreaData clickRequestStationData;
        private CPopupClickArea clickRequestStation;
        private static CPopupClickAreaData clickPrevCountryData;
        private CPopupClickArea clickPrevCountry;
        private static CPopupClickAreaData clickNextCountryData;
        private CPopupClickArea clickNextCountry;
        private static CPopupClickAreaData clickPrevStationData;
        private CPopupClickArea clickPrevStation;
        private static CPopupClickAreaData clickNextStationData;
        private CPopupClickArea clickNextStation;
        private static CPopupClickAreaData clickOkData;
        private CPopupClickArea clickOk;
        private static CPopupClickAreaData clickEscData;
        private CPopupClickArea clickEsc;

        private dlgOnAction myOnOk;
        private dlgOnAction myOnAbort;

        /// <summary>
        /// Current selection: run_main and show copy these into the fields, and the Update methods
        /// overwrite them from the chosen list entry.
        /// </summary>
        public string myCountry = "";
        public string myCountryID = "";
        public string myCityCode = "";
        public string myStation = "";
        public string myStationID = "";
        #endregion
        #region Constructor ###############################################################################################
        public CConfigWeatherForecast() { }
        #endregion
        #region Public properties #########################################################################################
        /// <summary>
        /// Write-only; key code 1 calls the stored delegate, and nothing happens if none was set.
        /// </summary>
        internal dlgOnAction _onOk
        {
            set { myOnOk = value; }
        }

        internal dlgOnAction _onAbort
        {
            set { myOnAbort = value; }
        }
        #endregion
        #region Public methods ############################################################################################
        /// <summary>
        /// Expects the reader on the start tag of the popup's layout element and reads until the
        /// end tag of the same name. Each recognised child is passed, with the shared reader, to
        /// the constructor of one control's layout data. A null reader or any exception is logged
        /// and stops parsing, keeping the static fields set so far and leaving the rest unchanged.
        /// </summary>
        public static void loadXmlData(System.Xml.XmlReader _xml)
        {
            try
            {
                if (!_xml.IsEmptyElement)
                {
                    string _area = _xml.Name;
                    while (_xml.Read())
                    {
                        if ((_xml.NodeType == System.Xml.XmlNodeType.EndElement) && (_xml.Name == _area))
                        {
                            break;
                        }
                        if (_xml.NodeType == System.Xml.XmlNodeType.Element)
                        {
                            switch (_xml.Name)
                            {
                                case "forecast_header": popupMainHeaderData = new CAlphaPopupHeaderData(_xml); break;
                                case "forecast_country": fldCountryData = new CAlphaPopupFieldData(_xml); break;
                                case "forecast_city": fldCityData = new CAlphaPopupFieldData(_xml); break;
                                case "forecast_station": fldStationData = new CAlphaPopupFieldData(_xml); break;
                                case "click_request_country": clickRequestCountryData = new CPopupClickAreaData(_xml); break;
                                case "click_request_station": clickRequestStationData = new CPopupClickAreaData(_xml); break;

                                case "click_prev_country": clickPrevCountryData = new CPopupClickAreaData(_xml); break;
                                case "click_next_country": clickNextCountryData = new CPopupClickAreaData(_xml); break;
                                case "click_prev_station": clickPrevStationData = new CPopupClickAreaData(_xml); break;
                                case "click_next_station": clickNextStationData = new CPopupClickAreaData(_xml); break;

                                case "click_ok": clickOkData = new CPopupClickAreaData(_xml); break;
                                case "click_esc": clickEscData = new CPopupClickAreaData(_xml); break;
                            }
                        }
                    }
                }
            }
            catch(Exception _ex)
            {
                CLog.logError(_ex.ToString());
            }
        }
        #endregion
        #region Public methods ############################################################################################
        /// <summary>
        /// Creates every control whose layout data is present and seeds the fields from the stored
        /// selection. Country and station fields are disabled, so only the city code can be typed.
        /// The four prev/next areas start with _secState set, the state the handlers use when there
        /// is no further entry, until a list has loaded.
        /// </summary>
        private void run_main()
        {
            if (popupMainHeaderData != null)
            {
                popupMainHeader = new CAlphaPopupHeader(popupMainHeaderData);
                popupMainHeader.run(this);
            }
            if (fldCountryData != null)
            {
                fldCountry = myInputList.createInputField(fldCountryData);
                fldCountry._value = myCountry;
                fldCountry._isDisabled = true;
            }
            if (fldCityData != null)
            {
                fldCity = myInputList.createInputField(fldCityData);
                fldCity._value = myCityCode;
            }
            if (fldStationData != null)
            {
                fldStation = myInputList.createInputField(fldStationData);
                fldStation._value = myStation;
                fldStation._isDisabled = true;
            }
            if (clickRequestCountryData != null)
            {
                clickRequestCountry = new CPopupClickArea(this, clickRequestCountryData);
                clickRequestCountry.run(this);
            }
            if (clickRequestStationData != null)
            {
                clickRequestStation = new CPopupClickArea(this, clickRequestStationData);
                clickRequestStation.run(this);
            }
            if (clickPrevCountryData != null)
            {
                clickPrevCountry = new CPopupClickArea(this, clickPrevCountryData);
                clickPrevCountry.run(this);
                clickPrevCountry._secState = true;
            }
            if (clickNextCountryData != null)
            {
                clickNextCountry = new CPopupClickArea(this, clickNextCountryData);
                clickNextCountry.run(this);
                clickNextCountry._secState = true;
            }
            if (clickPrevStationData != null)
            {
                clickPrevStation = new CPopupClickArea(this, clickPrevStationData);
                clickPrevStation.run(this);
                clickPrevStation._secState = true;
            }
            if (clickNextStationData != null)
            {
                clickNextStation = new CPopupClickArea(this, clickNextStationData);
                clickNextStation.run(this);
                clickNextStation._secState = true;
            }
        }
        /// <summary>
        /// base.run places the popup on the main canvas before the child controls are created on
        /// it, and the ok/esc areas are added after run_main. An exception is logged and leaves the
        /// controls created up to that point.
        /// </summary>
        public void run(CWeatherRequest _req)
        {
            try
            {
                myWeatherRequest = _req;
                base.run(CQuadEnvironment._item.mainCanvas);
                run_main();
                if (clickOkData != null)
                {
                    clickOk = new CPopupClickArea(this, clickOkData);
                    clickOk.run(this);
                }
                if (clickEscData != null)
                {
                    clickEsc = new CPopupClickArea(this, clickEscData);
                    clickEsc.run(this);
                }
            }
            catch (Exception _ex)
            {
                CLog.logError(_ex.ToString());
            }
        }

        /// <summary>
        /// Needs run to have created fldCity and fldStation; if either is missing, the null access
        /// is caught and logged before any request is made. RequestStation performs both network
        /// requests before show returns.
        /// </summary>
        public void show()
        {
            try
            {
                base.show();
                fldCity._value = myCityCode;
                fldStation._value = myStation;
                CTastatur._item._focus = fldCity;
                // and request the relevant data to find measured value
                RequestStation();
            }
            catch (Exception _ex)
            {
                CLog.logError(_ex.ToString());
            }
        }
        
        /// <summary>
        /// Clears and nulls each control built by run_main, so a repeated call skips what is
        /// already gone; the ok/esc areas are handled by clear.
        /// </summary>
        private void clear_main()
        {
            try
            {
                if (popupMainHeader != null)
                {
                    popupMainHeader.clear();
                    popupMainHeader = null;
                }
                if (fldCountry != null)
                {
                    fldCountry.clear();
                    fldCountry = null;
                }
                if (fldCity != null)
                {
                    fldCity.clear();
                    fldCity = null;
                }
                if (fldStation != null)
                {
                    fldStation.clear();
                    fldStation = null;
                }
                if (clickRequestCountry != null)
                {
                    clickRequestCountry.clear();
                    clickRequestCountry = null;
                }
                if (clickRequestStation != null)
                {
                    clickRequestStation.clear();
                    clickRequestStation = null;
                }
                if (clickPrevCountry != null)
                {
                    clickPrevCountry.clear();
                    clickPrevCountry = null;
                }
                if (clickNextCountry != null)
                {
                    clickNextCountry.clear();
                    clickNextCountry = null;
                }
                if (clickPrevStation != null)
                {
                    clickPrevStation.clear();
                    clickPrevStation = null;
                }
                if (clickNextStation != null)
                {
                    clickNextStation.clear();
                    clickNextStation = null;
                }
            }
            catch (Exception _ex)
            {
                CLog.logError(_ex.ToString());
            }
        }
#region Dispose #########################################################################################
        /// <summary>
        /// Child controls are cleared before base.clear releases the popup. The static layout data
        /// and the selection fields are kept, so a later run shows the same values.
        /// </summary>
        public void clear()
        {
            try
            {
                clear_main();
                if (clickOk != null)
                {
                    clickOk.clear();
                    clickOk = null;
                }
                if (clickEsc != null)
                {
                    clickEsc.clear();
                    clickEsc = null;
                }
                base.clear();
            }
            catch (Exception _ex)
            {
                CLog.logError(_ex.ToString());
            }
        }
        #endregion
#endregion
#region Private events ###########################################################################
        /// <summary>
        /// Without a callback set, key code 1 has no effect; the popup does not close itself here.
        /// </summary>
        private void onOk()
        {
            if (myOnOk != null){
                myOnOk();
            }
        }

        private void onAbort()
        {
            if (myOnAbort != null){
                myOnAbort();
            }
        }

        /// <summary>
        /// Fetches countries, then the stations for the selected country and the stored city code.
        /// Dispatcher.Invoke waits until the refresh has run on the canvas thread, so
        /// onRefreshCountries may already have replaced myCountryID before GetStations reads it.
        /// </summary>
        private void RequestStation()
        {
            // first request for countries
            try
            {
                // GetCountries never returns null; on failure the list is empty and the refresh
                // below changes nothing.
                myCountries = myWeatherRequest.GetCountries("de");
                CQuadEnvironment._item.mainCanvas.Dispatcher.Invoke(DispatcherPriority.Normal, new dlgOnRefreshDisplay(onRefreshCountries));
                // then request for station names, using the configured one, else the first one on the list
                myStations = myWeatherRequest.GetStations("de", myCountryID.ToLower(), myCityCode);
                // The lower-cased country code is sent, e.g. an IsoCode of "DE" goes out as
                // land=de.
                CQuadEnvironment._item.mainCanvas.Dispatcher.Invoke(DispatcherPriority.Normal, new dlgOnRefreshDisplay(onRefreshStations));
            }
            catch (Exception _ex)
            {
                CLog.logError(_ex.Message);
            }
        }

        /// <summary>
        /// Reselects the stored country, or the first one when it is not listed: if myCountryID is
        /// "xx" and absent, FindIndex returns -1, Math.Max turns that into 0, and the first
        /// country's name and code replace the stored ones. An empty list changes nothing.
        /// </summary>
        private void onRefreshCountries()
        {
            if( myCountries  != null && myCountries.CountryList.Count > 0)
                this.UpdateCountryField(Math.Max(0, myCountries.CountryList.FindIndex(_c => _c.IsoCode == myCountryID)));
        }
        /// <summary>
        /// A station whose name matches myStation anywhere in the list is selected and its field
        /// and buttons are set. When none matches, the field ends up showing the #NO_STATIONS text
        /// with both areas' _secState set. An empty list leaves the field as show set it.
        /// </summary>
        private void onRefreshStations()
        {
            for (int _i = 0; _i < myStations.StationList.Count; _i++)
            {
                if (myStations.StationList[_i].Name == this.myStation)
                {
                    this.UpdateStationField(_i);
                    break;
                }
                else
                {
                    fldStation._value = CTranslate.translate("#NO_STATIONS");
                    // disable the next buttons, because there aren't any more entries in the list
                    clickNextStation._secState = true;
                    clickPrevStation._secState = true;
                }
            }
        }
        /// <summary>
        /// _n must be a valid index into CountryList. With 3 countries, _n = 0 sets prev's
        /// _secState and clears next's, _n = 2 does the reverse, and _n = 1 clears both.
        /// </summary>
        private void UpdateCountryField(int _n)
        {
            this.myCountryListEntry = _n;
            myCountry = myCountries.CountryList[_n].Name;
            myCountryID = myCountries.CountryList[_n].IsoCode;
            fldCountry._value = myCountry;
            clickPrevCountry._secState = _n <= 0;
            clickNextCountry._secState = (myCountries.CountryList.Count <= 0 || _n >= myCountries.CountryList.Count - 1);
        }

        /// <summary>
        /// Always selects the first country of the fresh list, not the previously stored one, and
        /// the request runs on the calling thread. RequestOkay is not consulted, so a successful
        /// but empty reply is also shown as #REQUEST_FAILED.
        /// </summary>
        private void onRequestCountryClick()
        {
            clickRequestCountry._text = "";
            fldCountry._value = "...";

            // first request for countries
            myCountries = myWeatherRequest.GetCountries("de");
            if (myCountries != null && myCountries.CountryList.Count > 0)
            {
                UpdateCountryField(0);
            }
            else
            {
                fldCountry._value = CTranslate.translate("#REQUEST_FAILED");
                // disable the next buttons, because there aren't any more entries in the list
                clickNextCountry._secState = true;
                clickPrevCountry._secState = true;
            }
            CTastatur._item._focus = fldCity;
        }
        /// <summary>
        /// _n must be a valid index into StationList. With 4 stations, _n = 3 clears prev's
        /// _secState and sets next's.
        /// </summary>
        private void UpdateStationField(int _n)
        {
            this.myStationListEntry = _n;
            myStation = myStations.StationList[_n].Name;
            myStationID = myStations.StationList[_n].ID;
            fldStation._value = myStation;
            clickPrevStation._secState = _n <= 0;
            clickNextStation._secState = (myStations.StationList.Count <= 0 || _n >= myStations.StationList.Count - 1);
        }

        /// <summary>
        /// Sends the typed city code, not myCityCode, and stores it in myCityCode only when at
        /// least one station comes back. On an empty or failed reply, myStation and myStationID
        /// keep their earlier values while the field shows #NO_STATIONS.
        /// </summary>
        private void onRequestStationClick()
        {
            fldStation._value = "...";

            myStations = myWeatherRequest.GetStations("de", myCountryID.ToLower(),fldCity._value);
            if (myStations != null && myStations.StationList.Count > 0)
            {
                UpdateStationField(0);
                myCityCode = fldCity._value;
            }
            else
            {
                fldStation._value = CTranslate.translate("#NO_STATIONS");
                // disable the next buttons, because there aren't any more entries in the list
                clickNextStation._secState = true;
                clickPrevStation._secState = true;
            }

        }

        /// <summary>
        /// At the first entry, or before any list has loaded, the click does nothing.
        /// </summary>
        private void onPrevCountryClick()
        {
            if (myCountries != null && myCountryListEntry > 0)
            {
                myCountryListEntry--;
                UpdateCountryField(myCountryListEntry);
            }
        }
        /// <summary>
        /// Stops at the last entry; with 5 countries the index never passes 4.
        /// </summary>
        private void onNextCountryClick()
        {
            if (myCountries != null && myCountryListEntry < myCountries.CountryList.Count - 1)
            {
                myCountryListEntry++;
                UpdateCountryField(myCountryListEntry);
            }
        }
        /// <summary>
        /// At index 0 the click does nothing.
        /// </summary>
        private void onPrevStationClick()
        {
            if (myStationListEntry > 0)
            {
                myStationListEntry--;
                UpdateStationField(myStationListEntry);
            }
        }
        /// <summary>
        /// Stops at the last entry; with 4 stations the index never passes 3.
        /// </summary>
        private void onNextStationClick()
        {
            if (myStationListEntry < (myStations.StationList.Count - 1))
            {
                myStationListEntry++;
                UpdateStationField(myStationListEntry);
            }
        }
        #endregion
#region Public events #############################################################################
        /// <summary>
        /// Only primary key events act, and codes without a case, such as 3 or 4, are ignored.
        /// Codes 5 and 6 run their request on the calling thread and return only when it finishes.
        /// </summary>
        public override void onKeyDown(int _key, bool _isPrimary)
        {
            if (_isPrimary)
            {
                switch (_key)
                {
                    case 1: onOk(); break;
                    case 2: onAbort(); break;
                    case 5: onRequestCountryClick(); break;
                    case 6: onRequestStationClick(); break;
                    case 7: onPrevCountryClick(); break;
                    case 8: onNextCountryClick(); break;
                    case 9: onPrevStationClick(); break;
                    case 10: onNextStationClick(); break;

                }
            }
        }
        #endregion
    }
}
