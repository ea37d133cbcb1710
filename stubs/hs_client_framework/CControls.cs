// Stand-in for the QuadClient's framework hs_client_framework (the host's, served by no registry):
// the controls' data, read from the XmlReader standing on their element, and the controls, each one
// plain WPF element on the canvas or popup it is run on.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;

namespace hs_client_framework
{
    #region Data ####################################################################################
    public class CControlData
    {
        internal double myLeft, myTop, myWidth, myHeight;
        internal string myText, myIcon;
        internal int myKey;

        public CControlData(XmlReader _xml)
        {
            myLeft = readNumber(_xml, "left", 0);
            myTop = readNumber(_xml, "top", 0);
            myWidth = readNumber(_xml, "width", double.NaN);
            myHeight = readNumber(_xml, "height", double.NaN);
            myText = _xml.GetAttribute("text") ?? "";
            myIcon = _xml.GetAttribute("icon") ?? "";
            myKey = (int)readNumber(_xml, "key", 0);
        }

        private static double readNumber(XmlReader _xml, string _name, double _default)
        {
            string _value = _xml.GetAttribute(_name);
            return _value == null ? _default : double.Parse(_value, CultureInfo.InvariantCulture);
        }
    }

    public class CIconVectorData : CControlData { public CIconVectorData(XmlReader _xml) : base(_xml) { } }
    public class CTextData : CControlData { public CTextData(XmlReader _xml) : base(_xml) { } }
    public class CButtonData : CControlData { public CButtonData(XmlReader _xml) : base(_xml) { } }
    public class CAlphaPopupHeaderData : CControlData { public CAlphaPopupHeaderData(XmlReader _xml) : base(_xml) { } }
    public class CAlphaPopupFieldData : CControlData { public CAlphaPopupFieldData(XmlReader _xml) : base(_xml) { } }
    public class CPopupClickAreaData : CControlData { public CPopupClickAreaData(XmlReader _xml) : base(_xml) { } }
    #endregion
    #region Controls ################################################################################
    public class CControl
    {
        internal FrameworkElement myElement;

        internal CControl(CControlData _data, FrameworkElement _element)
        {
            myElement = _element;
            Canvas.SetLeft(_element, _data.myLeft);
            Canvas.SetTop(_element, _data.myTop);
            _element.Width = _data.myWidth;
            _element.Height = _data.myHeight;
        }

        public void run(Canvas _canvas)
        {
            _canvas.Children.Add(myElement);
        }

        public void clear()
        {
            Panel _parent = myElement.Parent as Panel;
            if (_parent != null) _parent.Children.Remove(myElement);
        }
    }

    public class CText : CControl
    {
        public CText(CTextData _data) : base(_data, new TextBlock()) { _text = _data.myText; }
        public string _text { set { ((TextBlock)myElement).Text = value; } }
    }

    /// <summary>
    /// Icon art is not had: a blank placeholder that keeps the icon's name.
    /// </summary>
    public class CIconVector : CControl
    {
        public CIconVector(CIconVectorData _data) : base(_data, new Border()) { _icon = _data.myIcon; }
        public string _icon { set { myElement.Tag = value; } }
    }

    public class CButton : CControl
    {
        public delegate void dlgOnClick();
        public CButton(CButtonData _data) : base(_data, new Button { Content = _data.myText }) { }

        public void run(Canvas _canvas, dlgOnClick _onClick)
        {
            ((Button)myElement).Click += delegate { _onClick(); };
            run(_canvas);
        }
    }

    public class CAlphaPopupHeader : CControl
    {
        public CAlphaPopupHeader(CAlphaPopupHeaderData _data) : base(_data, new TextBlock { Text = _data.myText }) { }
    }

    public class CAlphaPopupField : CControl
    {
        internal CAlphaPopupField(CAlphaPopupFieldData _data) : base(_data, new TextBox()) { }
        public string _value
        {
            get { return ((TextBox)myElement).Text; }
            set { ((TextBox)myElement).Text = value; }
        }
        public bool _isDisabled { set { ((TextBox)myElement).IsReadOnly = value; } }
    }

    /// <summary>
    /// A click area sends its key code to the popup's onKeyDown; _secState true makes it inactive.
    /// </summary>
    public class CPopupClickArea : CControl
    {
        public CPopupClickArea(CAlphaPopupBase _popup, CPopupClickAreaData _data) : base(_data, new Button { Content = _data.myText })
        {
            ((Button)myElement).Click += delegate { _popup.onKeyDown(_data.myKey, true); };
        }
        public bool _secState { set { myElement.IsEnabled = !value; } }
        public string _text { set { ((Button)myElement).Content = value; } }
    }
    #endregion
    #region Popup ###################################################################################
    public class CAlphaPopupBase : Canvas
    {
        protected CAlphaInputList myInputList;

        public CAlphaPopupBase()
        {
            myInputList = new CAlphaInputList(this);
            Background = Brushes.White;
            Visibility = Visibility.Hidden;
        }

        public void run(Canvas _parent)
        {
            Width = _parent.Width;
            Height = _parent.Height;
            Panel.SetZIndex(this, 1);
            _parent.Children.Add(this);
        }

        public void show() { Visibility = Visibility.Visible; }
        public void hide() { Visibility = Visibility.Hidden; }

        public void clear()
        {
            Panel _parent = Parent as Panel;
            if (_parent != null) _parent.Children.Remove(this);
        }

        public virtual void onKeyDown(int _key, bool _isPrimary) { }
    }

    public class CAlphaInputList
    {
        private CAlphaPopupBase myPopup;
        internal CAlphaInputList(CAlphaPopupBase _popup) { myPopup = _popup; }

        public CAlphaPopupField createInputField(CAlphaPopupFieldData _data)
        {
            CAlphaPopupField _field = new CAlphaPopupField(_data);
            _field.run(myPopup);
            return _field;
        }
    }
    #endregion
}
