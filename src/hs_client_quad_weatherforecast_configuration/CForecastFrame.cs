/*
 * Describes and draws one forecast tile. CForecastFrameData reads from an XML element the layout
 * for a weekday text, a date text, an icon and two temperature texts. CForecastFrame is a WPF
 * Canvas: run creates a control for each layout entry that is present and adds it to the canvas,
 * and clear removes them again. A frame only keeps a reference to its data object, so one parsed
 * layout can serve several frames.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using hs_client_framework;

namespace hs_client_quad_weatherforecast
{
    /// <summary>
    /// Each field stays null when its child is missing from the XML, and CForecastFrame then skips
    /// that control.
    /// </summary>
    class CForecastFrameData
    {
        #region Attributes #############################################################################

        internal CTextData ForecastWeekdayData;
        internal CTextData ForecastDateData;
        internal CIconVectorData ForecastIconData;
        internal CTextData TempMaxData;
        internal CTextData TempMinData;
        #endregion
        #region Constructor ############################################################################

        /// <summary>
        /// _xml must not be null and should sit on the start tag of the frame's layout element.
        /// </summary>
        internal CForecastFrameData(XmlReader _xml)
        {
            loadXMLData(_xml);
        }

        ///------------------------------------------------------------------------------------
        /// <summary>
        /// Factory for weatherforecast-frame data
        /// </summary>
        /// <param name="_xml"></param>
        ///------------------------------------------------------------------------------------
        private void loadXMLData(XmlReader _xml)
        {
            // Reads children until the end tag named like the starting element. Each known child
            // is handed with the shared reader to a data constructor, and a repeated child
            // replaces the earlier one.
            if(! _xml.IsEmptyElement)
            {
                string _area = _xml.Name;
                while (_xml.Read())
                {
                    if ((_xml.NodeType == XmlNodeType.EndElement) && (_xml.Name == _area))
                    {
                        break;
                    }

                    if (_xml.NodeType == XmlNodeType.Element)
                    {
                        switch (_xml.Name)
                        {
                            case "txt_weekday": ForecastWeekdayData = new CTextData(_xml); break;
                            case "txt_date": ForecastDateData = new CTextData(_xml); break;
                            case "ico_forecast": ForecastIconData = new CIconVectorData(_xml); break;
                            case "txt_temp_max": TempMaxData = new CTextData(_xml); break;
                            case "txt_temp_min": TempMinData = new CTextData(_xml); break;
                        }
                    }    
                }
            }
        }
        #endregion
    }

    class CForecastFrame : Canvas
    {
        #region Data members ############################################################################

        internal CText ForecastWeekday;
        internal CText ForecastDate;
        internal CIconVector ForecastIcon;
        internal CText TempMax;
        internal CText TempMin;
        /// <summary>
        /// Set once by the constructor; if null data was passed, run's first access throws, and the
        /// exception is caught and logged.
        /// </summary>
        private CForecastFrameData myData = null;
        #endregion
        #region Constructor ############################################################################

        public CForecastFrame(CForecastFrameData _data)
        {
            loadData(_data);
        }
        private void loadData(CForecastFrameData _data) {
            myData = _data;
        }
        /// <summary>
        /// Creates each control whose data exists and attaches it to this canvas. The two
        /// temperature texts are overwritten with fixed strings right after their controls run.
        /// </summary>
        public void run()
        {
            try
            {
                if (myData.ForecastWeekdayData != null)
                {
                    ForecastWeekday = new CText(myData.ForecastWeekdayData);
                    ForecastWeekday.run(this);
                }
                if (myData.ForecastDateData != null)
                {
                    ForecastDate = new CText(myData.ForecastDateData);
                    ForecastDate.run(this);
                }
                if (myData.ForecastIconData != null)
                {
                    ForecastIcon = new CIconVector(myData.ForecastIconData);
                    ForecastIcon.run(this);
                }
                if (myData.TempMaxData != null)
                {
                    TempMax = new CText(myData.TempMaxData);
                    TempMax.run(this);
                    TempMax._text = "abc";
                }
                if (myData.TempMinData != null)
                {
                    TempMin = new CText(myData.TempMinData);
                    TempMin.run(this);
                    TempMin._text = "efg";
                }
            
            }
            catch (Exception _ex)
            {
                CLog.logError(_ex.ToString());
            }
        }
        /// <summary>
        /// Clears and nulls every control, so a second call, or a call before run, finds nothing
        /// left to remove. An exception is logged and leaves the remaining controls in place.
        /// </summary>
        public void clear()
        {
            try
            {
                if (ForecastWeekday != null)
                {
                    ForecastWeekday.clear();
                    ForecastWeekday = null;
                }
                if (ForecastDate != null)
                {
                    ForecastDate.clear();
                    ForecastDate = null;
                }
                if (ForecastIcon != null)
                {
                    ForecastIcon.clear();
                    ForecastIcon = null;
                }
                if (TempMax != null)
                {
                    TempMax.clear();
                    TempMax = null;
                }
                if (TempMin != null)
                {
                    TempMin.clear();
                    TempMin = null;
                }
        }
        catch (Exception _ex)
        {
            CLog.logError(_ex.ToString());
        }
    }
        #endregion
    }
}
