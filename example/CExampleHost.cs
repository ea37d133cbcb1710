// The example host: does the QuadClient's part for the weather forecast quad and no more.
// It is WPF, so it runs on Windows; start the weather service stand-in first.
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using hs_client_framework;

static class CExampleHost
{
    [STAThread]
    static void Main()
    {
        Canvas _canvas = new Canvas { Width = 320, Height = 420 };
        Window _window = new Window { Title = "Wetterprognose", Content = _canvas, SizeToContent = SizeToContent.WidthAndHeight };
        CQuadEnvironment._item.mainCanvas = _canvas;
        CQuadEnvironment._item.systemId = "example-host";

        // the host creates the quad by its type name from the quad's assembly
        Type _type = Assembly.Load("hs_client_quad_weatherforecast").GetType("hs_client_quad_weatherforecast.CQuadWeatherForecast");
        IQuadContent _quad = (IQuadContent)Activator.CreateInstance(_type);
        _quad.init(1, "Wetterprognose");
        string _folder = AppDomain.CurrentDomain.BaseDirectory;
        _quad.onDesignData(File.ReadAllBytes(Path.Combine(_folder, "design.xml")));
        _quad.onProjectData(File.ReadAllBytes(Path.Combine(_folder, "project.xml")));
        // the user data that uploadUserDef saved at an earlier start
        string _userDef = "userdef_" + _quad._id + ".xml";
        if (File.Exists(_userDef)) _quad.onUserDefData(File.ReadAllBytes(_userDef));

        _quad.run(_canvas);
        _quad.show(0);
        _quad.onSetConfigState(true);
        _window.Closed += delegate
        {
            _quad.onHaltPlugin();
            _quad.clear();
        };
        new Application().Run(_window);
    }
}
